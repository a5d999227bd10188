/*
 * Runs a camera through one automated acquisition in continuous or ring-buffer form, working with
 * the real-time hardware layer through templated task lists, named system events and fast
 * messages. BeginSetup fixes the validated trigger description and the event names. CreateTasks is
 * called once per acquisition command; each call adds a parameter entry and builds the task list
 * from the trigger template. Start folds all added entries into one camera setup collection, opens
 * the events, starts continuous acquisition and blocks until the camera reports ready or fails.
 * While running, the hardware layer drives ExecuteFastMessage and ReceiveFastVariables, and the
 * camera calls back through the ICameraComponentEventSink members, where trigger timestamps queued
 * by ReceiveFastVariables are paired first-in first-out with frames in NotifyImageAvailable; the
 * pause and resume methods restart the camera with a rotated exposure list, and Stop releases
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// LowLevelProtocolExecutor implementation for cameras.
    /// This class implements the camera interface to register and deregister for events which are supplied by the RTServer hardware layer.
    /// Furthermore it serves to send fast messages and to receive lists of fast variables to/from the RTServer.
    /// </summary>
	[Zenlelio.Micro.Reflection.LowLevelProtocolExecuter(typeof(Zenlelio.Micro.Components.Cameras.CameraComponent))]
    public class CameraLowLevelProtocolExecuter : LowLevelProtocolExecuterBase, Zenlelio.Micro.Hardware.ICameraComponentEventSink
    {
        /// <summary>
        /// Very unsafe, static logger inside this class by intention because this class is instantiated by a factory.
        /// </summary>
        private static readonly Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(CameraLowLevelProtocolExecuter));

        /// <summary>
        /// Key that identifies the trigger-in fast message. It is passed into the trigger template
        /// in CreateTasks and matched in ExecuteFastMessage, which echoes it back together with the
        /// data value below, so both must stay in step with the template.
        /// </summary>
        private const string LLPTriggerInCallbackKey = "TriggerInCallback";
        private const string LLPTriggerInCallbackData = "TriggerInCallback";

        #region(Member)
        /// <summary>
        /// Debug switches are read once in the constructor and both default to false.
        /// </summary>
        private readonly bool llpPerformanceTestIsEnabled;
        private readonly bool llpWriteCaptureTimeStamps;
        private readonly ICameraComponent camera;
        /// <summary>
        /// Released by the camera's "InitialCameraReady" callback, or by Finished or Error while a
        /// run is active. Start and ResumeRingbufferMode reset it before starting the camera and
        /// then block on it in WaitUntilCameraIsReady.
        /// </summary>
        private readonly ManualResetEvent cameraReadyWaitHandle = new ManualResetEvent(false);

        /// <summary>
        /// Named event set on each "CameraReady" callback. Its name goes into both the task
        /// template and the camera setup parameters, so the other side can open the same event by
        /// name.
        /// </summary>
        private readonly NamedEventWaitHandle llpTriggerReadyEventWaitHandle = new NamedEventWaitHandle();
        /// <summary>
        /// Named event set by ExecuteFastMessage when a trigger-in message arrives. Its name is
        /// handed to the camera as ContinuousAcquisitionTriggerEventName only when the trigger-in
        /// signal is software-driven.
        /// </summary>
        private readonly NamedEventWaitHandle llpStartContinousAcquisitionTriggerEvent = new NamedEventWaitHandle();
        /// <summary>
        /// Named and opened only when the camera performance test setting is enabled, and set once
        /// per delivered image.
        /// </summary>
        private readonly NamedEventWaitHandle llpPerformanceTestReachedImageEventWaitHandle = new NamedEventWaitHandle();
        /// <summary>
        /// Trigger timestamps produced by ReceiveFastVariables and consumed one per image by
        /// NotifyImageAvailable. Access is guarded by locking the queue object itself.
        /// </summary>
        private readonly Queue<DateTime> continuousAcquisitionTimeStamps = new Queue<DateTime>();
        private string continuousAcquisitionTimeStampKey = null;
        /// <summary>
        /// Total trigger timestamps received since the last Stop. PauseRingbufferMode takes it
        /// modulo the ring-buffer length to find the resume position.
        /// </summary>
        private long continuousAcquisitionTimeStampKeysReceivedCount = 0;
        /// <summary>
        /// Failure reported by Finished or Error while continuousAcquisitionStarting is true. Start
        /// turns it into a user error, and ResumeRingbufferMode rethrows it.
        /// </summary>
        private Exception continuousAcquisitionErrorObject = null;
        /// <summary>
        /// Set in Start before the camera is started and cleared only in Stop. Finished and Error
        /// therefore record a failure at any point between the two, not only during the first wait.
        /// </summary>
        private bool continuousAcquisitionStarting = false;

        /// <summary>
        /// Merged camera setup built by Start. PauseRingbufferMode reads its exposure list and
        /// ResumeRingbufferMode restarts from a clone of it, so both depend on Start having run.
        /// </summary>
        private ParameterCollection cameraSetupParameters = null;
        private String observeTriggerReadySoftwareEventPortKey = string.Empty;
        private CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware usedTriggerDescription = null;
        /// <summary>
        /// Parameters from the last interaction marker, kept together with the experiment state
        /// they belong to.
        /// </summary>
        private Tuple<ParameterCollection, Devices.ExperimentStateData> markerParameters = null;
        private IDigitalOutPort observeTriggerReadySoftwareEventPort = null;

        private ExperimentStateHelper experimentStateHelper = null;
        /// <summary>
        /// Index into the ';'-separated exposure list at which acquisition should resume; zero
        /// resumes with the list unchanged.
        /// </summary>
        private int ringBufferPositionBeforePaused = 0;
        #endregion

        #region(Constructor)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera">ICameraComponent</param>
        public CameraLowLevelProtocolExecuter(ICameraComponent camera)
            : base(camera)
        {
            this.camera = camera;

            // Debug settings are read only here, so a changed setting needs a new instance. An
            // empty port key disables the trigger-ready observation port throughout.
            this.llpPerformanceTestIsEnabled = Zenlelio.Micro.InitializationSettings.Instance.GetValue("Debug", "EnableCameraPerformanceTest", false);
            this.observeTriggerReadySoftwareEventPortKey = Zenlelio.Micro.InitializationSettings.Instance.GetValue("Debug", "ObserveTriggerReadySoftwareEventPortKey", string.Empty);
            this.llpWriteCaptureTimeStamps = Zenlelio.Micro.InitializationSettings.Instance.GetValue("Debug", "WriteCaptureTimestampLog", false);
        }
        #endregion

        #region(Public)
        /// <summary>
        /// ILowLevelProtocolExecuter.Begin
        /// </summary>
        /// <param name="triggerMode">The trigger mode.</param>
        public override void BeginSetup(Zenlelio.Micro.Devices.ExperimentTriggerMode triggerMode)
        {
            var errorMsg = string.Empty;

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);
            }

            //try to get camera trigger description
            var llpCamFactory = LowLevelProtocolDispatcher.GetValidator(this.camera) as CameraLowLevelProtocolValidator;

            // The dispatcher's validator for this camera must be a
            // CameraLowLevelProtocolValidator; anything else aborts setup with an exception.
            if (llpCamFactory == null)
            {
                errorMsg = "CameraLowLevelProtocol.BeginSetup(): Invalid low level protocol validator!";
                log.Error(errorMsg);
                throw new System.Exception(errorMsg);
            }

            // A null result means no trigger template was validated for this mode, and setup fails
            // with an exception instead of continuing.
            this.usedTriggerDescription = llpCamFactory.GetValidatedTriggerDescription(triggerMode);

            if (this.usedTriggerDescription == null)
            {
                errorMsg = "CameraLowLevelProtocol.BeginSetup(): No successfully validated trigger description available for trigger mode '"
                    + triggerMode.ToString() + "'!";
                log.Error(errorMsg);
                throw new System.Exception(errorMsg);
            }

            // The base setup runs only once a usable trigger description is known, so a failed
            // lookup above leaves the base state untouched.
            base.BeginSetup(triggerMode);

            //create events to establish external communication
            this.llpTriggerReadyEventWaitHandle.SetName("Global\\ZEN.EventWaitHandle_" + this.camera.ComponentId);
            // Event names are derived from the component id under the Windows "Global\\" kernel
            // namespace. Each camera therefore gets its own events, and a process in another
            // session can open them by the same name. The events are only opened later, in Start.
            this.llpStartContinousAcquisitionTriggerEvent.SetName("Global\\ZEN.ContinousAcquisitionTriggerEvent_" + this.camera.ComponentId);

            if (this.llpPerformanceTestIsEnabled)
            {
                this.llpPerformanceTestReachedImageEventWaitHandle.SetName("Global\\ZEN.EventReachedImage_" + this.camera.ComponentId);
            }
        }

        public override bool EndSetup()
        {
            log.DebugFormat(this.ToString() + "EndSetup()");

            return base.EndSetup();
        }

        /// <summary>
        /// ILowLevelProtocolExecuter.CreateTasks
        /// </summary>
        /// <param name="command">High level protocol command containing required acquisition parameters.</param>
        /// <param name="data">Do not use.</param>
        /// <returns>LowLevelProtocolTaskList.</returns>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            // Calls made outside the allowed executer state are rejected with
            // NotSupportedException.
            if (!IsStateOkForCreateTask)
            {
                log.Error("CreateTasks(): Component: '" + Component.ComponentId + "': must not be called if currentState == " + CurrentState.ToString());
                throw new System.NotSupportedException();
            }

            var interactionMarker = command as HighLevelProtocolInteractionMarker;

            // An interaction marker produces no tasks. Its parameters are stored and later merged
            // into an acquisition command whose current experiment state equals the marker's
            // state.
            if (interactionMarker != null)
            {
                this.markerParameters = new Tuple<ParameterCollection, Devices.ExperimentStateData>(
                    this.camera.InteractionBehavior.GetParametersByInteractionMarker(interactionMarker.MarkerId), interactionMarker.ExperimentState);

                return null;
            }

            // Pause and resume commands are left entirely to the base implementation.
            if (command is HighLevelProtocolPauseRingbufferMode
                || command is HighLevelProtocolResumeRingbufferMode)
            {
                return base.CreateTasks(command, data);
            }

            var acquisitionCommand = command as HighLevelProtocolAcquireImage;

            if (acquisitionCommand == null)
            {
                var nsEx = new NotSupportedException("CreateTasks() takes only a HighLevelProtocolAquireImage!");
                throw nsEx;
            }

            // Missing parameters or a missing experiment state are logged and yield a null task
            // list rather than an exception.
            if (acquisitionCommand.Parameters == null)
            {
                log.Error("CreateTasks(): Component: '" + Component.ComponentId + "': acquireCommand.Parameters == null");
                return null;
            }

            if (acquisitionCommand.ExperimentState == null)
            {
                log.Error("CreateTasks(): Component: '" + Component.ComponentId + "': experimentState == null");
                return null;
            }

            LowLevelProtocolTaskList taskList = null;

            // The state changes to SetupIsRunning before the exposure check, so a missing
            // ExposureTime returns null with the state already changed.
            CurrentState = ExecuterState.SetupIsRunning;

            var exposureTimeParam = acquisitionCommand.Parameters.Find("ExposureTime");

            if (exposureTimeParam == null)
            {
                log.Error("CreateTasks(): Component: '" + Component.ComponentId + ": no exposure time parameter!");
                return null;
            }

            // Only these two trigger modes use the validated trigger template; every other mode is
            // built by the base implementation.
            if (this.TriggerMode == Devices.ExperimentTriggerMode.SoftwareStart ||
                this.TriggerMode == Devices.ExperimentTriggerMode.Continuous)
            {
                //register task with parameters
                {
                    if (this.usedTriggerDescription != null)
                    {
                        var currentAcquisitionParameter = acquisitionCommand.Parameters.Clone();

                        // Marker parameters are applied only when all parts of the stored tuple
                        // are present and the command's experiment state matches the stored one.
                        if (markerParameters != null && markerParameters.Item1 != null && markerParameters.Item2 != null && acquisitionCommand.ExperimentState.IsCurrentEqual(this.markerParameters.Item2))
                        {
                            currentAcquisitionParameter.Merge(this.markerParameters.Item1);
                        }

                        // Every acquisition command appends one entry. Start later joins the
                        // periodic parameters of all entries into ';'-separated lists, so the
                        // order of CreateTasks calls becomes the order of the ring buffer.
                        this.Parameters.Add(new LowLevelProtocolParameterEntry(
                            new ParameterCollectionGroup(currentAcquisitionParameter), acquisitionCommand.ExperimentState));

                        // Name-value pairs substituted into the trigger template. The exposure
                        // time passed here is this command's single value, not the joined list.
                        var arguments = new List<Tuple<string, string>>();
                        arguments.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
                        arguments.Add(new Tuple<string, string>("ExposureTime", exposureTimeParam.Value));
                        arguments.Add(new Tuple<string, string>("TriggerInCallbackKey", LLPTriggerInCallbackKey));
                        arguments.Add(new Tuple<string, string>("TriggerInCallbackData", LLPTriggerInCallbackData));
                        // The timeout error codes are passed to the template as decimal strings.
                        arguments.Add(new Tuple<string, string>("WaitExposureStartTimeOutErrorCode", 32769L.ToString()));
                        arguments.Add(new Tuple<string, string>("WaitExposureEndTimeOutErrorCode", 32770L.ToString()));
                        arguments.Add(new Tuple<string, string>("WaitTriggerReadyTimeOutErrorCode", 32772L.ToString()));
                        arguments.Add(new Tuple<string, string>("WaitTransferEndTimeOutErrorCode", 32776L.ToString()));
                        arguments.Add(new Tuple<string, string>("WaitImageReadyEventTimeOutErrorCode", 32784L.ToString()));
                        arguments.Add(new Tuple<string, string>("TriggerReadyEventName", this.llpTriggerReadyEventWaitHandle.Name));

                        var optionalArguments = new List<string>();

                        // A configured observation port key adds the SignalImageReadyEvent option
                        // and passes the key through to the template.
                        if (!String.IsNullOrEmpty(this.observeTriggerReadySoftwareEventPortKey))
                        {
                            optionalArguments.Add("SignalImageReadyEvent");
                            arguments.Add(new Tuple<string, string>("ObserveTriggerReadySoftwareEventPortKey", this.observeTriggerReadySoftwareEventPortKey));
                        }

                        if(this.TriggerMode == Devices.ExperimentTriggerMode.Continuous)
                        {
                            // Continuous mode asks the template to send trigger timestamps. These
                            // arrive in ReceiveFastVariables under the "TriggerInTimeStamp" key.
                            optionalArguments.Add("SendTriggerTimeStamps");
                            this.continuousAcquisitionTimeStampKey = this.Component.ComponentId + "_TriggerTimeStamp";
                        }

                        string taskXml;
                        String description;

                        // GetTemplate fills taskXml from the arguments and options and may add
                        // messages to Information. On failure, LastError supplies the reason and
                        // setup aborts with an exception.
                        if (this.usedTriggerDescription.GetTemplate(arguments, optionalArguments, out taskXml, this.Information))
                        {
                            taskList = new LowLevelProtocolTaskList();
                            taskList.LoadFromXmlString(taskXml);
                        }
                        else
                        {
                            description = String.Format("Failed to extract template with error: '{0}'.", this.usedTriggerDescription.LastError);
                            log.ErrorFormat("CreateTasks(): Component: '{0}': {1}", this.Component.ComponentId, description);
                            this.Information.AddInformation(UserInformationType.Error, "Failed to load trigger template.");
                            throw new Exception(description);
                        }
                    }
                    else
                    {
                        var description = "No successfully validated trigger description available!";
                        log.ErrorFormat("CreateTasks(): Component: '{0}': {1}", this.Component.ComponentId, description);
                        throw new Exception(description);
                    }
                }
            }
            else
            {
                taskList = base.CreateTasks(acquisitionCommand, data);
            }

            // The null list is still returned after logging.
            if (taskList == null)
            {
                log.Error("CreateTasks(): Component: '" + Component.ComponentId + "': taskList == NULL!");
            }

            return taskList;
        }

        /// <summary>
        /// ILowLevelProtocolExecuter.Start
        /// </summary>
        /// <param name="description">On failure contains information about the reason.</param>
        /// <returns>True on success, else false.</returns>
        public override bool Start(out string description)
        {
            description = string.Empty;

            log.DebugFormat(this.ToString() + "Start()");

            // The base start must succeed before any camera-specific work; its failure text
            // becomes a user error.
            if (base.Start(out description) == false)
            {
                this.Information.AddInformation(UserInformationType.Error, description);
                return false;
            }

            // With no accumulated acquisition entries, the camera is not started at all; only the
            // performance-test event below is handled.
            if (this.Parameters.Count > 0)
            {
                var triggerIOParameters = new ParameterCollection();

                // An override parameter from the trigger description is kept only if the camera
                // has a parameter of that name; the others are logged and dropped.
                foreach (var overrideParameter in this.usedTriggerDescription.OverrideParameters)
                {
                    if (this.camera.Parameters.Find(overrideParameter.Key) != null)
                    {
                        triggerIOParameters.Add(new Parameter(overrideParameter.Key, overrideParameter.Value));
                    }
                    else
                    {
                        log.Debug("Start(): override parameter '" + overrideParameter.Key + "' not supported by camera '" + this.camera.ComponentId + "'. Ignore it.");
                    }
                }

                // The first entry's parameters form the base of the setup, with the trigger
                // overrides merged on top.
                this.cameraSetupParameters = this.Parameters[0].ParameterGroup[0].Clone();
                this.cameraSetupParameters.Merge(triggerIOParameters);

                //join all params like exposure time, trigger strings etc.
                var lstPeriodicParamNames = new List<string>(this.usedTriggerDescription.PeriodicParameterNames);
                // Names to ignore are joined in the same way as periodic names.
                lstPeriodicParamNames.AddRange(this.usedTriggerDescription.IgnoreParameterNames);

                foreach (var paramName in lstPeriodicParamNames)
                {
                    // For example, three entries whose ExposureTime values are 10, 20 and 30 give
                    // "10;20;30". A name absent from the first entry is skipped, while every later
                    // entry is read by that same name.
                    if (this.Parameters[0].ParameterGroup[0].Contains(paramName))
                    {
                        var sb = new StringBuilder();

                        sb.Append(this.Parameters[0].ParameterGroup[0][paramName].Value);

                        for (int paramInd = 1; paramInd < this.Parameters.Count; paramInd++)
                        {
                            sb.Append(";");

                            sb.Append(this.Parameters[paramInd].ParameterGroup[0][paramName].Value);
                        }

                        this.cameraSetupParameters[paramName].Value = sb.ToString();
                    }
                }

                if (this.usedTriggerDescription == null)
                {
                    var errorMsg = "CameraLowLevelProtocol.Start(): Component: '" + this.Component.ComponentId
                        + "'. No successfully validated trigger description available!";
                    log.Error(errorMsg);
                    throw new Exception(errorMsg);
                }

                // The description must support the executer's trigger mode; otherwise Start aborts
                // with an exception.
                if (!this.usedTriggerDescription.IsExperimentTriggerModeSupported(this.TriggerMode))
                {
                    var errorMsg = "CameraLowLevelProtocol.Start(): Component: '" + this.Component.ComponentId
                        + "'. Validated trigger description does not support trigger mode '" + this.TriggerMode.ToString() + "'!";
                    log.Error(errorMsg);
                    throw new Exception(errorMsg);
                }

                log.Debug(ToString() + "Start(): 'TriggerInSignalType' == '" + this.usedTriggerDescription.TriggerInSignalType.ToString());
                log.Debug(ToString() + "Start(): 'ExposureSignal' == '" + this.usedTriggerDescription.ExposureSignal.ToString());
                log.Debug(ToString() + "Start(): 'TransferSignal' == '" + this.usedTriggerDescription.TransferSignal.ToString());
                log.Debug(ToString() + "Start(): 'TriggerReadySignal' == '" + this.usedTriggerDescription.TriggerReadySignal.ToString());
                log.Debug(ToString() + "Start(): 'WaitImageCaptureEvent' == '" + this.usedTriggerDescription.WaitImageCaptureEvent.ToString());

                // A software trigger-in, with NotSupported treated the same way, needs the named
                // start event. The event is opened as manual-reset, cleared, and named to the
                // camera in the setup.
                if (this.usedTriggerDescription.TriggerInSignalType == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.SoftwareTrigger
                    || this.usedTriggerDescription.TriggerInSignalType == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.NotSupported)
                {
                    if (this.usedTriggerDescription.TriggerInSignalType == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.NotSupported)
                    {
                        log.Warn("Using 'SoftwareTrigger' instead of 'NotSuppored' for TriggerInSignalType!");
                    }

                    if (!this.llpStartContinousAcquisitionTriggerEvent.OpenOrCreate(false, EventResetMode.ManualReset))
                    {
                        description = "Low level protocol failed to open '" + this.llpStartContinousAcquisitionTriggerEvent.Name + "'event!";
                        this.Information.AddInformation(UserInformationType.Error, description);
                        log.ErrorFormat("Start(): {0}", description);
                        return false;
                    }

                    this.llpStartContinousAcquisitionTriggerEvent.Reset();

                    this.cameraSetupParameters.Add(new Parameter("ContinuousAcquisitionTriggerEventName", this.llpStartContinousAcquisitionTriggerEvent.Name));
                }

                // The trigger-ready event is needed when the ready signal comes from software, is
                // not supported, or when a wait for image capture is configured.
                if (this.usedTriggerDescription.TriggerReadySignal == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.SoftwareTrigger
                    || this.usedTriggerDescription.TriggerReadySignal == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.NotSupported
                    || this.usedTriggerDescription.WaitImageCaptureEvent != CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.ImageDeliveredEventType.NotSupported)
                {
                    log.Debug(ToString() + "Start(): opening/creating software event '" + this.llpTriggerReadyEventWaitHandle.Name);

                    if (!this.llpTriggerReadyEventWaitHandle.OpenOrCreate(false, EventResetMode.ManualReset))
                    {
                        description = "Low level protocol failed to open event!";
                        this.Information.AddInformation(UserInformationType.Error, description);
                        log.ErrorFormat("Start(): {0}", description);
                        return false;
                    }

                    this.llpTriggerReadyEventWaitHandle.Reset();

                    this.cameraSetupParameters.Add(new Parameter("ContinuousAcquisitionEventName", this.llpTriggerReadyEventWaitHandle.Name));
                }

                // Trigger ports are reset before every start and again in Stop.
                this.usedTriggerDescription.ResetCameraTriggerPorts();

                // Timestamps left from an earlier run are discarded under the same lock that the
                // producer and consumer use.
                lock (this.continuousAcquisitionTimeStamps)
                {
                    this.continuousAcquisitionTimeStamps.Clear();
                }

                // A fresh start always begins at ring-buffer position zero.
                this.ringBufferPositionBeforePaused = 0;

                // The observation port is driven low before the start. CameraReady raises it, and
                // Stop lowers and releases it.
                if (!String.IsNullOrEmpty(this.observeTriggerReadySoftwareEventPortKey))
                {
                    this.observeTriggerReadySoftwareEventPort = IOPortManager.Instance.GetDigitalOutPort(this.observeTriggerReadySoftwareEventPortKey);

                    if (this.observeTriggerReadySoftwareEventPort != null)
                    {
                        this.observeTriggerReadySoftwareEventPort.Value = false;
                    }
                }

                this.experimentStateHelper = Context.Get<ExperimentStateHelper>();

                // The flag, the error object and the wait handle are all prepared before the
                // camera starts, because Finished, Error or InitialCameraReady may fire as soon as
                // acquisition begins.
                this.continuousAcquisitionStarting = true;
                this.continuousAcquisitionErrorObject = null;
                this.cameraReadyWaitHandle.Reset();

                this.camera.StartContinuousAcquisition(this.cameraSetupParameters, this, userData: null, description: "CameraLowLevelProtocolExecutor.ContinuousAcquisition");

                // Blocks for up to the description's initial timeout, and longer when a hardware
                // ready signal is also polled.
                this.WaitUntilCameraIsReady(this.usedTriggerDescription.TriggerReadySignalInitialTimeout);

                // A Finished or Error callback during the run start becomes a user error and a
                // false result.
                if (this.continuousAcquisitionErrorObject != null)
                {
                    this.Information.AddInformation(UserInformationType.Error, this.continuousAcquisitionErrorObject.Message);
                    return false;
                }
            }

            // The performance-test event is opened whether or not the camera was started above.
            if (this.llpPerformanceTestIsEnabled)
            {
                if (!this.llpPerformanceTestReachedImageEventWaitHandle.OpenOrCreate(false, EventResetMode.ManualReset))
                {
                    description = "Low level protocol failed to open reached image event!";
                    this.Information.AddInformation(UserInformationType.Error, description);
                    log.ErrorFormat("Start(): {0}", description);
                    return false;
                }

                this.llpPerformanceTestReachedImageEventWaitHandle.Reset();
            }

            return true;
        }

        /// <summary>
        /// ILowLevelProtocolExecuter.ExecuteFastMessage
        /// </summary>
        /// <param name="dataKey">Indentifies a fast message, e.g. TriggerIn.</param>
        /// <param name="data">String of literal fast message data, can be empty.</param>
        /// <returns>False on error, else true.</returns>
        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            if (!IsStateOfForFastMessage)
            {
                log.Error(this.ToString() + "ExecuteFastMessage(): Component must not be called if currentState == " + CurrentState.ToString());
                return false;
            }

            try
            {
                // Keys are compared case-insensitively.
                if (String.Equals(dataKey, LLPTriggerInCallbackKey, StringComparison.OrdinalIgnoreCase))
                {
                    int spinCount = 0;
                    log.Debug("ExecuteFastMessage(): reached 'TriggerInCallback'!");

                    // The event is manual-reset, so it stays set until a holder of the name resets
                    // it. The loop waits for that reset by polling once per millisecond for at
                    // most 500 tries, and the reply is sent either way.
                    this.llpStartContinousAcquisitionTriggerEvent.Set();

                    while (this.llpStartContinousAcquisitionTriggerEvent.WaitOne(0) && spinCount < 500)
                    {
                        Thread.Sleep(1);
                        spinCount++;
                    }

                    // The reply echoes the key and data back over this component's fast
                    // connection.
                    LowLevelProtocolClient.Instance.SendDataToFastConnection(this.Component.ComponentId, LLPTriggerInCallbackKey, LLPTriggerInCallbackData);
                }
                else if (String.Equals(dataKey, "InteractionMarker", StringComparison.OrdinalIgnoreCase))
                {
                    // Interaction markers are only acknowledged with an empty reply.
                    log.Debug("ExecuteFastMessage(): currently the interaction marker of the camera are not handled successfully! This is a temporary hack!");
                    LowLevelProtocolClient.Instance.SendDataToFastConnection(this.Component.ComponentId, dataKey, string.Empty);
                }
                else
                {
                    return base.ExecuteFastMessage(dataKey, data);
                }
            }
            catch (Exception ex)
            {
                // Any exception in these branches, including one from the base handling, is logged
                // and reported as false.
                log.ErrorFormat(this.ToString() + "ExecuteFastMessage(): Exception while processing command type '{0}': {1}.", dataKey, ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// ILowLevelProtocolExecuter.ReceiveFastVariables
        /// </summary>
        /// <param name="dataKey">Indentifies a set of fast variables, e.g. TriggerInTimeStamps.</param>
        /// <param name="variables">Name - value pairs of variable.</param>
        public override bool ReceiveFastVariables(string dataKey, LowLevelProtocolVariables variables)
        {
            // An empty variable set returns false; any other key is accepted and ignored with
            // true.
            if (variables.Count < 1)
            {
                return false;
            }

            if (String.Compare(dataKey, "TriggerInTimeStamp", true) == 0)
            {
                try
                {
                    // SystemTime must be an Int64 variable. A missing or differently typed value
                    // is caught below, logged, and that timestamp is dropped without being
                    // counted.
                    var systemTime = variables["SystemTime"] as LowLevelProtocolVariableInt64;

                    if (systemTime == null)
                    {
                        throw new System.Exception();
                    }

                    // SystemTime is a Windows file time, counted in 100-nanosecond intervals since
                    // 1601 UTC, and is converted to a UTC DateTime.
                    var currentDateTime = DateTime.FromFileTimeUtc(systemTime.Value);

                    // The count and the queue change together under the lock shared with Start and
                    // NotifyImageAvailable.
                    lock (this.continuousAcquisitionTimeStamps)
                    {
                        this.continuousAcquisitionTimeStampKeysReceivedCount++;
                        this.continuousAcquisitionTimeStamps.Enqueue(currentDateTime);
                    }

                    if(this.llpWriteCaptureTimeStamps)
                    {
                        LowLevelProtocolDispatcher.TimeStampLogger.Write("TriggerInTimeStamp", currentDateTime);
                    }
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("ReceiveFastVariables(): extracting \"SystemTime\" from \"TriggerInTimeStamp\" caused exception \""
                        + ex + "\".");
                }
            }

            return true;
        }

        public override bool PauseRingbufferMode(Devices.ExperimentStateData experimentState)
        {
            log.DebugFormat(this.ToString() + "PauseRingbufferMode()");

            // The position is taken from the joined exposure list built by Start.
            var exposureTimeParam = this.cameraSetupParameters.Find("ExposureTime");

            if (exposureTimeParam != null)
            {
                var values = exposureTimeParam.Value.Split(';');
                // Example: with the list "10;20;30" and seven timestamps received, 7 % 3 gives
                // position 1, the second exposure.
                this.ringBufferPositionBeforePaused = (int)(this.continuousAcquisitionTimeStampKeysReceivedCount % values.Length);
                
                log.InfoFormat(this.ToString() + "PauseRingbufferMode(): triggerCount = {0}; ringbufferlength: {1}; ringBufferPositionBeforePaused = {2}.",
                    this.continuousAcquisitionTimeStampKeysReceivedCount, values.Length, this.ringBufferPositionBeforePaused.ToString());
            }
            else
            {
                log.Warn(this.ToString() + "PauseRingbufferMode(): failed to get ringbuffer values / size!");
            }

            // The received count is not reset here, so later pauses keep counting from the start
            // of the run.
            this.camera.Stop(description: "CameraLowLevelProtocolExecutor.ContinuousAcquisition");

            return true;
        }

        public override bool ResumeRingbufferMode(Devices.ExperimentStateData experimentState)
        {
            log.DebugFormat(this.ToString() + "ResumeRingbufferMode()");

            // The rotated list is written into this clone, which is what the camera restarts with;
            // cameraSetupParameters itself is not assigned here.
            var tmpCameraParameters = this.cameraSetupParameters.Clone();

            if (this.ringBufferPositionBeforePaused != 0)
            {
                var exposureTimeParam = tmpCameraParameters.Find("ExposureTime");

                if (exposureTimeParam != null)
                {
                    var values = exposureTimeParam.Value.Split(';');
                    
                    // A position at or beyond the list length only logs a warning, and the clone
                    // is used unchanged.
                    if (this.ringBufferPositionBeforePaused < values.Length)
                    {
                        var newExposureTime = new System.Text.StringBuilder();

                        // Continuing the example of "10;20;30" at position 1: this loop appends
                        // "20;30" with separators only between items, the loop below appends
                        // ";10", and the result is "20;30;10".
                        for (int i = this.ringBufferPositionBeforePaused; i < values.Length; i++)
                        {
                            newExposureTime.Append(values[i]);

                            if (i < values.Length - 1)
                            {
                                newExposureTime.Append(";");
                            }
                        }

                        for (int i = 0; i < this.ringBufferPositionBeforePaused; i++)
                        {
                            newExposureTime.Append(";");
                            newExposureTime.Append(values[i]);
                        }

                        exposureTimeParam.Value = newExposureTime.ToString();
                    }
                    else
                    {
                        log.Warn(this.ToString() + "ResumeRingBufferMode(): ringBufferPositionBeforePaused (" 
                            + this.ringBufferPositionBeforePaused + ") > values.Length (" + values.Length + ")!");
                    }
                }
            }

            // Both are cleared before the restart, so only a failure from this restart is seen
            // below.
            this.continuousAcquisitionErrorObject = null;
            this.cameraReadyWaitHandle.Reset();

            log.Info(this.ToString() + "ResumeRingBufferMode(): org exposure time buffer: '"
                + this.cameraSetupParameters.Find("ExposureTime").Value + "'.");

            log.Info(this.ToString() + "ResumeRingBufferMode(): new exposure time buffer: '"
                + tmpCameraParameters.Find("ExposureTime").Value + "'.");

            this.camera.StartContinuousAcquisition(tmpCameraParameters, this, userData: null, description: "CameraLowLevelProtocolExecutor.ContinuousAcquisition");

            this.WaitUntilCameraIsReady(this.usedTriggerDescription.TriggerReadySignalInitialTimeout);

            // Unlike Start, a startup failure here is rethrown. The field is cleared first, so the
            // next resume does not see it.
            if (this.continuousAcquisitionErrorObject != null)
            {
                var ex = this.continuousAcquisitionErrorObject;
                this.continuousAcquisitionErrorObject = null;
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// ILowLevelProtocolExecuter.Stop
        /// </summary>
        /// <returns>True on success, else false.</returns>
        public override bool Stop()
        {
            // Only lost frames or a failing base.Stop set this flag. Exceptions during teardown
            // are logged but do not change the result.
            bool error = false;

            log.Debug(this.ToString() + "Stop()");
            
            try
            {
                if (this.observeTriggerReadySoftwareEventPort != null)
                {
                    this.observeTriggerReadySoftwareEventPort.Value = false;
                    this.observeTriggerReadySoftwareEventPort = null;
                }

                this.llpTriggerReadyEventWaitHandle.Close();

                if (this.llpPerformanceTestIsEnabled)
                {
                    this.llpPerformanceTestReachedImageEventWaitHandle.Close();
                }

                this.camera.Stop(description: "CameraLowLevelProtocolExecutor.ContinuousAcquisition");

                if (this.usedTriggerDescription != null)
                {
                    this.usedTriggerDescription.ResetCameraTriggerPorts();
                }

                // The start event is closed only if it is open, because Start opens it only for a
                // software trigger-in.
                if (this.llpStartContinousAcquisitionTriggerEvent.IsOpen())
                {
                    this.llpStartContinousAcquisitionTriggerEvent.Close();
                }

                log.InfoFormat("Timestamps received: " + this.continuousAcquisitionTimeStampKeysReceivedCount.ToString());
                // The count is reset so that pause positions in the next run start from zero.
                this.continuousAcquisitionTimeStampKeysReceivedCount = 0;

                // After this point, Finished and Error no longer record a failure.
                this.continuousAcquisitionStarting = false;

                // Any positive LostFrames value makes Stop add a user error and return false.
                var lostFrames = this.camera.GetParameter("LostFrames");
                
                if (lostFrames != null && Convert.ToDouble(lostFrames.Value) > 0)
                {
                    this.Information.AddInformation(UserInformationType.Error, lostFrames.Value + " frames lost during acquisition!");
                    error = true;
                }
            }
            catch (System.Exception e)
            {
                log.ErrorFormat(ToString() + "Stop(): Exception occured '{0}'.", e.ToString());
            }
            finally
            {
                // base.Stop always runs from the finally block, and its result is used only when
                // no lost frames were found.
                if (error)
                {
                    base.Stop();
                }
                else
                {
                    error = !base.Stop();
                }
            }

            return !error;
        }
        #endregion

        #region(ICameraComponentEventSink)
        /// <summary>
        /// ICameraComponentEventSink.CameraReady
        /// </summary>
        /// <param name="message">String indentifying the event type.</param>
        /// <param name="userData">Do not use.</param>
        public void CameraReady(string message, object userData)
        {
            // Messages other than these two are ignored.
            switch (message)
            {
                case "InitialCameraReady":
                    // Releases the startup wait in Start or ResumeRingbufferMode.
                    cameraReadyWaitHandle.Set();
                    break;
                // Raises the observation port and sets the manual-reset named ready event. Neither
                // is cleared here; Start resets both before the next run.
                case "CameraReady":
                    
                    if(this.observeTriggerReadySoftwareEventPort != null)
                    {
                        this.observeTriggerReadySoftwareEventPort.Value = true;
                    }

                    llpTriggerReadyEventWaitHandle.Set();
                    break;
            }
        }

        /// <summary>
        /// Parameter updates from the camera are ignored.
        /// </summary>
        public void Update(ParameterCollection parameters, object userData)
        {
        }

        /// <summary>
        /// Each frame is paired with the next experiment state and stage position and, if one is
        /// queued, the oldest trigger timestamp, and is then passed to the processing graph.
        /// </summary>
        public bool NotifyImageAvailable(int imageId, object userData)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("NotifyImageAvailable(imageId:{0})", imageId);
            }

            if (this.llpPerformanceTestIsEnabled)
            {
                this.llpPerformanceTestReachedImageEventWaitHandle.Set();
            }

            // Without a context or an experiment-state helper, the frame is only logged, and the
            // method still returns true.
            if (this.Context != null && this.experimentStateHelper != null)
            {
                // Item1 is the experiment state for this frame, Item2 holds the X and Y stage
                // position, and Item3 the z focus position, which AddFrame takes in micrometres.
                var nextExpResult = this.experimentStateHelper.NextExperimentState(this.camera, this.Context.ExperimentState.AcquisitionBlockCurrent);

                // The context's experiment state is replaced only when it is in the Final state.
                if (this.Context.ExperimentState.ExperimentState == Devices.ExperimentStateData.State.Final)
                {
                    this.Context.ExperimentState = nextExpResult.Item1;
                }

                DateTime imageTimeStamp = DateTime.MinValue;

                // Timestamps and frames match by order alone: each frame that finds a queued
                // timestamp takes the oldest one. When none is queued, AddFrame is called without
                // a shot time stamp.
                if (continuousAcquisitionTimeStamps.Count > 0)
                {
                    lock (this.continuousAcquisitionTimeStamps)
                    {
                        imageTimeStamp = this.continuousAcquisitionTimeStamps.Dequeue();
                    }

                    (this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper).AddFrame(
                        imageId: imageId, experimentState: nextExpResult.Item1, afResult: null, xStagePosInUm: nextExpResult.Item2.X, yStagePosInUm: nextExpResult.Item2.Y,
                        zfocusPosInUm: nextExpResult.Item3, shotTimeStamp: imageTimeStamp, dataGrabber: this.camera);
                }
                else
                {
                    (this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper).AddFrame(imageId: imageId, experimentState: nextExpResult.Item1, afResult: null,
                        xStagePosInUm: nextExpResult.Item2.X, yStagePosInUm: nextExpResult.Item2.Y, zfocusPosInUm: nextExpResult.Item3, dataGrabber: this.camera);
                }
            }
            else
            {
                log.Warn("NotifyImageAvailable(): No experiment context or experiment state helper available ... skip image ...");
            }

            return true;
        }

        /// <summary>
        /// Block-wise delivery is not supported by this sink and throws.
        /// </summary>
        public bool NotifyBlockAvailable(int imageId, object userData, object eventData, Imaging.SubsetBounds bounds)
        {
            throw new NotSupportedException();
        }

        public void Reset(object userData)
        {
        }

        public void Progress(int progress, bool needsUpdate, object userData)
        {
        }

        /// <summary>
        /// Any Finished call while the run flag is set counts as a failure. It releases the waiting
        /// thread so Start or ResumeRingbufferMode return at once.
        /// </summary>
        public void Finished(object userData)
        {
            if (this.continuousAcquisitionStarting)
            {
                this.continuousAcquisitionErrorObject = new System.Exception("Continuous acquisition failed to start");
                this.cameraReadyWaitHandle.Set();
            }
        }

        /// <summary>
        /// Error stores the camera's message as the failure and releases the wait in the same way
        /// as Finished.
        /// </summary>
        public void Error(string errorId, string message, object userData)
        {
            if (this.continuousAcquisitionStarting)
            {
                this.continuousAcquisitionErrorObject = new System.Exception(message);
                this.cameraReadyWaitHandle.Set();
            }
        }
        #endregion

        #region(Private)
        /// <summary>
        /// Waits first for the ready callback and then, for a hardware ready signal, polls the
        /// ready port, so the total wait can approach twice the timeout.
        /// </summary>
        private bool WaitUntilCameraIsReady(int timeOutInMs)
        {
            bool result = true;

            log.Debug(this.ToString() + "WaitUntilCameraIsReady(): waiting '" + timeOutInMs + "' ms for cameraReadyWaitHandle ...");

            // A timeout here is logged, and the method continues.
            if (!cameraReadyWaitHandle.WaitOne(timeOutInMs))
            {
                log.Error(ToString() + "WaitUntilCameraIsReady(): timeout occurred while waiting for armedStateWaitHandle!");
                result = false;
            }

            // With a hardware ready signal, the result is recomputed from the port poll alone, so
            // a callback timeout above does not affect it.
            if (CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.IsHardwareSignal(this.usedTriggerDescription.TriggerReadySignal))
            {
                result = false;

                // The ready signal is read from the port mapped to CameraTriggerOut2.
                var triggerPortKey = this.usedTriggerDescription.GetTriggerPortKey(CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.CameraPortType.CameraTriggerOut2);
                var triggerReadyInputPort = IOPortManager.Instance.GetDigitalInPort(triggerPortKey);

                if (triggerReadyInputPort != null)
                {
                    // A FallingEdge ready signal waits for the port to read true; any other
                    // hardware signal waits for false.
                    var waitValue = this.usedTriggerDescription.TriggerReadySignal == CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware.SignalType.FallingEdge;
                    log.Debug(ToString() + "WaitUntilCameraIsReady(): start waiting '" + timeOutInMs + "' ms for trigger ready signal '" 
                        + (waitValue ? "high" : "low")  +"' on port '" + triggerPortKey + "' ...");

                    // Polls every 10 ms for timeOutInMs / 10 rounds, so 2000 ms gives 200 polls. A
                    // timeout below 10 ms gives no poll and a false result.
                    for (int ms = 0; ms < timeOutInMs / 10; ms++)
                    {
                        if (triggerReadyInputPort.Value == waitValue)
                        {
                            result = true;
                            break;
                        }

                        Thread.Sleep(10);
                    }

                    log.Debug(ToString() + "WaitUntilCameraIsReady(): trigger ready signaled.");
                }
                else
                {
                    log.WarnFormat(this.ToString() + "WaitUntilCameraIsReady(): failed to get trigger ready port '{0}'.", triggerPortKey);
                }

                // A failed hardware wait is only logged as a warning.
                if (!result)
                {
                    log.WarnFormat(this.ToString() + "WaitUntilCameraIsReady(): failed to wait for trigger ready hardware signal. Continue anyway because we have a beta release!");
                }
            }
            else
            {
                log.Debug(this.ToString() + "WaitUntilCameraIsReady(): no hardware trigger ready available.");
            }

            return result;
        }
        #endregion
    }
}
