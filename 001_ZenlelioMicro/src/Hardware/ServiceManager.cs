/*
 * Receives client requests for a microscope service, either as XML text or as parsed
 * ServiceRequest objects, and routes each one by its Id. A request can go into a request queue, go
 * straight to an experiment controller, or wake a caller that is waiting for an answer. Three
 * QueueWorker threads created by Initialize do the work: one performs requests, one carries
 * responses such as parameters, images and prompts, and one runs low-priority background tasks.
 * InitializeHardware loads experiment controller plug-ins and starts the hardware, action and
 * interaction managers, and UninitializeHardware stops them in reverse order. Initialize must run
 * before any method that queues work. Blocking prompts are matched to their answers through a
 * lock-guarded table of wait handles keyed by each prompt's unique id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Hardware
{
    public class ServiceManager
    {
        #region Lazy Model

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the single instance on the first access of
        /// Instance, and only once even when several threads ask at the same time. The private
        /// constructor keeps other code from making a second instance.
        /// </summary>
        private static readonly Lazy<ServiceManager> Lazy = new Lazy<ServiceManager>(() => new ServiceManager());

        #endregion

        #region Private Member

        /// <summary>
        /// These loggers are static but are assigned in the instance constructor, so they can only
        /// be used after Instance has been touched. log and timingLog come from the same wrapper
        /// and type. userLog receives the short, readable messages that LogException builds.
        /// </summary>
        private static ILog2 log;
        private static ILog2 timingLog;
        private static ILog2 userLog;

        private readonly ActionManager actionManager;

        /// <summary>
        /// Created in Initialize and set back to null in Uninitialize. Methods that add to the
        /// request or response worker assume Initialize has already run, while TakeBackgroundTask
        /// checks for null itself.
        /// </summary>
        private QueueWorker requestQueueWorker;
        private QueueWorker responseQueueWorker;
        private QueueWorker backgroundQueueWorker;
        /// <summary>
        /// Starts unsignaled, is reset when InitializeHardware begins and is set when it ends, so
        /// Uninitialize can wait for a hardware start that is still running.
        /// </summary>
        private readonly ManualResetEvent initializeHardwareDoneHandle = new ManualResetEvent(false);
        /// <summary>
        /// Maps a UserInformation unique id to the wait handle of the caller blocked in
        /// TakeUserInformationChoiceBlocking, paired with the choice that caller will read. Every
        /// access happens under userInformationChoiceHandleLock, because the answer must arrive on
        /// a different thread from the blocked waiter.
        /// </summary>
        private readonly Dictionary<string, Pair<ManualResetEvent, int>> userInformationChoiceHandle = new Dictionary<string, Pair<ManualResetEvent, int>>();
        private readonly object userInformationChoiceHandleLock = new object();
        /// <summary>
        /// Filled only by InitializeHardware. ConcurrentBag lets the experiment state properties
        /// enumerate it while another thread adds to it.
        /// </summary>
        private readonly ConcurrentBag<IExperimentController> experimentControllers = new ConcurrentBag<IExperimentController>();

        #endregion

        #region Event Arguments

        public event EventHandler<ServiceRequestAvailableEventArgs> ServiceRequestAvailable;
        public event EventHandler<SerializedServiceRequestAvailableEventArgs> SerializedServiceRequestAvailable;
        public event EventHandler<ServiceResponseAvailableEventArgs> ServiceResponseAvailable;
        public event EventHandler<EventArgs> ExperimentControllerAvailable;
        public event EventHandler<ExperimentChangedEventArgs> ExperimentChanged;

        #endregion

        #region Properties

        public static ServiceManager Instance => Lazy.Value;

        public bool IsInitialized { get; set; }

        public bool IsHardwareInitializing { get; set; }

        /// <summary>
        /// Each of these three properties is true when at least one controller reports that state,
        /// and false when no controller has been loaded.
        /// </summary>
        public bool IsExperimentRunning => experimentControllers.Any(e => e.IsExperimentRunning);

        public bool IsExperimentPaused => experimentControllers.Any(e => e.IsExperimentPaused);

        public bool IsExperimentStopping => experimentControllers.Any(e => e.IsExperimentStopping);

        public InitializeServiceData InitializationData { get; private set; }

        /// <summary>
        /// Invoked by PerformShutdownAction; if it is left null, nothing happens.
        /// </summary>
        public Action ShutdownAction { get; set; }

        #endregion

        #region Lazy Constructor

        /// <summary>
        /// Only sets the initial flags, fetches ActionManager.Instance and creates the loggers; no
        /// worker exists until Initialize runs.
        /// </summary>
        private ServiceManager()
        {
            IsInitialized = false;
            IsHardwareInitializing = false;

            actionManager = ActionManager.Instance;

            log = Log4NetWrapper.GetLogger(typeof(ServiceManager));
            timingLog = Log4NetWrapper.GetLogger(typeof(ServiceManager));
            userLog = ServiceLog4NetWrapper.GetLogger(typeof(ServiceManager));
        }

        #endregion

        /// <summary>
        /// Creates the three workers with falling thread priority: requests above normal, responses
        /// normal, background below normal. The lower-priority workers get longer processing
        /// delays, 5 for responses and 200 for background. Always returns true.
        /// </summary>
        public bool Initialize()
        {
            log.Debug("Initialize()");

            requestQueueWorker = new QueueWorker();
            requestQueueWorker.QueueName = "HW_PerformRequest";
            requestQueueWorker.IsBackground = true;
            requestQueueWorker.Priority = ThreadPriority.AboveNormal;
            requestQueueWorker.Initialize();

            responseQueueWorker = new QueueWorker();
            responseQueueWorker.QueueName = "HW_PerformResponse";
            responseQueueWorker.IsBackground = true;
            responseQueueWorker.Priority = ThreadPriority.Normal;
            responseQueueWorker.ProcessingDelay = 5;
            responseQueueWorker.Initialize();

            backgroundQueueWorker = new QueueWorker();
            backgroundQueueWorker.QueueName = "HW_PerformBackground";
            backgroundQueueWorker.IsBackground = true;
            backgroundQueueWorker.Priority = ThreadPriority.BelowNormal;
            backgroundQueueWorker.ProcessingDelay = 200;
            backgroundQueueWorker.Initialize();

            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// If hardware was started, clients are first told that the service is going down. The
        /// method then waits up to 15000 ms for a running InitializeHardware to finish, queues
        /// UninitializeService to all controllers, and waits up to 30000 ms for the request queue
        /// to drain. Only after that are controllers unsubscribed and uninitialized and the workers
        /// stopped, with 5000 each.
        /// </summary>
        public void Uninitialize()
        {
            log.Debug("Uninitialize()");

            if (!IsHardwareInitializing)
            {
                log.DebugFormat("Uninitialize(): No hardware initialized ... skipping ...");
            }
            else
            {
                // Queued before the waits, so the notice is handed to the response worker while it
                // still exists.
                TakeResponseAsync(new ResponseTask(null, "UninitializingService", null));

                // A timeout is only logged; teardown continues even if initialization never
                // finished.
                if (!initializeHardwareDoneHandle.WaitOne(15000))
                {
                    log.WarnFormat("Uninitialize(): Hardware uninitialize before initialization finalized ... now reaching unknown terrain ...");
                }

                TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("UninitializeService")));

                // Lets the queued UninitializeService be performed before the request worker is
                // shut down below.
                requestQueueWorker.WaitUntilQueueIsEmpty(30000);

                IsHardwareInitializing = false;
            }

            // The bag itself still holds the controllers after this loop.
            foreach (var controller in experimentControllers)
            {
                controller.ActiveExperimentChanged -= ExperimentController_ExperimentChanged;
                controller.Uninitialize();
            }

            // The background worker stops first and the request worker last, the reverse of the
            // order Initialize created them in.
            if (backgroundQueueWorker != null)
            {
                backgroundQueueWorker.Uninitialize(5000);
                backgroundQueueWorker = null;
            }

            if (responseQueueWorker != null)
            {
                responseQueueWorker.Uninitialize(5000);
                responseQueueWorker = null;
            }

            if (requestQueueWorker != null)
            {
                requestQueueWorker.Uninitialize(5000);
                requestQueueWorker = null;
            }

            IsInitialized = false;

            log.Debug("Uninitialize() DONE");
        }

        /// <summary>
        /// Restarts the service with the InitializationData kept from the last InitializeHardware
        /// call, while a notification is shown. Each step is queued to all controllers and followed
        /// by a wait of up to 5000 ms for the request queue. The steps are queued in this order:
        /// uninitialize, initialize, then fetch the microscope configuration, device configurations
        /// and hardware setting. A wait that times out does not stop the next step from being
        /// queued.
        /// </summary>
        public void Reinitialize()
        {
            // System will reinitialize now ...
            var localizer = Localizer.Instance;
            var info = new UserInformation(UserInformationType.Notification, localizer.GetStringFormat("ServiceManager_Reinitialize", "System will reinitialize now ..."));
            info.Title = localizer.GetStringFormat("ServiceManager_ReinitializeTitle", "Microscope configuration has changed.");
            info.PossibleSolutionTitle = localizer.GetStringFormat("ServiceManager_ReinitializePossibleSolutionTitle", "Recommendation:");
            info.PossibleSolution = localizer.GetStringFormat("ServiceManager_ReinitializePossibleSolution", "Please restart application after reinitialization to ensure system integrity.");
            TakeUserInformationAsync(null, info);

            TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("UninitializeService")));
            WaitUntilRequestQueueIsEmpty(5000);

            TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("InitializeService", InitializationData)));
            WaitUntilRequestQueueIsEmpty(5000);

            TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("GetMicroscopeConfiguration")));
            WaitUntilRequestQueueIsEmpty(5000);

            TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("GetDevicesConfigurations")));
            WaitUntilRequestQueueIsEmpty(5000);

            TakeRequest(new GenericRequest(experimentControllers, new ServiceRequest("GetHardwareSetting")));
            WaitUntilRequestQueueIsEmpty(5000);

            // The closing message is built only from the first notification's UniqueId, which ties
            // it to the notice sent at the start.
            TakeUserInformationAsync(null, new UserInformation(info.UniqueId));
        }

        public void PerformShutdownAction()
        {
            if (ShutdownAction != null)
            {
                ShutdownAction.Invoke();
            }
        }

        /// <summary>
        /// Raises SerializedServiceRequestAvailable with the raw text before parsing, so listeners
        /// also see text that then fails to load. Any exception from parsing or dispatch is logged
        /// through LogException and is not rethrown to the caller.
        /// </summary>
        public void TakeSerializedServiceRequest(string serializedServiceRequest)
        {
            try
            {
                OnSerializedServiceRequestAvailable(serializedServiceRequest);

                var request = new ServiceRequest().LoadFromXmlString<ServiceRequest>(serializedServiceRequest);
                TakeServiceRequest(request);
            }
            catch (Exception ex)
            {
                LogException(ex, "Request execution failed");
            }
        }

        /// <summary>
        /// Ignores null. While HardwareManager is missing or not initialized, the four ids that
        /// drive hardware or experiments are refused with an error UserInformation. That error is
        /// raised through OnServiceResponseAvailable at once, on the caller's thread, instead of
        /// going through the response queue.
        /// </summary>
        public void TakeServiceRequest(ServiceRequest serviceRequest)
        {
            if (serviceRequest == null)
            {
                return;
            }

            if (((HardwareManager.Instance == null) || !HardwareManager.Instance.IsInitialized) &&
                ((serviceRequest.Id == "ApplyParameterCollectionsAsync") ||
                    (serviceRequest.Id == "ApplyParameterCollectionsSync") ||
                    (serviceRequest.Id == "ExecuteCommand") ||
                    (serviceRequest.Id == "ExecuteExperiment")))
            {
                string msg;
                if (HardwareManager.Instance != null)
                {
                    // Appends HardwareManager.Error after a blank line so the client sees why
                    // initialization is incomplete.
                    msg = string.Format("Can't execute command '{0}', because service is not yet initialized.\n\n{1}", serviceRequest.Id, HardwareManager.Instance.Error);
                }
                else
                {
                    msg = string.Format("Can't execute command '{0}', because service is not yet initialized.", serviceRequest.Id);
                }

                var info = new UserInformation(UserInformationType.Error, msg);
                OnServiceResponseAvailable(new ServiceResponse(serviceRequest.RequestId, serviceRequest.SenderId, serviceRequest.ClientId, "UserInformation", info));
                return;
            }

            // Setup ids become GenericRequests for all controllers. Parameter and command ids get
            // their own request types, which TakeRequest may merge or run at once. Unknown ids are
            // both queued and raised through ServiceRequestAvailable.
            switch (serviceRequest.Id)
            {
                case "InitializeService":
                case "GetMicroscopeConfiguration":
                case "GetDevicesConfigurations":
                case "GetHardwareSetting":
                case "CalibrationChanged":
                    TakeRequest(new GenericRequest(experimentControllers, serviceRequest));
                    break;
                case "ApplyParameterCollectionsAsync":
                    TakeRequest(new ApplyParameterCollectionsAsyncRequest(serviceRequest));
                    break;
                case "ApplyParameterCollectionsSync":
                    TakeRequest(new ApplyParameterCollectionsSyncRequest(serviceRequest));
                    break;
                case "ExecuteCommand":
                    TakeRequest(new HardwareCommandRequest(serviceRequest));
                    break;
                case "ExecuteExperiment":
                    LogTiming("ServiceManager.TakeServiceRequest() Got an experiment request");
                    var command = serviceRequest.GetPayload<ExperimentCommand>();
                    // An empty ControllerId selects every loaded controller, so one command
                    // becomes one ExperimentRequest per controller. A name that matches no
                    // controller is only reported to the user log.
                    var controllers = GetExperimentControllers(command.ControllerId);
                    if (controllers.Count > 0)
                    {
                        foreach (var controller in controllers)
                        {
                            TakeRequest(new ExperimentRequest(controller, serviceRequest));
                        }
                    }
                    else
                    {
                        userLog.ErrorFormat("Unknown experiment controller {0}", command.ControllerId);
                    }
                    break;
                // Answers are not queued. The stored choice wakes the thread blocked in
                // TakeUserInformationChoiceBlocking for that UniqueId, and an answer for an id
                // nobody is waiting on is dropped.
                case "UserInformationAnswer":
                    var request = new GenericRequest(experimentControllers, serviceRequest);
                    var answer = request.GetData<UserInformationAnswer>();
                    SetUserInformationChoice(answer.UniqueId, answer.Choice);
                    break;
                default:
                    TakeRequest(new GenericRequest(experimentControllers, serviceRequest));
                    OnServiceRequestAvailable(serviceRequest);
                    break;
            }
        }

        /// <summary>
        /// Sends nothing for a null or empty collection. The collection is tagged with the
        /// component id, then any queued response task that still holds an equal
        /// ParameterCollection is removed. This keeps a burst of updates for one component from
        /// piling up in the response queue.
        /// </summary>
        public void TakeParameterAsync(RequestBase request, string componentId, ParameterCollection parameters)
        {
            if ((parameters != null) && (parameters.Count > 0))
            {
                parameters.Id = new ComponentId(componentId);
                responseQueueWorker.RemoveTasksConditional(task =>
                {
                    var resTask = task as ResponseTask;
                    if (resTask != null)
                    {
                        var parCol = resTask.Data as ParameterCollection;
                        return (parCol != null) && parameters.IsEqual(parCol, false, true);
                    }
                    return false;
                });
                TakeResponseAsync(new ResponseTask(request, "ParameterCollections", new ParameterCollectionGroup(parameters)));
            }
        }

        /// <summary>
        /// Unlike the single-collection overload, this one queues the group as it is, without
        /// tagging it or removing queued responses.
        /// </summary>
        public void TakeParameterAsync(RequestBase request, ParameterCollectionGroup parameterCollections)
        {
            if (parameterCollections != null)
            {
                TakeResponseAsync(new ResponseTask(request, "ParameterCollections", parameterCollections));
            }
        }

        public void TakeImageAcquisitionDataAsync(RequestBase request, ImageAcquisitionData imageAcquisition)
        {
            TakeResponseAsync(new ResponseTask(request, "ImageAcquisition", imageAcquisition));
        }

        public void TakeUserInformationAsync(RequestBase request, UserInformation info)
        {
            TakeResponseAsync(new ResponseTask(request, "UserInformation", info));
        }

        public void TakeServiceResponseAsync(RequestBase request, string responseId, IXPersistable payload)
        {
            TakeResponseAsync(new ResponseTask(request, responseId, payload));
        }

        /// <summary>
        /// Shows a prompt and blocks until the user answers or cancelHandle is set, then returns
        /// the chosen value, or -1 on cancel. Throws on a null prompt. The handle is registered
        /// before the prompt is queued, so an answer that comes back quickly already finds it.
        /// </summary>
        public int TakeUserInformationChoiceBlocking(UserInformation choice, ManualResetEvent cancelHandle = null)
        {
            if (choice == null)
            {
                throw new NullReferenceException();
            }

            var request = new ServiceRequest();
            // The prompt's UniqueId serves both as the table key and as the SenderId of the
            // request that carries the prompt.
            request.SenderId = choice.UniqueId;

            int result;

            using (var handle = new ManualResetEvent(false))
            {
                // The choice starts at -1 until SetUserInformationChoice writes the answer.
                var pair = new Pair<ManualResetEvent, int>(handle, -1);

                // register handle
                lock (userInformationChoiceHandleLock)
                {
                    if (!userInformationChoiceHandle.ContainsKey(request.SenderId))
                    {
                        userInformationChoiceHandle.Add(request.SenderId, pair);
                    }
                }

                pair.First.Reset();
                TakeUserInformationAsync(new GenericRequest(experimentControllers, request), choice);
                if (cancelHandle == null)
                {
                    pair.First.WaitOne();
                    result = pair.Second;
                }
                else
                {
                    var handleArray = new ManualResetEvent[] {cancelHandle, pair.First};
                    // WaitAny returns the lowest index among the signaled handles, so if cancel
                    // and answer are both set, cancel wins. For example, cancel set first gives
                    // index 0 and -1; an answer of 2 arriving first gives index 1 and 2.
                    if (WaitHandle.WaitAny(handleArray) == 0)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = pair.Second;
                    }
                }

                // unregister handle
                lock (userInformationChoiceHandleLock)
                {
                    if (userInformationChoiceHandle.ContainsKey(request.SenderId))
                    {
                        userInformationChoiceHandle.Remove(request.SenderId);
                    }
                }
            }

            return result;
        }

        public void TakeServiceRequestStateAsync(RequestBase request, ServiceRequestState serviceRequestState)
        {
            TakeResponseAsync(new ResponseTask(request, "ServiceRequestState", serviceRequestState));
        }

        /// <summary>
        /// Every response helper ends here. Requires Initialize to have run, because
        /// responseQueueWorker is null before it and after Uninitialize.
        /// </summary>
        public void TakeResponseAsync(ResponseTask response)
        {
            responseQueueWorker.Add(response);
        }

        /// <summary>
        /// Does nothing for null. The whole exception, including its stack trace through ToString,
        /// goes to log, while userLog gets only the context line and the GetDeepMessage text. For
        /// example, the context "Request execution failed" gives "Request execution failed: ", a
        /// line break, then the message.
        /// </summary>
        public void LogException(Exception exception, string context = null)
        {
            if (exception == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(context))
            {
                log.ErrorFormat("Exception ({0}): {1}", context, exception);
            }
            else
            {
                log.ErrorFormat("Exception: {0}", exception);
            }

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(context))
            {
                sb.Append(context);
                sb.Append(": ");
                sb.AppendLine();
            }

            sb.Append(ExceptionHelper.GetDeepMessage(exception));
            userLog.Error(sb.ToString());
        }

        public void LogTiming(string entry)
        {
        }

        /// <summary>
        /// Ignored when the background worker does not exist, before Initialize or after
        /// Uninitialize. For an ImmediateInteractionTask, the queue is first cleared of tasks for
        /// the same components (two null lists count as the same), then of every queued
        /// ImmediateInteractionTask. After both passes, the new task is the only one of its kind
        /// waiting. Other task types are simply appended.
        /// </summary>
        public void TakeBackgroundTask(ServiceQueueWorkerTask task)
        {
            if (backgroundQueueWorker != null)
            {
                var interactionTask = task as ImmediateInteractionTask;
                if (interactionTask != null)
                {
                    backgroundQueueWorker.RemoveTasksConditional(workerTask =>
                    {
                        var wTask = workerTask as ImmediateInteractionTask;
                        if (wTask != null)
                        {
                            if ((wTask.AffectedComponents == null) && (interactionTask.AffectedComponents == null))
                            {
                                return true;
                            }
                            else if ((wTask.AffectedComponents != null) && (interactionTask.AffectedComponents != null) && (wTask.AffectedComponents.Count == interactionTask.AffectedComponents.Count))
                            {
                                // The counts are equal and every queued component is found in the
                                // new list. For example, {A, B} queued and {B, A} new match, while
                                // {A} and {A, B} fail on count.
                                foreach (var ac in wTask.AffectedComponents)
                                {
                                    if (!interactionTask.AffectedComponents.Contains(ac))
                                    {
                                        return false;
                                    }
                                }
                                return true;
                            }
                        }
                        return false;
                    });
                    backgroundQueueWorker.RemoveTasksConditional(workerTask => workerTask is ImmediateInteractionTask);
                }
                backgroundQueueWorker.Add(task);
            }
        }

        /// <summary>
        /// Skips if a start has already begun; otherwise it records the data and resets the done
        /// handle. The semicolon-separated list of controller type names is trimmed and split, and
        /// an empty list accepts any plug-in type. Each later stage runs in its own try block, so a
        /// failure is logged and the remaining stages still run.
        /// </summary>
        internal void InitializeHardware(InitializeServiceData initializeServiceData)
        {
            log.DebugFormat("InitializeHardware( SubHardwareManagers:{0}, ExperimentControllers:{1} )", initializeServiceData.SubHardwareManagers, initializeServiceData.ExperimentControllers);

            if (IsHardwareInitializing)
            {
                log.DebugFormat("InitializeHardware(): Hardware already initialized ... skipping ...");
                return;
            }

            IsHardwareInitializing = true;
            InitializationData = initializeServiceData;
            initializeHardwareDoneHandle.Reset();

            // For " A.X ; B.Y" this gives "A.X" and "B.Y", which are matched against each
            // plug-in's full type name.
            var controllerNames = new List<string>((initializeServiceData.ExperimentControllers ?? string.Empty).Trim().Split(';')).ConvertAll(e => e.Trim());

            try
            {
                SortedDictionary<string, TypeInformation> types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(IExperimentController));
                if (types != null)
                {
                    foreach (TypeInformation typeInfo in types.Values)
                    {
                        var attribute = typeInfo.Attribute;
                        if (attribute != null)
                        {
                            if (string.IsNullOrEmpty(initializeServiceData.ExperimentControllers) || controllerNames.Contains(typeInfo.Type.FullName))
                            {
                                var controller = typeInfo.CreateInstance(initializeServiceData.ExperimentControllers) as IExperimentController;
                                if (controller == null)
                                {
                                    log.WarnFormat("Can't instanciate experiment controller for {0}", typeInfo.Type.FullName);
                                }
                                else
                                {
                                    log.InfoFormat("Added controller : '{0}'", typeInfo.Type.FullName);
                                    controller.Initialize();
                                    OnExperimentControllervailable();
                                    controller.ActiveExperimentChanged += ExperimentController_ExperimentChanged;
                                    experimentControllers.Add(controller);
                                }
                                // continue goes on to the next plug-in type, whether or not this
                                // instance could be created, so each listed controller is added.
                                continue;
                            }
                        }
                    }
                }

                // Warns clients when no controller is loaded, including when the name list matched
                // nothing.
                if (experimentControllers.Count == 0)
                {
                    var info = new UserInformation(UserInformationType.Warning, "Found no experiment controller with name '" + initializeServiceData.ExperimentControllers + "'.");
                    TakeUserInformationAsync(null, info);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // The hardware, action and interaction managers start in this order;
            // UninitializeHardware stops them in reverse.
            try
            {
                HardwareManager.Instance.Initialize(initializeServiceData);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            try
            {
                actionManager.Initialize();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            try
            {
                InteractionManager.Instance.Initialize(CalibrationManager.Instance);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // Controller hardware starts only after the managers above have been started.
            foreach (ExperimentController experimentController in experimentControllers)
            {
                try
                {
                    experimentController.InitializeHardware();
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }

            // Gives the background worker its first task.
            backgroundQueueWorker.Add(new BackgroundTask());

            // Releases Uninitialize if it is waiting on this handle.
            initializeHardwareDoneHandle.Set();
        }

        /// <summary>
        /// Stops the interaction, action and hardware managers, each in its own try block so one
        /// failure does not block the rest. It then clears IsHardwareInitializing so
        /// InitializeHardware can run again. Controllers are left untouched here.
        /// </summary>
        internal void UninitializeHardware()
        {
            log.Debug("UninitializeHardware()");

            if (!IsHardwareInitializing)
            {
                log.DebugFormat("UninitializeHardware(): No hardware initialized ... skipping ...");
                return;
            }

            try
            {
                InteractionManager.Instance.Uninitialize();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            try
            {
                actionManager.Uninitialize();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            try
            {
                HardwareManager.Instance.Uninitialize();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            IsHardwareInitializing = false;
        }

        /// <summary>
        /// Throws on null. Experiment requests are checked against their controller's state and may
        /// be applied at once instead of queued. Async parameter requests and Stop commands may
        /// change what is already queued. Everything else is appended to the request worker.
        /// </summary>
        internal void TakeRequest(RequestBase request)
        {
            if (request == null)
            {
                throw new NullReferenceException();
            }

            var expReq = request as ExperimentRequest;
            if (expReq != null)
            {
                // Both Command and Controller are needed; without either one, the request is
                // logged and dropped. When no experiment is running, only Initialize goes on to
                // the queue and every other mode is discarded.
                if ((expReq.Command != null) && (expReq.Controller != null))
                {
                    // While an experiment runs, control commands go straight to the controller on
                    // the caller's thread, so they are not stuck behind queued work. Other modes
                    // fall through to the queue.
                    if (expReq.Controller.IsExperimentRunning)
                    {
                        switch (expReq.Command.CommandMode)
                        {
                            case ExperimentCommand.CommandModeType.Update:
                            case ExperimentCommand.CommandModeType.UpdateExperiment:
                                expReq.Controller.UpdateExperiment(expReq);
                                return;
                            case ExperimentCommand.CommandModeType.Pause:
                                expReq.Controller.PauseExperiment(expReq, true);
                                return;
                            case ExperimentCommand.CommandModeType.Resume:
                                expReq.Controller.ResumeExperiment(expReq, true);
                                return;
                            case ExperimentCommand.CommandModeType.JumpToBlock:
                                expReq.Controller.JumpExperimentBlock(expReq, expReq.Command.BlockIndex, true);
                                return;
                            case ExperimentCommand.CommandModeType.Stop:
                                expReq.Controller.StopExperiment(expReq, true);
                                return;
                        }
                    }
                    else if (expReq.Command.CommandMode == ExperimentCommand.CommandModeType.Start)
                    {
                        // normal action is takeking place after this if-block
                    }
                    else
                    {
                        // igonore this command
                        return;
                    }
                }
                else
                {
                    log.ErrorFormat("TakeRequest(): Can't perform experiment request, because Command or Controller is null.");
                    return;
                }
            }

            var asyncRequest = request as ApplyParameterCollectionsAsyncRequest;
            var commandRequest = request as HardwareCommandRequest;

            // A new async parameter request replaces queued ones with an equal parameter group, so
            // only the latest of a run of equal requests waits in the queue.
            if (asyncRequest != null)
            {
                requestQueueWorker.RemoveTasksConditional(task =>
                {
                    var aRequest = task as ApplyParameterCollectionsAsyncRequest;
                    if (aRequest != null)
                    {
                        return asyncRequest.ParameterGroup.IsEqual(aRequest.ParameterGroup, false);
                    }
                    return false;
                });
            }
            else if ((commandRequest != null) && (commandRequest.Command.Id == "Stop"))
            {
                // flush all queued HardwareCommands with the same componentId
                var removedTasks = requestQueueWorker.RemoveTasksConditional(task =>
                {
                    var cmdRequest = task as HardwareCommandRequest;
                    return (cmdRequest != null) && (cmdRequest.Command.ComponentId == commandRequest.Command.ComponentId);
                });

                // Queued commands for the same component that a Stop removes are reported to
                // clients as Complete, so none is left waiting.
                foreach (var task in removedTasks)
                {
                    var cmdRequest = task as HardwareCommandRequest;
                    if (cmdRequest != null)
                    {
                        TakeServiceRequestStateAsync(cmdRequest, new ServiceRequestState(cmdRequest.Command.ComponentId.Id, ServiceRequestStateType.Complete));
                    }
                }

                // The Stop runs at once on its own thread instead of waiting behind the request
                // queue.
                new Thread(() => commandRequest.PerformCommandSync()).Start();
                return;
            }

            requestQueueWorker.Add(request);
        }

        internal void TakeServiceParametersAsync(RequestBase request, ParameterCollection parameters)
        {
            TakeServiceParametersAsync(request, parameters, false);
        }

        /// <summary>
        /// Only dirty parameters are sent. If none are dirty, TakeParameterAsync gets an empty
        /// collection and sends nothing.
        /// </summary>
        internal void TakeServiceParametersAsync(RequestBase request, ParameterCollection parameters, bool ignorePendingParameters)
        {
            var dirtyParameters = parameters.GetDirtyParameters(ignorePendingParameters);
            TakeParameterAsync(request, parameters.Id.Id, dirtyParameters);
        }

        /// <summary>
        /// Wraps one parameter in a collection for its component, so it takes the same path as a
        /// collection, including removal of equal queued responses.
        /// </summary>
        internal void TakeParameterAsync(RequestBase request, string componentId, Parameter parameter)
        {
            var parameters = new ParameterCollection(ComponentId.FromString(componentId));
            parameters.Add(parameter);
            TakeParameterAsync(request, componentId, parameters);
        }

        internal void TakeMicroscopeConfigurationAsync(RequestBase request, IXStorage storage)
        {
            TakeResponseAsync(new ResponseTask(request, "MicroscopeConfiguration", new XStorageResponseData(storage)));
        }

        internal void TakeDevicesConfigurationAsync(RequestBase request, IXStorage storage)
        {
            TakeResponseAsync(new ResponseTask(request, "DevicesConfiguration", new XStorageResponseData(storage)));
        }

        /// <summary>
        /// Returns nothing, so callers carry on whether the queue drained or the timeout passed.
        /// </summary>
        internal void WaitUntilRequestQueueIsEmpty(int timeout)
        {
            requestQueueWorker.WaitUntilQueueIsEmpty(timeout);
        }

        /// <summary>
        /// Waits until every queued response (user information included) has been handed on.
        /// </summary>
        public void Wait()
        {
            responseQueueWorker.WaitUntilQueueIsEmpty();
        }

        #region Internal Helper

        /// <summary>
        /// Handlers run on the calling thread. The delegate is copied to a local first, so a
        /// handler removed between the check and the call cannot cause a null invocation.
        /// </summary>
        internal void OnServiceResponseAvailable(ServiceResponse response)
        {
            EventHandler<ServiceResponseAvailableEventArgs> evt = ServiceResponseAvailable;
            if (evt != null)
            {
                var args = new ServiceResponseAvailableEventArgs(response);
                evt(this, args);
            }
        }

        #endregion

        #region Private Helper

        /// <summary>
        /// For example, "X" returns the controllers named X, null or "" returns all of them, and an
        /// unknown name returns an empty list.
        /// </summary>
        private List<IExperimentController> GetExperimentControllers(string id)
        {
            return experimentControllers.Where(e => (e.Name == id) || string.IsNullOrEmpty(id)).ToList();
        }

        private void OnServiceRequestAvailable(ServiceRequest request)
        {
            EventHandler<ServiceRequestAvailableEventArgs> evt = ServiceRequestAvailable;
            if (evt != null)
            {
                var args = new ServiceRequestAvailableEventArgs(request);
                evt(this, args);
            }
        }

        private void OnSerializedServiceRequestAvailable(string request)
        {
            EventHandler<SerializedServiceRequestAvailableEventArgs> evt = SerializedServiceRequestAvailable;
            if (evt != null)
            {
                var args = new SerializedServiceRequestAvailableEventArgs(request);
                evt(this, args);
            }
        }

        private void OnExperimentControllervailable()
        {
            EventHandler<EventArgs> evt = ExperimentControllerAvailable;
            if (evt != null)
            {
                var args = new EventArgs();
                evt(this, args);
            }
        }

        /// <summary>
        /// Stores the choice before setting the handle, so the woken waiter reads the new value.
        /// Ids that are not registered are ignored.
        /// </summary>
        private void SetUserInformationChoice(string uniqueId, int choice)
        {
            lock (userInformationChoiceHandleLock)
            {
                if (userInformationChoiceHandle.ContainsKey(uniqueId))
                {
                    userInformationChoiceHandle[uniqueId].Second = choice;
                    userInformationChoiceHandle[uniqueId].First.Set();
                }
            }
        }

        /// <summary>
        /// Re-raises a controller's change with the service manager as sender and the controller's
        /// arguments unchanged.
        /// </summary>
        private void ExperimentController_ExperimentChanged(object sender, ExperimentChangedEventArgs e)
        {
            EventHandler<ExperimentChangedEventArgs> evt = ExperimentChanged;
            if (evt != null)
            {
                evt(this, e);
            }
        }

        #endregion
    }
}
