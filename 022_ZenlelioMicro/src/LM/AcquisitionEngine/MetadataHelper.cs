/*
 * Records an experiment's metadata into an image document and writes it to the raw file set while
 * acquisition runs. InitializeExperiment must run first, because it creates MarkerEvents, and
 * AddEventMarker treats a null list as "recording not started". AddChannelInformation is driven by
 * a simulated acquisition block to fill channel and track nodes. AddEventMarker is the one sink
 * for port changes, timer-driven incubation readings and external callers: each marker goes to the
 * live plot list, to the service manager and into a per-track TimelineTracks node. The owner sets
 * File and Document, which the writing paths read but never assign.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using System.Windows.Media;

using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.View;
using Zenlelio.Micro.Metadata;

#endregion Using Directives

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>Class for helper methods working on metadata.</summary>
    /// <remarks>Part of the implementation of the experiment controller.</remarks>
    public class MetadataHelper : ExperimentContextEntry
    {
        #region Private Fields

        /// <summary>Id of the current channel. Incremented automatically. Used to create unique ids.</summary>
        private int channelId;

        /// <summary>Container for all TimelineTrack descriptions.</summary>
        private IXStorage timelineTracksStorage;

        /// <summary>List with all timeline tracks, i.e. id and container for each track.</summary>
        private Dictionary<string, Pair<int, IXStorage>> timelineTracks = new Dictionary<string, Pair<int, IXStorage>>();

        /// <summary>List of all condenser servos.</summary>
        private MtbServo condenser;

        /// <summary>List of all revolver changer.</summary>
        private MtbChanger objectiveChanger;

        /// <summary>List of all optovar changer.</summary>
        private MtbChanger optovarChanger;

        /// <summary>List of all reflector changer.</summary>
        private MtbChanger reflectorChanger;

        /// <summary>Hardware components which are excluded for current synchron metadata recording, to avoid duplicated metadata.</summary>
        private Dictionary<string, IHardwareComponent> excludedComponentsForSynchronMetadata = new Dictionary<string, IHardwareComponent>();

        /// <summary>Hardware components which are used for current asynchron metadata recording.</summary>
        private Dictionary<string, IHardwareComponent> componentsForAsynchronMetadata = new Dictionary<string, IHardwareComponent>();

        /// <summary>List of hardware components which don't the initial on/off state asynchron metadata recording.</summary>
        private static List<string> excludedIdsForSynchronMetadata = new List<string>() { "MTBStageAxisX", "MTBStageAxisY", "MTBFocus" };

        /// <summary>Timer for async metadata recording.</summary>
        private Timer metadataRecordingTimer;

        /// <summary>Class for storing incubation sensor data to decide when to write metadata.</summary>
        [System.Diagnostics.DebuggerDisplay("Position={Position}, CurrentPosition={CurrentPosition}, IsEnabled={IsEnabled}")]
        private class IncubationSensorData
        {
            /// <summary>Current temperature value.</summary>
            public double? Position { get; set; }

            /// <summary>Normally this is the same as Position, for incubation actors with target value only.</summary>
            public double? CurrentPosition { get; set; }

            /// <summary>Chahhe whether the incubation sensors is enabled.</summary>
            public bool? IsEnabled { get; set; }
        }

        /// <summary>Cache for incubation sensor data to decide when to write metadata.</summary>
        private Dictionary<MtbIncubationSensor, IncubationSensorData> incubationSensorData;

        /// <summary>List of hardware components to be included for digital input trigger, to avoid duplicated button presses, because of three IO ports.</summary>
        private List<string> recordedDigitalInputPorts = new List<string>();

        #endregion Private Fields

        #region Construction and Destruction

        /// <summary>Constructor.</summary>
        /// <param name="context">ExperimentContext instance of the current experiment.</param>
        public MetadataHelper(ExperimentContext context) : base(context)
        {
            // Both start unset and the owning context assigns them.
            // InitializeAcquisitionBlockBeforeSetting checks both before writing; AddEventMarker
            // checks Document only.
            this.File = null;
            this.Document = null;

            // Nominal stuff
            this.condenser = HardwareManager.Instance.HardwareComponentById("MTBTLApertureStop") as MtbServo;

            // Changer hardware components
            this.objectiveChanger = HardwareManager.Instance.HardwareComponentById("MTBObjectiveChanger") as MtbChanger;
            // The `as` casts leave a field null when the component with that id is missing or is
            // of another type, so no exception is thrown here.
            this.optovarChanger = HardwareManager.Instance.HardwareComponentById("MTBOptovarChanger") as MtbChanger;
            this.reflectorChanger = HardwareManager.Instance.HardwareComponentById("MTBReflectorChanger") as MtbChanger;

            // The timer has no Elapsed handler yet. StartAsyncMetaDataRecording attaches one and
            // starts the timer only when incubation sensors were found.
            this.metadataRecordingTimer = new Timer();
            // This is the incubation polling period: one sensor check every 5 s. A marker is
            // written only when a check finds a change, so quiet sensors produce no entries.
            this.metadataRecordingTimer.Interval = 5000; // ms -> 5s
            // Keeps the timer idle until StartAsyncMetaDataRecording calls Start.
            this.metadataRecordingTimer.Stop();
        }

        #endregion Construction and Destruction

        #region Private Methods

        /// <summary>Handle ValueChanged events of all requested IO port objects to record asynchron metadata.</summary>
        /// <param name="sender">The IO port which sends the notification.</param>
        /// <param name="e">Event parameter with the detailed information of the ValaueChanged event.</param>
        private void Port_ValueChangedEvent(object sender, Zenlelio.Micro.Components.RTServer.IOPortValueChangedEventArgs e)
        {
            // Only IIOPort senders with non-null event data are handled; anything else is ignored
            // without logging.
            var port = sender as Zenlelio.Micro.Components.RTServer.IIOPort;
            if (port != null && e != null)
            {
                // NewValue is unboxed directly, so the port must report a Boolean; any other boxed
                // type throws InvalidCastException on the thread raising the event.
                bool pressed = (bool)e.NewValue;
                // A change on "Digital In 5" to true gives Name "Digital In 5", Value "High" and
                // the plot description "Digital In 5 : High".
                var eventStorage = new XStorage("DigitalInput");
                eventStorage.AddElementValue("Name", port.PortKey);
                eventStorage.AddElementValue("Value", pressed ? "High" : "Low");

                // Duration 0 marks an instant event. The timestamp is taken when the handler runs,
                // in UTC, not when the port hardware changed.
                this.AddEventMarker(MarkerInformationData.MarkerType.DigitalInput, eventStorage, 0, DateTime.UtcNow, string.Format("{0} : {1}", port.PortKey, pressed ? "High" : "Low"));
            }
        }

        /// <summary>Event handler for time-based recording of incubation sensor metadata which doesn't change very often and therefore not recorded during sychron metadata recording.</summary>
        /// <param name="sender">Source of the event. In this case it is the recordingTimer.</param>
        /// <param name="e">Time elapsed event data.</param>
        private void MetadataRecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on every timer tick at the 5 s interval, on the timer's thread rather than the
            // caller's.
            this.WriteIncubationRecordingMetadata();
        }

        /// <summary>Intitialize incubation recording.</summary>
        private void InitializeIncubationRecording()
        {
            // The cache is rebuilt on every start, so values from an earlier run cannot suppress
            // the first write of this run.
            this.incubationSensorData = new Dictionary<MtbIncubationSensor, IncubationSensorData>();

            // Only incubation sensors among the asynchronous components get a cache entry; other
            // component types are skipped.
            foreach (var hardwareComponent in this.componentsForAsynchronMetadata.Values)
            {
                var incubationSensor = hardwareComponent as MtbIncubationSensor;
                if (incubationSensor != null)
                {
                    // Each entry starts with all three cached values null, which makes the next
                    // write treat every value as changed.
                    this.incubationSensorData.Add(incubationSensor, new IncubationSensorData());
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("InitializeIncubationRecording(): Added component for incubation recording: Id = '{0}', Name = '{1}'"
                                        , hardwareComponent.ComponentId, hardwareComponent.Configuration.Name);
                    }
                }
            }

            Log.Debug("InitializeIncubationRecording(): Initially write all incubation data.");
            // Because every cache entry is still null, this call writes all sensor values at once,
            // giving the timeline a baseline at recording start.
            this.WriteIncubationRecordingMetadata();
        }

        /// <summary>Store incubation recording data.</summary>
        /// <remarks>Shouldn't be used during drift correction, because its very SLOW!!!</remarks>
        private void WriteIncubationRecordingMetadata()
        {
            Log.Debug("WriteIncubationRecordingMetadata()");

            // One timestamp is taken before the loop, so all sensors changed in this pass share
            // the time of a single marker.
            DateTime dateTime = DateTime.UtcNow;
            // Both containers are created lazily on the first changed sensor. If nothing changed
            // in this pass, no marker is written at all.
            IXStorage eventStorage = null;
            IXStorage componentsStorage = null;
            foreach (var kvp in this.incubationSensorData)
            {
                var incubationSensor = kvp.Key;
                var sensorData = kvp.Value;
                // Channels additionally carry an actual value and an enabled flag. For them the
                // position is stored as "TargetValue"; plain sensors store it as "Value".
                var incubationChannel = incubationSensor as MtbIncubationChannel;

                IXStorage componentStorage = null;
                // A value is written only when it differs from the last written value by strictly
                // more than the step width. With step 0.1 and cached 37.0, a reading of 37.05 is
                // skipped and 37.15 is written.
                double stepWidth = incubationSensor.Configuration.StepWidth;

                // Get sensor position and only write the value if it has changed significantly
                var positionParameter = incubationSensor.PositionParameter;
                var position = positionParameter.ToDoubleValue(0);
                // Null means nothing has been written yet for this sensor. The cache is updated
                // only when a value is written, so slow drift is measured against the last written
                // value.
                if (sensorData.Position == null || Math.Abs(position - sensorData.Position.Value) > stepWidth)
                {
                    componentStorage = new XStorage(incubationSensor.ComponentId);
                    // Channels label their position as the target because their measured value is
                    // stored separately below under "Value".
                    var sensorValueId = incubationChannel != null ? "TargetValue" : "Value";
                    componentStorage.AddElementValue(sensorValueId, positionParameter.ToStringValue());
                    sensorData.Position = position;
                }

                // Only channels reach this branch; plain sensors have just the position written
                // above.
                if (incubationChannel != null)
                {
                    // Get sensor position and only write the value if it has changed significantly
                    var currentPositionParameter = incubationChannel.CurrentPositionParameter;
                    var currentPosition = currentPositionParameter.ToDoubleValue(0);
                    // The same step-width threshold is applied to the measured value,
                    // independently of the target. A target change alone writes only
                    // "TargetValue".
                    if (sensorData.CurrentPosition == null || Math.Abs(currentPosition - sensorData.CurrentPosition.Value) > stepWidth)
                    {
                        // The component node is created here only if the position check did not
                        // already create it, so each sensor gets at most one node per pass.
                        if (componentStorage == null)
                        {
                            componentStorage = new XStorage(incubationSensor.ComponentId);
                        }
                        componentStorage.AddElementValue("Value", currentPositionParameter.ToStringValue());
                        sensorData.CurrentPosition = currentPosition;
                    }

                    // Get is enabled flag and only write the value if it has changed
                    var isEnabledParameter = incubationChannel.IsEnabledParameter;
                    var isEnabled = isEnabledParameter.ToBooleanValue(false);
                    // The flag is compared exactly, so any toggle is written, including one that
                    // happens while the values stay still.
                    if (sensorData.IsEnabled == null || isEnabled != sensorData.IsEnabled.Value)
                    {
                        if (componentStorage == null)
                        {
                            componentStorage = new XStorage(incubationSensor.ComponentId);
                        }
                        componentStorage.AddElementValue("IsEnabled", isEnabledParameter.ToStringValue());
                        sensorData.IsEnabled = isEnabled;
                    }
                }

                // A sensor whose values all stayed within the step width adds no node, so the
                // marker lists only the changed sensors.
                if (componentStorage != null)
                {
                    if (eventStorage == null)
                    {
                        eventStorage = new XStorage("IncubationRecording");
                        componentsStorage = eventStorage.AddElement("Components");
                    }
                    // The configured display name goes on as an attribute, so readers can identify
                    // the node without resolving the component id.
                    componentStorage.SetAttributeValue("Name", incubationSensor.Configuration.Name);
                    // All changed sensors of one pass are gathered under a single "Components"
                    // element, producing one "IncubationRecording" marker.
                    componentsStorage.SetElement(componentStorage);
                }
            }

            // Only a pass with at least one change creates a marker, avoiding a full metadata
            // rewrite in AddEventMarker every 5 s.
            if (eventStorage != null)
            {
                // Store time series event data as metadata
                this.AddEventMarker(MarkerInformationData.MarkerType.IncubationRecording, eventStorage, 0, dateTime, "Incubation Recording");
            }
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>Add a channel information node to the meta files.</summary>
        /// <param name="blockIndex">Index of the aquisition block.</param>
        /// <param name="channel">ChannelData with all settings.</param>
        /// <param name="hardwareState">Current status of the microscope.</param>
        internal void AddChannelInformation(int blockIndex, ChannelData channel, ParameterCollectionGroup hardwareState)
        {
            // Document and its metadata must be set before this is called; a null Document throws
            // NullReferenceException here.
            var documentMetadata = this.Document.Metadata;

            // The id comes from the running counter, formatted with the invariant culture: a
            // counter of 2 gives "Channel:2".
            string imageChannelId = string.Format(CultureInfo.InvariantCulture, "Channel:{0}", this.channelId);
            var imageChannelMetadata = documentMetadata.Information.Image.Dimensions.Channels.Open(imageChannelId);

            var instrumentMetadata = documentMetadata.Information.Instrument;
            // The manager fills the channel node and the instrument node from the channel settings
            // and the current hardware state.
            MetadataManager.Instance.FillChannelMetadata(this.Context, imageChannelMetadata, instrumentMetadata, channel, hardwareState);

            // IndexOf is zero-based, and the track id below adds one: the third track has index 2
            // and becomes "Track:3". A track missing from its multi-track gives -1 and therefore
            // "Track:0".
            int trackId = channel.Track.MultiTrack.Tracks.IndexOf(channel.Track);

            string imageTrackId = string.Format("Track:{0}", trackId + 1); // Z.B.->4 
            var imageTrackMetadata = documentMetadata.Information.Image.Dimensions.Tracks.Open(imageTrackId);
            // The Contains check keeps ChannelRefs free of duplicates if the same channel id is
            // added to a track again.
            if (imageTrackMetadata.ChannelRefs.Contains(imageChannelId) == false)
            {
                imageTrackMetadata.ChannelRefs.Add(imageChannelId);
            }

            // Each call overwrites the image-level bit count and pixel type, so the channel added
            // last decides both values.
            documentMetadata.Information.Image.ComponentBitCount = imageChannelMetadata.ComponentBitCount;
            documentMetadata.Information.Image.PixelType = imageChannelMetadata.PixelType;

            // Global metadata is filled only while the counter is 0. InitializeChannelMetadata
            // starts the counter at the existing channel count, so later blocks reach this branch
            // only if the document had no channels.
            if (channelId == 0)
            {
                // Set global image information for the first channel parameters only.
                MetadataManager.Instance.FillGlobalMetadata(this.Context, instrumentMetadata, documentMetadata, channel, hardwareState);
            }
            else
            {
                // All channels after the first only try to fill phase angles; the global image
                // information is left as the first channel set it.
                MetadataManager.Instance.TryToFillPhaseAngles(this.Context, documentMetadata.Information, hardwareState);
            }

            // Incrementing after use keeps channel ids unique and consecutive across calls.
            ++channelId;
        }

        /// <summary>Add a event marker in the meta file.</summary>
        /// <param name="eventMarkerType">Type of the event marker.</param>
        /// <param name="eventStorage">Event specific content only.</param>
        /// <param name="duration">Duration of the event in seconds.</param>
        /// <param name="dateTime">DateTime of the event.</param>
        /// <param name="description">Description of the event, format might depend on the event type.</param>
        internal void AddEventMarker(MarkerInformationData.MarkerType eventMarkerType, IXStorage eventStorage, double duration, DateTime dateTime, string description = null)
        {
            // Callers without a name or color get an empty name and white in the response sent to
            // the live acquisition.
            AddEventMarker(eventMarkerType, eventStorage, duration, dateTime, description, string.Empty, Colors.White);
        }

        /// <summary>Add a event marker in the meta file.</summary>
        /// <param name="eventMarkerType">Type of the event marker.</param>
        /// <param name="eventStorage">Event specific content only.</param>
        /// <param name="duration">Duration of the event in seconds.</param>
        /// <param name="dateTime">DateTime of the event.</param>
        /// <param name="description">Description of the event, format might depend on the event type.</param>
        /// <param name="name">Name of the event marker.</param>
        /// <param name="color">Color of the event marker.</param>
        internal void AddEventMarker(MarkerInformationData.MarkerType eventMarkerType, IXStorage eventStorage, double duration, DateTime dateTime, string description, string name, Color color)
        {
            // MarkerEvents stays null until InitializeExperiment runs. Markers before that are
            // dropped completely, including the response and the timeline entry.
            lock (this.timelineTracks)
            if (this.MarkerEvents != null) // Experiment recording started ?
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("AddEventMarker()");
                }

                // Every case below assigns a track name or throws, so the name is never empty once
                // the switch has completed.
                string trackName = string.Empty; // Name of the TimelineTrack, or empty to skip the event marker storage

                //
                // Optionally add an event for experiment 'live time' plot.
                //
                switch (eventMarkerType)
                {
                    // Bleaching adds two plot points, both in seconds since the experiment start.
                    // An event 120 s after start with duration 15 gives a start point at 120 and
                    // an end point at 135.
                    case MarkerInformationData.MarkerType.Bleaching:
                        trackName = "Bleaching Track";

                        // For experiment 'live time' plot
                        double d1 = dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds;
                        this.MarkerEvents.Add(new Tuple<int, double, string>(2, d1, "Start bleaching"));

                        double d2 = dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds + duration;
                        this.MarkerEvents.Add(new Tuple<int, double, string>(3, d2, "End bleaching"));
                        break;

                    case MarkerInformationData.MarkerType.IncubationRecording:
                        trackName = "IncubationRecording Track";
                        break;

                    case MarkerInformationData.MarkerType.LinkamRecording:
                        trackName = "LinkamRecording Track";
                        break;

                    // A null description becomes an empty string so the plot entry always carries
                    // a label.
                    case MarkerInformationData.MarkerType.UserMarker:
                        trackName = "UserMarker Track";

                        // For experiment 'live time' plot
                        this.MarkerEvents.Add(new Tuple<int, double, string>(0, dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds, description ?? string.Empty));
                        break;

                    case MarkerInformationData.MarkerType.UserSetting:
                        trackName = "UserSetting Track";

                        // For experiment 'live time' plot
                        this.MarkerEvents.Add(new Tuple<int, double, string>(0, dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds, description ?? string.Empty));
                        break;

                    // Focus actions, set-interval and jump-to-block markers go only to the
                    // timeline and the response, never to the live plot list.
                    case MarkerInformationData.MarkerType.FocusActions:
                        trackName = "FocusActions Track";
                        break;

                    case MarkerInformationData.MarkerType.ExecutionInformation:
                        trackName = "ExecutionInformation Track";

                        // For experiment 'live time' plot
                        this.MarkerEvents.Add(new Tuple<int, double, string>(0, dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds, description ?? string.Empty));
                        break;

                    // Digital input uses its own first tuple value (4), separate from the one
                    // shared by user and execution markers (0).
                    case MarkerInformationData.MarkerType.DigitalInput:
                        trackName = "DigitalInput Track";

                        // For experiment 'live time' plot
                        this.MarkerEvents.Add(new Tuple<int, double, string>(4, dateTime.Subtract(this.Context.ExperimentStart).TotalSeconds, description ?? string.Empty));
                        break;

                    case MarkerInformationData.MarkerType.SetInterval:
                        trackName = "SetInterval Track";
                        break;

                    case MarkerInformationData.MarkerType.JumpToBlock:
                        trackName = "JumpToBlock Track";
                        break;

                    // A marker type with no case here throws NotImplementedException to the
                    // caller; from the port handler or the timer, that means the event thread.
                    default:
                        throw new NotImplementedException();
                }

                // 
                // Write a Experiment execution information for each event marker
                // which is used by the LiveAcquisition to update the TimelapsPlot
                //
                var markerData = new MarkerInformationData(eventMarkerType, description, dateTime, name, color);
                // The response is sent before the document check, so the live acquisition receives
                // markers even when none can be stored.
                ServiceManager.Instance.TakeResponseAsync(new ResponseTask(this.Context.ExperimentRequest, "MarkerInformation", markerData));

                // 
                // Start writing the meta-data into the storage
                // 
                if (this.Document == null || this.Document.Metadata == null)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("AddEventMarker(): Can't write event to track '{0}', b/c document is not available.", trackName);
                    }
                    // Without a document the marker ends after the plot list and the response;
                    // nothing is stored and nothing is written to the file.
                    return;
                }

                // Create base node
                if (this.timelineTracksStorage == null)
                {
                    // The TimelineTracks element is created once, on the first stored marker, and
                    // reused by all later markers of this helper.
                    this.timelineTracksStorage = this.Document.Metadata.Information.Storage.AddElement("TimelineTracks");
                }

                // Create/Get the track structure
                if (timelineTracks.ContainsKey(trackName) == false)
                {
                    // A new track gets id "Track:n", with n equal to the number of known tracks
                    // plus one. Ids therefore follow the order in which tracks are first used, not
                    // the order of the switch.
                    var trackStorage = this.timelineTracksStorage.AddElement("TimelineTrack");
                    trackStorage.SetAttributeValue("Id", string.Format("Track:{0}", this.timelineTracks.Count + 1));
                    trackStorage.SetAttributeValue("Name", trackName);
                    // The pair holds the next element id, starting at 1, and the TimelineElements
                    // container that events of this track go into.
                    this.timelineTracks[trackName] = new Pair<int, IXStorage>(1, trackStorage.AddElement("TimelineElements"));
                }

                // Write the actual TimelineEvent
                var eventTimelineStorage = this.timelineTracks[trackName].Second.AddElement("TimelineElement");
                // The post-increment stores the current id and advances the counter: the first
                // event gets id 1 and leaves 2 for the next.
                eventTimelineStorage.SetAttributeValue("Id", this.timelineTracks[trackName].First++);
                eventTimelineStorage.AddElementValue("Time", dateTime);
                // Duration is written with two decimals in the invariant culture: 2.5 becomes
                // "2.50".
                eventTimelineStorage.AddElementValue("Duration", string.Format(CultureInfo.InvariantCulture, "{0:F2}", duration));

                //
                // Write information for correct preview images etc...
                //
                var markerBounds = new SubsetBounds();

                // TimeSeries
                if (this.Context.ExperimentState.TimeSeriesCurrent > 0)
                {
                    // For each dimension, a counter of 0 leaves the bounds unset. A positive
                    // counter n gives start n-1 and size 1, so TimeSeriesCurrent 5 yields StartT
                    // 4.
                    markerBounds.StartT = this.Context.ExperimentState.TimeSeriesCurrent - 1;
                    markerBounds.SizeT = 1;
                }

                // ZStacks
                if (this.Context.ExperimentState.ZStackCurrent > 0)
                {
                    markerBounds.StartZ = this.Context.ExperimentState.ZStackCurrent - 1;
                    markerBounds.SizeZ = 1;
                }

                // Tiles
                if (this.Context.ExperimentState.TilesCurrent > 0)
                {
                    markerBounds.StartM = this.Context.ExperimentState.TilesCurrent - 1;
                    markerBounds.SizeM = 1;
                }

                // Scenes
                if (this.Context.ExperimentState.ScenesCurrent > 0)
                {
                    markerBounds.StartS = this.Context.ExperimentState.ScenesCurrent - 1;
                    markerBounds.SizeS = 1;
                }

                // ScenesBlocks
                if (this.Context.ExperimentState.AcquisitionBlockCurrent > 0)
                {
                    markerBounds.StartB = this.Context.ExperimentState.AcquisitionBlockCurrent - 1;
                    markerBounds.SizeB = 1;
                }

                // The bounds tie the marker to the current time point, slice, tile, scene and
                // block, so a viewer can find the matching image.
                markerBounds.SaveToXml(eventTimelineStorage.AddElement("Bounds"));

                // Caller-specific content is nested under "EventInformation", separate from the
                // common time, duration and bounds.
                eventTimelineStorage.AddElement("EventInformation").SetElement(eventStorage);

                // The whole metadata tree is rewritten on every stored marker, which makes this
                // call slow.
                try
                {
                    // File is used without a null check; only Document was checked above.
                    this.File.WriteMetadata(this.Document.Metadata);
                }
                catch (Exception ex)
                {
                    // Write failures are logged and swallowed, so the marker stays in the
                    // in-memory tree and the caller continues.
                    ServiceManager.Instance.LogException(ex);
                }

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("AddEventMarker(): TimelineEvent for track '{0}':\n{1}", trackName, eventTimelineStorage.Xml);
                }
            }
        }

        /// <summary>Intitialize metadata for the full experiment.</summary>
        public void InitializeExperiment()
        {
            Log.Debug("InitializeExperiment()");
            // A fresh list is created, which discards earlier plot markers and enables
            // AddEventMarker from this point on.
            this.MarkerEvents = new List<Tuple<int, double, string>>();

            // Document must already be set; the acquisition time is taken from the context's
            // experiment start.
            this.Document.Metadata.Information.Image.AcquisitionDateAndTime = this.Context.ExperimentStart;
        }

        /// <summary>Intitialize channel counter for the channels within an aquisition block.</summary>
        public void InitializeChannelMetadata()
        {
            Log.Debug("InitializeChannelMetadata()");

            // The counter continues from the channels already in the document: with two existing
            // channels, the next one becomes "Channel:2".
            this.channelId = this.Document.Metadata.Information.Image.Dimensions.Channels.Count;

            // Add channels to document -> this information we need during acquisition of images already.
            var controller = this.Context.Controller as LiMiExperimentController;
            if (controller != null)
            {
                // Simulating the block with AddChannelInformation as callback creates the channel
                // and track nodes before the first image arrives. If the controller is of another
                // type, no channels are added.
                controller.SimulateAcquisitionBlock(this.Context.ExperimentBlock as AcquisitionBlockData, null, this.AddChannelInformation, null);
            }
        }

        /// <summary>Write some acquisition block related meta information at the beginning of the block (if necessary).</summary>
        /// <param name="acquisitionBlock">Acquisition block currently executed.</param>
        internal void InitializeAcquisitionBlockBeforeSetting(AcquisitionBlockData acquisitionBlock)
        {
            // Both are required, because the method updates Document and then writes it to File.
            // If either is missing, nothing happens.
            if(this.File != null  && this.Document != null)
            {
                // The channels that InitializeChannelMetadata added to the dimensions.
                this.Document.Metadata.Information.Image.SizeC = this.Document.Metadata.Information.Image.Dimensions.Channels.Count;
                if (acquisitionBlock.ZStackData().IsActivated)
                {
                    this.Document.Metadata.Information.Image.SizeZ = acquisitionBlock.ZStackData().SliceCount;
                }
                // For a time series that runs as long as possible, SizeT is left unchanged because
                // there is no fixed cycle count.
                if (acquisitionBlock.TimeSeriesData().IsActivated && !acquisitionBlock.TimeSeriesData().IsLongAsPossible)
                {
                    this.Document.Metadata.Information.Image.SizeT = acquisitionBlock.TimeSeriesData().Cycles;
                }

                // Update the scene count only if the scene information is available AND
                // the scene/region block is activated. This way we prevent that an incorrect
                // number of scenes is written into the meta-data.
                if ((acquisitionBlock.RegionsData() != null) && (acquisitionBlock.RegionsData().IsActivated))
                {
                    var imageInfo = this.Document.Metadata.Information.Image;
                    if ((imageInfo.HasDimensions) && (imageInfo.Dimensions.HasS))
                    {
                        var scenes = imageInfo.Dimensions.S;
                        if ((scenes.HasScenes) && (scenes.Scenes.Count > 0))
                        {
                            // SizeS changes only when at least one scene exists, so an empty scene
                            // list never sets the count to zero.
                            imageInfo.SizeS = scenes.Scenes.Count;
                        }
                    }
                }

                // The file is written and flushed before the notification, so listeners see the
                // updated sizes in the file.
                this.File.WriteMetadata(this.Document.Metadata);
                this.File.Flush();

                // Shared image information is told that the structure changed after the new sizes
                // are stored.
                this.Context.StorageHelper.SharedImageInformation.NotifyImageStructureChanged();
            }
        }

        /// <summary>Start timer based metadata recording.</summary>
        internal void StartAsyncMetaDataRecording()
        {
            // The hardware lock is held for the whole scan, so the component collection stays
            // consistent while it is enumerated.
            lock (HardwareManager.Instance.Lock)
            {
                foreach (IHardwareComponent hardwareComponent in HardwareManager.Instance.HardwareComponents)
                {
                    // Every component stores its current parameters as a reference, whether or not
                    // it is excluded below.
                    hardwareComponent.StoreCurrentParametersAsReferenceParameters();

                    // Find hardware components for excluding for current synchron metadata
                    if (hardwareComponent is ICameraComponent ||
                        hardwareComponent.IsVisibleToClient == false ||
                        MetadataHelper.excludedIdsForSynchronMetadata.Contains(hardwareComponent.ComponentId))
                    {
                        // Entries are keyed by component id, so repeated starts overwrite rather
                        // than duplicate them. Nothing removes entries here.
                        this.excludedComponentsForSynchronMetadata[hardwareComponent.ComponentId] = hardwareComponent;
                    }

                    // Find hardware components for asynchron metadata
                    if (hardwareComponent is MtbIncubationSensor)
                    {
                        // Every incubation sensor is marked for timer-based recording, whether or
                        // not it was excluded above.
                        this.componentsForAsynchronMetadata[hardwareComponent.ComponentId] = hardwareComponent;
                    }
                }
            }

            // The cache is cleared first. If no sensors were found, it stays null and the timer is
            // not started.
            this.incubationSensorData = null;
            if (this.componentsForAsynchronMetadata.Count > 0)
            {
                this.InitializeIncubationRecording();
                // A handler is added on each start and StopAsyncMetaDataRecording removes one, so
                // each start needs a matching stop to avoid double ticks.
                this.metadataRecordingTimer.Elapsed += new ElapsedEventHandler(this.MetadataRecordingTimer_Elapsed);
                this.metadataRecordingTimer.Start();
            }
        }

        /// <summary>Stop timer based metadata recording.</summary>
        internal void StopAsyncMetaDataRecording()
        {
            // Removing a newly built delegate detaches the attached one, because delegate equality
            // compares the target instance and the method.
            this.metadataRecordingTimer.Elapsed -= new ElapsedEventHandler(this.MetadataRecordingTimer_Elapsed);
            this.metadataRecordingTimer.Stop();
            // The cache is dropped after stopping, and the next start rebuilds it.
            this.incubationSensorData = null;
        }

        /// <summary>Start metadata recording for specific hardware events.</summary>
        internal void StartSyncMetaDataRecording()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("StartSyncMetaDataRecording()");
            }

            var portManager = IOPortManager.Instance;
            if (portManager == null)
            {
                Log.Warn("StartSyncMetaDataRecording(): Can't find an IOPortManager and therefore can't log digital input trigger.");
                return;
            }

            // Recording is skipped with no ports or a simulated IO card, so no handlers are
            // attached in those cases.
            if (IOPortManager.Instance.AvailablePorts.Count <= 0 || ServiceManager.Instance.InitializationData.IsIOCardSimulated)
            {
                Log.Debug("StartSyncMetaDataRecording(): There are no ports available or the IOCard is simulated.");
                return;
            }

            // The list is cleared first, so repeated starts do not add the same port keys twice.
            this.recordedDigitalInputPorts.Clear();
            this.recordedDigitalInputPorts.Add("Digital In 5");
            this.recordedDigitalInputPorts.Add("Digital In 6");
            this.recordedDigitalInputPorts.Add("Digital In 7");
            this.recordedDigitalInputPorts.Add("Digital In 8");

            try
            {
                foreach (IIOPort port in portManager.AvailablePorts)
                {
                    // Only ports whose key matches one of the four names are touched; all other
                    // ports keep their settings.
                    if (this.recordedDigitalInputPorts.Contains(port.PortKey))
                    {
                        port.SetValueChangedLockState(false);
                        // Removing the handler before adding it keeps exactly one subscription per
                        // port, even if start runs twice without a stop.
                        port.ValueChangedEvent -= this.Port_ValueChangedEvent;
                        port.ValueChangedEvent += this.Port_ValueChangedEvent;
                        // Polling is switched on last, after the handler is in place, so the first
                        // reported change is not missed.
                        port.PollingFrequency = PollingFrequency.Slow;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception on one port ends the loop, leaving the remaining ports
                // unconfigured; it is only logged.
                Log.WarnFormat("StartSyncMetaDataRecording(): Exception: {0}", exception);
            }
        }

        /// <summary>Stop metadata recording for specific hardware events.</summary>
        internal void StopSyncMetaDataRecording()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("StopSyncMetaDataRecording()");
            }

            var portManager = IOPortManager.Instance;
            if (portManager == null)
            {
                Log.Warn("StopSyncMetaDataRecording(): Can't find an IOPortManager and therefore can't log digital input trigger.");
                return;
            }

            if (IOPortManager.Instance.AvailablePorts.Count <= 0 || ServiceManager.Instance.InitializationData.IsIOCardSimulated)
            {
                Log.Debug("StopSyncMetaDataRecording(): There are no ports available or the IOCard is simulated.");
                return;
            }

            try
            {
                foreach (IIOPort port in portManager.AvailablePorts)
                {
                    // Ports are matched against the list filled by the last start. If start
                    // returned early, the list may be empty or still hold earlier keys.
                    if (recordedDigitalInputPorts.Contains(port.PortKey))
                    {
                        // Shutdown runs in reverse order of start: polling stops, the lock is set
                        // and then the handler is removed.
                        port.PollingFrequency = PollingFrequency.Off;
                        port.SetValueChangedLockState(true);
                        port.ValueChangedEvent -= this.Port_ValueChangedEvent;
                    }
                }
            }
            catch (Exception exception)
            {
                // As in start, an exception ends the loop and the remaining ports keep polling; it
                // is only logged.
                Log.WarnFormat("StopSyncMetaDataRecording(): Exception: {0}", exception);
            }
        }

        #endregion Internal Methods

        #region Properties

        /// <summary>The file reference by the experiment context.</summary>
        public IZisRawFileSet File { get; set; }

        /// <summary>The document reference by the experiment context.</summary>
        public ImageDocument Document { get; set; }

        /// <summary>Information about marker events.</summary>
        public List<Tuple<int, double, string>> MarkerEvents { get; private set; }

        #endregion Properties

        #region Dispose

        /// <summary>Dispose resources and/or unregisters any event listeners from the ExperimentContextEntry.</summary>
        /// <param name="disposing">Determines whether the Dispose() method is called.</param>
        protected override void Dispose(bool disposing)
        {
            // The Disposed flag makes repeated Dispose calls do nothing.
            if (!this.Disposed)
            {
                if (disposing)
                {
                    if (this.metadataRecordingTimer != null)
                    {
                        // The timer is released only on explicit disposal. Setting the field to
                        // null means later start or stop calls would throw NullReferenceException.
                        this.metadataRecordingTimer.Dispose();
                        this.metadataRecordingTimer = null;
                    }
                }

                this.Disposed = true;
            }
        }

        #endregion Dispose

        #region Logging

        /// <summary>Logger for this class.</summary>
        // ReSharper disable once InconsistentNaming
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MetadataHelper));

        #endregion Logging
    }
}
