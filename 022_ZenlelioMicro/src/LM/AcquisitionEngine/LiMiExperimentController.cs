/*
 * Drives light-microscope acquisition experiments. The base controller calls the ...Core hooks in
 * order, from start checks through before-settings and block execution to after-settings. On start
 * and on update, the experiment is simulated twice over a merged hardware state: each
 * interaction-affected component first validates, then adds settings, markers and errors to tracks
 * and channels. Optimization and protocol validation may then rewrite settings and run modes.
 * Positions, precise flags, camera parameters and stitcher reference planes saved in early hooks
 * are restored in later ones, and runtime requests become event markers in the image metadata
 * through the context's MetadataHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

using Zenlelio.Micro.Hardware;

using ACQ = Zenlelio.Micro.Acquisition;
using AF = Zenlelio.Micro.AcquisitionEngine;
using COMP = Zenlelio.Micro.Components;
using D = Zenlelio.Micro.Devices;
using DIA = Zenlelio.Micro.Diagnostics;
using FEED = Zenlelio.Micro.AcquisitionFeedback;
using O = Zenlelio.Micro;
using P = Zenlelio.Micro.Acquisition.Processing;

/// <summary>
/// Contains the experiment processor for the Acquisition Engine.
/// </summary>
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using LowLevelProtocol;

    /// <summary>
    /// Represents the actual experiment controller used by the Acquisition Engine to control the acquisition.
    /// </summary>
    [O.Reflection.PlugIn(typeof(AF.IExperimentController))]
    public sealed class LiMiExperimentController : AF.ExperimentController
    {
        /// <summary>
        /// Logger instance for this class.
        /// </summary>
        private static readonly DIA.ILog2 Log = DIA.Log4NetWrapper.GetLogger(typeof(LiMiExperimentController));

        /// <summary>
        /// Logger instance for this class.
        /// </summary>
        private static readonly DIA.ILog2 UserLog = Hardware.ServiceLog4NetWrapper.GetLogger(typeof(LiMiExperimentController));

        /// <summary>
        /// The microscope manager whose light and contrast managers are frozen during an experiment.
        /// </summary>
        private COMP.Mtb.MtbMicroscopeManager microscopeManager;

        /// <summary>
        /// The focus drive.
        /// </summary>
        private COMP.Mtb.MtbFocus focus;

        /// <summary>
        /// The stage x axis.
        /// </summary>
        private COMP.Mtb.MtbAxis xaxis;

        /// <summary>
        /// The stage y axis.
        /// </summary>
        private COMP.Mtb.MtbAxis yaxis;

        /// <summary>
        /// The x position before the experiment.
        /// </summary>
        private double initialXAxis;

        /// <summary>
        /// The y position before the experiment.
        /// </summary>
        private double initialYAxis;

        /// <summary>
        /// The z position before the experiment.
        /// </summary>
        private double initialZAxis;

        /// <summary>
        /// The precise flag of the x axis before the experiment.
        /// </summary>
        private bool initialXAxisPreciseMode;

        /// <summary>
        /// The precise flag of the y axis before the experiment.
        /// </summary>
        private bool initialYAxisPreciseMode;

        /// <summary>
        /// The precise flag of the focus before the experiment.
        /// </summary>
        private bool initialZAxisPreciseMode;

        /// <summary>
        /// The camera parameters to restore after the experiment.
        /// </summary>
        private ParameterCollectionGroup originalCameraParameters;

        /// <summary>
        /// Controls the physical acquisition progress
        /// </summary>
        private readonly LowLevelProtocolDispatcher lowLevelDispatcher = new LowLevelProtocolDispatcher();

        /// <summary>
        /// Used to detect if any single command within a track fails.
        /// </summary>
        private readonly Dictionary<TrackData, List<Tuple<Hardware.IHardwareComponent, string>>> trackMarkers = new Dictionary<TrackData, List<Tuple<Hardware.IHardwareComponent, string>>>();

        /// <summary>
        /// Used to detect if any single command within a channel fails.
        /// </summary>
        private readonly Dictionary<ChannelData, List<Tuple<Hardware.IHardwareComponent, string>>> channelMarkers = new Dictionary<ChannelData, List<Tuple<Hardware.IHardwareComponent, string>>>();

        /// <summary>
        /// Collects the error descriptions reported by the hardware interactions.
        /// </summary>
        private readonly List<string> errorDescriptions = new List<string>();

        /// <summary>
        /// Needed to restore original tile reference planes on stitcher filters.
        /// </summary>
        private Dictionary<P.CompositeDispatchFilterStitching2, int> originalStitcherChannelReferencePlanes = new Dictionary<P.CompositeDispatchFilterStitching2, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LiMiExperimentController"/> class.
        /// </summary>
        /// <param name="name">The name of the experiment controller.</param>
        public LiMiExperimentController(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets the low level protocol dispatcher used for communication with the arm instance.
        /// </summary>
        internal LowLevelProtocolDispatcher LowLevelProtocolDispatcher
        {
            // Returns the one dispatcher created with the controller. InitializeCore,
            // InitializeHardwareCore and UninitializeCore drive its lifecycle, StartExperimentCore
            // and ValidateAndAdaptExperiment reset it, and ValidateAndAdaptAcquisitionBlock reads
            // its ValidationInformation after a protocol run.
            get { return this.lowLevelDispatcher; }
        }

        /// <summary>
        /// Gets all activated components by id and their used parameters by name.
        /// </summary>
        internal Dictionary<string, System.Collections.Generic.HashSet<string>> UsedComponentsByActiveExperiment
        {
            // Null until CollectUsedComponentsAndParameters runs at the end of a non-simulated
            // StartExperimentCore. After that it maps each component id string to the parameter
            // names the experiment sets, and the MarkerSetting branch of PerformRequestCore reads
            // it to drop user settings for those components.
            get; private set;
        }

        /// <summary>
        /// Simulates to execute a given acquisition block.
        /// </summary>
        /// <param name="acquisitionBlock">The acquisition block to simulate.</param>
        /// <param name="beforeTrackCallback">Callback when a track is ready to be executed.</param>
        /// <param name="cameraAcquisitionCallback">Callback when a data grab ist about to be executed.</param>
        /// <param name="afterTrackCallback">Callback when a track has been acquired.</param>
        internal void SimulateAcquisitionBlock(
                AF.AcquisitionBlockData acquisitionBlock,
                SimulationBeforeTrackDelegate beforeTrackCallback,
                SimulationCameraAcquisitionDelegate cameraAcquisitionCallback,
                SimulationAfterTrackDelegate afterTrackCallback)
        {
            // Walks one acquisition block the way SimulateExperiment walks each block, but always
            // reports block index 0 to the callbacks and stops after the last activated track's
            // after settings. No hardware is moved; only a parameter snapshot changes as settings
            // are merged into it.
            Log.Debug("SimulateAcquisitionBlock()");
            // A null block ends the call before the snapshot is taken, and no callback runs.
            if (acquisitionBlock == null)
            {
                return;
            }

            // A snapshot of current parameters, limited to camera components, the two stage axes
            // and the focus. Each Merge below folds the next settings into this copy, so every
            // callback sees the accumulated settings of all steps before it.
            var hardwareState = Hardware.HardwareManager.Instance.GetFullParameterCollectionGroup(component => (component as Hardware.ICameraComponent) != null || component.ComponentId == D.ComponentIds.StageAxisX.Id || component.ComponentId == D.ComponentIds.StageAxisY.Id || component.ComponentId == D.ComponentIds.Focus.Id);

            // Merge the initial before... settings of the experiment block into the hardware state.
            hardwareState.Merge(acquisitionBlock.BeforeSetting);
            // Time-series before settings only count when the time series dimension is activated;
            // otherwise they stay out of the simulated state.
            if (acquisitionBlock.TimeSeriesData().IsActivated)
            {
                hardwareState.Merge(acquisitionBlock.TimeSeriesData().BeforeSetting);
            }

            // Tracks are visited in list order, which is the order in which the accumulated state
            // builds up. Deactivated tracks contribute neither settings nor callbacks.
            foreach (TrackData track in acquisitionBlock.MultiTrackData().Tracks)
            {
                if (!track.IsActivated)
                {
                    continue;
                }

                // Merge activated track befores.
                hardwareState.Merge(track.BeforeSetting);

                // The before callback runs after the track's before settings have been merged and
                // receives track.BeforeSetting as its last argument; the action callbacks merge
                // their results into that argument.
                if (beforeTrackCallback != null)
                {
                    beforeTrackCallback(0, track, hardwareState, track.BeforeSetting);
                }

                foreach (ChannelData channel in track.Channels)
                {
                    // A channel is skipped when it is deactivated or when no camera callback was
                    // given, so a null callback turns the inner loop into a no-op.
                    if (!channel.IsActivated || cameraAcquisitionCallback == null)
                    {
                        continue;
                    }

                    // The channel callback gets the state after the track's before settings but
                    // before its after settings, which is the state the camera would grab under.
                    cameraAcquisitionCallback(0, channel, hardwareState);
                }

                // Merge activated track afters.
                hardwareState.Merge(track.AfterSetting);

                // The after callback runs after this track's after settings are merged, the mirror
                // image of the before step.
                if (afterTrackCallback != null)
                {
                    afterTrackCallback(0, track, hardwareState, track.AfterSetting);
                }
            }
        }

        /// <summary>
        /// Gets the track markers or null if no markers are available.
        /// </summary>
        /// <param name="track">The track to retrieve markers of.</param>
        /// <returns>The track markers.</returns>
        internal List<Tuple<Hardware.IHardwareComponent, string>> GetTrackMarkers(TrackData track)
        {
            // Returns the list built by ActionBeforeTrackDelegate and ActionAfterTrackDelegate.
            // The dictionary is cleared at the start of every MergeInteractionsIntoExperiment, so
            // the markers describe only the most recent merge.
            if (this.trackMarkers.ContainsKey(track))
            {
                return this.trackMarkers[track];
            }

            // Null rather than an empty list when no interaction behavior reported a protocol
            // marker for this track; callers must test for null.
            return null;
        }

        /// <summary>
        /// Gets the channel markers or null if no markers are available.
        /// </summary>
        /// <param name="channel">The channel to retrieve markers of.</param>
        /// <returns>The channel markers.</returns>
        internal List<Tuple<Hardware.IHardwareComponent, string>> GetChannelMarkers(ChannelData channel)
        {
            // Same lookup as GetTrackMarkers, but for the per-channel markers that
            // ActionCameraAcquisitionDelegate records from data-grab actions.
            if (this.channelMarkers.ContainsKey(channel))
            {
                return this.channelMarkers[channel];
            }

            // Null when no data-grab action of this channel's imaging device carried the
            // ProtocolMarker flag.
            return null;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.Initialize"/>.
        /// </summary>
        protected override void InitializeCore()
        {
            Log.Debug("InitializeCore()");

            // Only the dispatcher's general part is set up here; its hardware part follows
            // separately in InitializeHardwareCore.
            this.LowLevelProtocolDispatcher.Initialize();

            // Initialize observation for feedback during acquisition progress
            FEED.ExperimentFeedbackManager.Instance.InitializeEngineEnvironment();
            P.BaseUtils.LoadIppInBackground(); // In background b/c async initializing ipp is faster than synchronous initialize.
            Log.Debug("InitializeCore(): DONE");
        }

        /// <summary>
        /// Initializes the hardware when IInit is called.
        /// </summary>
        protected override void InitializeHardwareCore()
        {
            Log.Debug("InitializeHardwareCore()");

            // Runs after InitializeCore. The MetadataManager is initialized before its
            // FillImageAcquisitionData method is handed to the cameras below.
            this.LowLevelProtocolDispatcher.InitializeHardware();

            MetadataManager.Instance.Initialize();

            // Assign the MetadataManager method as delegate, when the camera has been aquired.
            foreach (Hardware.IHardwareComponent hardwareComponent in Hardware.HardwareManager.Instance.HardwareComponents)
            {
                // Every component that implements ICameraComponent gets the same MetadataManager
                // method as its after-snap callback; other components are left unchanged.
                Hardware.ICameraComponent camera = hardwareComponent as Hardware.ICameraComponent;
                if (camera != null)
                {
                    camera.FillImageAcquisitionDataAfterSnap = MetadataManager.Instance.FillImageAcquisitionData;
                }
            }
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.Uninitialize"/>.
        /// </summary>
        protected override void UninitializeCore()
        {
            Log.Debug("UninitializeCore()");

            // Tears down the dispatcher first and then the MetadataManager, the same order in
            // which the two initialize hooks brought them up.
            this.LowLevelProtocolDispatcher.Uninitialize();
            MetadataManager.Instance.Uninitialize();

            Log.Debug("UninitializeCore(): DONE");
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.IsStartPossible(ExperimentContext, Hardware.ExperimentRequest)"/>.
        /// </summary>
        protected override bool IsStartPossibleCore(AF.ExperimentContext context, Hardware.ExperimentRequest request)
        {
            // Decides whether a new request may start while another experiment runs. Only one case
            // allows running at the same time: the running experiment is a camera live. A snap may
            // then always start, and another live may start when its imaging devices overlap none
            // of the running live's devices.
            var nextExperiment = request.Command.GetExperiment<AF.HardwareExperimentData>();
            var currentExperiment = context.ExperimentRequest.Command.GetExperiment<AF.HardwareExperimentData>();

            // While nothing runs, the checks are skipped and the final return allows the start.
            if (this.IsExperimentRunning)
            {
                var runningExperiment = IsCameraLiveExperiment(currentExperiment);
                // If a camera live is running, snap is possible. If live is running, other live is possible if it doesn't use the components of the running live experiment.
                if (runningExperiment.Item1) // live running
                {
                    var snap = IsCameraSnapExperiment(nextExperiment);
                    if (snap.Item1) // snap wanted to start
                    {
                        return true;
                    }

                    var live = IsCameraLiveExperiment(nextExperiment);
                    // Example: the running live uses devices {CamA}. A new live on {CamB} gives an
                    // empty intersection and is allowed, while one on {CamA, CamB} is refused.
                    // When the new experiment is not a live, live.Item2 is null, but the && stops
                    // before Intersect is reached.
                    if (live.Item1 && !runningExperiment.Item2.Intersect(live.Item2).ToList().Any()) // live wanted to start and intersection of used componentIds is empty.
                    {
                        return true;
                    }
                }
            }

            // Reached when nothing runs (start allowed), or when the running experiment is not a
            // live or the new one cannot join it (start refused).
            return !this.IsExperimentRunning;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.StartExperiment(Hardware.ExperimentRequest)"/>.
        /// </summary>
        protected override bool StartExperimentCore(Hardware.ExperimentRequest experimentRequest)
        {
            Log.Debug("StartExperimentCore()");

            // The request must carry an ExperimentCommand, and every later step in this method
            // works on the experiment object taken from it.
            var experiment = experimentRequest.GetData<D.ExperimentCommand>().GetExperiment<AF.HardwareExperimentData>();

            // Adjust for old/converted experiments that don't have the context entry yet.
            foreach (var block in experiment.ExperimentBlocks.OfType<AF.AcquisitionBlockData>())
            {
                // Acquisition blocks without a HighLevelProtocolDescription in their context get
                // one built from that context, so every acquisition block has this entry before
                // interactions are merged.
                if (block.Context.Get<HighLevelProtocolDescription>() == null)
                {
                    block.Context.Add(new HighLevelProtocolDescription(block.Context));
                }
            }

            // The merge runs in every run mode, Simulate included. A false result means the user
            // declined to go on after missing calibration data was reported, and the start is
            // refused.
            if (this.MergeInteractionsIntoExperiment(experiment))
            {
                Hardware.ServiceManager.Instance.LogTiming("ExperimentController.StartExperimentCore() After MergeInteractionsIntoExperiment()");

                // In simulate LP mode, LP must not be optimized or switched to LLP.
                if (experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Simulate))
                {
                    // Simulate mode returns right after the merge, with no optimization, no
                    // dispatcher reset, no validation and no collection of used components, so
                    // UsedComponentsByActiveExperiment keeps its earlier value.
                    return true;
                }

                // Optimize the experiment only if explicitly wanted.
                if (experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Optimize))
                {
                    // Optimization runs before the dispatcher reset and before validation, so
                    // validation works on the factored-out settings and on any SpeedUpExperiment
                    // flag added here.
                    OptimizeAndAdaptExperiment(experiment);
                    Hardware.ServiceManager.Instance.LogTiming("ExperimentController.StartExperimentCore() After OptimizeAndAdaptActiveExperiment()");
                }

                // Every non-simulated start begins from a reset dispatcher.
                // ValidateAndAdaptExperiment resets it again between blocks when several are
                // active.
                this.LowLevelProtocolDispatcher.Reset();

                // Validate the experiment only if explicitly wanted.
                if (experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Validate))
                {
                    // Validation takes the request rather than the experiment because, for each
                    // acquisition block, it calls PerformExperiment with that request.
                    this.ValidateAndAdaptExperiment(experimentRequest);
                    Hardware.ServiceManager.Instance.LogTiming("ExperimentController.StartExperimentCore() After ValidateAndAdaptActiveExperiment()");
                }

                // Collect all used devices and parameters, so that the garbarge component can decide when to cancel requests
                // and add warnings if they are still pending.
                this.CollectUsedComponentsAndParameters(experiment);

                // Reached only after the collection above, so a true return from here always
                // leaves UsedComponentsByActiveExperiment describing this experiment.
                return true;
            }

            // False only when the user refused to run despite the reported calibration errors.
            return false;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.StopExperimentAsync(ExperimentContext)"/>.
        /// </summary>
        protected override void StopExperimentCore(AF.ExperimentContext context)
        {
            Log.Debug("StopExperimentCore()");

            // Stop, pause and resume each write an EventMarker whose XML holds only a Type
            // element; the text passed last becomes the marker description.
            var exeXml = new XStorage("ExecutionInformation");
            exeXml.AddElementValue("Type", "Stop");

            this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.ExecutionInformation, exeXml, "Stopped Execution");
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PauseExperimentAsync(ExperimentContext, bool)"/>.
        /// </summary>
        protected override void PauseExperimentCore(AF.ExperimentContext context, bool requestedByUser)
        {
            Log.Debug("PauseExperimentCore()");
            // The user is informed asynchronously, so this hook does not wait for acknowledgement.
            // The text says the pause takes effect once the current loop is completed.
            Hardware.ServiceManager.Instance.TakeUserInformationAsync(null, new DIA.UserInformation(DIA.UserInformationType.Info, Localizer.Instance.GetString("LiMiExperimentController_PauseExperimentTitle", "Pausing Experiment"), Localizer.Instance.GetString("LiMiExperimentController_PauseExperimentMessage", "The experiment will be paused as soon as the current loop is completed. This may take some time.")));

            var exeXml = new XStorage("ExecutionInformation");
            exeXml.AddElementValue("Type", "Pause");

            // The pause marker is written before the pause and resume controllers are swapped
            // below.
            this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.ExecutionInformation, exeXml, "Paused Execution");

            // Setup the pause/resume booster loop only when paused during time series - normal acquisition has no resume ability...
            var acqBlock = context.ExperimentBlock as AF.AcquisitionBlockData;
            // Only activated time-series blocks get a resume loop. The running pause controller is
            // stopped first, then the resume controller starts with the time series' PauseEndMode,
            // ResumeExperiment as the resume action, the block's pause time and
            // StopExperimentAsync as the stop action. ResumeExperimentCore does the mirror swap,
            // so the two controllers take turns.
            if (acqBlock != null && acqBlock.TimeSeriesData() != null && acqBlock.TimeSeriesData().IsActivated)
            {
                // Stop such a pause/rsume booster loop if running.
                context.Get<AF.PauseExperimentExecutionController>().Stop();
                context.Get<AF.ResumeExperimentExecutionController>().ExecuteAsync(acqBlock.TimeSeriesData().PauseEndMode, this.ResumeExperiment, context.AcquistionBlockPause, this.StopExperimentAsync, requestedByUser, false);
            }
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.ResumeExperimentAsync(ExperimentContext, bool)"/>.
        /// </summary>
        protected override void ResumeExperimentCore(AF.ExperimentContext context, bool requestedByUser)
        {
            Log.Debug("ResumeExperimentCore()");

            // If a resume booster loop is running, stop it.
            var acqBlock = context.ExperimentBlock as AF.AcquisitionBlockData;
            // Mirror of the pause hook: for an activated time series the resume controller is
            // stopped and the pause controller is started with PauseBeginMode, PauseExperiment and
            // the block's start time, which arms the next automatic pause. Unlike the pause hook,
            // the marker here is written after the swap.
            if (acqBlock != null && acqBlock.TimeSeriesData() != null && acqBlock.TimeSeriesData().IsActivated)
            {
                context.Get<AF.ResumeExperimentExecutionController>().Stop();
                // Setup the pause/resume booster loop
                context.Get<AF.PauseExperimentExecutionController>().ExecuteAsync(acqBlock.TimeSeriesData().PauseBeginMode, this.PauseExperiment, context.AcquistionBlockStart);
            }

            var exeXml = new XStorage("ExecutionInformation");
            exeXml.AddElementValue("Type", "Resume");

            // The resume marker is written for every block type, time series or not.
            this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.ExecutionInformation, exeXml, "Resumed Execution");
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.JumpExperimentBlock(ExperimentContext, int)"/>.
        /// Jump from one experiment block to another.
        /// </summary>
        /// <param name="context">The experiment context in which the jump should be performed.</param>
        /// <param name="blockIndex">The target block index (must be valid and inside the experiment block count!).</param>
        protected override void JumpExperimentBlockCore(AF.ExperimentContext context, int blockIndex, bool writeEventMarker)
        {
            // writeEventMarker is false when the Jump branch of PerformRequestCore calls
            // JumpExperimentBlock, because that branch writes its own Jump-type marker. Otherwise
            // a JumpBlock event marker records the target, e.g. index 3 gives the comment and
            // description 'Jump to block 3'.
            Log.DebugFormat("JumpExperimentBlockCore( blockIndex: {0} )", blockIndex);

            // Store the jump info
            if (writeEventMarker)
            {
                var exeXml = new XStorage("ExecutionInformation");
                exeXml.AddElementValue("Type", "JumpBlock");
                exeXml.AddElementValue("Comment", string.Format("Jump to block {0}", blockIndex));
                this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.ExecutionInformation, exeXml, string.Format("Jump to block {0}", blockIndex));
            }
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.UpdateExperiment"/>.
        /// </summary>
        protected override void UpdateExperimentCore(Hardware.ExperimentRequest request)
        {
            Stopwatch msTotal = new Stopwatch();
            msTotal.Start();

            // Update runs the same merge as StartExperimentCore, which clears and rebuilds the
            // track markers, channel markers and error descriptions. A request without a command
            // or without an experiment makes this a no-op.
            var command = request.GetData<D.ExperimentCommand>();
            if (command != null)
            {
                var experiment = command.GetExperiment<AF.HardwareExperimentData>();
                if (experiment != null)
                {
                    this.MergeInteractionsIntoExperiment(experiment);
                }
            }

            msTotal.Stop();
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PerformRequest"/>.
        /// </summary>
        protected override bool PerformRequestCore(AF.ExperimentContext context, Hardware.RequestBase request)
        {
            // Only GenericRequests whose original request id is TimeSeriesSwitch are handled.
            // Every other request, and every branch below, ends with true.
            var block = context.ExperimentBlock as AF.AcquisitionBlockData;
            var genericRequest = request as Hardware.GenericRequest;

            if (genericRequest != null && genericRequest.OriginalRequest.Id == "TimeSeriesSwitch")
            {
                // The payload's SwitchMode selects one of four branches. A missing payload is
                // logged as an error and still counts as handled.
                var switchRequest = genericRequest.OriginalRequest.GetPayload<D.TimeSeriesSwitchData>();

                if (switchRequest == null)
                {
                    Log.ErrorFormat("PerformRequestCore(): TimeSeriesSwitch request without TimeSeriesSwitchData ... ignoring");
                    return true;
                }

                switch (switchRequest.SwitchMode)
                {
                    case D.TimeSeriesSwitchData.Mode.MarkerSetting:
                    {
                        try
                        {
                            // Settings are only applied while the experiment is running.
                            if (!this.IsExperimentRunning)
                            {
                                // Outside a running experiment, a setting request is dropped
                                // without a marker and without a warning.
                                return true;
                            }

                            // Components that is in use by the Experiment can't be set
                            var useComponentsWithParams = this.UsedComponentsByActiveExperiment;
                            // Any requested setting for a component the running experiment uses is
                            // removed from switchRequest.Setting before the rest is applied, and
                            // the component's configured name is kept for the warning. Example:
                            // the experiment uses the focus and a camera, and the request sets the
                            // focus and a lamp; the focus entry is removed and named, and only the
                            // lamp is applied.
                            var requestedComponents = switchRequest.Setting;
                            List<string> idToWarn = new System.Collections.Generic.List<string>();
                            foreach (var component in useComponentsWithParams ?? new Dictionary<string, HashSet<string>>())
                            {
                                // Keys are component id strings. They are parsed into ComponentId
                                // so that Contains and Remove can match the entries of the
                                // requested group.
                                var id = O.ComponentId.FromString(component.Key);

                                if (requestedComponents.Contains(id))
                                {
                                    requestedComponents.Remove(id);

                                    var hardware = Hardware.HardwareManager.Instance.HardwareComponentById(component.Key);
                                    // A component id with no matching hardware is still removed
                                    // from the request, but it is not named in the warning.
                                    if (hardware != null)
                                    {
                                        idToWarn.Add(hardware.Configuration.Name);
                                    }
                                }
                            }

                            // One blocked component gives a one-line warning, several give an
                            // indented list of names, and none gives no warning.
                            if (idToWarn.Count == 1)
                            {
                                UserLog.WarnFormat("Current experiment affects component '{0}'.\nDidn't execute setting of this component.", idToWarn[0]);
                            }
                            else if (idToWarn.Count > 1)
                            {
                                string list = string.Empty;
                                idToWarn.ForEach(entry => list += string.Format("  - {0}\n", entry));
                                UserLog.WarnFormat("Current experiment affects these component:\n{0}\nDidn't execute settings of these components.", list);
                            }

                            // The marker XML holds the comment and one element per remaining
                            // non-empty parameter collection, so it records what is actually
                            // applied after the removal, not what was requested.
                            var xml = new XStorage("UserSetting");
                            xml.AddElementValue("Type", "Setting");
                            xml.AddElementValue("Comment", switchRequest.Marker);
                            var setting = xml.AddElement("Setting");
                            foreach (ParameterCollection parameterCollection in requestedComponents)
                            {
                                if (parameterCollection.Count > 0)
                                {
                                    var xid = setting.OpenElementById(parameterCollection.Name, parameterCollection.Name);
                                    xid.SaveElementData(parameterCollection);
                                }
                            }

                            // Without a description the marker reads 'Executed <marker>'; for
                            // example, marker 'Drug A' gives 'Executed Drug A'.
                            var description = string.IsNullOrEmpty(switchRequest.Description) ? string.Format("Executed {0}", switchRequest.Marker) : switchRequest.Description;
                            this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.TriggerMarker, xml, description, switchRequest.Name, switchRequest.Color);

                            // The TriggerMarker is written before the remaining settings are
                            // performed through the ActionManager.
                            Hardware.ActionManager.Instance.PerformExperimentAction(requestedComponents);
                        }
                        catch
                        {
                        }
                    }
                    break;

                    case D.TimeSeriesSwitchData.Mode.IntervalSetting:
                    {
                        try
                        {
                            // Interval changes need a running experiment and an acquisition block.
                            // Protocol-mode blocks change the interval in the
                            // LowLevelProtocolManager; other blocks set it on the
                            // TimeSeriesLoopEntity found for this context.
                            if (this.IsExperimentRunning && block != null)
                            {
                                if (block.IsProtocolMode())
                                {
                                    // Leads to fast ring buffer!
                                    LowLevelProtocolManager.Instance.ChangeTimeSeriesIntervalOfCurrentSelectedExperiment(switchRequest.Interval);
                                }
                                else
                                {
                                    var entity = this.GetAcquisitionEntityOfType<TimeSeriesLoopEntity>(context);
                                    // When no TimeSeriesLoopEntity is found, the interval stays as
                                    // it was, but the IntervalChange marker below is still
                                    // written.
                                    if (entity != null)
                                    {
                                        entity.Interval = switchRequest.Interval; // Perform and store.
                                    }
                                }

                                var xml = new XStorage("SetInterval");
                                xml.AddElementValue("Interval", switchRequest.Interval);

                                // The default description shows the requested value in
                                // milliseconds; for example, Interval 500 gives 'Set Interval to
                                // 500 ms'.
                                var description = string.IsNullOrEmpty(switchRequest.Description) ? string.Format("Set Interval to {0} ms", switchRequest.Interval) : switchRequest.Description;
                                this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.SetInterval, xml, description, switchRequest.Name, switchRequest.Color);
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;

                    case D.TimeSeriesSwitchData.Mode.Marker:
                    {
                        // A plain user marker has no running or block check and is written
                        // whenever the request arrives. Its description falls back to the marker
                        // text.
                        var xml = new XStorage("UserMarker");
                        xml.AddElementValue("Type", "PressedButton");
                        xml.AddElementValue("Comment", switchRequest.Marker);

                        var description = string.IsNullOrEmpty(switchRequest.Description) ? switchRequest.Marker : switchRequest.Description;
                        this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.UserMarker, xml, description, switchRequest.Name, switchRequest.Color);
                    }
                    break;

                    case D.TimeSeriesSwitchData.Mode.Jump:
                    {
                        // The index is stored under JumpToBlock and the jump is requested with
                        // writeEventMarker false, so only the Jump-type marker below records it,
                        // not a second JumpBlock event marker.
                        var xml = new XStorage("UserMarker");
                        xml.AddElementValue("JumpToBlock", switchRequest.JumpIndex);
                        this.JumpExperimentBlock(context.ExperimentRequest, switchRequest.JumpIndex, false);

                        // The default text uses the raw JumpIndex, e.g. 'Jumped to experiment
                        // block #2' for index 2.
                        var description = string.IsNullOrEmpty(switchRequest.Description) ? string.Format("Jumped to experiment block #{0}", switchRequest.JumpIndex) : switchRequest.Description;
                        this.WriteEventMarker(context, D.MarkerInformationData.MarkerType.JumpToBlock, xml, description, switchRequest.Name, switchRequest.Color);
                    }
                    break;
                }
            }

            // Always true, also for unrelated requests and for ignored switch payloads.
            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.InitializeExperimentBlocksController(ExperimentContext)"/>.
        /// </summary>
        protected override void InitializeExperimentBlocksControllerCore(AF.ExperimentContext context)
        {
            // Registers, for each run, the helpers and execution controllers that later hooks
            // fetch with context.Get. Pause, resume and every MetadataHelper use depend on the
            // entries added here.
            var experimentData = context.Experiment;

            // Create a context entry if any block has a focus map active.
            if (experimentData.ExperimentBlocks.OfType<AF.AcquisitionBlockData>().Any(acqBlock => acqBlock.IsActivated && acqBlock.FocusData() != null))
            {
                // FocusHelper only needs an activated acquisition block with non-null FocusData.
                // PostBeforeExperimentSettingCore treats a missing FocusHelper as no focus
                // mapping.
                context.Add(new FocusHelper(context));
            }

            // Create a context entry if any block has a regions active.
            if (experimentData.ExperimentBlocks.OfType<AF.AcquisitionBlockData>().Any(acqBlock => acqBlock.IsActivated && acqBlock.RegionsData() != null && acqBlock.RegionsData().IsActivated))
            {
                // TilesHelper is added only when some activated acquisition block has activated
                // regions.
                context.Add(new TilesHelper(context));
            }

            if (experimentData.ExperimentBlocks.OfType<AF.AcquisitionBlockData>().Any(acqBlock => acqBlock.IsActivated && acqBlock.BleachingData() != null && acqBlock.BleachingData().IsActivated))
            {
                // BleachingHelper follows the same rule, based on activated bleaching data.
                context.Add(new BleachingHelper(context));
            }

            // These four helpers are always added, so WriteEventMarker finds a MetadataHelper
            // during any run this hook prepared.
            context.Add(new ExperimentStateHelper(context));
            context.Add(new MetadataHelper(context));
            context.Add(new MultiLiveHelper(context));
            context.Add(new ScalingHelper(context));

            context.StorageHelper = new LiMiStorageHelper(context);
            // Image sub-blocks are added to the processing graph asynchronously.
            context.ProcessingGraphHelper = new LiMiProcessingGraphHelper(context)
            {
                IsAddingImageSubBlockToProcessingGraphAsynchronous = true,
            };

            // Add controllers.
            context.Add(new AF.StartExperimentExecutionController(context));
            // PauseExperimentCore and ResumeExperimentCore fetch these two controllers from the
            // context to swap between them.
            context.Add(new AF.PauseExperimentExecutionController(context));
            context.Add(new AF.ResumeExperimentExecutionController(context));
            context.Add(new AF.StopExperimentExecutionController(context));

            // Set the total time series cycle count.
            context.ExperimentState.TotalTimeSeriesCount = experimentData.GetTotalTimeSeriesCount();

            // The component fields filled here are read only by hooks that also check
            // IsReallyExecuted, so a run that is not really executed never uses them.
            if (experimentData.IsReallyExecuted)
            {
                // Each lookup uses a fixed id and an as cast, so a missing component, or one of
                // another type, leaves the field null. Every later use null-checks it and skips
                // that axis or manager.
                this.microscopeManager = Hardware.HardwareManager.Instance.HardwareComponentById("MTBMicroscopeManager") as COMP.Mtb.MtbMicroscopeManager;
                this.focus = Hardware.HardwareManager.Instance.HardwareComponentById("MTBFocus") as COMP.Mtb.MtbFocus;
                this.xaxis = Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as COMP.Mtb.MtbAxis;
                this.yaxis = Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as COMP.Mtb.MtbAxis;

                context.StorageHelper.SetUniqueIdentifier(experimentData);
                // The file name is set up for multi-save only when the experiment is segmented and
                // the Multisave run mode is set.
                context.StorageHelper.InitializeFileName(experimentData.ImageName, experimentData.IsSegmented && experimentData.RunMode.HasFlag(ACQ.ExperimentRunMode.Multisave));

                // Feedback observation started here ends in
                // UninitializeExperimentBlocksControllerCore.
                FEED.ExperimentFeedbackManager.Instance.StartObservation(context);
            }
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreBeforeExperimentSetting(ExperimentContext)"/>. Note: Another block may be executed - but this is checked in this base.
        /// </summary>
        protected override bool PreBeforeExperimentSettingCore(AF.ExperimentContext context)
        {
            // Only runs that really acquire images without Multisave are checked here, and only
            // when the storage helper is a LiMiStorageHelper.
            if (context.Experiment.IsReallyImageAcquired && !context.Experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Multisave))
            {
                var storage = context.StorageHelper as LiMiStorageHelper;
                if (storage != null)
                {
                    // If the disk is full, this is a HARD issue for users. So another test is first called w/o the multisave run mode.
                    // If the disk is full, act like (ABORT) with a special message to free up disk space.
                    if (storage.CheckDiskFull(true))
                    {
                        // A full disk returns false before the light and contrast managers are
                        // frozen, so no Push is left without its Pop.
                        return false;
                    }
                }
            }

            // The freeze and the saved values pair with PostAfterExperimentSettingCore, which pops
            // the managers and restores positions from these fields under the same
            // IsReallyExecuted condition.
            if (context.Experiment.IsReallyExecuted)
            {
                // Freeze light and contrast managers
                if (this.microscopeManager != null)
                {
                    this.microscopeManager.PushLightAndContrastManager();
                }

                // Save the initial positions
                if (this.xaxis != null)
                {
                    // Position and precise flag are captured only for an axis that was found. A
                    // missing axis keeps its old field values, which the restore also skips
                    // because it checks the same null.
                    this.initialXAxis = this.xaxis.GetPosition();
                    this.initialXAxisPreciseMode = this.xaxis.IsPrecise;
                }

                if (this.yaxis != null)
                {
                    this.initialYAxis = this.yaxis.GetPosition();
                    this.initialYAxisPreciseMode = this.yaxis.IsPrecise;
                }

                if (this.focus != null)
                {
                    this.initialZAxis = this.focus.GetPosition();
                    this.initialZAxisPreciseMode = this.focus.IsPrecise;
                }

                // Guarded so the six values are only formatted when debug logging is on.
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("PreBeforeExperimentSettingCore(): Saved the initial x, y, z positions: {0}, {1}, {2} - precise flags: {3}, {4}, {5}", this.initialXAxis, this.initialYAxis, this.initialZAxis, this.initialXAxisPreciseMode, this.initialYAxisPreciseMode, this.initialZAxisPreciseMode);
                }
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PostBeforeExperimentSetting(ExperimentContext)"/>.
        /// </summary>
        protected override bool PostBeforeExperimentSettingCore(AF.ExperimentContext context)
        {
            if (context.Experiment.IsReallyExecuted)
            {
                // Initialize focus mapping in case the feature is used.
                var focusHelper = context.Get<FocusHelper>();
                // FocusHelper exists only when InitializeExperimentBlocksControllerCore found
                // focus data in an activated acquisition block.
                if (focusHelper != null)
                {
                    focusHelper.InitializeInBlocksLoopBeforeIteration();
                }

                // If we are running in MultiSave mode, we need to initialize the filename before each block.
                // This is realized by the PreWrite event internally.
                if (!context.Experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Multisave))
                {
                    // Single-file runs initialize storage once here, and Multisave runs do it per
                    // block in PreAcquisitionBlockExecutionCore. The two Multisave conditions
                    // exclude each other, so one run mode uses only one of the two places.
                    var storage = context.StorageHelper as LiMiStorageHelper;
                    if (storage != null)
                    {
                        storage.InitializeExperiment();
                    }
                }
            }

            // Reinitialize tile reference channel planes on all stitcher filters.
            this.originalStitcherChannelReferencePlanes.Clear();

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreExperimentBlockExecution(ExperimentContext)"/>.
        /// </summary>
        protected override bool PreExperimentBlockExecutionCore(AF.ExperimentContext context)
        {
            // Acts only when the context's block is the experiment's current block and
            // KeepCameraParameters is not set. The stored group is sent back in
            // PreAfterExperimentSettingCore, and each qualifying call overwrites the field, so the
            // last acquisition block seen is the one restored.
            if (context.ExperimentBlock == context.Experiment.CurrentExperimentBlock)
            {
                if (!context.Experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.KeepCameraParameters))
                {
                    var block = context.Experiment.CurrentExperimentBlock as AF.AcquisitionBlockData;
                    if (block != null)
                    {
                        var mode = block.AcquisitionModeData();
                        this.originalCameraParameters = mode.DetectorsParameterGroup;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreAcquisitionBlockExecution(ExperimentContext)"/>.
        /// </summary>
        protected override bool PreAcquisitionBlockExecutionCore(AF.ExperimentContext context)
        {
            var block = context.ExperimentBlock as AF.AcquisitionBlockData;

            if (block != null && block.IsReallyExecuted && context.Experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Multisave))
            {
                // For MultiSave, we must initialize filename for each block because they all go to a different filename.
                // This is realized by the PreWrite event internally.
                var storage = context.StorageHelper as LiMiStorageHelper;
                if (storage != null)
                {
                    storage.InitializeExperiment();
                }
            }

            if (block != null && block.IsReallyExecuted)
            {
                // Channel metadata is set up again for every really executed acquisition block,
                // whatever the run mode.
                var metadata = context.Get<MetadataHelper>();
                if (metadata != null)
                {
                    metadata.InitializeChannelMetadata();
                }
            }

            // Assign reinitialized tile reference channel planes on all stitcher filters.
            if (block != null && block.ProcessingGraph != null)
            {
                // The first time a stitcher is seen in a run, its channel reference position is
                // recorded; the dictionary is emptied in PostBeforeExperimentSettingCore. On every
                // block start the channel entry is replaced by the recorded position plus
                // ChannelsCurrent. Example: recorded 1 and ChannelsCurrent 2 give 3, and a later
                // block with ChannelsCurrent 4 gives 5, because the recorded original is reused
                // rather than the shifted value.
                foreach (var filter in block.ProcessingGraph.Filters)
                {
                    var stitcher = filter as P.CompositeDispatchFilterStitching2;

                    if (stitcher != null)
                    {
                        // Item1 is the current channel position and Item2 its stitching hint; the
                        // hint is carried into the new combination unchanged.
                        var currentReferencePlanePositionAndHint = stitcher.ReferencePlane.GetPositionAndStitchingHintForDimension(Imaging.ImageDimension.C);
                        if (!this.originalStitcherChannelReferencePlanes.ContainsKey(stitcher))
                        {
                            this.originalStitcherChannelReferencePlanes.Add(stitcher, currentReferencePlanePositionAndHint.Item1);
                        }

                        // When the plane has no channel dimension to remove, nothing is added back
                        // and the plane stays without one.
                        if (stitcher.ReferencePlane.RemoveDimension(Imaging.ImageDimension.C))
                        {
                            if (this.originalStitcherChannelReferencePlanes.ContainsKey(stitcher))
                            {
                                var originalPosition = this.originalStitcherChannelReferencePlanes[stitcher];
                                var newReferenceCombination = new P.DimensionPositionCombination(Imaging.ImageDimension.C, (originalPosition + context.ExperimentState.ChannelsCurrent), currentReferencePlanePositionAndHint.Item2);
                                stitcher.ReferencePlane.Add(newReferenceCombination);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.InstantiateAcquisitionEntities(ExperimentContext, AF.AcquisitionBlockData, out AF.AcquisitionEntity)"/>.
        /// </summary>
        protected override bool InstantiateAcquisitionEntitiesCore(
            AF.ExperimentContext context,
            AF.AcquisitionBlockData block,
            out AF.AcquisitionEntity root)
        {
            // Builds the loop-entity tree under a new RootLoopEntity. True means the tree is
            // complete; false leaves the root without a child. Cases are tried in order: focus
            // map, line scan, fast time series, one tile per region, the extended time series
            // case; the first match wins.
            var oneTilePerRegion = RootLoopEntity.CheckRegionTimeTileTrackWithOneTilePerRegion(block);

            root = new RootLoopEntity()
            {
                Parent = null,
                Context = context,
            };

            var rootLoop = root as AF.LoopEntity;

            // A focus map shuts out every other dimension: only a FocusMapLoopEntity is attached,
            // whatever the line scan or time series settings are.
            if (block.FocusMapData().IsActivated)
            {
                rootLoop.Child = new FocusMapLoopEntity()
                {
                    Parent = rootLoop,
                    Context = context,
                };

                // Done.
                return true;
            }

            // Line scan likewise gets a single child and ignores time series and regions.
            if (block.LineScanData().IsActivated)
            {
                rootLoop.Child = new LineScanLinesLoopEntity()
                {
                    Parent = rootLoop,
                    Context = context,
                };

                // Done.
                return true;
            }

            // A fast-as-possible time series uses the high-speed recorder. With one tile per
            // region it sits under regions and tiles loops (Root > Regions > Tiles >
            // HighSpeedRecorder); otherwise it is the root's only child.
            if (block.TimeSeriesData().IsActivated && block.TimeSeriesData().IsFastAsPossible)
            {
                if (oneTilePerRegion)
                {
                    rootLoop.Child = new RegionsLoopEntity()
                    {
                        Parent = rootLoop,
                        Context = context
                    };
                    (rootLoop.Child as AF.LoopEntity).Child = new TilesLoopEntity()
                    {
                        Parent = rootLoop.Child,
                        Context = context
                    };
                    ((rootLoop.Child as AF.LoopEntity).Child as AF.LoopEntity).Child = new HighSpeedRecorderLoopEntity()
                    {
                        Parent = (rootLoop.Child as AF.LoopEntity).Child,
                        Context = context
                    };
                }
                else
                {
                    rootLoop.Child = new HighSpeedRecorderLoopEntity()
                    {
                        Parent = rootLoop,
                        Context = context
                    };
                }

                // Done.
                return true;
            }

            // Without a fast time series, one tile per region builds the chain Root > Regions >
            // Tiles > TimeSeries > MultiTrack, each entity's Parent pointing one level up.
            if (oneTilePerRegion)
            {
                rootLoop.Child = new RegionsLoopEntity()
                {
                    Parent = rootLoop,
                    Context = context
                };
                (rootLoop.Child as AF.LoopEntity).Child = new TilesLoopEntity()
                {
                    Parent = rootLoop.Child,
                    Context = context
                };
                ((rootLoop.Child as AF.LoopEntity).Child as AF.LoopEntity).Child = new TimeSeriesLoopEntity()
                {
                    Parent = (rootLoop.Child as AF.LoopEntity).Child,
                    Context = context
                };
                (((rootLoop.Child as AF.LoopEntity).Child as AF.LoopEntity).Child as AF.LoopEntity).Child = new MultiTrackLoopEntity()
                {
                    Parent = ((rootLoop.Child as AF.LoopEntity).Child as AF.LoopEntity).Child,
                    Context = context
                };

                // Done.
                return true;
            }

            // A time series of 1816 cycles with an interval of 1840 seconds switches to the extended time series loop entity.
            if (!block.IsProtocolMode() &&
                    block.TimeSeriesData().IsActivated &&
                    block.TimeSeriesData().Cycles == 1816 &&
                    block.TimeSeriesData().IntervalInSeconds == 1840)
            {
                // Protocol-mode blocks never take this branch, and the cycle and interval values
                // must both match exactly.
                rootLoop.Child = new TimeSeriesLoopEntityEx()
                {
                    Parent = rootLoop,
                    Context = context,
                };

                // Done.
                return true;
            }

            // Classic behavior.
            return false;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreDelayBlockExecution"/>.
        /// </summary>
        protected override bool PreDelayBlockExecutionCore(AF.ExperimentContext context)
        {
            // The start-of-delay marker passes the block's DurationInSeconds as its numeric
            // argument; the end, wait and other markers pass 0.
            var delayBlock = context.ExperimentBlock as AF.DelayBlockData;

            var eventXml = new XStorage("ExecutionInformation");
            eventXml.AddElementValue("Type", "StartDelayBlock");

            // Unlike WriteEventMarker, these block markers check that a MetadataHelper is
            // registered and skip the marker when none is.
            var metadata = context.Get<MetadataHelper>();
            if (metadata != null)
            {
                metadata.AddEventMarker(D.MarkerInformationData.MarkerType.ExecutionInformation, eventXml, delayBlock.DurationInSeconds, System.DateTime.UtcNow, "Start Delay Block");
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PostDelayBlockExecution"/>.
        /// </summary>
        protected override bool PostDelayBlockExecutionCore(AF.ExperimentContext context)
        {
            var eventXml = new XStorage("ExecutionInformation");
            eventXml.AddElementValue("Type", "EndDelayBlock");

            var metadata = context.Get<MetadataHelper>();
            if (metadata != null)
            {
                metadata.AddEventMarker(D.MarkerInformationData.MarkerType.ExecutionInformation, eventXml, 0, System.DateTime.UtcNow, "End Delay Block");
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreWaitBlockExecution"/>.
        /// </summary>
        protected override bool PreWaitBlockExecutionCore(AF.ExperimentContext context)
        {
            var waitBlock = context.ExperimentBlock as AF.WaitBlockData;

            var eventXml = new XStorage("ExecutionInformation");
            eventXml.AddElementValue("Type", "StartWaitBlock");
            // The wait block's message is stored twice: as the Comment element and inside the
            // description.
            eventXml.AddElementValue("Comment", waitBlock.MessageText);

            var metadata = context.Get<MetadataHelper>();
            if (metadata != null)
            {
                // Example: message text 'Add medium' gives the description 'Start Wait Block (Add
                // medium)'.
                metadata.AddEventMarker(D.MarkerInformationData.MarkerType.ExecutionInformation, eventXml, 0, System.DateTime.UtcNow, string.Format("Start Wait Block ({0})", waitBlock.MessageText));
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PostWaitBlockExecution"/>.
        /// </summary>
        protected override bool PostWaitBlockExecutionCore(AF.ExperimentContext context)
        {
            var waitBlock = context.ExperimentBlock as AF.WaitBlockData;

            var eventXml = new XStorage("ExecutionInformation");
            eventXml.AddElementValue("Type", "EndWaitBlock");
            eventXml.AddElementValue("Comment", waitBlock.MessageText);

            var metadata = context.Get<MetadataHelper>();
            if (metadata != null)
            {
                metadata.AddEventMarker(D.MarkerInformationData.MarkerType.ExecutionInformation, eventXml, 0, System.DateTime.UtcNow, string.Format("End Wait Block({0})", waitBlock.MessageText));
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PostExperimentBlockExecution(ExperimentContext)"/>.
        /// </summary>
        protected override bool PostExperimentBlockExecutionCore(AF.ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PreAfterExperimentSetting(ExperimentContext)"/>.
        /// </summary>
        protected override bool PreAfterExperimentSettingCore(AF.ExperimentContext context)
        {
            // Camera parameters stored by PreExperimentBlockExecutionCore are sent back as an
            // ApplyParameterCollectionsAsync service request. A missing or empty group sends
            // nothing.
            if (this.originalCameraParameters != null && this.originalCameraParameters.Count > 0)
            {
                Hardware.ServiceManager.Instance.TakeServiceRequest(new D.ServiceRequest("ApplyParameterCollectionsAsync", this.originalCameraParameters));
            }

            this.originalCameraParameters = null;

            // Storage is uninitialized before the writer delegates below are cleared.
            if (context.Experiment.IsReallyExecuted)
            {
                // Terminate the storage handling 
                context.StorageHelper.Uninitialize();
            }

            if (context.Experiment.IsReallyExecuted)
            {
                // Reset filter delegates for possible saving...
                foreach (ACQ.ExperimentBlockBase block in context.Experiment.ExperimentBlocks)
                {
                    // Deactivated blocks, non-acquisition blocks and blocks without a processing
                    // graph are skipped.
                    if (!block.IsActivated)
                    {
                        continue;
                    }

                    var acqBlock = block as AF.AcquisitionBlockData;
                    if (acqBlock == null || acqBlock.ProcessingGraph == null)
                    {
                        continue;
                    }

                    foreach (var filter in acqBlock.ProcessingGraph.Filters)
                    {
                        // Every CziFileSinkFilter in an activated acquisition block's graph loses
                        // its MapChannelIndexDelegate; other filter types are left alone.
                        var writer = filter as P.CziFileSinkFilter;
                        if (writer != null)
                        {
                            writer.MapChannelIndexDelegate = null;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.PostAfterExperimentSetting(ExperimentContext)"/>.
        /// </summary>
        protected override bool PostAfterExperimentSettingCore(AF.ExperimentContext context)
        {
            // Builds one ParameterCollectionGroup of restore settings and performs it once.
            // Continuous and line-scan experiments restore nothing. Tiles experiments restore x
            // and y, with positions only without KeepPositions and precise flags always. The z
            // position and precise flag are restored whenever a focus was found, tiles or not.
            var experiment = context.Experiment;

            if (experiment.IsReallyExecuted)
            {
                if (!experiment.IsContinuous() && !experiment.IsLineScanAcquisition())
                {
                    var restoringSetting = new ParameterCollectionGroup();

                    if (experiment.IsTilesAcquisition())
                    {
                        // If this is a tiles acquisition, restore the original positions (because we epxlicity acquired other positions)
                        var doPositionRestore = !experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.KeepPositions);

                        if (this.xaxis != null)
                        {
                            if (doPositionRestore)
                            {
                                Log.Debug("PostAfterExperimentSettingCore(): Restoring original x position.");
                                restoringSetting.Add(D.ComponentIds.StageAxisX, new O.Parameter("Position", this.initialXAxis));
                            }

                            Log.Debug("PostAfterExperimentSettingCore(): Restoring original x precise flag.");
                            restoringSetting.Add(D.ComponentIds.StageAxisX, new O.Parameter("IsPrecise", this.initialXAxisPreciseMode));
                        }

                        if (this.yaxis != null)
                        {
                            if (doPositionRestore)
                            {
                                Log.Debug("PostAfterExperimentSettingCore(): Restoring original y position.");
                                restoringSetting.Add(D.ComponentIds.StageAxisY, new O.Parameter("Position", this.initialYAxis));
                            }

                            Log.Debug("PostAfterExperimentSettingCore(): Restoring original y precise flag.");
                            restoringSetting.Add(D.ComponentIds.StageAxisY, new O.Parameter("IsPrecise", this.initialYAxisPreciseMode));
                        }
                    }

                    if (this.focus != null)
                    {
                        // Now restore the position of the z axis.
                        Log.Debug("PostAfterExperimentSettingCore(): Restoring original z position and precise flag.");
                        restoringSetting.Add(D.ComponentIds.Focus, new O.Parameter("Position", this.initialZAxis));
                        restoringSetting.Add(D.ComponentIds.Focus, new O.Parameter("IsPrecise", this.initialZAxisPreciseMode));
                    }

                    // The restore group goes through the ActionManager in
                    // OverrideInteractionBlockLevel mode. With no axes and no focus found, the
                    // group passed is empty.
                    Hardware.ActionManager.Instance.PerformExperimentAction(restoringSetting, false, Hardware.ActionManager.Mode.Now);
                }

                // Unfreeze light and contrast managers
                if (this.microscopeManager != null)
                {
                    // Pop pairs with the Push in PreBeforeExperimentSettingCore and runs for every
                    // really executed run, including the continuous and line-scan runs that
                    // skipped the restore.
                    this.microscopeManager.PopLightAndContrastManager();
                }
            }

            return true;
        }

        /// <summary>
        /// Called by <see cref="ExperimentController.UninitializeExperimentBlocksController(ExperimentContext)"/>.
        /// </summary>
        protected override void UninitializeExperimentBlocksControllerCore(AF.ExperimentContext context)
        {
            // Ends the observation started in InitializeExperimentBlocksControllerCore; this hook
            // calls it for every run.
            FEED.ExperimentFeedbackManager.Instance.StopObservation(context);
        }

        /// <summary>
        /// Callback used for simulating how an experiment will be performed. No real hardware communication will be performed.
        /// </summary>
        /// <param name="experiment">The experiment to simulate.</param>
        /// <param name="beforeTrackCallback">Callback when a track is ready to be executed.</param>
        /// <param name="cameraAcquisitionCallback">Callback when a data grab ist about to be executed.</param>
        /// <param name="afterTrackCallback">Callback when a track has been acquired.</param>
        private static void SimulateExperiment(
                AF.HardwareExperimentData experiment,
                SimulationBeforeTrackDelegate beforeTrackCallback,
                SimulationCameraAcquisitionDelegate cameraAcquisitionCallback,
                SimulationAfterTrackDelegate afterTrackCallback)
        {
            // Replays the whole experiment in block execution order over a hardware-state
            // snapshot. It calls the track and channel callbacks as SimulateAcquisitionBlock does,
            // and also merges time-series and block after settings and execute-block settings.
            // MergeInteractionsIntoExperiment calls it twice, once with validation callbacks and
            // once with action callbacks.
            Log.Debug("SimulateExperiment()");

            // Starts at -1 so the first block index, which is 0 or higher, is never taken for a
            // repeat.
            var lastEvaluatedIndex = -1;
            var hardwareState = Hardware.HardwareManager.Instance.GetFullParameterCollectionGroup(component => (component as Hardware.ICameraComponent) != null || component.ComponentId == D.ComponentIds.StageAxisX.Id || component.ComponentId == D.ComponentIds.StageAxisY.Id || component.ComponentId == D.ComponentIds.Focus.Id);

            // Merge the initial before... settings of the experiment into the hardware state.
            hardwareState.Merge(experiment.BeforeSetting);

            // Simulate starting from first execution array entry ... goes back to previous entry if goto block is present... must not be done multiple times!
            for (int executionIndex = 0; executionIndex < experiment.BlockExecutionOrder.Count; ++executionIndex)
            {
                // BlockExecutionOrder holds 1-based block numbers. Example: order [1, 1, 2] gives
                // indices 0, 0, 1; the second 0 equals lastEvaluatedIndex and is skipped, so block
                // 1 is simulated once. Order [1, 2, 1] simulates block 1 twice, since only direct
                // repeats are skipped.
                var blockIndex = experiment.BlockExecutionOrder[executionIndex] - 1;

                // Don't unnecessarily execute multiple times ... Test: b1-phase-gotoblock1
                if (blockIndex == lastEvaluatedIndex)
                {
                    continue;
                }
                lastEvaluatedIndex = blockIndex;

                var block = experiment.ExperimentBlocks[blockIndex];

                var acqBlock = block as AF.AcquisitionBlockData;
                var execBlock = block as AF.ExecuteBlockData;

                // Deactivated acquisition blocks merge nothing here, and neither do
                // non-acquisition blocks, which reach the casts below instead.
                if (acqBlock != null && acqBlock.IsActivated)
                {
                    // Merge activated block befores.
                    hardwareState.Merge(acqBlock.BeforeSetting);

                    if (acqBlock.TimeSeriesData().IsActivated)
                    {
                        hardwareState.Merge(acqBlock.TimeSeriesData().BeforeSetting);
                    }

                    foreach (TrackData track in acqBlock.MultiTrackData().Tracks)
                    {
                        if (!track.IsActivated)
                        {
                            continue;
                        }

                        // Merge activated track befores.
                        hardwareState.Merge(track.BeforeSetting);

                        if (beforeTrackCallback != null)
                        {
                            // The real block index is passed here, unlike
                            // SimulateAcquisitionBlock, which always passes 0.
                            beforeTrackCallback(blockIndex, track, hardwareState, track.BeforeSetting);
                        }

                        foreach (ChannelData channel in track.Channels)
                        {
                            if (!channel.IsActivated || cameraAcquisitionCallback == null)
                            {
                                continue;
                            }

                            cameraAcquisitionCallback(blockIndex, channel, hardwareState);
                        }

                        // Merge activated track afters.
                        hardwareState.Merge(track.AfterSetting);

                        if (afterTrackCallback != null)
                        {
                            afterTrackCallback(blockIndex, track, hardwareState, track.AfterSetting);
                        }
                    }

                    // Time-series after settings are merged after all tracks and before the
                    // block's own after settings, the reverse of the before order.
                    if (acqBlock.TimeSeriesData().IsActivated)
                    {
                        hardwareState.Merge(acqBlock.TimeSeriesData().AfterSetting);
                    }

                    // Merge activated block afters.
                    hardwareState.Merge(acqBlock.AfterSetting);
                }

                // Delay and wait blocks only end the iteration. An acquisition block also reaches
                // these casts but matches none of them.
                var delayBlock = block as AF.DelayBlockData;
                if (delayBlock != null)
                {
                    // DelayBlock has no settings!
                    continue;
                }

                var waitBlock = block as AF.WaitBlockData;
                if (waitBlock != null)
                {
                    // WaitBlock has no settings!
                    continue;
                }

                var execBlockCommand = block as AF.ExecuteBlockData;
                // An execute block's Setting is merged into the state, so later blocks are
                // simulated with it applied.
                if (execBlockCommand != null)
                {
                    // Execute blocks get served in simulation.
                    hardwareState.Merge(execBlock.Setting);
                }
            }
        }

        /// <summary>
        /// Runs the validation process on each acquisition block. Disables activation state of blocks which need to run separately (not protocol mode).
        /// </summary>
        /// <param name="experimentRequest">The experiment request containing the settings and information about the experiment to perform.</param>
        private void ValidateAndAdaptExperiment(Hardware.ExperimentRequest experimentRequest)
        {
            // Validates each activated acquisition block alone. All blocks are deactivated, then
            // each originally activated acquisition block is switched on, validated and switched
            // off again, so PerformExperiment sees one block at a time.
            Log.Debug("ValidateAndAdaptExperiment()");

            var experiment = experimentRequest.GetData<D.ExperimentCommand>().GetExperiment<AF.HardwareExperimentData>();
            // The original activation flags are saved by index and written back after the loop.
            // activeBlocks counts activated blocks of every type.
            var activationStates = experiment.ExperimentBlocks.Select(t => t.IsActivated).ToList();
            var activeBlocks = activationStates.FindAll(entry => entry).Count;

            // First, deactivate all blocks.
            foreach (var block in experiment.ExperimentBlocks)
            {
                block.IsActivated = false;
            }

            // Activate one block at the time and see if it can be performed in protocol mode.
            for (int i = 0; i < experiment.ExperimentBlocks.Count; i++)
            {    
                var acqBlock = experiment.ExperimentBlocks[i] as AF.AcquisitionBlockData;

                // Non-acquisition blocks and originally deactivated acquisition blocks stay off
                // for the whole loop.
                if (acqBlock != null && activationStates[i])
                {
                    acqBlock.IsActivated = true;
                    // The block label is its 1-based position, e.g. the third block is labelled
                    // '3'.
                    this.ValidateAndAdaptAcquisitionBlock(experimentRequest, acqBlock, string.Format("{0}", i + 1));
                    acqBlock.IsActivated = false;

                    // Reset the protocol dispatcher only if needed.
                    if (activeBlocks > 1)
                    {
                        // With only one active block, no reset follows its validation. With two or
                        // more, each validation run is followed by a reset, so the next block
                        // starts from a reset dispatcher.
                        this.LowLevelProtocolDispatcher.Reset();
                    }
                }
            }

            // Reset to original activation state and recalculate flags.
            for (int i = 0; i < experiment.ExperimentBlocks.Count; i++)
            {
                experiment.ExperimentBlocks[i].IsActivated = activationStates[i];
            }

            // Recomputed once the original activation states are back in place.
            experiment.RecalculateFlags();
        }

        /// <summary>
        /// Validates an acquisition block and adapts its run mode accordingly. Block will be disabled if it cannot be performed in protocol mode.
        /// </summary>
        /// <param name="experimentRequest">The experiment request containing the settings and information about the experiment to perform.</param>
        /// <param name="activeAcquisitionBlock">The active acquisition block data.</param>
        /// <param name="blockName">The name of the block for the warning message box.</param>
        private void ValidateAndAdaptAcquisitionBlock(Hardware.ExperimentRequest experimentRequest, AF.AcquisitionBlockData activeAcquisitionBlock, string blockName)
        {
            // Sets ValidateProtocol and ExecuteProtocolBlockSeparately for a while, runs
            // PerformExperiment, then reads the dispatcher's ValidationInformation to choose the
            // block's trigger mode. Fast keeps the run mode, MixedResolution toggles
            // CompromiseInFastMode, and any other result toggles ProtocolMode, reported as
            // Interactive. The outcome is only written to the log.
            Log.DebugFormat("ValidateAndAdaptAcquisitionBlock(blockName:{0})", blockName);

            var experiment = experimentRequest.GetData<D.ExperimentCommand>().GetExperiment<AF.HardwareExperimentData>();

            // Blocks not in protocol mode, or not really executed, return before any run-mode flag
            // is touched.
            if (activeAcquisitionBlock == null || !activeAcquisitionBlock.IsProtocolMode())
            {
                Log.DebugFormat("ValidateAndAdaptAcquisitionBlock(): No validation needed, b/c acquisition block is not in protocol mode.");
                return;
            }

            if (!activeAcquisitionBlock.IsReallyExecuted)
            {
                Log.DebugFormat("ValidateAndAdaptAcquisitionBlock(): No validation needed, b/c acquisition block is not really executed.");
                return;
            }

            Log.DebugFormat("ValidateAndAdaptAcquisitionBlock(): Initial run mode: {0}", activeAcquisitionBlock.RunMode);
            activeAcquisitionBlock.RunMode |= ACQ.AcquisitionBlockRunMode.ValidateProtocol | ACQ.AcquisitionBlockRunMode.ExecuteProtocolBlockSeparately;
            // RecalculateFlags follows each run-mode change, here before PerformExperiment and
            // again after the temporary flags are removed.
            experiment.RecalculateFlags();

            // The experiment interpretation occures now and may be different from the initial run mode.
            this.PerformExperiment(experimentRequest);

            var validationInformation = this.LowLevelProtocolDispatcher.ValidationInformation;
            // A null ValidationInformation skips the mode decision, but the temporary flags are
            // still toggled back below.
            if (validationInformation != null)
            {
                Log.DebugFormat("ValidateAndAdaptAcquisitionBlock(): Validation result: {0}", validationInformation.ToString());
                var message = string.Empty;

                switch (validationInformation.CalculatedTriggerMode)
                {
                    case D.ExperimentTriggerMode.Fast:
                        message = string.Format("Acquisition block '{0}' is performed in 'Fast' mode.", blockName);
                        break;

                    case D.ExperimentTriggerMode.MixedResolution:
                        // XOR flips the compromise flag. If it was set, it is cleared and the
                        // block is reported as Fast; if it was not set, it is set and the block is
                        // reported as Compromise.
                        if (activeAcquisitionBlock.RunMode.HasFlag(ACQ.AcquisitionBlockRunMode.CompromiseInFastMode))
                        {
                            activeAcquisitionBlock.RunMode ^= ACQ.AcquisitionBlockRunMode.CompromiseInFastMode;
                            message = string.Format("Acquisition block '{0}' is performed in 'Fast' mode.", blockName);
                        }
                        else
                        {
                            activeAcquisitionBlock.RunMode ^= ACQ.AcquisitionBlockRunMode.CompromiseInFastMode;
                            message = string.Format("Acquisition block '{0}' is performed in 'Compromise' mode.", blockName);
                        }
                        break;

                    default:
                        // Toggles the ProtocolMode flag, the case reported as Interactive. The
                        // reasons from GetValidationReasons(true) make up the message: a fallback
                        // text when there are none, inline when there is one, one line each when
                        // there are several.
                        activeAcquisitionBlock.RunMode ^= ACQ.AcquisitionBlockRunMode.ProtocolMode;
                        {
                            var errorList = validationInformation.GetValidationReasons(true);
                            if (errorList.Count == 0)
                            {
                                message = string.Format("Acquisition block '{0}' is performed in 'Interactive' mode. No reason availabe ...", blockName);
                            }
                            else if (errorList.Count == 1)
                            {
                                message = string.Format("Acquisition block '{0}' is performed in 'Interactive' mode, because {1}", blockName, errorList[0]);
                            }
                            else
                            {
                                message = string.Format("Acquisition block '{0}' is performed in 'Interactive' mode, because:", blockName);
                                errorList.ForEach(entry => message += string.Format("\n  - {0}", entry));
                            }
                        }
                        break;
                }

                // The message only goes to the info log; no dialog is shown from here.
                if (!string.IsNullOrEmpty(message))
                {
                    Log.Info(message);                    
                }
            }

            // XOR toggles the two flags that were set with |= before PerformExperiment.
            activeAcquisitionBlock.RunMode ^= ACQ.AcquisitionBlockRunMode.ValidateProtocol | ACQ.AcquisitionBlockRunMode.ExecuteProtocolBlockSeparately;
            experiment.RecalculateFlags();
        }

        /// <summary>
        /// Optimizes an a LM experiment. Factors out possible constant setting blocks and merges them before or after the experiment.
        /// </summary>
        /// <param name="experiment">The experiment to factor out.</param>
        private static void OptimizeAndAdaptExperiment(AF.HardwareExperimentData experiment)
        {
            // Moves settings outward in two stages. For each activated acquisition block, track
            // settings go into the time-series or block settings. Then block settings and
            // synchronous execute settings go into the experiment's settings, unless a delay block
            // or a time series with a non-manual start mode is present. It also lets
            // RootLoopEntity adapt fast-as-possible time series.
            Log.Debug("OptimizeAndAdaptExperiment()");

            var experimentHasDelay = false;
            var expBeforeSetting = new ParameterCollectionGroupList();
            var expAfterSetting = new ParameterCollectionGroupList();

            // This first pass only sets experimentHasDelay. Each condition logs its reason, and
            // any match stops the experiment-level stage at the end.
            foreach (var block in experiment.ExperimentBlocks)
            {
                var dBlock = block as AF.DelayBlockData;
                if (dBlock != null && dBlock.IsActivated)
                {
                    experimentHasDelay = true;
                    Log.Debug("OptimizeAndAdaptExperiment(): Experiment holds a delay block ... settings are not factored out to before/after experiment settings");
                }

                var acqBlock = block as AF.AcquisitionBlockData;
                // A time series counts only when its block and the time series itself are
                // activated and its StartMode is set and is not a TimeSeriesManualMode.
                if (acqBlock != null && acqBlock.IsActivated && acqBlock.TimeSeriesData() != null && acqBlock.TimeSeriesData().IsActivated && acqBlock.TimeSeriesData().StartMode != null && !(acqBlock.TimeSeriesData().StartMode is ACQ.TimeSeriesManualMode))
                {
                    experimentHasDelay = true;
                    Log.Debug("OptimizeAndAdaptExperiment(): Experiment holds time series with a non-manual start mode ... settings are not factored out to before/after experiment settings");
                }
            }

            experiment.Debug("======= Experiment before optimization =======");

            for (int i = 0; i < experiment.ExperimentBlocks.Count; i++)
            {
                var acqBlock = experiment.ExperimentBlocks[i] as AF.AcquisitionBlockData;
                var execBlock = experiment.ExperimentBlocks[i] as AF.ExecuteBlockData;

                // Deactivated acquisition blocks contribute nothing, not even to the
                // experiment-level lists.
                if (acqBlock != null && acqBlock.IsActivated)
                {
                    var oneTilePerRegion = RootLoopEntity.CheckRegionTimeTileTrackWithOneTilePerRegion(acqBlock);
                    // Runs before the IsFastAsPossible test below, with the same 1-based label
                    // scheme as validation.
                    RootLoopEntity.ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(acqBlock, string.Format("{0}", i + 1), oneTilePerRegion);

                    var trackBeforeSetting = new ParameterCollectionGroupList();
                    var trackAfterSetting = new ParameterCollectionGroupList();

                    // Only activated tracks are collected, so Count below equals the number of
                    // activated tracks.
                    foreach (var track in acqBlock.MultiTrackData().Tracks)
                    {
                        if (track.IsActivated)
                        {
                            trackBeforeSetting.Add(track.BeforeSetting);
                            trackAfterSetting.Add(track.AfterSetting);
                        }
                    }

                    // Exactly one activated track in a fast-as-possible time series. The track's
                    // settings go into the time-series settings, then on into the block settings,
                    // with each list entry or time-series group cleared after its merge, and
                    // SpeedUpExperiment is set. With two activated tracks, FactorOut is used
                    // instead.
                    if (trackBeforeSetting.Count == 1 && acqBlock.TimeSeriesData().IsActivated && acqBlock.TimeSeriesData().IsFastAsPossible)
                    {
                        // Factor out manually:
                        Log.Debug("OptimizeAndAdaptExperiment() IsFastAsPossible -> Merge before/after track and time series settings into before/after acquisition block setting.");

                        acqBlock.TimeSeriesData().BeforeSetting.Merge(trackBeforeSetting[0]);
                        acqBlock.TimeSeriesData().AfterSetting.Merge(trackAfterSetting[0]);
                        trackBeforeSetting[0].Clear();
                        trackAfterSetting[0].Clear();

                        acqBlock.BeforeSetting.Merge(acqBlock.TimeSeriesData().BeforeSetting);
                        acqBlock.AfterSetting.Merge(acqBlock.TimeSeriesData().AfterSetting);
                        acqBlock.TimeSeriesData().BeforeSetting.Clear();
                        acqBlock.TimeSeriesData().AfterSetting.Clear();

                        // Set on the whole experiment as soon as one block takes this path; this
                        // method never clears it.
                        experiment.RunMode = experiment.RunMode | ACQ.ExperimentRunMode.SpeedUpExperiment;
                    }
                    else
                    {
                        // Otherwise the activated tracks' before and after lists go through
                        // FactorOut together with the ActionManager's excluded components. The
                        // result goes into the time-series before setting when the time series is
                        // activated, and straight into the block before setting when it is not.
                        var trackBeforeSettingFactored = trackBeforeSetting.FactorOut(trackAfterSetting, Hardware.ActionManager.Instance.FactorOutExcludedComponents);

                        if (acqBlock.TimeSeriesData().IsActivated)
                        {
                            acqBlock.TimeSeriesData().BeforeSetting.Merge(trackBeforeSettingFactored);

                            // For time series the factoring is repeated one level up, with the
                            // time-series before and after settings as one-entry lists, and that
                            // result is merged into the block before setting.
                            var orgBeforeGroup = new ParameterCollectionGroupList();
                            var orgAfterGroup = new ParameterCollectionGroupList();

                            // Factor out without inclusion of timeseries..., s. also b67-cycles-1-even-eachz-ms-lea-rep3-col2-time-gap
                            orgBeforeGroup.Add(acqBlock.TimeSeriesData().BeforeSetting);
                            orgAfterGroup.Add(acqBlock.TimeSeriesData().AfterSetting);

                            var acqBeforeSettingFactored = orgBeforeGroup.FactorOut(orgAfterGroup, Hardware.ActionManager.Instance.FactorOutExcludedComponents);
                            acqBlock.BeforeSetting.Merge(acqBeforeSettingFactored);
                        }
                        else
                        {
                            acqBlock.BeforeSetting.Merge(trackBeforeSettingFactored);
                        }
                    }

                    // Each activated acquisition block adds its before and after setting to the
                    // experiment-level lists, one entry each.
                    expBeforeSetting.Add(acqBlock.BeforeSetting);
                    expAfterSetting.Add(acqBlock.AfterSetting);
                }
                else if (execBlock != null) // execBlock is the Execute block with .Setting - it doesn't resolve to a (async) Callback block!
                {
                    // Execute blocks are not factored out (there are three properties in there...).
                    if (execBlock.IsActivated && !execBlock.IsAsynchronous)
                    {
                        // Activated synchronous execute blocks add their Setting only to the
                        // before list, so the two lists can differ in length.
                        expBeforeSetting.Add(execBlock.Setting);
                    }
                }
            }

            if (!experimentHasDelay)
            {
                // Exactly one acquisition block and no synchronous execute block: its whole before
                // and after settings move to the experiment level, and both list entries are
                // cleared. Example: one acquisition block plus one synchronous execute block gives
                // two before entries and one after entry, so FactorOut is used instead.
                if (expBeforeSetting.Count == 1 && expAfterSetting.Count == 1)
                {
                    experiment.BeforeSetting.Merge(expBeforeSetting[0]);
                    experiment.AfterSetting.Merge(expAfterSetting[0]);
                    expBeforeSetting[0].Clear();
                    expAfterSetting[0].Clear();
                }
                else
                {
                    var expBeforeSettingFactored = expBeforeSetting.FactorOut(expAfterSetting, Hardware.ActionManager.Instance.FactorOutExcludedComponents);
                    experiment.BeforeSetting.Merge(expBeforeSettingFactored);
                }
            }

            // The second dump is written after both stages, so it can be compared with the first.
            experiment.Debug("======== Experiment after optimization =======");
        }

        /// <summary>
        /// Collects all used components and their used parameters which are used by the current active experiment.
        /// </summary>
        /// <param name="experiment">The active experiment to collect components and used parameters.</param>
        private void CollectUsedComponentsAndParameters(AF.HardwareExperimentData experiment)
        {
            // Unites, per component id, the parameter names set by the experiment settings and by
            // the settings of activated blocks, activated time series and activated tracks. It
            // then adds each activated channel's imaging device with its validated camera
            // parameter names, Position for the focus when a z-stack is active, and Position for
            // both stage axes when regions are active.
            Log.Debug("CollectUsedComponentsAndParameters()");

            var allComponentsWithUsedParameters = new Dictionary<string, HashSet<string>>();

            // Order does not matter, because every step only unions names into sets.
            this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, experiment.BeforeSetting.GetComponentsAndParameter());
            this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, experiment.AfterSetting.GetComponentsAndParameter());

            for (int experimentBlockID = 0; experimentBlockID < experiment.ExperimentBlocks.Count; experimentBlockID++)
            {
                var acqBlock = experiment.ExperimentBlocks[experimentBlockID] as AF.AcquisitionBlockData;

                if (acqBlock != null && acqBlock.IsActivated)
                {
                    this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, acqBlock.BeforeSetting.GetComponentsAndParameter());
                    this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, acqBlock.AfterSetting.GetComponentsAndParameter());

                    if (acqBlock.TimeSeriesData().IsActivated)
                    {
                        this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, acqBlock.TimeSeriesData().BeforeSetting.GetComponentsAndParameter());
                        this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, acqBlock.TimeSeriesData().AfterSetting.GetComponentsAndParameter());
                    }

                    // Get all used devices and parameters of (active) channels.
                    foreach (var track in acqBlock.MultiTrackData().Tracks)
                    {
                        if (!track.IsActivated)
                        {
                            continue;
                        }

                        this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, track.BeforeSetting.GetComponentsAndParameter());
                        this.MergeComponentsAndParameters(ref allComponentsWithUsedParameters, track.AfterSetting.GetComponentsAndParameter());

                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated)
                            {
                                // The imaging device name is used as the component key, the same
                                // key that PerformRequestCore parses with ComponentId.FromString.
                                if (!allComponentsWithUsedParameters.ContainsKey(channel.ImagingDeviceName))
                                {
                                    allComponentsWithUsedParameters.Add(channel.ImagingDeviceName, new HashSet<string>());
                                }

                                // Merge in all validated camera parameters by name.
                                foreach (var param in channel.ValidatedCameraParameters)
                                {
                                    allComponentsWithUsedParameters[channel.ImagingDeviceName].Add(param.Name);
                                }
                            }
                        }
                    }

                    // Focus and stage axes get added manually.
                    // If a focus is used, the parameter position is always used.
                    if (acqBlock.ZStackData() != null && acqBlock.ZStackData().IsActivated)
                    {
                        // Focus and stage axes are added under the same fixed ids that
                        // InitializeExperimentBlocksControllerCore looks up, and only with the
                        // Position parameter.
                        if (!allComponentsWithUsedParameters.ContainsKey("MTBFocus"))
                        {
                            allComponentsWithUsedParameters.Add("MTBFocus", new HashSet<string>());
                        }

                        // Store parameter names as always after 'Add'
                        allComponentsWithUsedParameters["MTBFocus"].Add("Position");
                    }

                    // If a stage axe is used, the parameter position is always used.
                    if (acqBlock.RegionsData() != null && acqBlock.RegionsData().IsActivated)
                    {
                        if (!allComponentsWithUsedParameters.ContainsKey("MTBStageAxisX"))
                        {
                            allComponentsWithUsedParameters.Add("MTBStageAxisX", new HashSet<string>());
                        }

                        allComponentsWithUsedParameters["MTBStageAxisX"].Add("Position");

                        if (!allComponentsWithUsedParameters.ContainsKey("MTBStageAxisY"))
                        {
                            allComponentsWithUsedParameters.Add("MTBStageAxisY", new HashSet<string>());
                        }

                        allComponentsWithUsedParameters["MTBStageAxisY"].Add("Position");
                    }
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("===== Components/Parameters used by Experiment:");
                foreach (var components in allComponentsWithUsedParameters)
                {
                    Log.DebugFormat("{0}:", components.Key);
                    // More than five parameter names are logged only as a count, e.g. '<12
                    // parameters>'.
                    if (components.Value.Count > 5)
                    {
                        Log.DebugFormat("  <{0} parameters>", components.Value.Count);
                    }
                    else
                    {
                        foreach (var p in components.Value)
                        {
                            Log.DebugFormat("  {0}", p);
                        }                        
                    }
                }
                Log.Debug("====================================");
            }

            // The property is replaced in one assignment, once the dictionary is complete.
            this.UsedComponentsByActiveExperiment = allComponentsWithUsedParameters;
        }

        /// <summary>
        /// Merges the given used components and used parameters into an existing collection.
        /// </summary>
        /// <param name="target">result of merging into the collection.</param>
        /// <param name="source">Collection to merge into the existing one.</param>
        private void MergeComponentsAndParameters(ref Dictionary<string, HashSet<string>> target, Dictionary<string, HashSet<string>> source)
        {
            // Adds a missing key with an empty set, then unions the source names into it, so
            // duplicate names collapse. Example: target {Focus: {Position}} and source {Focus:
            // {Position, Speed}} give {Focus: {Position, Speed}}.
            foreach (var newComponent in source.Keys)
            {
                if (!target.ContainsKey(newComponent))
                {
                    target.Add(newComponent, new HashSet<string>());
                }

                target[newComponent].UnionWith(source[newComponent]);
            }
        }

        /// <summary>
        /// Simulates the experiment to collect tracking markers and validates for missing interaction settings.
        /// </summary>
        /// <param name="experiment">The experiment to perfom a validation.</param>
        /// <returns>True, if the experiment is allowed to be performed by the user, false otherwise.</returns>
        private bool MergeInteractionsIntoExperiment(AF.HardwareExperimentData experiment)
        {
            // Runs two full simulations over every affected component's interaction behavior. The
            // validation pass sits between StartValidation and EndValidation. The action pass sits
            // between StartGetAction and EndGetAction; in it the callbacks merge settings into
            // track settings, record markers and collect error descriptions. Errors then make the
            // user decide whether to go on, except in Simulate mode.
            Log.Debug("MergeInteractionsIntoExperiment()");

            // Markers and errors from an earlier start or update are dropped first, so
            // GetTrackMarkers and GetChannelMarkers describe only this merge.
            this.trackMarkers.Clear();
            this.channelMarkers.Clear();
            this.errorDescriptions.Clear();

            // Start all hardware interaction validation.
            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.StartValidation());

            // Simulate interaction.
            SimulateExperiment(experiment, this.ValidationBeforeTrackDelegate, this.ValidationCameraAcquisitionDelegate, this.ValidationAfterTrackDelegate);

            // End all hardware interaction validation.
            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.EndValidation());

            // Start all hardware interaction action.
            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.StartGetAction());

            // Simulate interaction.
            SimulateExperiment(experiment, this.ActionBeforeTrackDelegate, this.ActionCameraAcquisitionDelegate, this.ActionAfterTrackDelegate);

            // End all hardware interaction action.
            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.EndGetAction());

            if (this.errorDescriptions.Count > 0)
            {
                var messageContent = string.Empty;
                // Each error becomes its own indented line, e.g. errors 'Lamp' and 'Filter: no
                // data' give '\n  Lamp\n  Filter: no data'.
                this.errorDescriptions.ForEach(error => messageContent += "\n  " + error);

                if (experiment.RunMode.HasFlag(ACQ.ExperimentRunMode.Simulate))
                {
                    // In Simulate mode the list only goes to the user log as a warning, and the
                    // merge still reports success.
                    UserLog.Warn(messageContent);
                }
                else
                {
                    var localizer = Localizer.Instance;

                    string message = localizer.GetStringFormat("CalibrationManager_MissingCalibration", "{0}\n\nDo you want to run the acquisition anyway?", messageContent);

                    var userInfo = new DIA.UserInformation(message, new[] { localizer.GetString("CalibrationManager_Yes", "Yes"), localizer.GetString("CalibrationManager_No", "No") });
                    userInfo.Title = localizer.GetString("CalibrationManager_MissingCalibrationTitle", "Calibration data is missing for some components:");

                    // Blocks until the user chooses. Index 0 is the first button, Yes, so only Yes
                    // returns true.
                    return Hardware.ServiceManager.Instance.TakeUserInformationChoiceBlocking(userInfo, null) == 0;
                }
            }

            return true;
        }

        /// <summary>
        /// Validation callback function hook for interaction. Collects track markers if errors occure.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track were to be performed.</param>
        /// <param name="track">The track which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        /// <param name="beforeTrackSetting">Before a track.</param>
        private void ValidationBeforeTrackDelegate(int blockIndex, TrackData track, ParameterCollectionGroup hardwareState, ParameterCollectionGroup beforeTrackSetting)
        {
            // Builds (imaging device name, validated camera parameters) pairs for the track's
            // activated channels and lets every affected component validate the current state
            // against them. Nothing is recorded here, unlike the action callbacks.
            var dataGrabberParameters = new List<Tuple<string, ParameterCollection>>();

            foreach (var channel in track.Channels)
            {
                if (channel.IsActivated)
                {
                    dataGrabberParameters.Add(new Tuple<string, ParameterCollection>(channel.ImagingDeviceName, channel.ValidatedCameraParameters));
                }
            }

            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.ValidateBeforeAcquisition(hardwareState, dataGrabberParameters));
        }

        /// <summary>
        /// Validation callback function hook for interaction. Collects track markers if errors occure.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track were to be performed.</param>
        /// <param name="track">The track which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        /// <param name="afterTrackSetting">After a track.</param>
        private void ValidationAfterTrackDelegate(int blockIndex, TrackData track, ParameterCollectionGroup hardwareState, ParameterCollectionGroup afterTrackSetting)
        {
            // The same pairs as in ValidationBeforeTrackDelegate, passed to
            // ValidateAfterAcquisition with a state that already includes this track's after
            // settings.
            var dataGrabberParameters = new List<Tuple<string, ParameterCollection>>();

            foreach (var channel in track.Channels)
            {
                if (channel.IsActivated)
                {
                    dataGrabberParameters.Add(new Tuple<string, ParameterCollection>(channel.ImagingDeviceName, channel.ValidatedCameraParameters));
                }
            }

            Hardware.InteractionManager.Instance.AffectedComponents.ForEach(component => component.InteractionBehavior.ValidateAfterAcquisition(hardwareState, dataGrabberParameters));
        }

        /// <summary>
        /// Validation callback function hook for interaction. Collects track markers if errors occur.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track are to be performed.</param>
        /// <param name="channel">The channel which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        private void ValidationCameraAcquisitionDelegate(int blockIndex, ChannelData channel, ParameterCollectionGroup hardwareState)
        {
            // Only the channel's own imaging device validates the data grab. A device id with no
            // hardware, or with no interaction behavior, is skipped.
            var hardware = Hardware.HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName);
            if (hardware != null && hardware.InteractionBehavior != null)
            {
                hardware.InteractionBehavior.ValidateBeforeDataGrab(hardwareState, channel.ImagingDeviceName, channel.ValidatedCameraParameters);
            }
        }

        /// <summary>
        /// Action callback function hook for interaction. Collects a summarized result settings group which is added before a track.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track were to be performed.</param>
        /// <param name="track">The track which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        /// <param name="beforeTrackSetting">The collected settings for before a track.</param>
        private void ActionBeforeTrackDelegate(int blockIndex, TrackData track, ParameterCollectionGroup hardwareState, ParameterCollectionGroup beforeTrackSetting)
        {
            // Asks every affected component for its before-acquisition action. An Error flag adds
            // 'Name: error' to errorDescriptions, or just the name when the error text is empty.
            // ApplySetting merges non-null results into beforeTrackSetting. ProtocolMarker appends
            // (component, marker) to this track's list. The flags combine, so one answer can do
            // all three.
            var dataGrabberParameters = new List<Tuple<string, ParameterCollection>>();

            foreach (var channel in track.Channels)
            {
                if (channel.IsActivated)
                {
                    dataGrabberParameters.Add(new Tuple<string, ParameterCollection>(channel.ImagingDeviceName, channel.ValidatedCameraParameters));
                }
            }

            // These out variables are shared across components; each call assigns them before they
            // are read.
            ParameterCollectionGroup results;
            string marker;
            string error;

            foreach (var hardware in Hardware.InteractionManager.Instance.AffectedComponents)
            {
                var resultAction = hardware.InteractionBehavior.GetBeforeAcquisitionAction(hardwareState, dataGrabberParameters, out results, out marker, out error);

                if (resultAction.HasFlag(Hardware.InteractionActionType.Error))
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        this.errorDescriptions.Add(hardware.Configuration.Name);
                    }
                    else
                    {
                        this.errorDescriptions.Add(string.Format("{0}: {1}", hardware.Configuration.Name, error));
                    }
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.ApplySetting) && results != null)
                {
                    beforeTrackSetting.Merge(results);
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.Marker))
                {
                    // The list is created for a track's first marker. When the same track is
                    // simulated again, for example because its block appears twice in
                    // BlockExecutionOrder, further entries are appended.
                    if (!this.trackMarkers.ContainsKey(track))
                    {
                        this.trackMarkers[track] = new List<Tuple<Hardware.IHardwareComponent, string>>();
                    }

                    this.trackMarkers[track].Add(new Tuple<Hardware.IHardwareComponent, string>(hardware, marker));
                }
            }
        }

        /// <summary>
        /// Action callback function hook for interaction. Collects a summarized result settings group which is added after a track.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track are to be performed.</param>
        /// <param name="track">The track which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        /// <param name="afterTrackSetting">The collected settings for after a track.</param>
        private void ActionAfterTrackDelegate(int blockIndex, TrackData track, ParameterCollectionGroup hardwareState, ParameterCollectionGroup afterTrackSetting)
        {
            // Mirror of ActionBeforeTrackDelegate using GetAfterAcquisitionAction. Results go into
            // afterTrackSetting, and markers go into the same per-track list as the before
            // markers.
            var dataGrabberParameters = new List<Tuple<string, ParameterCollection>>();

            foreach (var channel in track.Channels)
            {
                if (channel.IsActivated)
                {
                    dataGrabberParameters.Add(new Tuple<string, ParameterCollection>(channel.ImagingDeviceName, channel.ValidatedCameraParameters));
                }
            }

            string marker;
            ParameterCollectionGroup results;
            string error;

            foreach (var hardware in Hardware.InteractionManager.Instance.AffectedComponents)
            {
                var resultAction = hardware.InteractionBehavior.GetAfterAcquisitionAction(hardwareState, dataGrabberParameters, out results, out marker, out error);

                if (resultAction.HasFlag(Hardware.InteractionActionType.Error))
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        this.errorDescriptions.Add(hardware.Configuration.Name);
                    }
                    else
                    {
                        this.errorDescriptions.Add(string.Format("{0}: {1}", hardware.Configuration.Name, error));
                    }
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.ApplySetting) && results != null)
                {
                    afterTrackSetting.Merge(results);
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.Marker))
                {
                    if (!this.trackMarkers.ContainsKey(track))
                    {
                        this.trackMarkers[track] = new List<Tuple<Hardware.IHardwareComponent, string>>();
                    }

                    this.trackMarkers[track].Add(new Tuple<Hardware.IHardwareComponent, string>(hardware, marker));
                }
            }
        }

        /// <summary>
        /// Action callback function hook for interaction. Collects channel markers if errors occur.
        /// </summary>
        /// <param name="blockIndex">The index of the experiment block where the track are to be performed.</param>
        /// <param name="channel">The channel which is about to be performed.</param>
        /// <param name="hardwareState">The current ongoing hardware state.</param>
        private void ActionCameraAcquisitionDelegate(int blockIndex, ChannelData channel, ParameterCollectionGroup hardwareState)
        {
            // Asks only the channel's imaging device for its data-grab action, giving it a state
            // pruned to the light paths of the channel's illumination type.
            var hardware = Hardware.HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName);

            if (hardware != null && hardware.InteractionBehavior != null)
            {
                // The illumination type of the channel's selected contrast object decides which
                // illumination path survives pruning.
                var prunedHardwareState = this.PruneHardwareState(hardwareState, hardware, channel.SelectedChannelContrastObject.IlluminationType);

                string marker;
                string error;

                var resultAction = hardware.InteractionBehavior.GetDataGrabAction(prunedHardwareState, channel.ImagingDeviceName, channel.ValidatedCameraParameters, out marker, out error);

                if (resultAction.HasFlag(Hardware.InteractionActionType.Error))
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        this.errorDescriptions.Add(hardware.Configuration.Name);
                    }
                    else
                    {
                        this.errorDescriptions.Add(string.Format("{0}: {1}", hardware.Configuration.Name, error));
                    }
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.ApplySetting))
                {
                    // A data-grab action may report errors and markers but not settings. An
                    // ApplySetting flag throws, which ends the action simulation and propagates
                    // out of MergeInteractionsIntoExperiment.
                    throw new System.NotSupportedException("GetDataGrabAction() is not allowed to return CalibrationActionType.ApplySetting.");
                }

                if (resultAction.HasFlag(Hardware.InteractionActionType.Marker))
                {
                    if (!this.channelMarkers.ContainsKey(channel))
                    {
                        this.channelMarkers[channel] = new List<Tuple<Hardware.IHardwareComponent, string>>();
                    }

                    this.channelMarkers[channel].Add(new Tuple<Hardware.IHardwareComponent, string>(hardware, marker));
                }
            }
        }

        /// <summary>
        /// Prunes out "unused" parameter groups from the hardware state. Take care: Additional hardware settings may
        /// be lost. Use only for interaction validation and action.
        /// </summary>
        /// <param name="hardwareState">The current valid ongoing hardware state.</param>
        /// <param name="camera">The camera which is the root of the observation path or null.</param>
        /// <param name="illuminationType">The illumination type which must be in path of the reflected/transmitted light path.</param>
        /// <returns>The pruned hardware state.</returns>
        private ParameterCollectionGroup PruneHardwareState(ParameterCollectionGroup hardwareState, Hardware.IHardwareComponent camera, IlluminationType illuminationType)
        {
            // Keeps a collection when its primary id follows the camera in the observation path,
            // lies in the illumination path of the given type, or belongs to a configured device
            // outside every light path. Example: with camera C and a transmitted channel, C's
            // observation successors, transmitted-path components and path-less devices are kept,
            // while components only in the reflected path are dropped.
            if (camera != null)
            {
                // Get all components which are in observation path
                var inObservationLightPath = new List<string>();
                if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.ObservationPath))
                {
                    inObservationLightPath = Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.ObservationPath].CollectSuccessors(camera.ComponentId);
                }

                // Get all components which are in illumination type light path
                var inIlluminationLightPath = new List<string>();
                // Only the two fluorescence types and Transmitted select an illumination path. Any
                // other type leaves the list empty, so only observation-path and path-less
                // components remain.
                switch (illuminationType)
                {
                    case IlluminationType.Fluorescence:
                        if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.ReflectedLightPath))
                        {
                            inIlluminationLightPath = Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.ReflectedLightPath].CollectSuccessors();
                        }

                        break;

                    case IlluminationType.Transmitted:
                        if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.TransmittedLightPath))
                        {
                            inIlluminationLightPath = Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.TransmittedLightPath].CollectSuccessors();
                        }

                        break;
                }

                // Collect all components which are in transmitted, refelected, oblique or observation light path
                var inAnyLightPath = new List<string>();
                // inAnyLightPath joins the reflected, transmitted, observation and oblique paths,
                // with all their successors and not just the camera's. It is used only to find
                // devices outside every path.
                if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.ReflectedLightPath))
                {
                    inAnyLightPath.AddRange(Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.ReflectedLightPath].CollectSuccessors());
                }

                if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.TransmittedLightPath))
                {
                    inAnyLightPath.AddRange(Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.TransmittedLightPath].CollectSuccessors());
                }

                if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.ObservationPath))
                {
                    inAnyLightPath.AddRange(Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.ObservationPath].CollectSuccessors());
                }

                if (Hardware.HardwareManager.Instance.MicroscopeConfiguration != null && Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths.ContainsKey(D.LightPathId.ObliqueLightPath))
                {
                    inAnyLightPath.AddRange(Hardware.HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[D.LightPathId.ObliqueLightPath].CollectSuccessors());
                }

                // Every configured device id not collected above counts as outside all paths and
                // is always kept.
                var notInAnyLightPath = Hardware.HardwareManager.Instance.MicroscopeConfiguration.Devices.Select(entry => entry.Id).ToList();
                notInAnyLightPath.RemoveAll(entry => inAnyLightPath.Contains(entry));

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Components, which are in observation path of camera {0}:", camera.ComponentId);
                    foreach (var id in inObservationLightPath)
                    {
                        Log.DebugFormat("  {0}", id);
                    }

                    Log.DebugFormat("Components, which are in illumination light path ({0}):", illuminationType);
                    foreach (var id in inIlluminationLightPath)
                    {
                        Log.DebugFormat("  {0}", id);
                    }

                    Log.DebugFormat("Components, which are not in any light path:");
                    foreach (var id in notInAnyLightPath)
                    {
                        Log.DebugFormat("  {0}", id);
                    }
                }

                var prunedHardwareState = new ParameterCollectionGroup();

                foreach (var collection in hardwareState)
                {
                    var id = collection.Id.Primary;
                    // Duplicates in the lists, from paths that overlap, make no difference here,
                    // since membership is only tested with Contains.
                    if (inObservationLightPath.Contains(id) || inIlluminationLightPath.Contains(id) || notInAnyLightPath.Contains(id))
                    {
                        prunedHardwareState.Add(collection);
                    }
                }

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Components in pruned hardware state (Camera: {0}, Illumination:{1}):", camera.ComponentId, illuminationType);
                    foreach (var collection in prunedHardwareState)
                    {
                        Log.DebugFormat("  {0}", collection.Id.Primary);
                    }
                }

                return prunedHardwareState;
            }

            // With no camera, nothing is pruned and the state is returned unchanged.
            return hardwareState;
        }

        /// <summary>
        /// Writes event marker for the given experiment context (experiment pause state).
        /// </summary>
        /// <param name="context">The experiment context to store the given event marker for.</param>
        /// <param name="eventMarkerType">The marker type to store.</param>
        /// <param name="eventStorage">The metadata of the event to store.</param>
        /// <param name="description">The event description.</param>
        private void WriteEventMarker(AF.ExperimentContext context, D.MarkerInformationData.MarkerType eventMarkerType, IXStorage eventStorage, string description)
        {
            // Short form used by the stop, pause, resume and jump markers: an empty name and white
            // as color.
            this.WriteEventMarker(context, eventMarkerType, eventStorage, description, string.Empty, System.Windows.Media.Colors.White);
        }

        /// <summary>
        /// Writes event marker for the given experiment context (experiment pause state).
        /// </summary>
        /// <param name="context">The experiment context to store the given event marker for.</param>
        /// <param name="eventMarkerType">The marker type to store.</param>
        /// <param name="eventStorage">The metadata of the event to store.</param>
        /// <param name="description">The event description.</param>
        /// <param name="name">The name of the event.</param>
        /// <param name="color">The color of the event.</param>
        private void WriteEventMarker(AF.ExperimentContext context, D.MarkerInformationData.MarkerType eventMarkerType, IXStorage eventStorage, string description, string name, Color color)
        {
            // A null context writes nothing. Otherwise the marker goes through the context's
            // MetadataHelper with duration 0 and the current UTC time.
            if (context != null)
            {
                context.Get<MetadataHelper>().AddEventMarker(eventMarkerType, eventStorage, 0, System.DateTime.UtcNow, description, name, color);
            }
        }

        /// <summary>
        /// Tests whether an experiment is a camera live experiment. If so, returns the participating components.
        /// </summary>
        /// <param name="experiment">The experiment to analyze.</param>
        /// <returns>Tuple: (true, list of participating components) if the experiment is a camera live.
        ///          Tuple: (false, null) otherwise.</returns>
        private Tuple<bool, List<string>> IsCameraLiveExperiment(AF.HardwareExperimentData experiment)
        {
            // Counts as live only when the experiment has a single block, that block is an
            // acquisition block and it passes HasSetupOrder for CameraLiveData. The list names the
            // imaging device of every live channel.
            if (experiment.ExperimentBlocks.Count == 1)
            {
                var acqBlock = experiment.ExperimentBlocks[0] as AF.AcquisitionBlockData;
                if (acqBlock != null)
                {
                    if (acqBlock.HasSetupOrder(new[] { typeof(CameraLiveData) }, true))
                    {
                        var live = acqBlock.GetDimensionSetup<CameraLiveData>();
                        // Devices of all live channels are listed, with no filter on activation.
                        var activeComponents = live.Channels.ConvertAll(c => c.ImagingDeviceName).ToList();
                        return new Tuple<bool, List<string>>(true, activeComponents);
                    }
                }
            }

            // Any other experiment gives (false, null), so callers must check Item1 before using
            // Item2.
            return new Tuple<bool, List<string>>(false, null);
        }

        /// <summary>
        /// Tests whether an experiment is a camera snap experiment. If so, returns the participating components.
        /// </summary>
        /// <param name="experiment">The experiment to analyze.</param>
        /// <returns>Tuple: (true, list of participating components) if the experiment is a camera snap.
        ///          Tuple: (false, null) otherwise.</returns>
        private Tuple<bool, List<string>> IsCameraSnapExperiment(AF.HardwareExperimentData experiment)
        {
            // The same single-block test with MultiTrackData as the setup. Unlike the live test,
            // only activated channels of activated tracks are listed; IsStartPossibleCore uses
            // only Item1 of this result.
            if (experiment.ExperimentBlocks.Count == 1)
            {
                var acqBlock = experiment.ExperimentBlocks[0] as AF.AcquisitionBlockData;
                if (acqBlock != null)
                {
                    if (acqBlock.HasSetupOrder(new[] { typeof(MultiTrackData) }, true))
                    {
                        var mtData = acqBlock.GetDimensionSetup<MultiTrackData>();

                        var activeTrackComponents = new List<string>();
                        foreach (var track in mtData.Tracks.Where(track => track.IsActivated))
                        {
                            foreach (var channel in track.Channels.Where(channel => channel.IsActivated))
                            {
                                activeTrackComponents.Add(channel.ImagingDeviceName);
                            }
                        }

                        // An acquisition with no activated channel still counts as a snap, with an
                        // empty list.
                        return new Tuple<bool, List<string>>(true, activeTrackComponents);
                    }
                }
            }

            return new Tuple<bool, List<string>>(false, null);
        }

        /// <summary>
        /// Callback invoked after a track has been simulated.
        /// </summary>
        internal delegate void SimulationAfterTrackDelegate(
            int blockIndex,
            TrackData track,
            ParameterCollectionGroup hardwareState,
            ParameterCollectionGroup afterTrackSetting);

        /// <summary>
        /// Callback invoked before a track is simulated.
        /// </summary>
        internal delegate void SimulationBeforeTrackDelegate(
            int blockIndex,
            TrackData track,
            ParameterCollectionGroup hardwareState,
            ParameterCollectionGroup beforeTrackSetting);

        /// <summary>
        /// Callback invoked when a camera acquisition of a channel is simulated.
        /// </summary>
        internal delegate void SimulationCameraAcquisitionDelegate(
            int blockIndex,
            ChannelData channel,
            ParameterCollectionGroup hardwareState);
    }
}
