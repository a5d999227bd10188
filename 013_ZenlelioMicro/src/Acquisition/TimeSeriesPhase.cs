/*
 * Holds the settings of one timeline phase as a bindable object, and every property setter raises
 * a routed change notification with the phase as its source. Start and stop modes and actions are
 * never free objects: the constructor builds four per-instance lists, each holding one prototype
 * per subtype, and the selected values always come from those lists. Change events from list
 * entries are re-raised under type-prefixed names, so an edit inside the selected mode or action
 * reaches whoever listens to the phase. Clone and the XML load/save pair map each subtype to a
 * fixed element name and back into the matching list entry.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;
namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements IXPersistable through the explicit LoadFromXml and SaveToXml members, so callers
    /// reach them only through the interface. Clone builds a fresh instance with its own prototype
    /// lists rather than sharing this phase's lists.
    /// </summary>
    public sealed class TimeSeriesPhase : BindableObject, IXPersistable, ICloneable
    {
        #region Public Properties

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Every setter here raises the event unconditionally, even when the new value
                // equals the old one, so listeners may see repeated notifications.
                OnRoutedPropertyChanged("Name", this);
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnRoutedPropertyChanged("Description", this);
            }
        }

        private Color color;
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                OnRoutedPropertyChanged("Color", this);
            }
        }

        private double duration;
        public double Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                OnRoutedPropertyChanged("Duration", this);
            }
        }

        /// <summary>
        /// Saved and loaded as the plain integer value of the enum, so reordering TimeUnitExtended
        /// members would change what stored phases mean.
        /// </summary>
        private TimeUnitExtended durationUnitLevel;
        public TimeUnitExtended DurationUnitLevel
        {
            get
            {
                return durationUnitLevel;
            }
            set
            {
                durationUnitLevel = value;
                OnRoutedPropertyChanged("DurationUnitLevel", this);
            }
        }

        private bool useColor;
        public bool UseColor
        {
            get
            {
                return useColor;
            }
            set
            {
                useColor = value;
                OnRoutedPropertyChanged("UseColor", this);
            }
        }

        private TimeLineEditorPhaseMode stopMode;
        public TimeLineEditorPhaseMode StopMode
        {
            get
            {
                // A null assignment does not stick: the next read replaces it with the first entry
                // of AllStopModes (AfterDelay) and stores that without raising a change event.
                return stopMode ?? (stopMode = AllStopModes[0]);
            }
            set
            {
                stopMode = value;
                OnRoutedPropertyChanged("StopMode", this);
            }
        }

        private TimeLineEditorPhaseMode startMode;
        public TimeLineEditorPhaseMode StartMode
        {
            get
            {
                // Same fallback as StopMode, but taken from AllStartModes, whose first entry is
                // also AfterDelay.
                return startMode ?? (startMode = AllStartModes[0]);
            }
            set
            {
                startMode = value;
                OnRoutedPropertyChanged("StartMode", this);
            }
        }

        private TimelineEditorAction startAction;
        public TimelineEditorAction StartAction
        {
            get
            {
                // A null value falls back to the first action prototype, which is the None entry,
                // and it is stored silently.
                return startAction ?? (startAction = AllStartActions[0]);
            }
            set
            {
                startAction = value;
                OnRoutedPropertyChanged("StartAction", this);
            }
        }

        private TimelineEditorAction stopAction;
        public TimelineEditorAction StopAction
        {
            get
            {
                return stopAction ?? (stopAction = AllStopActions[0]);
            }
            set
            {
                stopAction = value;
                OnRoutedPropertyChanged("StopAction", this);
            }
        }

        private TimelineEditorROIParameters startROIParameters;
        public TimelineEditorROIParameters StartROIParameters
        {
            get
            {
                // Created on first read when null, so the getter never returns null and callers
                // such as Clone can call Clone on the result directly.
                return startROIParameters ?? (startROIParameters = new TimelineEditorROIParameters());
            }
            set
            {
                startROIParameters = value;
                OnRoutedPropertyChanged("StartROIParameters", this);
            }
        }

        private TimelineEditorROIParameters stopROIParameters;
        public TimelineEditorROIParameters StopROIParameters
        {
            get
            {
                return stopROIParameters ?? (stopROIParameters = new TimelineEditorROIParameters());
            }
            set
            {
                stopROIParameters = value;
                OnRoutedPropertyChanged("StopROIParameters", this);
            }
        }

        private PhysiologyROISetup startROISetup;
        public PhysiologyROISetup StartROISetup
        {
            get
            {
                // Lazily created like the ROI parameters, so StartROISetup is non-null whenever it
                // is read.
                return startROISetup ?? (startROISetup = new PhysiologyROISetup());
            }
            set
            {
                startROISetup = value;
                OnRoutedPropertyChanged("StartROISetup", this);
            }
        }

        private PhysiologyROISetup stopROISetup;
        public PhysiologyROISetup StopROISetup
        {
            get
            {
                // In case Phase was serialized with an older version w/o StopROI
                return stopROISetup ?? (stopROISetup = new PhysiologyROISetup());
            }
            set
            {
                stopROISetup = value;
                OnRoutedPropertyChanged("StopROISetup", this);
            }
        }

        /// <summary>
        /// Copied by Clone and written as an element on save, read back with false as the default.
        /// </summary>
        private bool isLongAsPossible;
        public bool IsLongAsPossible
        {
            get
            {
                return isLongAsPossible;
            }
            set
            {
                isLongAsPossible = value;
                OnRoutedPropertyChanged("IsLongAsPossible", this);
            }
        }

        /// <summary>
        /// These plain auto-properties raise no change notifications. Only TimelineBlockIndex,
        /// TimelineControlIndex and the two offsets are written, as attributes, and the two block
        /// flags as elements.
        /// </summary>
        public int ExperimentBlockIndex { get; set; }
        public int TimelineBlockIndex { get; set; }
        public int TimelineControlIndex { get; set; }
        public int PhaseTrackIndex { get; set; }
        public int PhaseIndex { get; set; }
        public double StartOffsetToBlockStartInMS { get; set; }
        public double StopOffsetToBlockStartInMS { get; set; }
        public bool IsStartTimelineBlockPhase { get; set; }
        public bool IsStopTimelineBlockPhase { get; set; }
        /// <summary>
        /// Normally already filled by the constructor. The lazy path only runs if the field was
        /// never set, and it produces the same five-entry list.
        /// </summary>
        public ObservableCollection<TimelineEditorAction> AllStartActions
        {
            get
            {
                return allStartActions ?? (allStartActions = InitializeReadOnlyActionCollection());
            }
        }

        public ObservableCollection<TimelineEditorAction> AllStopActions
        {
            get
            {
                return allStopActions ?? (allStopActions = InitializeReadOnlyActionCollection());
            }
        }

        /// <summary>
        /// Built with false, so this list holds OnNextPhaseStart where the start list holds
        /// OnPreviousPhaseStop.
        /// </summary>
        public ObservableCollection<TimeLineEditorPhaseMode> AllStopModes
        {
            get
            {
                return allStopModes ?? (allStopModes = InitializeReadOnlyModeCollection(false));
            }
        }

        public ObservableCollection<TimeLineEditorPhaseMode> AllStartModes
        {
            get
            {
                return allStartModes ?? (allStartModes = InitializeReadOnlyModeCollection(true));
            }
        }
        #endregion

        #region Private Fields
        private ObservableCollection<TimelineEditorAction> allStartActions;
        private ObservableCollection<TimelineEditorAction> allStopActions;
        private ObservableCollection<TimeLineEditorPhaseMode> allStartModes;
        private ObservableCollection<TimeLineEditorPhaseMode> allStopModes;
        #endregion

        /// <summary>
        /// Builds the four prototype lists before anything reads them, then picks the first entry
        /// of each as the default. The null checks always pass here because instance fields start
        /// as null.
        /// </summary>
        public TimeSeriesPhase()
        {
            IsStartTimelineBlockPhase = false;
            IsStopTimelineBlockPhase = false;
            if (allStartActions == null)
            {
                allStartActions = InitializeReadOnlyActionCollection();
            }
            if (allStopActions == null)
            {
                allStopActions = InitializeReadOnlyActionCollection();
            }
            if (allStartModes == null)
            {
                allStartModes = InitializeReadOnlyModeCollection(true);
            }
            if (allStopModes == null)
            {
                allStopModes = InitializeReadOnlyModeCollection(false);
            }
            // Assigned through the fields, so no change events are raised for the defaults. The
            // mode lines below go through the list properties but still write the fields directly.
            startAction = allStartActions[0];
            stopAction = allStopActions[0];
            startMode = AllStartModes[0];
            stopMode = AllStopModes[0];
            // Name and Description go through their setters and raise change events during
            // construction, before any listener can be attached from outside.
            Name = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlName", "Name");
            Description = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlDescription", "Description");
            // Written to the field, so no event is raised. Color right after uses the setter and
            // does raise one.
            useColor = false;
            Color = Colors.LawnGreen;
            StartROISetup = new PhysiologyROISetup();
            // StartROISetup is set through the property and stopROISetup through the field, so
            // only the start setup raises an event here.
            stopROISetup = new PhysiologyROISetup();
        }

        #region Public Methods
        /// <summary>
        /// Sets current start action to the same Type as the check action.
        /// Properties (Active, Paused,...) from the check action object will be dismissed.
        /// </summary>
        /// <param name="action"></param>
        public void SetStartAction(TimelineEditorAction action)
        {
            // The chosen action is a clone of the argument that replaces the same-type prototype
            // in AllStartActions. If no prototype has that exact runtime type, the None entry at
            // index 0 is used instead.
            TimelineEditorAction actionInstance = GetActionInstance(action, AllStartActions);
            if (actionInstance != null)
            {
                StartAction = actionInstance;
            }
        }

        /// <summary>
        /// Sets current stop action to the same Type as the check action.
        /// Properties (Active, Paused,...) from the check action object will be dismissed.
        /// </summary>
        /// <param name="action"></param>
        public void SetStopAction(TimelineEditorAction action)
        {
            // Same replace-by-clone as SetStartAction, but against AllStopActions, which has its
            // own instances.
            TimelineEditorAction actionInstance = GetActionInstance(action, AllStopActions);
            if (actionInstance != null)
            {
                StopAction = actionInstance;
            }
        }

        public void SetStartMode(TimeLineEditorPhaseMode mode)
        {
            // No null check is needed: GetPhaseModeInstance falls back to the first entry. A mode
            // that only exists in the stop list, such as OnNextPhaseStart, therefore becomes
            // AfterDelay here.
            StartMode = GetPhaseModeInstance(mode, AllStartModes);
        }

        public void SetStopMode(TimeLineEditorPhaseMode mode)
        {
            // A start-only mode such as OnPreviousPhaseStop is not in AllStopModes, so it resolves
            // to the AfterDelay entry at index 0.
            StopMode = GetPhaseModeInstance(mode, AllStopModes);
        }

        #endregion

        #region Private Methode
        /// <summary>
        /// Matches on exact runtime type, not on "is", so a subclass never matches its base
        /// prototype. For example, with AllStartActions holding [None, SetInterval,
        /// AsFastAsPossible, Pause, Trigger] and a Pause passed in, index 3 is removed and a clone
        /// of the argument is inserted at 3, and that clone is returned. The collection raises a
        /// remove and an add event. With no match the list is untouched and entry 0 is returned.
        /// checkAction must not be null, because GetType is called on it.
        /// </summary>
        private TimelineEditorAction GetActionInstance(TimelineEditorAction checkAction, ObservableCollection<TimelineEditorAction> allActions)
        {
            TimelineEditorAction newObj = null;

            // The count is taken once. That is sound because the loop breaks right after the one
            // remove and insert, which leaves the count unchanged anyway.
            int allActionInstancesCount = allActions.Count;
            for (int i = 0; i < allActionInstancesCount; i++)
            {
                if (checkAction.GetType() == allActions[i].GetType())
                {
                    // Removing and then inserting keeps the position, so index 0 stays the default
                    // and a UI bound to the list keeps its order.
                    allActions.RemoveAt(i);
                    TimelineEditorAction clonedAction = (TimelineEditorAction)checkAction.Clone();
                    clonedAction.PropertyChanged += ActionPropertyChanged;
                    allActions.Insert(i, clonedAction);
                    newObj = allActions[i];
                    break;
                }
            }
            return newObj ?? allActions[0];
        }

        /// <summary>
        /// Mirrors GetActionInstance for modes: the exact-type match is replaced in place by a
        /// clone of checkPhaseMode and returned, otherwise the first entry (AfterDelay) is returned
        /// and the list is left as it was.
        /// </summary>
        private TimeLineEditorPhaseMode GetPhaseModeInstance(TimeLineEditorPhaseMode checkPhaseMode, ObservableCollection<TimeLineEditorPhaseMode> allPhaseModes)
        {
            TimeLineEditorPhaseMode newMode = null;

            int allActionInstancesCount = allPhaseModes.Count;
            for (int i = 0; i < allActionInstancesCount; i++)
            {
                if (checkPhaseMode.GetType() == allPhaseModes[i].GetType())
                {
                    allPhaseModes.RemoveAt(i);
                    TimeLineEditorPhaseMode clonedMode = (TimeLineEditorPhaseMode)checkPhaseMode.Clone();
                    clonedMode.PropertyChanged += ModePropertyChanged;
                    allPhaseModes.Insert(i, clonedMode);
                    newMode = allPhaseModes[i];
                    break;
                }
            }
            return newMode ?? allPhaseModes[0];
        }
        #endregion
        #region ICloneable Member

        /// <summary>
        /// Creates a clone of the current <see cref="TimeSeriesPhase"/> instance.
        /// </summary>
        /// <returns>
        /// Clone of the current <see cref="TimeSeriesPhase"/> instance.
        /// </returns>
        public object Clone()
        {
            // The new phase's constructor builds its own prototype lists and defaults, which the
            // assignments below then overwrite. Each assignment raises events only on the new
            // instance.
            TimeSeriesPhase newPhase = new TimeSeriesPhase();

            newPhase.Name = name;
            newPhase.Description = description;
            newPhase.Duration = Duration;
            newPhase.DurationUnitLevel = DurationUnitLevel;
            newPhase.IsLongAsPossible = IsLongAsPossible;
            newPhase.IsStartTimelineBlockPhase = IsStartTimelineBlockPhase;
            newPhase.IsStopTimelineBlockPhase = IsStopTimelineBlockPhase;

            newPhase.UseColor = useColor;
            // Rebuilt channel by channel from the four ARGB bytes, so the copy keeps alpha as well
            // as colour.
            newPhase.Color = Color.FromArgb(color.A, color.R, color.G, color.B);
            // The getters create these objects when missing, so Clone is always called on a
            // non-null value.
            newPhase.StartROISetup = (PhysiologyROISetup)StartROISetup.Clone();
            newPhase.StopROISetup = (PhysiologyROISetup)StopROISetup.Clone();
            newPhase.StartROIParameters = (TimelineEditorROIParameters)StartROIParameters.Clone();
            newPhase.StopROIParameters = (TimelineEditorROIParameters)StopROIParameters.Clone();

            newPhase.TimelineBlockIndex = TimelineBlockIndex;
            newPhase.TimelineControlIndex = TimelineControlIndex;
            newPhase.StartOffsetToBlockStartInMS = StartOffsetToBlockStartInMS;
            newPhase.StopOffsetToBlockStartInMS = StopOffsetToBlockStartInMS;

            // Resolved against the new phase's own lists, so the clone holds a copy of each
            // selected mode and action inside its own collections. It never points back into this
            // phase's lists.
            newPhase.StartMode = newPhase.GetPhaseModeInstance(StartMode, newPhase.AllStartModes);
            newPhase.StopMode = newPhase.GetPhaseModeInstance(StopMode, newPhase.AllStopModes);
            newPhase.StartAction = newPhase.GetActionInstance(StartAction, newPhase.AllStartActions);
            newPhase.StopAction = newPhase.GetActionInstance(StopAction, newPhase.AllStopActions);
            return newPhase;
        }

        #endregion

        #region IXPersitable Member

        /// <summary>
        /// Each value falls back to a default when absent, so a partial document still yields a
        /// usable phase. All setters raise change events while loading.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Name = st.GetAttributeValue("Name", string.Empty);
            Description = st.GetAttributeValue("Description", string.Empty);
            Duration = st.GetElementValue("Duration", 0d);
            // Stored as an integer element. A missing element gives 0, which is cast straight to
            // TimeUnitExtended.
            DurationUnitLevel = (TimeUnitExtended) st.GetElementValue("DurationUnitLevel", 0);
            IsLongAsPossible = st.GetElementValue("IsLongAsPossible", false);
            IsStartTimelineBlockPhase = st.GetElementValue("IsStartTimelineBlockPhase", false);
            IsStopTimelineBlockPhase = st.GetElementValue("IsStopTimelineBlockPhase", false);
            // The stored value is parsed as an invariant-culture colour string. Both a missing
            // element and an unparsable string end up as White.
            Color = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("Color", Colors.White.ToString()), Colors.White);
            UseColor = st.GetElementValue("UseColor", false);
            // Loads into the prototype entry of the matching type in this phase's own list and
            // selects it. If nothing usable is stored, entry 0 of the list is selected.
            StartAction = GetTimelineEditorAction(st, "StartAction", AllStartActions);
            StopAction = GetTimelineEditorAction(st, "StopAction", AllStopActions);
            StartMode = GetTimelineEditorMode(st, "StartMode", AllStartModes);
            StopMode = GetTimelineEditorMode(st, "StopMode", AllStopModes);

            // Loaded into the existing (or lazily created) instance. When the element is absent,
            // the current setup is kept rather than reset.
            if (st.HasElement("StartROISetup"))
            {
                IXStorage startROISetupStorage = st.GetElement("StartROISetup");
                if (StartROISetup == null)
                {
                    StartROISetup = new PhysiologyROISetup();
                }
                startROISetupStorage.LoadElementData(StartROISetup);
            }
            if (st.HasElement("StopROISetup"))
            {
                IXStorage stopROISetupStorage = st.GetElement("StopROISetup");
                if (StopROISetup == null)
                {
                    StopROISetup = new PhysiologyROISetup();
                }
                stopROISetupStorage.LoadElementData(StopROISetup);
            }

            if (st.HasElement("StartROIParameters"))
            {
                IXStorage startROIParametersStorage = st.GetElement("StartROIParameters");
                if (StartROIParameters == null)
                {
                    StartROIParameters = new TimelineEditorROIParameters();
                }
                startROIParametersStorage.LoadElementData(StartROIParameters);
            }

            if (st.HasElement("StopROIParameters"))
            {
                IXStorage stopROIParametersStorage = st.GetElement("StopROIParameters");
                if (StopROIParameters == null)
                {
                    StopROIParameters = new TimelineEditorROIParameters();
                }
                stopROIParametersStorage.LoadElementData(StopROIParameters);
            }

            // Read as attributes to match SaveToXml. Each missing attribute gives 0.
            TimelineBlockIndex = st.GetAttributeValue("TimelineBlockIndex", 0);
            TimelineControlIndex = st.GetAttributeValue("TimelineControlIndex", 0);
            StartOffsetToBlockStartInMS = st.GetAttributeValue("StartOffsetToBlockStartInMS", 0d);
            StopOffsetToBlockStartInMS = st.GetAttributeValue("StopOffsetToBlockStartInMS", 0d);
        }

        /// <summary>
        /// Writes the same names LoadFromXml reads. Name, Description, the two indices and the two
        /// offsets are attributes, and everything else is an element.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", Name);
            st.SetAttributeValue("Description", Description);
            st.SetElementValue("Duration", Duration);
            st.SetElementValue("DurationUnitLevel", (int)DurationUnitLevel);
            st.SetElementValue("IsLongAsPossible", IsLongAsPossible);
            st.SetElementValue("IsStartTimelineBlockPhase", IsStartTimelineBlockPhase);
            st.SetElementValue("IsStopTimelineBlockPhase", IsStopTimelineBlockPhase);
            st.SetElementValue("UseColor", UseColor);
            // Written as an invariant-culture string, so the value parses the same way on machines
            // with different regional settings.
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(Color));
            // Each action and mode is written as a wrapper element named after the slot,
            // containing one child named after the subtype. The loaders rely on that two-level
            // shape.
            WritePhaseAction(st, StartAction, "StartAction");
            WritePhaseAction(st, StopAction, "StopAction");
            WritePhaseMode(st, StartMode, "StartMode");
            WritePhaseMode(st, StopMode, "StopMode");

            // The getters never return null, so in practice all four ROI elements are always
            // written.
            if (StartROISetup != null)
            {
                IXStorage startROISetupStorage = st.AddElement("StartROISetup");
                startROISetupStorage.SaveElementData(StartROISetup);
            }
            if (StopROISetup != null)
            {
                IXStorage stopROISetupStorage = st.AddElement("StopROISetup");
                stopROISetupStorage.SaveElementData(StopROISetup);
            }

            if (StartROIParameters != null)
            {
                IXStorage startROIParametersStorage = st.AddElement("StartROIParameters");
                startROIParametersStorage.SaveElementData(StartROIParameters);
            }

            if (StopROIParameters != null)
            {
                IXStorage stopROIParametersStorage = st.AddElement("StopROIParameters");
                stopROIParametersStorage.SaveElementData(StopROIParameters);
            }

            // Kept as attributes of the phase element. Changing them to elements would make
            // LoadFromXml fall back to 0 for these values.
            st.SetAttributeValue("TimelineBlockIndex", TimelineBlockIndex);
            st.SetAttributeValue("TimelineControlIndex", TimelineControlIndex);
            st.SetAttributeValue("StartOffsetToBlockStartInMS", StartOffsetToBlockStartInMS);
            st.SetAttributeValue("StopOffsetToBlockStartInMS", StopOffsetToBlockStartInMS);
        }

        #endregion

        #region Static Member
        /// <summary>
        /// The first successful "is" test picks the child name, so a subclass would have to be
        /// tested before its base. The names written here must match the strings
        /// GetTimelineEditorAction compares ordinally.
        /// </summary>
        private static void WritePhaseAction(IXStorage st, TimelineEditorAction phaseAction, string elementName)
        {
            if (phaseAction != null)
            {
                IXStorage element = st.AddElement(elementName);
                // For an action of any other type the wrapper element is still added but left
                // empty. On load, an empty wrapper has no child elements, so the default entry 0
                // (None) is selected.
                string name = string.Empty;
                if (phaseAction is TimelineEditorActionNone)
                {
                    name = "None";
                }
                else if (phaseAction is TimelineEditorActionSetInterval)
                {
                    name = "SetInterval";
                }
                else if (phaseAction is TimelineEditorActionAsFastAsPossible)
                {
                    name = "AsFastAsPossible";
                }
                else if (phaseAction is TimelineEditorActionPause)
                {
                    name = "Pause";
                }
                else if (phaseAction is TimelineEditorActionTrigger)
                {
                    name = "Trigger";
                }
                if (!string.IsNullOrEmpty(name))
                {
                    element.SaveAddElementData(name, phaseAction);
                }
            }
        }

        /// <summary>
        /// Returns the first entry assignable to T, or null when the list has none. Callers then
        /// ignore the stored element and keep their current choice.
        /// </summary>
        private static TimelineEditorAction GetActionFromReadOnlyCollection<T>(ObservableCollection<TimelineEditorAction> allActions)
        {
            foreach (TimelineEditorAction action in allActions)
            {
                if (action is T)
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// The same lookup for modes. It returns null, for example, for OnNextPhaseStart in the
        /// start list, which never contains that type.
        /// </summary>
        private static TimeLineEditorPhaseMode GetModeFromObservableCollection<T>(ObservableCollection<TimeLineEditorPhaseMode> allModes)
        {
            foreach (TimeLineEditorPhaseMode mode in allModes)
            {
                if (mode is T)
                {
                    return mode;
                }
            }
            return null;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Uses the same empty-wrapper behaviour and first-match order as WritePhaseAction. The
        /// nine names must stay in step with the strings compared in GetTimelineEditorMode.
        /// </summary>
        private void WritePhaseMode(IXStorage st, TimeLineEditorPhaseMode phaseMode, string elementName)
        {
            if (phaseMode != null)
            {
                IXStorage element = st.AddElement(elementName);
                string name = string.Empty;
                if (phaseMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    name = "AfterDelay";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnExperimentStart)
                {
                    name = "OnExperimentStart";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnExperimentStop)
                {
                    name = "OnExperimentStop";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnIntensity)
                {
                    name = "OnIntensity";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnPreviousPhaseStop)
                {
                    name = "OnPreviousPhaseStop";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnNextPhaseStart)
                {
                    name = "OnNextPhaseStart";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnRatio)
                {
                    name = "OnRatio";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnTemperature)
                {
                    name = "OnTemperature";
                }
                else if (phaseMode is TimeLineEditorPhaseModeOnTrigger)
                {
                    name = "OnTrigger";
                }
                if (!string.IsNullOrEmpty(name))
                {
                    element.SaveAddElementData(name, phaseMode);
                }
            }
        }

        /// <summary>
        /// The result is always a shared entry of allActions, filled in place from storage, and
        /// never a new copy. The only exception is the fallback of a bare TimelineEditorAction when
        /// the list is empty.
        /// </summary>
        private TimelineEditorAction GetTimelineEditorAction(IXStorage st, string elementName, ObservableCollection<TimelineEditorAction> allActions)
        {
            // The default covers a missing element, an empty wrapper and unknown child names. With
            // the standard list it is None.
            TimelineEditorAction phaseAction = new TimelineEditorAction();
            if (allActions.Count > 0)
            {
                phaseAction = allActions[0];
            }

            if (st.HasElement(elementName))
            {
                IXStorage storeAction = st.GetElement(elementName);
                // Children are compared ordinally, so case must match exactly what
                // WritePhaseAction wrote.
                if ((storeAction != null) && (storeAction.HasElements))
                {
                    IXStorage[] allChildElements = storeAction.GetElements();
                    // Every child is processed in turn. If a wrapper held several recognised
                    // children, each would be loaded into its prototype, and the last one would be
                    // the one returned.
                    for (int i = 0; i < allChildElements.Length; i++)
                    {
                        if (allChildElements[i].Name.Equals("None", StringComparison.Ordinal))
                        {
                            TimelineEditorActionNone temp = GetActionFromReadOnlyCollection<TimelineEditorActionNone>(allActions) as TimelineEditorActionNone;
                            if (temp != null)
                            {
                                // Data is loaded directly into the prototype instance held in the
                                // list. Any handler attached to that instance therefore sees the
                                // changes, and the same object becomes the selected action.
                                allChildElements[i].LoadElementData(temp);
                                phaseAction = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("SetInterval", StringComparison.Ordinal))
                        {
                            TimelineEditorActionSetInterval temp = GetActionFromReadOnlyCollection<TimelineEditorActionSetInterval>(allActions) as TimelineEditorActionSetInterval;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseAction = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("AsFastAsPossible", StringComparison.Ordinal))
                        {
                            TimelineEditorActionAsFastAsPossible temp = GetActionFromReadOnlyCollection<TimelineEditorActionAsFastAsPossible>(allActions) as TimelineEditorActionAsFastAsPossible;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseAction = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("Pause", StringComparison.Ordinal))
                        {
                            TimelineEditorActionPause temp = GetActionFromReadOnlyCollection<TimelineEditorActionPause>(allActions) as TimelineEditorActionPause;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseAction = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("Trigger", StringComparison.Ordinal))
                        {
                            TimelineEditorActionTrigger temp = GetActionFromReadOnlyCollection<TimelineEditorActionTrigger>(allActions) as TimelineEditorActionTrigger;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseAction = temp;
                            }
                        }
                    }
                }
            }
            return phaseAction;
        }

        /// <summary>
        /// Works like GetTimelineEditorAction, but over modes. The default is AfterDelay from the
        /// given list, and a stored child only takes effect if that list contains its type.
        /// </summary>
        private TimeLineEditorPhaseMode GetTimelineEditorMode(IXStorage st, string elementName, ObservableCollection<TimeLineEditorPhaseMode> allModes)
        {
            TimeLineEditorPhaseMode phaseMode = new TimeLineEditorPhaseMode();
            if (allModes.Count > 0)
            {
                phaseMode = allModes[0];
            }

            if (st.HasElement(elementName))
            {
                IXStorage storeMode = st.GetElement(elementName);
                if ((storeMode != null) && (storeMode.HasElements))
                {
                    IXStorage[] allChildElements = storeMode.GetElements();
                    for (int i = 0; i < allChildElements.Length; i++)
                    {
                        // For example, a StartMode wrapper holding "OnNextPhaseStart" matches the
                        // string, but the start list has no such prototype. The lookup returns
                        // null, the data is skipped, and AfterDelay stays selected.
                        if (allChildElements[i].Name.Equals("AfterDelay", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeAfterDelay temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeAfterDelay>(allModes) as TimeLineEditorPhaseModeAfterDelay;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnExperimentStart", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnExperimentStart temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnExperimentStart>(allModes) as TimeLineEditorPhaseModeOnExperimentStart;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnExperimentStop", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnExperimentStop temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnExperimentStop>(allModes) as TimeLineEditorPhaseModeOnExperimentStop;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnIntensity", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnIntensity temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnIntensity>(allModes) as TimeLineEditorPhaseModeOnIntensity;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnPreviousPhaseStop", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnPreviousPhaseStop temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnPreviousPhaseStop>(allModes) as TimeLineEditorPhaseModeOnPreviousPhaseStop;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnNextPhaseStart", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnNextPhaseStart temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnNextPhaseStart>(allModes) as TimeLineEditorPhaseModeOnNextPhaseStart;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnRatio", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnRatio temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnRatio>(allModes) as TimeLineEditorPhaseModeOnRatio;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnTemperature", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnTemperature temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnTemperature>(allModes) as TimeLineEditorPhaseModeOnTemperature;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                        else if (allChildElements[i].Name.Equals("OnTrigger", StringComparison.Ordinal))
                        {
                            TimeLineEditorPhaseModeOnTrigger temp = GetModeFromObservableCollection<TimeLineEditorPhaseModeOnTrigger>(allModes) as TimeLineEditorPhaseModeOnTrigger;
                            if (temp != null)
                            {
                                allChildElements[i].LoadElementData(temp);
                                phaseMode = temp;
                            }
                        }
                    }
                }
            }
            return phaseMode;
        }

        /// <summary>
        /// Builds the five action prototypes in a fixed order, and index 0 (None) serves as the
        /// default everywhere. Each prototype is wired to ActionPropertyChanged so its edits are
        /// re-raised by the phase.
        /// </summary>
        private ObservableCollection<TimelineEditorAction> InitializeReadOnlyActionCollection()
        {
            ObservableCollection<TimelineEditorAction> patternList = new ObservableCollection<TimelineEditorAction>();
            TimelineEditorActionNone itemNone = new TimelineEditorActionNone();
            itemNone.PropertyChanged += ActionPropertyChanged;
            patternList.Add(itemNone);

            TimelineEditorActionSetInterval itemSetInterval = new TimelineEditorActionSetInterval();
            itemSetInterval.PropertyChanged += ActionPropertyChanged;
            patternList.Add(itemSetInterval);

            TimelineEditorActionAsFastAsPossible itemAsFastAsPossible = new TimelineEditorActionAsFastAsPossible();
            itemAsFastAsPossible.PropertyChanged += ActionPropertyChanged;
            patternList.Add(itemAsFastAsPossible);

            TimelineEditorActionPause itemPause = new TimelineEditorActionPause();
            itemPause.PropertyChanged += ActionPropertyChanged;
            patternList.Add(itemPause);

            TimelineEditorActionTrigger itemTrigger = new TimelineEditorActionTrigger();
            itemTrigger.PropertyChanged += ActionPropertyChanged;
            patternList.Add(itemTrigger);

            // The returned collection is a copy holding the same item instances, so the handlers
            // attached above stay in effect on the returned entries. Entries swapped in later by
            // GetActionInstance are new objects that GetActionInstance wires itself.
            return new ObservableCollection<TimelineEditorAction>(patternList);
        }

        /// <summary>
        /// Builds eight mode prototypes, with AfterDelay first as the default. Position five
        /// depends on the flag: true adds OnPreviousPhaseStop for the start list, and false adds
        /// OnNextPhaseStart for the stop list.
        /// </summary>
        private ObservableCollection<TimeLineEditorPhaseMode> InitializeReadOnlyModeCollection(bool startMode)
        {
            ObservableCollection<TimeLineEditorPhaseMode> patternList = new ObservableCollection<TimeLineEditorPhaseMode>();
            TimeLineEditorPhaseModeAfterDelay itemNone = new TimeLineEditorPhaseModeAfterDelay();
            itemNone.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemNone);

            TimeLineEditorPhaseModeOnExperimentStart itemExperimentStart = new TimeLineEditorPhaseModeOnExperimentStart();
            itemExperimentStart.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemExperimentStart);

            TimeLineEditorPhaseModeOnExperimentStop itemExperimentStop = new TimeLineEditorPhaseModeOnExperimentStop();
            itemExperimentStop.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemExperimentStop);

            TimeLineEditorPhaseModeOnIntensity itemIntensity = new TimeLineEditorPhaseModeOnIntensity();
            itemIntensity.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemIntensity);

            // Only one of the two neighbour-phase modes is ever offered for each side. That is why
            // cross-list lookups fall back to AfterDelay.
            if (startMode)
            {
                TimeLineEditorPhaseModeOnPreviousPhaseStop itemPreviousStopped = new TimeLineEditorPhaseModeOnPreviousPhaseStop();
                itemPreviousStopped.PropertyChanged += ModePropertyChanged;
                patternList.Add(itemPreviousStopped);
            }
            else
            {
                TimeLineEditorPhaseModeOnNextPhaseStart itemNextStarts = new TimeLineEditorPhaseModeOnNextPhaseStart();
                itemNextStarts.PropertyChanged += ModePropertyChanged;
                patternList.Add(itemNextStarts);
            }

            TimeLineEditorPhaseModeOnRatio itemRatio = new TimeLineEditorPhaseModeOnRatio();
            itemRatio.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemRatio);

            TimeLineEditorPhaseModeOnTrigger itemTrigger = new TimeLineEditorPhaseModeOnTrigger();
            itemTrigger.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemTrigger);

            TimeLineEditorPhaseModeOnTemperature itemTemperature = new TimeLineEditorPhaseModeOnTemperature();
            itemTemperature.PropertyChanged += ModePropertyChanged;
            patternList.Add(itemTemperature);

            // The order here is what a bound list shows. Note that OnTrigger comes before
            // OnTemperature here, while the save and load chains test them in the other order.
            return new ObservableCollection<TimeLineEditorPhaseMode>(patternList);
        }

        //Propagate OnChanged Events
        private void ModePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the change under the sender's type name joined to the property name, with
            // this phase as the source. For example, a "Value" change on an OnRatio mode becomes
            // "TimeLineEditorPhaseModeOnRatio_Value".
            OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, this);
        }

        private void ActionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routed arguments keep their original source and user state, so a change deep inside
            // an action is still traced to the object that raised it. Plain arguments are
            // re-raised with this phase as the source.
            var eventArgs = e as RoutedPropertyChangedEventArgs;
            if (eventArgs == null)
            {
                OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, this);
            }
            else
            {
                OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, eventArgs.OriginalSource, eventArgs.UserState);
            }
        }
        #endregion
    }
}
