/*
 * Builds proposal collections in stages from a rulebook and the microscope's light path tree, then
 * rates them for a set of contrast objects and turns them into experiment, smart or stupid
 * proposals. Callers normally go through DoSmartSetup or DoStupidSetup. These initialize on
 * demand, check the hardware under the specimen and the contrast objects, rate the path, channel
 * and track proposals, and build the final collections. Initialization moves State forward one
 * enum value at a time; each step fills the next collection from the ones before it and updates a
 * progress field that a ProgressJob closure reads. The rulebook, specimen and proposal collections
 * are shared state, which Reset empties when a configuration or user dye notification arrives on
 * the WPF dispatcher, and the next public call rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// This is the main class of the Smart Setup engine.
    /// </summary>
    public class SmartSetupEngine
    {
        /// <summary>
        /// Even if the light level, which a given light path device contributes to the overall light level,
        /// is too small to detect it with the currently selected camera, it might still be needed to select
        /// a specific component to get the signal-to-noise ratio right. To allow the engine to simulate such
        /// situations and to favor specific components in such situations, the engine artificially increases
        /// the light level which a given light path device achieves when it is selected. To do this, it needs
        /// to set a threshold for all calculations.
        /// </summary>
        private const double SignalThreshold = 0.01;

        /// <summary>
        /// Backing field for State. Every write goes through the State setter so that each change
        /// raises EngineStateChanged, while reads inside the class use the field directly.
        /// </summary>
        private SmartSetupEngineState state;
        private DeviceManager deviceManager;
        private Microscope microscope;
        private AcquisitionDeviceManager acquisitionDeviceManager;
        private DyeManager dyeManager;
        private Specimen specimen;
        /// <summary>
        /// Delegate behind the explicit EngineStateChanged accessors; the State setter invokes it
        /// synchronously on whichever thread changes the state.
        /// </summary>
        private EventHandler<EngineStateChangedEventArgs> engineStateChanged;
        /// <summary>
        /// Starts at 1 and is never reset, so initialization progress reports 0.01 (its weight)
        /// before any stage has run.
        /// </summary>
        private double initialProgress = 1;
        /// <summary>
        /// Per-stage progress values from 0 to 1. The simple stages set theirs to 1 when done, the
        /// node, path, channel and track collections advance theirs through ref parameters, and
        /// Reset sets them back to 0.
        /// </summary>
        private double rulebookProgress;
        private double generalProgress;
        private double deviceProgress;
        private double nodeProgress;
        private double pathProgress;
        private double channelProgress;
        private double trackProgress;

        /// <summary>
        /// Stage weights for CalculateInitializationProgress. They sum to exactly 1.0, and node
        /// proposals take 0.9 of it. Example: with the initial, rulebook and general stages
        /// complete and the rest at 0, progress is 0.01 + 0.01 + 0.01 = 0.03.
        /// </summary>
        private const double InitialWeight = 0.01;
        private const double RulebookWeight = 0.01;
        private const double GeneralWeight = 0.01;
        private const double DeviceWeight = 0.01;
        private const double NodeWeight = 0.9;
        private const double PathWeight = 0.02;
        private const double ChannelWeight = 0.02;
        private const double TrackWeight = 0.02;

        /// <summary>
        /// Whether the rulebook should be forced to be reloaded, even if a rulebook persistence file already exists.
        /// A rulebook persistence file is being created automatically after the rulebook has been initialized for
        /// the first time.
        /// </summary>
        private const bool ForceRulebookReload = false;

        private const bool ForceModesReload = false;

        /// <summary>
        /// These collections are created once and are never replaced, only cleared by Reset. A
        /// reference obtained from one of the public properties therefore stays the same object and
        /// simply shows empty contents after a reset.
        /// </summary>
        private Rulebook rulebook = new Rulebook();
        /// <summary>
        /// Modes are loaded once by the constructor; Reset does not clear them.
        /// </summary>
        private SmartSetupModes modes = new SmartSetupModes();
        private GeneralProposalCollection generalProposals = new GeneralProposalCollection();
        private DeviceProposalCollection deviceProposals = new DeviceProposalCollection();
        private NodeProposalCollection nodeProposals = new NodeProposalCollection();
        private PathProposalCollection pathProposals = new PathProposalCollection();
        private ChannelProposalCollection channelProposals = new ChannelProposalCollection();
        private TrackProposalCollection trackProposals = new TrackProposalCollection();
        /// <summary>
        /// One logger shared by all engine instances, used for debug messages when proposal
        /// creation fails.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SmartSetupEngine));

        /// <summary>
        /// The device and dye managers must be handled by constructor injection to avoid unwanted side effects when the engine's
        /// properties are set in an undefined order.
        /// </summary>
        public SmartSetupEngine(DeviceManager deviceManager, DyeManager dyeManager)
        {
            // Both managers are required up front because the constructor subscribes to their
            // events right away.
            if (deviceManager == null)
                throw new ArgumentNullException("The Smart Setup engine requires a valid device manager.");
            if (dyeManager == null)
                throw new ArgumentNullException("The Smart Setup engine requires a valid dye manager.");
            this.deviceManager = deviceManager;
            this.dyeManager = dyeManager;
            // Configuration responses and user dye changes both end in a queued Reset, which drops
            // every proposal built so far.
            this.deviceManager.ServiceResponseAvailable += DeviceManager_ServiceResponseAvailable;
            this.dyeManager.UserDyesChanged += FluorescenceDyeManager_UserDyesChanged;
            // The microscope singleton is read once here and may be null;
            // InitializeGeneralProposals checks it before use and breaks initialization if it is
            // missing.
            microscope = Microscope.Instance;
            acquisitionDeviceManager = AcquisitionDeviceManager.Instance;
            // The acquisition device manager is optional, and the camera-change subscription is
            // made only when it exists.
            if (acquisitionDeviceManager != null)
                acquisitionDeviceManager.ActiveImagingDeviceChanged += Microscope_ActiveImmediateCameraChanged;
            // Modes are loaded or created at construction, not during Initialize. The returned
            // value is not checked, because load, create and save failures are only logged.
            InitializeModes();
        }

        /// <summary>
        /// OnEngineStateChanged
        /// </summary>
        public class EngineStateChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The argument for the OnEngineStateChanged event
            /// </summary>
            public EngineStateChangedEventArgs(SmartSetupEngineState state)
            {
                // The setter is private, so the state carried by the event args is fixed at the
                // moment the event is raised.
                State = state;
            }

            /// <summary>
            /// Gets or sets the State
            /// </summary>
            public SmartSetupEngineState State
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// OnEngineStateChanged
        /// </summary>
        public event EventHandler<EngineStateChangedEventArgs> EngineStateChanged
        {
            // The accessors forward to the private delegate field, which the State setter reads
            // when raising the event.
            add { engineStateChanged += value; }
            remove { engineStateChanged -= value; }
        }

        /// <summary>
        /// Gets the state of the Smart Setup engine
        /// </summary>
        public SmartSetupEngineState State
        {
            get
            {
                return state;
            }
            private set
            {
                state = value;
                // The event is raised on every assignment, even if the value did not change.
                // During InitializeEngine, subscribers therefore see every intermediate state in
                // turn, and Reset always raises Uninitialized.
                if (engineStateChanged != null)
                    engineStateChanged(this, new EngineStateChangedEventArgs(state));
            }
        }

        /// <summary>
        /// Gets whether the engine has been initialized
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                // False for every intermediate state and for Broken, so the public entry points
                // call Initialize in all of those cases.
                return state == SmartSetupEngineState.Initialized;
            }
        }

        /// <summary>
        /// Gets the rulebook of the Smart Setup engine
        /// </summary>
        public Rulebook Rulebook
        {
            get
            {
                // Returns the live rulebook, which Reset clears and the next initialization
                // reloads.
                return rulebook;
            }
        }
        /// <summary>
        /// Gets the acquisition modes of the Smart Setup engine
        /// </summary>
        public SmartSetupModes Modes
        {
            get
            {
                return modes;
            }
        }

        /// <summary>
        /// Gets the general proposals of the Smart Setup engine
        /// </summary>
        public GeneralProposalCollection GeneralProposals
        {
            get
            {
                // The first item of this collection supplies the general proposal for
                // CreateSmartProposals and CreateStupidProposals.
                return generalProposals;
            }
        }

        /// <summary>
        /// Gets the device proposals of the Smart Setup engine
        /// </summary>
        public DeviceProposalCollection DeviceProposals
        {
            get
            {
                return deviceProposals;
            }
        }

        /// <summary>
        /// Gets the node proposals of the Smart Setup engine
        /// </summary>
        public NodeProposalCollection NodeProposals
        {
            get
            {
                return nodeProposals;
            }
        }

        /// <summary>
        /// Gets the path proposals of the Smart Setup engine
        /// </summary>
        public PathProposalCollection PathProposals
        {
            get
            {
                return pathProposals;
            }
        }

        /// <summary>
        /// Gets the channel proposals of the Smart Setup engine
        /// </summary>
        public ChannelProposalCollection ChannelProposals
        {
            get
            {
                return channelProposals;
            }
        }

        /// <summary>
        /// Gets the track proposals of the Smart Setup engine
        /// </summary>
        public TrackProposalCollection TrackProposals
        {
            get
            {
                return trackProposals;
            }
        }

        /// <summary>
        /// Checks whether the current setup is a valid input for the Smart Setup.
        /// Currently only one transmitted light and one epifluorescence track can be combined
        /// and only with a maximum of four different channels.
        /// </summary>
        public static bool ValidateContrastObjects(ContrastObjectCollection contrastObjects, out string message)
        {
            // Set message to an empty string in each case to satisfy the compiler and avoid any side effects.
            message = string.Empty;
            // Checks run in a fixed order and the first failure sets the message and returns
            // false. An empty collection is rejected before any count check.
            if (contrastObjects.IsEmpty)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "Validation_Error_NoChannels",
                    "No channels have been selected.");
                return false;
            }
            // At most one transmitted light and one reflected light item are accepted. Example:
            // two transmitted light items fail here even if nothing else is selected.
            if (contrastObjects.TransmittedLightItems.Count > 1)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "Validation_Error_TooManyTransmittedLightChannels",
                    "Smart Setup does not support multiple transmitted light channels.");
                return false;
            }
            if (contrastObjects.ReflectedLightItems.Count > 1)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "Validation_Error_TooManyReflectedLightChannels",
                    "Smart Setup does not support multiple reflected light channels.");
                return false;
            }
            // The limit of four counts fluorescence items only, so four fluorescence items plus
            // one transmitted light item pass this check.
            if (contrastObjects.FluorescenceItems.Count > 4)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "Validation_Error_TooManyFluorescenceChannels",
                    "Smart Setup does not support more than four fluorescence channels.");
                return false;
            }
            // Fluorescence may be combined with transmitted light but not with reflected light.
            // Without fluorescence, transmitted and reflected light exclude each other, so
            // reflected light can only be used on its own.
            if (contrastObjects.FluorescenceUsed)
            {
                if (contrastObjects.ReflectedLightUsed)
                {
                    message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Validation_Error_FluorescenceAndReflectedLightChannels",
                        "Smart Setup does not support fluorescence and reflected light channels at the same time.");
                    return false;
                }
            }
            else
            {
                if (contrastObjects.TransmittedLightUsed && contrastObjects.ReflectedLightUsed)
                {
                    message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Validation_Error_TransmittedAndReflectedLightChannels",
                        "Smart Setup does not support transmitted light and reflected light channels at the same time.");
                    return false;
                }
            }
            // Names are compared by exact string equality through List.Contains, so the second
            // item with a name already seen fails. Example: two channels both named "DAPI" are
            // rejected, but "DAPI" and "dapi" are not.
            List<string> channelNames = new List<string>();
            foreach (ChannelContrastObject co in contrastObjects.Items)
            {
                if (channelNames.Contains(co.Name))
                {
                    message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Validation_Error_DuplicateChannels",
                        "Smart Setup does not support duplicate channels.");
                    return false;
                }
                channelNames.Add(co.Name);
            }
            // Only items that are FluorescenceContrastObject instances are checked for dye
            // spectra; other entries in FluorescenceItems pass without a check.
            foreach (ChannelContrastObject co in contrastObjects.FluorescenceItems)
            {
                FluorescenceContrastObject fco = co as FluorescenceContrastObject;
                if (fco != null)
                {
                    // An emission spectrum is required in every case.
                    if (fco.Dye.EmissionSpectrum == null)
                    {
                        message = Localizer.Instance.GetGroupedString(
                            "SmartSetup",
                            "Validation_Error_NoDyeEmissionData",
                            "The selected fluorescent dye does not provide emission data.");
                        return false;
                    }
                    // For excitation, either an excitation or an extinction spectrum is enough;
                    // only a dye with neither is rejected.
                    if (fco.Dye.ExcitationSpectrum == null && fco.Dye.ExtinctionSpectrum == null)
                    {
                        message = Localizer.Instance.GetGroupedString(
                            "SmartSetup",
                            "Validation_Error_NoDyeExcitationData",
                            "The selected fluorescent dye does not provide excitation data.");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether the current setup contains all components required for the Smart Setup.
        /// </summary>
        public static bool PerformSanityCheck(ContrastObjectCollection contrastObjects, LightPathDevice root, out string message)
        {
            // Set message to an empty string in each case to satisfy the compiler and avoid any side effects.
            message = string.Empty;
            // All three searches run before any result is checked, and each walks the tree from
            // root through the light path of the given type.
            bool observationPathFound = FindLightSink(root, LightPathType.Observation);
            bool transmittedLightPathFound = FindLightSource(root, LightPathType.Transmitted);
            bool reflectedLightPathFound = FindLightSource(root, LightPathType.Reflected);
            // An observation detector is always required. Light sources are required only for the
            // kinds of light actually used by the contrast objects.
            if (!observationPathFound)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "SanityCheck_Error_NoObservationLightSink",
                    "No camera was found in the observation beam path of the microscope.\n" +
                    "Make sure that the camera is properly configured and check the cabling and power supply.");
                return false;
            }
            if (contrastObjects.TransmittedLightUsed && !transmittedLightPathFound)
            {
                message = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "SanityCheck_Error_NoTransmittedLightSource",
                    "No source of illumination was found in the transmitted light beam path of the microscope.\n" +
                    "Make sure that the light source is properly configured and check the cabling and power supply.");
                return false;
            }
            // Fluorescence uses the reflected light path, so it needs a reflected light source
            // just as reflected light channels do.
            if (contrastObjects.ReflectedLightUsed || contrastObjects.FluorescenceUsed)
            {
                if (!reflectedLightPathFound)
                {
                    message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "SanityCheck_Error_NoReflectedLightSource",
                        "No source of illumination was found in the reflected light beam path of the microscope.\n" +
                        "Make sure that the light source is properly configured and check the cabling and power supply.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the list of camera ids which belong to the same two-camera set as the given camera id,
        /// or a list containing only the given camera id if the microscope has no two-camera set at all
        /// or if the given camera id does not belong to any two-camera set.
        /// </summary>
        public static List<string> FindValidCameraIds(LightPathDevice root, string validCameraId)
        {
            // Camera sets are rebuilt from the tree on every call, so a changed configuration is
            // picked up without any caching.
            Dictionary<string, List<string>> sets = FindCompatibleCameraSets(root);
            // Falls back to the selected id alone when no set contains it, including when the tree
            // has no two-camera adapter at all.
            List<string> validCameraIds = new List<string>() { validCameraId };
            foreach (List<string> set in sets.Values)
            {
                // The first set containing the id is returned as it is, with every camera under
                // the same adapter. Example: selecting "C1" when an adapter holds "C1" and "C2"
                // gives both ids.
                if (set.Contains(validCameraId))
                {
                    validCameraIds = set;
                    break;
                }
            }
            return validCameraIds;
        }

        /// <summary>
        /// Checks recursively from the given light path element whether it has a light source in its downstream light path.
        /// </summary>
        private static bool FindLightSource(LightPathDevice device, LightPathType type)
        {
            // Depth-first search. Only devices without successors on this path are tested, so an
            // emitter in the middle of the path does not count; the first working emitter leaf
            // found ends the search.
            LightPathInformation information = device.GetLightPath(type);
            if (information.Successors.Count == 0)
                return device.Configuration.IsEmitter && !device.Configuration.IsBroken;
            foreach (LightPathDevice successor in information.Successors)
            {
                if (FindLightSource(successor, type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks recursively from the given light path element whether it has a light sink in its downstream light path.
        /// </summary>
        private static bool FindLightSink(LightPathDevice device, LightPathType type)
        {
            // Mirrors FindLightSource but accepts a leaf that is a working detector, which is used
            // to confirm that a camera exists on the observation path.
            LightPathInformation information = device.GetLightPath(type);
            if (information.Successors.Count == 0)
                return device.Configuration.IsDetector && !device.Configuration.IsBroken;
            foreach (LightPathDevice successor in information.Successors)
            {
                if (FindLightSink(successor, type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Find two-camera sets like in DoubleChannelAdapter, TwoTVCamerasChanger.
        /// </summary>
        public static Dictionary<string, List<string>> FindCompatibleCameraSets(LightPathDevice root)
        {
            // Maps each adapter's component id to the ids of the imaging devices beneath it on the
            // observation path. Adapters with no camera below them get no entry.
            Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>();
            // An empty parent means no adapter has been passed yet, so cameras above any adapter
            // are left out of every set.
            FindCompatibleCameraSetsRecursive(root, sets, string.Empty);
            return sets;
        }

        /// <summary>
        /// Find two-camera sets like in DoubleChannelAdapter, TwoTVCamerasChanger.
        /// </summary>
        private static void FindCompatibleCameraSetsRecursive(LightPathDevice device, Dictionary<string, List<string>> sets, string parent)
        {
            // Reaching one of these adapter types makes it the parent for its whole subtree. A
            // nested adapter overrides the outer one for the devices below it.
            if (device is DoubleCameraAdapter || device is DoubleCameraAdapterChanger || device is TwoTVCamerasChanger || device is YokogawaCSUPortChanger)
                parent = device.ComponentId.Id;
            ImagingDevice cameraDevice = device as ImagingDevice;
            // An imaging device is recorded under the nearest adapter above it. Example: adapter
            // "A" with cameras "C1" and "C2" below gives { "A": ["C1", "C2"] }.
            if (cameraDevice != null && !string.IsNullOrEmpty(parent))
            {
                if (!sets.ContainsKey(parent))
                    sets[parent] = new List<string>();
                sets[parent].Add(device.ComponentId.Id);
            }
            // The walk always follows the observation path, whatever path the caller is interested
            // in.
            foreach (LightPathDevice successor in device.ObservationPath.Successors)
            {
                FindCompatibleCameraSetsRecursive(successor, sets, parent);
            }
        }

        /// <summary>
        /// Initializes the Smart Setup engine. Most of the time it is not necessary to call this method explicitly, since all public
        /// methods of the Smart Setup engine which require an initialized state will call this method automatically.
        /// </summary>
        public void Initialize()
        {
            // Returns at once when already initialized. From a partial state, the remaining stages
            // continue from where they stopped.
            if (IsInitialized)
                return;
            // Captured by the job's error closure, so the job can report an exception once the
            // catch block below has stored it.
            Exception error = null;
            // The job reads progress through CalculateInitializationProgress on demand. Its cancel
            // function does nothing, so initialization cannot be cancelled.
            ProgressJob

            // create progress job
            job = ProgressJob.Create(
                // function to query progress
                () =>
                {
                    return CalculateInitializationProgress();
                },
                // function to get an error
                () =>
                {
                    return error;
                },
                // optional function to cancel
                () => { });
            job.Name = Localizer.Instance.GetGroupedString(
                "SmartSetup",
                "Initialization_ProgressJob_Name",
                "Smart Setup");
            job.Message = Localizer.Instance.GetGroupedString(
                "SmartSetup",
                "Initialization_ProgressJob_Message",
                "Initializing...");
            // The job is registered before the work starts and is always removed in the finally
            // block, whether initialization succeeds or fails.
            ApplicationJobManager.Instance.Add(job);
            try
            {
                // do all the work
                bool initialized = InitializeEngine(SmartSetupEngineState.Initialized);
                if (!initialized)
                {
                    string message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Initialization_Error_InitializationFailed",
                        "The Smart Setup engine could not be initialized.");
                    // The engine stays Broken after this, and InitializeEngine refuses to continue
                    // from Broken, so every later Initialize call throws again until Reset sets
                    // the state back to Uninitialized.
                    throw new SmartException(message);
                }
            }
            catch (Exception ex)
            {
                // this is called in case an error occurs
                error = ex;
                // Rethrows the original exception after recording it, keeping its stack trace.
                throw;
            }
            finally
            {
                ApplicationJobManager.Instance.Remove(job);
            }
        }

        /// <summary>
        /// Calculates the overall progress of the engine initialization and returns it as a value between 0 and 1.
        /// </summary>
        /// <returns>Returns the overall progress of the initialization process.</returns>
        private double CalculateInitializationProgress()
        {
            // Weighted sum of the stage fields on a scale of 0 to 1. Example: everything done
            // except node proposals at half gives 0.04 + 0.9 × 0.5 + 0 for the later stages =
            // 0.49.
            double progress =
                InitialWeight * initialProgress +
                RulebookWeight * rulebookProgress +
                GeneralWeight * generalProgress +
                DeviceWeight * deviceProgress +
                NodeWeight * nodeProgress +
                PathWeight * pathProgress +
                ChannelWeight * channelProgress +
                TrackWeight * trackProgress;
            return progress;
        }

        /// <summary>
        /// Performs the initialization task required to reach the target state and returns the state which has been reached as a result.
        /// When an initialization task fails, the returned state will be SmartSetupEngineState.Broken.
        /// </summary>
        private SmartSetupEngineState PerformInitializationTask(SmartSetupEngineState targetState)
        {
            // Any target without a case here, such as Uninitialized, leaves ok false and therefore
            // yields Broken.
            bool ok = false;
            // Each case builds one stage from the ones completed before it, so the stages only
            // work in enum order as driven by InitializeEngine.
            switch (targetState)
            {
                case SmartSetupEngineState.RulebookLoaded:
                    ok = InitializeRulebook();
                    break;
                case SmartSetupEngineState.GeneralProposalsMade:
                    ok = InitializeGeneralProposals();
                    break;
                case SmartSetupEngineState.DeviceProposalsMade:
                    ok = InitializeDeviceProposals();
                    break;
                case SmartSetupEngineState.NodeProposalsMade:
                    ok = InitializeNodeProposals();
                    break;
                case SmartSetupEngineState.PathProposalsMade:
                    ok = InitializePathProposals();
                    break;
                case SmartSetupEngineState.ChannelProposalsMade:
                    ok = InitializeChannelProposals();
                    break;
                case SmartSetupEngineState.TrackProposalsMade:
                    ok = InitializeTrackProposals();
                    break;
                // The final state does no work; it only marks that all collections are built.
                case SmartSetupEngineState.Initialized:
                    ok = true;
                    break;
            }
            if (!ok)
                return SmartSetupEngineState.Broken;
            return targetState;
        }

        /// <summary>
        /// Initializes the rulebook.
        /// </summary>
        private bool InitializeRulebook()
        {
            // The persistence file lives under the per-user application data folder, at the
            // relative path given by Rulebook.
            string applicationData = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData);
            string persistenceFile = Path.Combine(applicationData, Rulebook.GetPersistenceFilePath());
            FileInfo fileInfo = new FileInfo(persistenceFile);
            // File existence is sampled once here, and that single value decides both whether to
            // load and whether to save.
            bool persistenceFileExists = fileInfo.Exists;
            bool loaded = false;
            bool created = false;

            // A load failure is logged, and loaded stays false so that the rules are rebuilt
            // below.
            if (persistenceFileExists)
            {
                try
                {
                    rulebook.LoadRules(persistenceFile);
                    loaded = true;
                }
                catch (Exception ex)
                {
                    string message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Rulebook_Error_LoadFailed",
                        "The Smart Setup rulebook could not be loaded.");
                    string narrative = ex.Message;
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Failure, message, narrative));
                }
            }

            // A create failure is also only logged; the step still succeeds with whatever the
            // rulebook holds.
            if (!loaded)
            {
                // If the rulebook is not ready yet, it will be created:
                try
                {
                    rulebook.CreateRules();
                    created = true;
                }
                catch (Exception ex)
                {
                    string message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Rulebook_Error_CreateFailed",
                        "The Smart Setup rulebook could not be created.");
                    string narrative = ex.Message;
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Failure, message, narrative));
                }
            }

            // Saving happens only when no file existed at the start and the rules were created. If
            // an existing file failed to load, the rebuilt rules are not written back, and the same
            // file is tried again on the next initialization.
            if (!persistenceFileExists && created)
            {
                // If the rulebook persistence file doesn't yet exist, it will be created as soon as the rulebook is ready:
                try
                {
                    rulebook.SaveRules(persistenceFile);
                }
                catch (Exception ex)
                {
                    string message = Localizer.Instance.GetGroupedString(
                        "SmartSetup",
                        "Rulebook_Error_SaveFailed",
                        "The Smart Setup rulebook could not be saved.");
                    string narrative = ex.Message;
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Failure, message, narrative));
                }
            }
            // This stage always reports completion and returns true, so rulebook problems never
            // make the engine Broken; they appear only in the local event log.
            rulebookProgress = 1;
            return true;
        }

        /// <summary>
        /// Initializes the acquisition modes.
        /// </summary>
        private bool InitializeModes()
        {
            // Same load, create, then save-if-absent sequence as InitializeRulebook, applied to
            // the acquisition modes and their own persistence file.
            string applicationData = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData);
            string persistenceFile = Path.Combine(applicationData, SmartSetupModes.GetPersistenceFilePath());
            FileInfo fileInfo = new FileInfo(persistenceFile);
            bool persistenceFileExists = fileInfo.Exists;
            bool loaded = false;
            bool created = false;

            if (persistenceFileExists)
            {
                try
                {
                    modes.LoadModes(persistenceFile);
                    loaded = true;
                }
                catch (Exception ex)
                {
                    LocalEventLog.Instance.Add(
                        new UserInformation(
                        UserInformationType.Failure,
                        Localizer.Instance.GetGroupedString(
                            "SmartSetup",
                            "Modes_Error_LoadFailed",
                            "The Smart Setup modes could not be loaded."),
                        ex.Message));
                }
            }

            if (!loaded)
            {
                // If the acquisition modes are not ready yet, they will be created:
                try
                {
                    modes.CreateModes();
                    created = true;
                }
                catch (Exception ex)
                {
                    LocalEventLog.Instance.Add(
                        new UserInformation(
                        UserInformationType.Failure,
                        Localizer.Instance.GetGroupedString(
                            "SmartSetup",
                            "Modes_Error_CreateFailed",
                            "The Smart Setup modes could not be created."),
                        ex.Message));
                }
            }

            if (!persistenceFileExists && created)
            {
                // If the acquisition modes persistence file doesn't yet exist, it will be created as soon as the modes are ready:
                try
                {
                    modes.SaveModes(persistenceFile);
                }
                catch (Exception ex)
                {
                    LocalEventLog.Instance.Add(
                        new UserInformation(
                        UserInformationType.Failure,
                        Localizer.Instance.GetGroupedString(
                            "SmartSetup",
                            "Modes_Error_SaveFailed",
                            "The Smart Setup modes could not be saved."),
                        ex.Message));
                }
            }

            // Always true; failures are only logged to the local event log.
            return true;
        }

        /// <summary>
        /// Initializes the general proposals.
        /// </summary>
        private bool InitializeGeneralProposals()
        {
            // Cleared first, so a failed lookup leaves no specimen from an earlier run.
            specimen = null;
            if (microscope != null)
                specimen = microscope.GetDeviceByLocation("MTBObject") as Specimen;
            // A missing microscope or specimen fails this stage and makes the engine Broken.
            if (specimen == null)
                return false;
            generalProposals.CreateProposals(this.rulebook, microscope);
            generalProgress = 1;
            return true;
        }

        /// <summary>
        /// Initializes the device proposals.
        /// </summary>
        private bool InitializeDeviceProposals()
        {
            // Depends on the specimen found in the general stage, so it must run after that stage.
            deviceProposals.CreateProposals(rulebook, specimen);
            deviceProgress = 1;
            return true;
        }

        /// <summary>
        /// Initializes the node proposals.
        /// </summary>
        private bool InitializeNodeProposals()
        {
            // The field is passed by ref so the collection can advance nodeProgress while it
            // works. The node stage carries 0.9 of the initialization weight.
            nodeProposals.CreateProposals(rulebook, deviceProposals, specimen, ref nodeProgress);
            return true;
        }

        /// <summary>
        /// Initializes the path proposals.
        /// </summary>
        private bool InitializePathProposals()
        {
            // Path proposals are built from the node proposals, channel proposals from paths and
            // track proposals from channels; each stage needs the one before it.
            pathProposals.CreateProposals(rulebook, nodeProposals, ref pathProgress);
            return true;
        }

        /// <summary>
        /// Initializes the channel proposals.
        /// </summary>
        private bool InitializeChannelProposals()
        {
            channelProposals.CreateProposals(rulebook, pathProposals, ref channelProgress);
            return true;
        }

        /// <summary>
        /// Initializes the track proposals.
        /// </summary>
        private bool InitializeTrackProposals()
        {
            trackProposals.CreateProposals(rulebook, channelProposals, ref trackProgress);
            return true;
        }

        /// <summary>
        /// Calculates the rating values for the current set of valid, visible, and enabled proposals according
        /// to the given contrast object. The valid setup must be determined before calling this method.
        /// </summary>
        /// <param name="contrastObjects">The collection of contrast objects which describe the experimental setup.</param>
        public void CalculateRatings(ContrastObjectCollection contrastObjects)
        {
            // Ensures all collections exist before any rules or ratings are applied to them.
            if (!IsInitialized)
                Initialize();
            // Context-sensitive rules are applied in build order, from nodes through tracks,
            // before any rating is calculated.
            nodeProposals.ApplyContextSensitiveRules(rulebook);
            pathProposals.ApplyContextSensitiveRules(rulebook);
            channelProposals.ApplyContextSensitiveRules(rulebook);
            trackProposals.ApplyContextSensitiveRules(rulebook);
            CalculateRatingsWithProgress(contrastObjects);
        }

        /// <summary>
        /// Rates paths, then channels, then tracks under a cancellable progress job. Node ratings
        /// are not calculated here.
        /// </summary>
        private void CalculateRatingsWithProgress(ContrastObjectCollection contrastObjects)
        {
            // Set by the job's cancel function and checked only between steps, so a running step
            // always finishes before cancellation takes effect.
            bool cancel = false;
            Exception error = null;
            // These locals shadow the fields of the same names, so rating progress never touches
            // the initialization progress fields. Node progress starts at 1 because there is no
            // node step.
            double nodeProgress = 1;
            double pathProgress = 0;
            double channelProgress = 0;
            double trackProgress = 0;
            // The weights sum to 1.0 and are scaled by 100 below, so the job reports a percentage
            // that starts at 1. Example: paths done and channels half done gives 100 × (0.01 + 0.9
            // + 0.015) = 92.5.
            double nodeWeight = 0.01;
            double pathWeight = 0.9;
            double channelWeight = 0.03;
            double trackWeight = 0.06;
            ProgressJob job = ProgressJob.Create(
                // function to query progress
                () =>
                {
                    return 100 * (
                        nodeWeight * nodeProgress +
                        pathWeight * pathProgress +
                        channelWeight * channelProgress +
                        trackWeight * trackProgress
                    );
                },
                // function to get an error
                () =>
                {
                    return error;
                },
                // optional function to cancel
                () =>
                {
                    cancel = true;
                });
            job.Name = Localizer.Instance.GetGroupedString(
                "SmartSetup",
                "Calculation_ProgressJob_Name",
                "Smart Setup");
            job.Message = Localizer.Instance.GetGroupedString(
                "SmartSetup",
                "Calculation_ProgressJob_Message",
                "Calculating...");
            ApplicationJobManager.Instance.Add(job);

            try
            {
                // do all the work
                DispatcherHelper.DoEvents();
                // Each step updates its local progress through ref while it runs.
                CalculatePathRatings(contrastObjects, ref pathProgress);
                // After a cancel, the remaining steps are skipped, and their collections keep
                // whatever ratings they had before.
                if (cancel)
                    return;
                DispatcherHelper.DoEvents();
                CalculateChannelRatings(contrastObjects, ref channelProgress);
                if (cancel)
                    return;
                DispatcherHelper.DoEvents();
                CalculateTrackRatings(contrastObjects, ref trackProgress);
                if (cancel)
                    return;
                DispatcherHelper.DoEvents();
            }
            catch (Exception ex)
            {
                // this is called in case an error occurs
                error = ex;
                // Stores the exception for the job's error closure, then rethrows it unchanged.
                throw;
            }
            finally
            {
                // Also runs on the early returns after a cancel, so the job is always removed.
                ApplicationJobManager.Instance.Remove(job);
            }
        }

        /// <summary>
        /// Generates smart proposals according to the given contrast objects.
        /// </summary>
        public SmartProposalCollection DoSmartSetup(ContrastObjectCollection contrastObjects, string selectedCameraId)
        {
            // Uses only the selected camera, without expanding to its two-camera set.
            return DoSmartSetup(contrastObjects, selectedCameraId, false);
        }

        /// <summary>
        /// Generates smart proposals according to the given contrast objects.
        /// </summary>
        public SmartProposalCollection DoSmartSetup(ContrastObjectCollection contrastObjects, string selectedCameraId, bool allowDualCamera)
        {
            // Initialization must come first, because the sanity check below walks the tree from
            // the specimen that initialization looks up.
            if (!IsInitialized)
                Initialize();
            string message;
            bool ok;
            // Hardware is checked before the request itself, so a missing camera or light source
            // is reported even when the contrast objects are also invalid.
            ok = PerformSanityCheck(contrastObjects, specimen, out message);
            if (!ok)
                throw new SmartException(message);
            ok = ValidateContrastObjects(contrastObjects, out message);
            if (!ok)
                throw new SmartException(message);
            List<string> validCameraIds;
            // With dual camera allowed, every camera sharing an adapter with the selected one
            // becomes a valid id; otherwise only the selected id is used.
            if (allowDualCamera)
                validCameraIds = FindValidCameraIds(specimen, selectedCameraId);
            else
                validCameraIds = new List<string>() { selectedCameraId };
            try
            {
                // Rating failures are rethrown as SmartException with the localized prefix and the
                // original message. The original stack trace is not carried over.
                CalculateRatings(contrastObjects);
            }
            catch (Exception ex)
            {
                string format = Localizer.Instance.GetGroupedString(
                    "SmartSetup",
                    "Calculation_Error_CalculationFailedFormat",
                    "Smart Setup rating calculation failed: {0}");
                message = string.Format(format, ex.Message);
                throw new SmartException(message);
            }
            ExperimentProposalCollection experimentProposals;
            try
            {
                // Uses the fixed SignalThreshold, so undetectably small light levels are still
                // raised to at least 0.01 as described for that constant.
                experimentProposals = CreateExperimentProposals(contrastObjects, validCameraIds, SignalThreshold);
            }
            catch (Exception ex)
            {
                // Failures in proposal creation are logged at debug level and rethrown as they
                // are.
                log.DebugFormat("No experiment proposals were found: {0}", ex.Message);
                throw;
            }
            SmartProposalCollection smartProposals;
            try
            {
                smartProposals = CreateSmartProposals(contrastObjects, experimentProposals);
            }
            catch (Exception ex)
            {
                log.DebugFormat("No smart experiment proposals were found: {0}", ex.Message);
                throw;
            }
            return smartProposals;
        }

        /// <summary>
        /// Generates stupid proposals according to the given contrast objects.
        /// </summary>
        public StupidProposalCollection DoStupidSetup(ChannelContrastObject contrastObject, string selectedCameraId, ParameterCollection immediateCameraParameters)
        {
            // Uses only the selected camera; in this overload dual camera is off.
            return DoStupidSetup(contrastObject, selectedCameraId, immediateCameraParameters, false);
        }

        /// <summary>
        /// Generates stupid proposals according to the given contrast objects.
        /// </summary>
        public StupidProposalCollection DoStupidSetup(ChannelContrastObject contrastObject, string selectedCameraId, ParameterCollection immediateCameraParameters, bool allowDualCamera)
        {
            if (!IsInitialized)
                Initialize();
            // The single contrast object is wrapped in a new collection, so the shared checks and
            // ratings can be used unchanged.
            ContrastObjectCollection contrastObjects = new ContrastObjectCollection();
            contrastObjects.Add(contrastObject);
            string message;
            bool ok;
            // Same hardware-then-request check order as DoSmartSetup. Ratings and proposal
            // creation below are not wrapped, so their exceptions reach the caller unchanged.
            ok = PerformSanityCheck(contrastObjects, specimen, out message);
            if (!ok)
                throw new SmartException(message);
            ok = ValidateContrastObjects(contrastObjects, out message);
            if (!ok)
                throw new SmartException(message);
            // Without a two-camera set the engine calculates only a single proposal:
            List<string> validCameraIds = new List<string>() { selectedCameraId };

            CalculateRatings(contrastObjects);
            ExperimentProposalCollection experimentProposals = CreateExperimentProposals(contrastObjects, validCameraIds, SignalThreshold);
            StupidProposalCollection stupidProposals = CreateStupidProposals(contrastObjects, experimentProposals);
            // Camera parameters are applied to the stupid proposals after they have been created
            // from the experiment proposals.
            stupidProposals.ApplyCameraParameters(immediateCameraParameters);
            return stupidProposals;
        }

        /// <summary>
        /// Initializes the Smart Setup engine to the target state:
        /// Uninitialized  : No proposals have been made, all constraints have been set to false.
        /// RulebookLoaded : A valid persistence rulebook file has been loaded,
        ///                  or a new rulebook has been created from scratch and subsequently
        ///                  written to a new persistence file. The proposals have been made,
        ///                  all constraints have been set to false.
        /// [others]       : The proposals have been made after the current display step was checked.
        ///                  All rated constraints have been set to false, all rating independent
        ///                  constraints have been evaluated.
        /// Initialized    : The display states of the rated combined constraints have been updated,
        ///                  all combined constraints have been evaluated.
        /// Returns false if an error occurs; in this case the state of the engine will be SmartSetupEngineState.Broken.
        /// </summary>
        public bool InitializeEngine(SmartSetupEngineState targetState)
        {
            // Broken is final until Reset. Asking for any target from Broken returns false at once
            // and runs no stage.
            if (state == SmartSetupEngineState.Broken)
                return false;
            // The next state is the current integer value plus one, so the enum values must be
            // consecutive in the order the stages build on each other. A target at or below the
            // current state runs nothing and returns true.
            while (state != SmartSetupEngineState.Broken && ((int)state < (int)targetState))
            {
                // Increment the states once step by one:
                SmartSetupEngineState nextState = (SmartSetupEngineState)((int)state + 1);
                // Assigning through the State setter raises EngineStateChanged once for each
                // stage, including the failing one that ends in Broken.
                State = PerformInitializationTask(nextState);
                if (state == SmartSetupEngineState.Broken)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the experiment proposals for the given contrast objects
        /// with applying of predefined light-level quantity for unknown channels (signal threshold).
        /// </summary>
        public ExperimentProposalCollection CreateExperimentProposals(ContrastObjectCollection contrastObjects, List<string> validCameraIds, double signalThreshold)
        {
            // Builds on the current track proposals, so for meaningful results it should follow
            // CalculateRatings for the same contrast objects, which is the order DoSmartSetup and
            // DoStupidSetup use.
            if (!IsInitialized)
                Initialize();
            // A new collection is created on every call and is not stored by the engine.
            ExperimentProposalCollection experimentProposals = new ExperimentProposalCollection();
            experimentProposals.CreateProposals(rulebook, trackProposals, contrastObjects, validCameraIds, signalThreshold);
            return experimentProposals;
        }

        /// <summary>
        /// Creates smart setup proposals from the given experiment proposals for a microscopy experiment according to the given contrast objects.
        /// This method is needed to provide the experiment proposals to the user interface which are to choose from.
        /// </summary>
        public SmartProposalCollection CreateSmartProposals(ContrastObjectCollection contrastObjects, ExperimentProposalCollection experimentProposals)
        {
            // Unlike CreateExperimentProposals, this method does not initialize the engine. It
            // needs at least one general proposal, and Reset empties that collection until the
            // next initialization refills it.
            SmartProposalCollection smartProposals = new SmartProposalCollection();
            GeneralProposal generalProposal = generalProposals.Items[0];

            smartProposals.CreateProposals(experimentProposals, contrastObjects, generalProposal);
            return smartProposals;
        }

        /// <summary>
        /// Creates stupid proposals from the given experiment proposals for a microscopy experiment according to the given contrast objects.
        /// This method is needed to provide the experiment proposals to the user interface which are to choose from.
        /// </summary>
        public StupidProposalCollection CreateStupidProposals(ContrastObjectCollection contrastObjects, ExperimentProposalCollection experimentProposals)
        {
            StupidProposalCollection stupidProposals = new StupidProposalCollection();
            // Same dependency on the first general proposal as CreateSmartProposals.
            GeneralProposal generalProposal = generalProposals.Items[0];

            stupidProposals.CreateProposals(experimentProposals, contrastObjects, generalProposal);
            return stupidProposals;
        }

        /// <summary>
        /// Completely resets the Smart Setup engine. For instance, this is called whenever
        /// something happens that invalidates all proposals, like a change of device state
        /// or a change of the valid setups.
        /// </summary>
        public void Reset()
        {
            // Clears the collections in the reverse of their build order, from tracks down to
            // general proposals.
            this.trackProposals.Clear();
            this.channelProposals.Clear();
            this.pathProposals.Clear();
            this.nodeProposals.Clear();
            this.deviceProposals.Clear();
            this.generalProposals.Clear();
            // Cleared so that the next initialization looks up the specimen again and picks up a
            // changed configuration.
            specimen = null;
            // The rulebook is emptied here and reloaded from its persistence file or recreated on
            // the next initialization. The modes are left untouched.
            this.rulebook.Clear();
            // Raises EngineStateChanged even if the engine was already uninitialized. Any
            // following public call re-initializes the engine.
            State = SmartSetupEngineState.Uninitialized;
            // The stage progress fields start at zero again, but initialProgress stays at 1.
            trackProgress = 0;
            channelProgress = 0;
            pathProgress = 0;
            nodeProgress = 0;
            deviceProgress = 0;
            generalProgress = 0;
            rulebookProgress = 0;
        }

        /// <summary>
        /// Marks node progress as complete without rating anything. CalculateRatingsWithProgress
        /// does not call it.
        /// </summary>
        public void CalculateNodeRatings(ContrastObjectCollection contrastObjects, ref double progress)
        {
            progress = 1;
            return;
        }

        /// <summary>
        /// Each of these rating methods forwards to its collection, which updates the caller's
        /// progress variable through ref.
        /// </summary>
        public void CalculatePathRatings(ContrastObjectCollection contrastObjects, ref double progress)
        {
            pathProposals.CalculateRatings(contrastObjects, ref progress);
        }

        public void CalculateChannelRatings(ContrastObjectCollection contrastObjects, ref double progress)
        {
            channelProposals.CalculateRatings(contrastObjects, ref progress);
        }

        public void CalculateTrackRatings(ContrastObjectCollection contrastObjects, ref double progress)
        {
            trackProposals.CalculateRatings(contrastObjects, ref progress);
        }

        /// <summary>
        /// Examines the status information of devices of interest and
        /// resets the Smart Setup engine if any of them has been changed before.
        /// </summary>
        private void DeviceManager_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Responses without a payload are ignored.
            ServiceResponse serviceResponse = e.Response;
            if (serviceResponse == null)
                return;
            // Only these two configuration responses invalidate the proposals; all other responses
            // are ignored.
            if (serviceResponse.Id == "MicroscopeConfiguration" ||
                serviceResponse.Id == "DevicesConfiguration")
            {
                // BeginInvoke queues the reset on the application's dispatcher and returns at
                // once, so Reset runs later on that dispatcher's thread rather than on the thread
                // that raised the event.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    Reset();
                }));
            }
        }

        /// <summary>
        /// Examines whether dyes from the standard dye catalogue have been replaced
        /// by dyes from the user dye file and resets the Smart Setup if such a change occurred.
        /// </summary>
        private void FluorescenceDyeManager_UserDyesChanged(object sender, EventArgs e)
        {
            // Every notification queues a reset on the application dispatcher, with no check of
            // what changed.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                Reset();
            }));
        }

        /// <summary>
        /// Handles a change of the active imaging device. No action is taken here.
        /// </summary>
        private void Microscope_ActiveImmediateCameraChanged(object sender, EventArgs e)
        {
        }
    }
}
