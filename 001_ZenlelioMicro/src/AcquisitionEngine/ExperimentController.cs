/*
 * Runs experiments by handing each one to a nested block controller, which executes the activated
 * blocks in BlockExecutionOrder on one thread. That thread is either the shared queue worker,
 * which runs queued starts one after another, or a dedicated thread when IsStartPossibleCore
 * allows parallel runs. Running controllers live in a dictionary keyed by experiment id under
 * blocksControllerLock. Stop, pause, resume and jump set the command mode on the running request
 * and signal ExperimentChanged, and the block thread reads that mode in IsStateChanged. Client
 * state messages pass a 250 ms throttle built from a one-shot timer and one held-state slot.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using System.Timers;
using Zenlelio.Micro.Utilities;
using System.Linq;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// ExperimentController controller implementing the acquisition engine.
    /// </summary>
    public class ExperimentController : IExperimentController
    {
        #region fields and properties

        /// <summary>
        /// Logger to this class.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExperimentController));

        /// <summary>
        /// User Logger to this class.
        /// </summary>
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ExperimentController));

        /// <summary>
        /// Constant how often a experiment state can be updated (250ms = 4x times per second).
        /// </summary>
        private const int StateThrottlingInterval = 250;

        /// <summary>
        /// Holds the timer for the throtteling of experiment state messages.
        /// </summary>
        private readonly System.Timers.Timer stateUpdateTimer;

        /// <summary>
        /// Holds the worker on which all experiment requests are handled.
        /// </summary>
        private QueueWorker experimentQueueWorker;

        /// <summary>
        /// Holds the not send experiment state until a task can be queued and send.
        /// </summary>
        private readonly object unsentStateLock = new object();
        /// <summary>
        /// One slot shared by all running experiments: the newest throttled state overwrites any
        /// earlier one, whichever experiment it came from. It is filled by UpdateExperimentState
        /// when an update arrives too soon after the last send. It is emptied by the next immediate
        /// send or by SendAnyUnsentState. The timer handler sends it but leaves it in place.
        /// </summary>
        private ExperimentStateData unsentState;

        /// <summary>
        /// Holds the time of the last sent experiment state.
        /// </summary>
        private DateTime lastStateUpdate = DateTime.MinValue;

        /// <summary>
        /// Event fires when experiment changes.
        /// </summary>
        public event EventHandler<ExperimentChangedEventArgs> ActiveExperimentChanged;

        /// <summary>
        /// Object to lock access to blocksControllers.
        /// </summary>
        private readonly object blocksControllerLock = new object();

        /// <summary>
        /// A list of currently running block controllers indexed by the experiment id.
        /// </summary>
        private readonly Dictionary<string, ExperimentBlocksController> blocksControllers = new Dictionary<string, ExperimentBlocksController>();

        /// <summary>
        /// Returns the name of the controller.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        private string name;

        /// <summary>
        /// Returns true if any experiment is running.
        /// </summary>
        public bool IsExperimentRunning
        {
            get
            {
                // An experiment counts as running only after StartExperimentInteral has added its
                // controller, and only while that controller still has a context and a request.
                // Starts still waiting in the queue are not counted. The lockTaken overload of
                // Monitor.Enter lets the finally block release the lock only if it was actually
                // acquired.
                var lockObject = blocksControllerLock;
                var lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject, ref lockTaken);
                    return blocksControllers.Any(e => e.Value != null && e.Value.Context != null && e.Value.Context.ExperimentRequest != null);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any experiment is paused.
        /// </summary>
        public bool IsExperimentPaused
        {
            get
            {
                var lockObject = blocksControllerLock;
                var lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject, ref lockTaken);
                    // Paused means the stored command mode is still PauseExperiment.
                    // ResumeExperiment overwrites that mode, so this turns false as soon as a
                    // resume is requested, before the block thread has left its pause loop.
                    return blocksControllers.Any( e => e.Value != null && e.Value.Context != null && e.Value.Context.ExperimentRequest != null && e.Value.Context.ExperimentRequest.Command != null && e.Value.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Pause);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any experiment is stopping.
        /// </summary>
        public bool IsExperimentStopping
        {
            get
            {
                var lockObject = blocksControllerLock;
                var lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject, ref lockTaken);
                    // StopExperimentAsync sets StopExperiment, and IsStateChanged never resets it.
                    // This therefore stays true from the stop request until StartExperimentInteral
                    // removes the entry from the dictionary in its finally block.
                    return blocksControllers.Any(e => e.Value != null && e.Value.Context != null && e.Value.Context.ExperimentRequest != null && e.Value.Context.ExperimentRequest.Command != null && e.Value.Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the controller ist initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            protected set { isInitialized = value; }
        }
        /// <summary>
        /// Set true at the end of Initialize and false at the end of Uninitialize.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Returns true if the state updates are enabled.
        /// </summary>
        public bool IsStateUpdateEnabled
        {
            get { return isStateUpdateEnabled; }
            set { isStateUpdateEnabled = value; }
        }
        /// <summary>
        /// Defaults to false, so UpdateExperimentState drops every state until a caller turns this
        /// on. TakeExperimentStateAsync and the direct sends elsewhere in this class ignore this
        /// flag.
        /// </summary>
        private bool isStateUpdateEnabled;
        #endregion

        #region constructor

        /// <summary>
        /// Creates a new experiment controller.
        /// </summary>
        /// <param name="name">Name of the controller.</param>
        public ExperimentController(string name)
        {
            Name = name;
            // The timer is created here, but its Elapsed handler is attached only in Initialize.
            // With AutoReset false, each Start yields one Elapsed call about 250 ms later. That
            // single call is how a state held back during a burst of updates gets flushed.
            stateUpdateTimer = new System.Timers.Timer();
            stateUpdateTimer.Interval = StateThrottlingInterval;
            stateUpdateTimer.AutoReset = false;
            stateUpdateTimer.Stop();
        }

        #endregion

        #region IExperimentController implementation

        /// <summary>
        /// Initializes the controller.
        /// </summary>
        public void Initialize()
        {
            Log.Debug("Initialize()");

            InitializeCore();
            // Removing the handler before adding it keeps a single subscription when Initialize is
            // called more than once, so one timer tick does not flush the held state twice.
            stateUpdateTimer.Elapsed -= StateUpdateTimer_Elapsed;
            stateUpdateTimer.Elapsed += StateUpdateTimer_Elapsed;

            // Queued StartExperimentRequest items run one at a time on this worker's background
            // thread, and each blocks until its experiment has finished. Because IsBackground is
            // set, the thread does not keep the process alive.
            experimentQueueWorker = new QueueWorker();
            experimentQueueWorker.QueueName = "HW_ExperimentRequest";
            experimentQueueWorker.IsBackground = true;
            experimentQueueWorker.Priority = ThreadPriority.AboveNormal;
            experimentQueueWorker.Initialize();

            IsInitialized = true;
        }

        /// <summary>
        /// Initializes hardware for the first time.
        /// </summary>
        public void InitializeHardware()
        {
            Log.Debug("InitializeHardware()");
            InitializeHardwareCore();
        }

        /// <summary>
        /// Uninitializes the controller.
        /// </summary>
        public void Uninitialize()
        {
            Log.Debug("Uninitialize()");

            var lockObject = blocksControllerLock;
            var lockTaken = false;
            try
            {
                Monitor.Enter(lockObject, ref lockTaken);
                // Here a stop is only requested, not awaited: StopExperimentAsync returns at once
                // and the block threads wind down by themselves. StopExperimentAsync enters
                // blocksControllerLock again, which Monitor allows on the thread that already
                // holds it.
                foreach (ExperimentBlocksController controller in blocksControllers.Values)
                    StopExperimentAsync(controller.Context.ExperimentRequest, false);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }
            // This fixed one-second pause gives the block threads time to react to the stop signal
            // before UninitializeCore and the worker shutdown run. It is not tied to any
            // completion signal.
            Thread.Sleep(1000);
            UninitializeCore();

            if (experimentQueueWorker != null)
            {
                // The worker is shut down with a 5000 ms limit and then dropped. Later
                // StartExperiment calls have no worker until Initialize creates a new one.
                experimentQueueWorker.Uninitialize(5000);
                experimentQueueWorker = null;
            }

            // Detaching here mirrors the attach in Initialize, so a later Initialize again ends up
            // with exactly one handler.
            stateUpdateTimer.Elapsed -= StateUpdateTimer_Elapsed;
            stateUpdateTimer.Stop();
            IsInitialized = false;
        }

        /// <summary>
        /// Performs an experiment request.
        /// </summary>
        /// <param name="request">Experiment request</param>
        public void StartExperiment(ExperimentRequest request)
        {
            /*
              1. When no experiment is running -> Add experiment to queue.
              2. When experiments parallel execution is possibly -> Create parallel experiment thread but don't use worker.
              3. When experiment is running and parallel execution isn't possible, add experiment to queue.
             */
            ServiceManager.Instance.LogTiming("ExperimentController.StartExperiment()");

            // The check here and the later Add are separate steps. A second request that arrives
            // before the first queued experiment has registered its controller also sees nothing
            // running, and it is queued behind the first.
            if (!IsExperimentRunning)
            {
                //Case 1
                experimentQueueWorker.Add(new StartExperimentRequest(this, request));
                return;
            }
            else
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(blocksControllerLock, ref lockTaken);
                    // All is true only if IsStartPossibleCore agrees for the context of every
                    // running experiment. The default override returns !IsExperimentRunning, which
                    // is false while anything runs, so without an override the request falls
                    // through to Case 3. On an empty dictionary All returns true without calling
                    // the override.
                    if (blocksControllers.All(e => IsStartPossibleCore(e.Value.Context, request)))
                    {
                        //Case 2
                        var startThread = new Thread(() => StartExperimentInteral(request));
                        // The dedicated thread runs StartExperimentInteral synchronously until the
                        // experiment ends and is not tracked afterwards. Its name carries the
                        // experiment id, e.g. "ExperimentRequest (42)" for id 42.
                        startThread.Priority = ThreadPriority.AboveNormal;
                        startThread.Name = string.Format("ExperimentRequest ({0})", request.Command.ExperimentId);
                        startThread.Start();
                        return;
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(blocksControllerLock);
                }

                //Case 3
                experimentQueueWorker.Add(new StartExperimentRequest(this, request));
                Log.DebugFormat("StartExperiment(): Added Experiment with id '{0}' to queue, because parallel execution is not possible.", request.Command.ExperimentId);
            }
        }

        /// <summary>
        /// Updates some parameters of experiment identified by the given experiment request.
        /// </summary>
        /// <param name="request">Experiment request contaiing updatable request.</param>
        public void UpdateExperiment(ExperimentRequest request)
        {
            // The lookup matches the exact experiment id. Unlike stop, pause and resume, an empty
            // id does not select every experiment here.
            var lockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref lockTaken);
                ExperimentBlocksController controller = blocksControllers.FirstOrDefault(e => e.Key == request.Command.ExperimentId).Value;

                if (controller != null && controller.Context != null && controller.Context.ExperimentRequest != null)
                {
                    // A processing graph update goes straight to the context's helper and does not
                    // wake the block thread. A NullReferenceException from it, such as when the
                    // helper is not set, is logged at debug level and otherwise ignored.
                    if (request.Command.CommandMode == ExperimentCommand.CommandModeType.Update)
                    {
                        try
                        {
                            controller.Context.ProcessingGraphHelper.UpdateProcessingGraph(request.Command.ProcessingGraphStorage);
                        }
                        catch (NullReferenceException e)
                        {
                            Log.DebugFormat("UpdateExperiment(): Caught exception: {0}", e.Message);
                        }
                    }
                    else
                    {
                        bool isUpdatedExperimentRecieved = false;
                        try
                        {
                            // The lock order is blocksControllerLock first, then the context's
                            // UpdatedExperimentRequestLock. UpdateExperimentCore runs inside both
                            // locks. The request is then stored for the block thread, and
                            // ExperimentChanged wakes any wait in the delay or pause loops.
                            Monitor.Enter(controller.Context.UpdatedExperimentRequestLock, ref isUpdatedExperimentRecieved);
                            UpdateExperimentCore(request);

                            controller.Context.UpdatedExperimentRequest = request;
                            controller.Context.ExperimentChanged.Set();
                        }
                        finally
                        {
                            if (isUpdatedExperimentRecieved)
                                Monitor.Exit(controller.Context.UpdatedExperimentRequestLock);
                        }
                    }
                }
                else
                {
                    Log.WarnFormat("UpdateExperiment(): No experiment found with id '{0}'", request.Command.ExperimentId);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Stops experiment identified by the experiment id contained in the request.
        /// Returns imediatly. Test IsExperimentStopping to see progess.
        /// </summary>
        /// <param name="request">Request containing the experiment id.</param>
        public void StopExperimentAsync(ExperimentRequest request, bool requestedByUser)
        {
            // An empty experiment id makes GetBlockControllers return every running controller, so
            // one request stops all experiments. An unknown id matches none, and nothing happens.
            var lockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref lockTaken);
                List<ExperimentBlocksController> controllers = GetBlockControllers(request.Command.ExperimentId);

                foreach (ExperimentBlocksController controller in controllers)
                {
                    // Set command model here for ExperimentStopping property.
                    controller.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Stop;

                    // Derived stop handling runs while blocksControllerLock is held and with the
                    // mode already set to StopExperiment. The assignment after it restores that
                    // mode if the override changed it, because IsStateChanged reads it as well.
                    StopExperimentCore(controller.Context);

                    // Set command model here again for ExperimentStopping property.
                    controller.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Stop;

                    // Send event that controller state changed
                    RaiseActiveExperimentChangedEvent(controller.Context.ExperimentRequest);

                    // Signal stopping by raising all hardware component plugins.
                    List<IHardwareComponent> components = new List<IHardwareComponent>();

                    var lockTakenHw = false;
                    try
                    {
                        // The component list is copied under the hardware manager's lock, and the
                        // Perform calls run after that lock is released, so a slow component does
                        // not hold it. Each component receives a StopByExperiment command with no
                        // originating request.
                        Monitor.Enter(HardwareManager.Instance.Lock, ref lockTakenHw);
                        components.AddRange(HardwareManager.Instance.HardwareComponents);
                    }
                    finally
                    {
                        if (lockTakenHw)
                            Monitor.Exit(HardwareManager.Instance.Lock);
                    }

                    // Signal stopping by raising all hardware component plugins.
                    foreach (var hardwareComponent in components)
                        hardwareComponent.Perform(new HardwareCommandRequest(null, new HardwareCommand("StopByExperiment")));

                    // Setting ExperimentChanged last wakes a block thread parked in a delay wait
                    // or in the pause loop of IsStateChanged. That thread then reads
                    // StopExperiment and returns true.
                    controller.Context.ExperimentChanged.Set();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Stoped a experiment identified by the experiment id contained in the request.
        /// Blockes until the experiment is stopped.
        /// </summary>
        /// <param name="request">Request containing the experiment id.</param>
        public void StopExperiment(ExperimentRequest request, bool requestedByUser)
        {
            // This call blocks: unlike StopExperimentAsync, it waits for each affected
            // experiment's ExperimentStopped event, up to 10000 ms per controller. Stopping three
            // experiments that never signal therefore takes about 30 seconds.
            Log.InfoFormat("StopExperiment( requestedByUser:{0} )", requestedByUser);

            // An empty id also clears starts still waiting in the queue, so a stop-all does not
            // let queued experiments begin afterwards. With a specific id, queued starts are left
            // alone.
            if (string.IsNullOrEmpty(request.Command.ExperimentId))
            {
                experimentQueueWorker.ClearQueue();
            }

            List<ExperimentBlocksController> controllers;
            lock (blocksControllerLock)
            {
                controllers = GetBlockControllers(request.Command.ExperimentId);
            }
            foreach (ExperimentBlocksController controller in controllers)
            {
                // Release context event oject.
                ActiveExperimentChanged -= controller.Context.ExperimentController_ActiveExperimentChanged;
                // Removing before adding keeps exactly one subscription of the context's handler
                // to ActiveExperimentChanged while the stop is in progress. It is removed again
                // after the wait.
                ActiveExperimentChanged += controller.Context.ExperimentController_ActiveExperimentChanged;

                // Both events are reset before the stop is issued, so a signal left over from
                // earlier cannot satisfy the wait below. This has to happen first because
                // StopExperimentAsync sets ExperimentChanged again.
                controller.Context.ExperimentStopped.Reset();
                controller.Context.ExperimentChanged.Reset();
            }

            StopExperimentAsync(request, requestedByUser);

            foreach (ExperimentBlocksController controller in controllers)
            {
                // A timed-out wait is only written to the user log. The loop then moves on to the
                // next controller, and the method returns normally.
                var context = controller.Context;
                if (context != null && !context.ExperimentStopped.WaitOne(10000))
                {
                    UserLog.Warn("Problem while stopping current experiment: Gave up after 10 seconds.");
                }
                if (context != null)
                {
                    // Release event handler permanently.
                    ActiveExperimentChanged -= context.ExperimentController_ActiveExperimentChanged;
                }
            }
        }

        /// <summary>
        /// Pauses experiment identified by the experiment id contained in the request.
        /// </summary>
        /// <param name="request">Request containing the experiment id.</param>
        public void PauseExperiment(ExperimentRequest request, bool requestedByUser)
        {
            // An empty id pauses every running experiment. For each one, the pause time is stored
            // in AcquistionBlockPause before the derived hook runs. ExperimentChanged then lets
            // the block thread enter the pause loop in IsStateChanged.
            var lockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref lockTaken);
                List<ExperimentBlocksController> controllers = GetBlockControllers(request.Command.ExperimentId);

                foreach (ExperimentBlocksController controller in controllers)
                {
                    Log.DebugFormat("PauseExperiment(): requestedByUser = {0}, controller = {1}", requestedByUser, controller.ToString());
                    controller.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Pause;
                    controller.Context.AcquistionBlockPause = DateTime.UtcNow;

                    PauseExperimentCore(controller.Context, requestedByUser);
                    RaiseActiveExperimentChangedEvent(controller.Context.ExperimentRequest);
                    controller.Context.ExperimentChanged.Set();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Resumes executing the paused experiment identified by the experiment id contained in the request.
        /// </summary>
        /// <param name="request">Request containing the experiment id.</param>
        public void ResumeExperiment(ExperimentRequest request, bool requestedByUser)
        {
            // Setting ResumeExperiment and signalling ExperimentChanged ends the pause loop in
            // IsStateChanged. The block thread then sends the Resuming and Executing states and
            // resets the mode to NoCommand.
            var lockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref lockTaken);
                List<ExperimentBlocksController> controllers = GetBlockControllers(request.Command.ExperimentId);
                foreach (ExperimentBlocksController controller in controllers)
                {
                    Log.DebugFormat("ResumeExperiment(): requestedByUser = {0}, controller = {1}", requestedByUser, controller.ToString());
                    controller.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Resume;

                    ResumeExperimentCore(controller.Context, requestedByUser);
                    RaiseActiveExperimentChangedEvent(controller.Context.ExperimentRequest);
                    controller.Context.ExperimentChanged.Set();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Jump to  given experiment block identified by the experiment id contained in the request.
        /// </summary>
        /// <param name="request">Request containing the experiment id.</param>
        public void JumpExperimentBlock(ExperimentRequest request, int blockIndex, bool writeEventMarker)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref lockTaken);
                ExperimentBlocksController controller = blocksControllers.FirstOrDefault(e => e.Key == request.Command.ExperimentId).Value;
                if (controller != null && controller.Context != null && controller.Context.ExperimentRequest != null)
                {
                    // Two guards reject the jump with a warning in both logs: the block number
                    // must appear in BlockExecutionOrder, and it must not be the block that is
                    // running now. Example: with order {1, 3, 4}, a jump to 2 is refused, and so
                    // is a jump to 3 while BlockIndexCurrent is 3.
                    if (controller.Context.Experiment != null && !controller.Context.Experiment.BlockExecutionOrder.Contains(blockIndex))
                    {
                        Log.WarnFormat("JumpExperimentBlock(): Won't jump to block index {0}, b/c index is not within the BlockExecutionOrder.", blockIndex);
                        UserLog.WarnFormat("Jump to acquisition block '{0}' is not possible, because this block is not available.", blockIndex);
                        return;
                    }

                    if(controller.Context.ExperimentState != null && controller.Context.ExperimentState.BlockIndexCurrent == blockIndex)
                    {
                        Log.WarnFormat("JumpExperimentBlock(): Won't jump to block index {0}, b/c this block is currently executed.", blockIndex);
                        UserLog.WarnFormat("Jump to acquisition block '{0}' is not possible, because this block is currently executed.", blockIndex);
                        return;
                    }

                    // JumpBlockIndex holds the target block number, not a position in
                    // BlockExecutionOrder. After a state change, Perform treats a positive value
                    // as a jump and otherwise breaks out of the block loop.
                    JumpExperimentBlockCore(controller.Context, blockIndex, writeEventMarker);

                    controller.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.JumpToBlock;
                    controller.Context.JumpBlockIndex = blockIndex;

                    RaiseActiveExperimentChangedEvent(controller.Context.ExperimentRequest);
                    controller.Context.ExperimentChanged.Set();
                }
                else
                {
                    Log.WarnFormat("JumpExperimentBlock(): No experiment found with id '{0}'", request.Command.ExperimentId);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Performs an experiment request.
        /// </summary>
        /// <param name="request">Experiment request</param>
        public void PerformRequest(RequestBase request)
        {
            // Only GenericRequest packets with the id "InitializeService" get special handling.
            // For those, each running experiment's state is cloned, marked Started and sent to the
            // requester, so a client that connects mid-run learns what is running. Every request,
            // that one included, is then passed to PerformRequestCore for each running controller,
            // and the return value is ignored.
            GenericRequest genericRequest = request as GenericRequest;
            if (genericRequest != null)
            {
                switch (genericRequest.OriginalRequest.Id)
                {
                    case "InitializeService":
                        if (IsExperimentRunning)
                        {
                            var lockTaken = false;
                            try
                            {
                                Monitor.Enter(blocksControllerLock, ref lockTaken);
                                foreach (var controller in blocksControllers.Values)
                                {
                                    // Cloning keeps the Started override out of the live state
                                    // object that the block thread keeps updating.
                                    var state = controller.Context.ExperimentState.Clone() as ExperimentStateData;
                                    if (state != null)
                                    {
                                       state.ExperimentState = ExperimentStateData.State.Started;
                                       ServiceManager.Instance.TakeResponseAsync(new ResponseTask(request, "ExperimentState", state));
                                    }
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                    Monitor.Exit(blocksControllerLock);
                            }
                        }
                        break;
                }
            }

            var controllerLockTaken = false;
            try
            {
                Monitor.Enter(blocksControllerLock, ref controllerLockTaken);
                foreach (var controller in blocksControllers.Values)
                    PerformRequestCore(controller.Context, request);
            }
            finally
            {
                if (controllerLockTaken)
                    Monitor.Exit(blocksControllerLock);
            }
        }

        /// <summary>
        /// Sends any unsent experiment state to the given context
        /// </summary>
        /// <param name="context"></param>
        public void SendAnyUnsentState(ExperimentContext context)
        {
            // Sends the held-back throttled state to the given experiment's request and empties
            // the slot. PerformExperimentBlock calls this before and after every block, so a
            // withheld state reaches clients at block boundaries even if the timer has not fired.
            var lockTaken = false;
            try
            {
                Monitor.Enter(unsentStateLock, ref lockTaken);
                if (unsentState != null && context != null && context.ExperimentRequest != null)
                {
                    TakeExperimentStateAsync(context, unsentState.Clone() as ExperimentStateData);
                    unsentState = null;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(unsentStateLock);
            }
        }

        /// <summary>
        /// Updates the experiment status on client side.
        /// This message is throttled.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="experimentState"></param>
        /// <remarks>This method is thread safe.</remarks>
        public void UpdateExperimentState(ExperimentContext context, ExperimentStateData experimentState)
        {
            // A null context or state throws. While IsStateUpdateEnabled is false, nothing is sent
            // or stored.
            if (experimentState == null || context == null)
                throw new NullReferenceException();

            if (IsStateUpdateEnabled)
            {
                // The first call is always sent, because lastStateUpdate starts at
                // DateTime.MinValue. Example: after a send at t = 0 ms, an update at t = 100 ms
                // has a gap of 100, which is not above 250, so it is stored and the timer is
                // started. An update at t = 300 ms is sent at once, clears the stored state and
                // stops the timer.
                if (DateTime.UtcNow.Subtract(lastStateUpdate).TotalMilliseconds > StateThrottlingInterval)
                {
                    // Both elapsed values are whole milliseconds, measured from the current
                    // acquisition block's start and from the experiment start.
                    experimentState.ElapsedTime = (int)DateTime.UtcNow.Subtract(context.AcquistionBlockStart).TotalMilliseconds;
                    experimentState.TotalElapsedTime = (int)DateTime.UtcNow.Subtract(context.ExperimentStart).TotalMilliseconds;

                    TakeExperimentStateAsync(context, experimentState.Clone() as ExperimentStateData);
                    lastStateUpdate = DateTime.UtcNow;

                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(unsentStateLock, ref lockTaken);
                        unsentState = null;
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(unsentStateLock);
                    }
                    // Stopping the timer cancels a pending flush, since the state just sent
                    // replaces the one that was held.
                    stateUpdateTimer.Stop();
                }
                else
                {
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(unsentStateLock, ref lockTaken);
                        experimentState.ElapsedTime = (int)DateTime.UtcNow.Subtract(context.AcquistionBlockStart).TotalMilliseconds;
                        experimentState.TotalElapsedTime = (int)DateTime.UtcNow.Subtract(context.ExperimentStart).TotalMilliseconds;
                        // The caller's object itself is held, not a copy. It is cloned only when
                        // the timer or SendAnyUnsentState sends it, so later changes the caller
                        // makes to that object are included.
                        unsentState = experimentState;
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(unsentStateLock);
                    }
                    // Starting the timer yields one Elapsed call about 250 ms later, which
                    // delivers the newest held state to every running experiment.
                    stateUpdateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Equeues a task to take an experiment state
        /// </summary>
        /// <param name="context">Experiment context.</param>
        /// <param name="experimentState">Experiment state to send.</param>
        public void TakeExperimentStateAsync(ExperimentContext context, ExperimentStateData experimentState)
        {
            // This path bypasses the throttle and IsStateUpdateEnabled. An Executing message is
            // dropped while the context's live state is Pausing, so a client told Pausing hears
            // Executing only when the pause loop itself sets that state. With a null context, the
            // response carries no request.
            if (experimentState == null)
                throw new NullReferenceException();

            if(experimentState.ExperimentState == ExperimentStateData.State.Progression &&
                context != null && context.ExperimentState.ExperimentState == ExperimentStateData.State.Paused)
                return;

            ServiceManager.Instance.TakeResponseAsync(new ResponseTask(context == null ? null : context.ExperimentRequest, "ExperimentState", experimentState));
        }

        #endregion

        #region methods that can be overridden in a derived class

        /// <summary>
        /// Contains controller specific initialization code.
        /// </summary>
        protected virtual void InitializeCore() { }

        /// <summary>
        /// Contains controller specific hardware initialization code.
        /// </summary>
        protected virtual void InitializeHardwareCore() { }

        /// <summary>
        /// Contains controller specific uninitialization code.
        /// </summary>
        protected virtual void UninitializeCore() { }

        /// <summary>
        /// Checks if the experiment can be started.
        /// </summary>
        /// <param name="context">Helper information</param>
        /// <param name="request">Experiment request.</param>
        /// <returns></returns>
        protected virtual bool IsStartPossibleCore(ExperimentContext context, ExperimentRequest request)
        {
            // The base rule allows a parallel start only when nothing runs. StartExperiment asks
            // only after finding a running experiment, so a derived controller must override this
            // to permit parallel runs. The override is called once per running experiment's
            // context.
            return !IsExperimentRunning;
        }

        /// <summary>
        /// Starts an experiment.
        /// </summary>
        /// <param name="experimentRequest">Experiment request.</param>
        /// <returns>True if experiment start was successfull, otherwise false.</returns>
        protected virtual bool StartExperimentCore(ExperimentRequest experimentRequest)
        {
            // Returning false makes StartExperimentInteral send an ExecutingFailed state with the
            // "stopped" message and skip the blocks entirely.
            return true;
        }

        protected virtual void StopExperimentCore(ExperimentContext context)
        {
        }

        protected virtual void PauseExperimentCore(ExperimentContext context, bool requestedByUser)
        {
        }

        protected virtual void ResumeExperimentCore(ExperimentContext context, bool requestedByUser)
        {
        }

        /// <summary>
        /// Contains controller specific custom jumo block code.
        /// </summary>
        /// <param name="context">Helper information</param>
        /// <param name="blockIndex">block index to jump to</param>
        /// <param name="writeEventMarker">  Indicates whether to send specific statemachine event </param>
        protected virtual void JumpExperimentBlockCore(ExperimentContext context, int blockIndex, bool writeEventMarker)
        {
        }

        /// <summary>
        /// Update a running experiment.
        /// </summary>
        /// <param name="request">Experiment request containing updated </param>
        protected virtual void UpdateExperimentCore(ExperimentRequest request)
        {
        }

        protected virtual bool PerformRequestCore(ExperimentContext context, RequestBase request)
        {
            return true;
        }

        #endregion

        #region methods than can be overridden in a derived class's block controller

        /// <summary>
        /// Called from the block controller's Initialize, before Context.Initialize and before the
        /// live state is reset.
        /// </summary>
        protected virtual void InitializeExperimentBlocksControllerCore(ExperimentContext context)
        {
        }

        /// <summary>
        /// Returning false ends Perform with a failed result before the before-setting action runs.
        /// Perform's finally block still closes storage, runs the after-setting hooks and
        /// uninitializes.
        /// </summary>
        protected virtual bool PreBeforeExperimentSettingCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// The block controller ignores the return value of this hook and of the other Post, delay,
        /// execute, wait and after-setting hooks. Only PreBeforeExperimentSettingCore,
        /// PreAcquisitionBlockExecutionCore and InstantiateAcquisitionEntitiesCore change control
        /// flow.
        /// </summary>
        protected virtual bool PostBeforeExperimentSettingCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// Runs after ExperimentBlock and BlockIndexCurrent have been set for the next activated
        /// block. The per-block counters are reset only after it, so the hook still sees the
        /// previous block's counts.
        /// </summary>
        protected virtual bool PreExperimentBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// PrepareAcquisitionEntities handles three outcomes. True uses root as the whole entity
        /// tree. False with a null root builds the tree from the block's dimension setups. False
        /// with a LoopEntity root keeps that root as the outermost loop and builds its child from
        /// the setups.
        /// </summary>
        protected virtual bool InstantiateAcquisitionEntitiesCore(ExperimentContext context, AcquisitionBlockData block, out AcquisitionEntity root)
        {
            root = null;
            return false;
        }

        /// <summary>
        /// Runs after the entities are prepared and, in ConfocalSegmentOnly mode, after storage is
        /// opened for the block. Returning false fails the block before the entity runs.
        /// </summary>
        protected virtual bool PreAcquisitionBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PostAcquisitionBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PreDelayBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PostDelayBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PreExecuteBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PostExecuteBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PreWaitBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PostWaitBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// Runs after each activated block, before the state check that handles stop and jump.
        /// </summary>
        protected virtual bool PostExperimentBlockExecutionCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// The after-setting hooks run in Perform's finally block after storage is closed, so they
        /// run on success, on failure and on early return alike.
        /// </summary>
        protected virtual bool PreAfterExperimentSettingCore(ExperimentContext context)
        {
            return true;
        }

        protected virtual bool PostAfterExperimentSettingCore(ExperimentContext context)
        {
            return true;
        }

        /// <summary>
        /// Called last in the block controller's Uninitialize, after Context.Uninitialize.
        /// </summary>
        protected virtual void UninitializeExperimentBlocksControllerCore(ExperimentContext context)
        {
        }

        #endregion

        #region protected methods that are available to derived classes

        /// <summary>
        /// Performes the experiment and returns a result at the end.
        /// </summary>
        /// <param name="experimentReqest">Experiment request.</param>
        /// <returns>Experiment result attributes.</returns>
        protected AcquisitionEntityResult PerformExperiment(ExperimentRequest experimentReqest)
        {
            // The block controller created here is not added to blocksControllers, so stop, pause,
            // resume, jump and update requests cannot find it by id.
            using (ExperimentBlocksController blocksController = new ExperimentBlocksController(this, experimentReqest))
            {
                return blocksController.Perform();
            }
        }

        /// <summary>
        /// Returns an aquisition entity within the given context of the given type.
        /// </summary>
        /// <typeparam name="T">Acquisition entity type</typeparam>
        /// <param name="context">Experiment context including aquisition entitiy hierarchy</param>
        /// <returns>Acquisition entity or null, if not entity of requested type exists.</returns>
        protected T GetAcquisitionEntityOfType<T>(ExperimentContext context) where T : AcquisitionEntity
        {
            // Looks up the controller by the context's experiment id and asks it for its current
            // entity. Returns null when the id is not registered, for example for a run started
            // through PerformExperiment.
            ExperimentBlocksController controller;
            lock (blocksControllerLock)
            {
                controller = blocksControllers.FirstOrDefault(e => e.Key == context.ExperimentRequest.Command.ExperimentId).Value;
            }
            if (controller != null)
            {
                return controller.GetAcquisitionEntityOfType<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Raises the related event for this type of controller.
        /// </summary>
        protected void RaiseActiveExperimentChangedEvent(ExperimentRequest experimentRequest)
        {
            // Copying the delegate before the null check means a handler removed on another thread
            // cannot cause a null invocation. Handlers run synchronously on the caller's thread,
            // which in stop, pause, resume and jump still holds blocksControllerLock.
            var handler = ActiveExperimentChanged;
            if (handler != null)
            {
                handler(this, new ExperimentChangedEventArgs(experimentRequest));
            }
        }

        #endregion

        #region private methods

        private static bool OpenStorage(ExperimentContext context, HardwareExperimentData experiment)
        {
            // An empty image name fails the run before anything is opened. Without a storage
            // helper, the method reports success and opens nothing. The second argument to
            // InitializeFileName is true only for a segmented experiment in ConfocalSegmentOnly
            // mode.
            if (string.IsNullOrEmpty(experiment.ImageName))
            {
                Log.WarnFormat("OpenStorage(): Experiment has an empty image name.");
                return false;
            }

            if (context.StorageHelper != null)
            {
                context.StorageHelper.InitializeFileName(experiment.ImageName, experiment.IsSegmented && experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly));
                context.ExperimentState.Name = context.StorageHelper.FileName;
                context.StorageHelper.Open();

                // The clone, marked ExecutingStarting, is sent directly, skipping the throttle and
                // IsStateUpdateEnabled. It carries the file name just written into the live state.
                var state = context.ExperimentState.Clone() as ExperimentStateData;
                if (state != null)
                {
                    state.ExperimentState = ExperimentStateData.State.Information;
                    ServiceManager.Instance.TakeResponseAsync(new ResponseTask(context.ExperimentRequest, "ExperimentState", state));
                }
            }
            return true;
        }
        
        private static  void CloseStorage(ExperimentContext context)
        {
            if (context.StorageHelper != null)
                context.StorageHelper.Close();
        }

        /// <summary>
        /// Helper method to synchronously start an experiment.
        /// </summary>
        /// <param name="experimentRequest">Experiment request.</param>
        private bool StartExperimentInteral(ExperimentRequest experimentRequest)
        {
            // Runs one experiment to the end on the calling thread, which is either the queue
            // worker or a dedicated start thread. Its finally block unregisters and disposes the
            // block controller. The return value reports the outcome of Perform, and false is also
            // returned for a null request.
            if (experimentRequest == null)
            {
                Log.Error("StartExperiment() request is null!");
                return false;
            }

            Log.InfoFormat("StartExperiment(): {0}", experimentRequest.OriginalRequest.Storage.Xml);

            bool success = true;
            // The experiment read here supplies RunMode and the block list that the finally block
            // cleans up. The block controller's constructor reads its own reference from the same
            // request.
            var command = experimentRequest.GetData<ExperimentCommand>();
            var experiment = command.GetExperiment<HardwareExperimentData>();

            ExperimentBlocksController blocksController = new ExperimentBlocksController(this, experimentRequest);

            try
            {
                if (StartExperimentCore(experimentRequest))
                {
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(blocksControllerLock, ref lockTaken);
                        // Registration happens only after StartExperimentCore agrees, so control
                        // requests by id can find the experiment from this point on.
                        blocksControllers.Add(experimentRequest.Command.ExperimentId, blocksController);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(blocksControllerLock);
                    }

                    // Send framework state to the client.
                    if (!experiment.RunMode.HasFlag(ExperimentRunMode.NoEvents))
                    {
                        // The Started state is skipped for NoEvents runs, while the failure states
                        // sent from the else and catch branches ignore that flag.
                        TakeExperimentStateAsync(blocksController.Context, new ExperimentStateData(ExperimentStateData.State.Started));
                    }
                    RaiseActiveExperimentChangedEvent(blocksController.Context.ExperimentRequest);
                    // The start is taken and announced (the tray adds its experiment rows on the
                    // Start mode): from here on the command carries only the control commands
                    // (stop, pause, resume, jump) that the state checks act on.
                    // A stop that came in meanwhile keeps its mode.
                    if (experimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Start)
                        experimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                    // Blocks until every block has run, or the loop has broken on a failed block,
                    // a stop or an error state.
                    success = blocksController.Perform().Success;
                    // Send framework state to the client.
                    if (!experiment.RunMode.HasFlag(ExperimentRunMode.NoEvents))
                    {
                        ExperimentStateData state;
                        // A stop takes precedence over the block result: a stopped run reports
                        // ExecutingFailed with the "stopped" message even when Perform succeeded.
                        // Otherwise success maps to ExecutingStopped with an empty error, and
                        // failure maps to ExecutingFailed with the combined error text.
                        if (experimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop)
                        {
                            state = new ExperimentStateData(ExperimentStateData.State.FinalizedWithError)
                            {
                                Error = Localizer.Instance.GetString("RootLoopEntity_ExecutionStopped", "Execution was stopped.")
                            };
                        }
                        else
                        {
                            state = new ExperimentStateData(success ?
                                ExperimentStateData.State.Finalized : ExperimentStateData.State.FinalizedWithError)
                            {
                                Error = success ? string.Empty : blocksController.Error
                            };
                        }
                        // The images acquired are counted on the context's live state.
                        state.TotalImagesAcquired = blocksController.Context.ExperimentState.TotalImagesAcquired;
                        TakeExperimentStateAsync(blocksController.Context, state);
                    }
                }
                else
                {
                    ExperimentStateData state = new ExperimentStateData(ExperimentStateData.State.FinalizedWithError)
                    {
                        Error = Localizer.Instance.GetString("RootLoopEntity_ExecutionStopped", "Execution was stopped.")
                    };
                    TakeExperimentStateAsync(blocksController.Context, state);
                }
            }
            catch
            {
                // Any exception from StartExperimentCore, registration or the sends ends up here.
                // A fixed message replaces the exception text.
                ExperimentStateData state = new ExperimentStateData(ExperimentStateData.State.FinalizedWithError)
                {
                    Error = "Execution stopped by unknown error."
                };
                TakeExperimentStateAsync(blocksController.Context, state);
            }
            finally
            {
                // Each acquisition block holds its own context, which is released here after the
                // run whether it succeeded, failed or threw.
                foreach (AcquisitionBlockData block in experiment.ExperimentBlocks.OfType<AcquisitionBlockData>())
                {
                    block.Context.Uninitialize();
                }

                var lockTaken = false;
                try
                {
                    Monitor.Enter(blocksControllerLock, ref lockTaken);
                    if (blocksController != null)
                    {
                        // The entry is removed before the event is raised, so handlers that query
                        // IsExperimentRunning no longer count this experiment.
                        blocksControllers.Remove(blocksController.Context.ExperimentRequest.Command.ExperimentId);
                        // Set command mode to StopExperiment b/c in failure case the reset state would not be sended.
                        blocksController.Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Stop;
                        RaiseActiveExperimentChangedEvent(blocksController.Context.ExperimentRequest);
                        // Dispose releases the timers, the wait-block cancel event and the
                        // context, and sets Context to null. Nothing may use this controller's
                        // context afterwards.
                        blocksController.Dispose();
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(blocksControllerLock);
                }

                 // Send a meaningless hardware command to trigger a possible offline update.
                ServiceManager.Instance.TakeBackgroundTask(new ImmediateInteractionTask());
            }
            return success;
        }

        /// <summary>
        /// Throttling for experiment state process between client and server in architecture
        /// </summary>
        private void StateUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. The lock order is unsentStateLock, then
            // blocksControllerLock. The single held state is cloned and sent to every running
            // experiment's request, so with two experiments running, both clients receive the same
            // state.
            var lockTaken = false;
            try
            {
                Monitor.Enter(unsentStateLock, ref lockTaken);
                var lockTakenC = false;
                try
                {
                    Monitor.Enter(blocksControllerLock, ref lockTakenC);
                    foreach (var controller in blocksControllers.Values)
                    {
                        if (unsentState != null && controller.Context != null && controller.Context.ExperimentRequest != null)
                        {
                            ServiceManager.Instance.TakeResponseAsync(new ResponseTask(controller.Context.ExperimentRequest, "ExperimentState", unsentState.Clone() as ExperimentStateData));
                            lastStateUpdate = DateTime.UtcNow;
                        }
                    }
                }
                finally
                {
                    if (lockTakenC)
                        Monitor.Exit(blocksControllerLock);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(unsentStateLock);
            }
        }

        /// <summary>
        /// Returns a list of controllers with experiment id or all controllers if id is empty.
        /// This method assumes that calling method locked the blocksControllerLock.
        /// </summary>
        /// <param name="id">Experiment id or empty string to get all controllers.</param>
        /// <returns></returns>
        private List<ExperimentBlocksController> GetBlockControllers(string id)
        {
            // Returns a snapshot list, so callers can iterate it while the dictionary changes
            // later. A null or empty id selects all entries, and any other id selects at most one.
            return blocksControllers.Where(e => e.Key == id || string.IsNullOrEmpty(id)).Select(e => e.Value).ToList();
        }
        #endregion

        #region inner classes

        /// <summary>
        /// Hepler class to perform one experiment.
        /// </summary>
        class ExperimentBlocksController : IDisposable
        {
            #region fields and properties

            /// <summary>
            /// Logger to this class.
            /// </summary>
            private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExperimentBlocksController));

            /// <summary>
            /// User Logger to this class.
            /// </summary>
            private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ExperimentBlocksController));

            /// <summary>
            /// Holds the controller this class uses.
            /// </summary>
            private readonly ExperimentController experimentController;

            /// <summary>
            /// Contains found loop entity types.
            /// </summary>
            private TypesCollection loopEntityTypes;

            /// <summary>
            /// Contains found pixel source entity types.
            /// </summary>
            private TypesCollection pixelSourceEntityTypes;

            /// <summary>
            /// Use a timer for a Delayblock to avoid polling on the ExperimentChangedEvent
            /// </summary>
            private System.Threading.Timer delayBlockTimer;

            /// <summary>
            /// Use a timer to delay the WaitBlock to get notice about cancel, e.g..
            /// </summary>
            private System.Threading.Timer waitBlockTimer;

            /// <summary>
            /// Passed to the blocking user-choice call as its cancel signal. HandleWaitBlockTimer
            /// sets it when it sees a stop, jump or error during a wait block.
            /// </summary>
            private ManualResetEvent waitBlockCancelEvent = new ManualResetEvent(false);

            /// <summary>
            /// Set to 1 while a wait-block timer callback is running, so ticks do not overlap.
            /// </summary>
            private int waitBlockTimerBusy;

            /// <summary>
            /// UniqueId of the open wait-block prompt, used to send a follow-up notice for that
            /// prompt when the wait is cancelled. Emptied after that notice is sent.
            /// </summary>
            private string waitBlockChoiseId = string.Empty;

            private bool disposed;

            /// <summary>
            /// Contains the last error which occured while running the loop.
            /// </summary>
            internal string Error
            {
                get
                {
                    // Joins this controller's error with the current entity's error, with its own
                    // text first and a newline between them. Example: "A" and "B" give "A" then
                    // "B" on the next line, "" and "B" give "B", and "A" and "" give "A". The
                    // entity is cleared at the end of each acquisition block, so reading this
                    // after Perform returns only this controller's own text.
                    var errorInfo = error;
                    if (entity != null)
                    {
                        var loopError = entity.Error;
                        if (!string.IsNullOrEmpty(errorInfo) && !string.IsNullOrEmpty(loopError))
                        {
                            errorInfo += "\n" + loopError;
                        }
                        else if (string.IsNullOrEmpty(errorInfo) && !string.IsNullOrEmpty(loopError))
                        {
                            errorInfo = loopError;
                        }
                    }
                    return errorInfo;
                }
                private set { error = value; }
            }
            private string error;

            /// <summary>
            /// Root of the entity tree for the acquisition block being run. It is set by
            /// PrepareAcquisitionEntities and cleared when the block ends.
            /// </summary>
            private AcquisitionEntity entity;

            /// <summary>
            /// Holds additional static information for the experiment, which is valid for all related acquisition entities.
            /// </summary>
            internal ExperimentContext Context
            {
                get { return context; }
                private set { context = value; }
            }
            private ExperimentContext context;
            #endregion

            #region constructor

            /// <summary>
            /// Creates a new controller for an image acquisition.
            /// </summary>
            /// <param name="experimentController">Experiment controller implementing image acquisition.</param>
            /// <param name="request">The request containing all information for the acquisition.</param>
            internal ExperimentBlocksController(ExperimentController experimentController, ExperimentRequest request)
            {
                // The context gets back-references to the outer controller and the request, and
                // the experiment is read from the request's ExperimentCommand. No blocks run until
                // Perform is called.
                this.experimentController = experimentController;
                Context = new ExperimentContext();
                Context.Controller = experimentController;
                Context.ExperimentRequest = request;
                Context.Experiment = request.GetData<ExperimentCommand>().GetExperiment<HardwareExperimentData>();
            }

            #endregion

            #region public methods

            /// <summary>
            /// Dispose()
            /// </summary>
            public void Dispose()
            {
                // Safe to call more than once: the disposed flag makes later calls do nothing.
                DisposeCore(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            #region internal methods

            /// <summary>
            /// Returns an aquisition entity from behind from the current entity context.
            /// </summary>
            /// <typeparam name="T">Acquisition entity type</typeparam>
            /// <returns>Acquisition entity or null, if not entity of requested type exists.</returns>
            internal T GetAcquisitionEntityOfType<T>() where T : AcquisitionEntity
            {
                // When the root is a loop, the search is passed to its GetChildOfType. Otherwise
                // the root itself is returned if it is a T. Outside an acquisition block, entity
                // is null and the result is null.
                if (entity is LoopEntity)
                {
                    return (entity as LoopEntity).GetChildOfType<T>();
                }
                else if (entity is T)
                {
                    return entity as T;
                }
                return default(T);
            }

            /// <summary>
            /// Performs the image acquisition synchronuously.
            /// </summary>
            /// <returns>Result of the acquisiton.</returns>
            internal AcquisitionEntityResult Perform()
            {
                Log.Debug("Perform()");
                ServiceManager.Instance.LogTiming("ExperimentBlocksController.Perform()");

                bool executionSuccessfull = true;
                try
                {
                    // Initialize as written always returns true, so this early exit is not taken.
                    // If it were taken, the finally block would still run.
                    if (!Initialize())
                    {
                        return new AcquisitionEntityResult(false, null);
                    }

                    // ExperimentStart is the base for TotalElapsedTime in every later state
                    // message.
                    Context.ExperimentStart = DateTime.UtcNow;
                    // Storage is opened once for the whole run here unless ConfocalSegmentOnly is
                    // set. In that mode, PerformExperimentBlock opens and closes it around each
                    // acquisition block instead.
                    if (Context.Experiment.IsReallyImageAcquired && !Context.Experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly))
                    {
                        if (!OpenStorage(Context, Context.Experiment))
                        {
                            return new AcquisitionEntityResult(false, null);
                        }
                    }

                    if (!experimentController.PreBeforeExperimentSettingCore(Context))
                    {
                        return new AcquisitionEntityResult(false, null);
                    }
                    // The before-setting action uses the experiment's own ExecutionMode, whereas
                    // the after-setting action in the finally block runs with Mode.Now.
                    if(Context.Experiment.IsReallyExecuted)
                    {
                        ActionManager.Instance.PerformExperimentAction(Context.Experiment.BeforeSetting, false, Context.Experiment.ExecutionMode);
                    }
                    experimentController.PostBeforeExperimentSettingCore(Context);
                    ServiceManager.Instance.LogTiming("ExperimentBlocksController.Perform() After performing Experiment.BeforeSetting");

                    // BlockExecutionOrder holds 1-based block numbers, hence the minus one.
                    // Example: with order {2, 1, 3}, i = 0 runs ExperimentBlocks[1] and reports
                    // BlockIndexCurrent 2. Deactivated blocks are skipped without any state check.
                    for (int i = 0; i < Context.Experiment.BlockExecutionOrder.Count; i++)
                    {
                        if (Context.Experiment.ExperimentBlocks[Context.Experiment.BlockExecutionOrder[i] - 1].IsActivated)
                        {
                            Context.ExperimentBlock = Context.Experiment.ExperimentBlocks[Context.Experiment.BlockExecutionOrder[i] - 1];
                            Context.ExperimentState.BlockIndexCurrent = Context.Experiment.BlockExecutionOrder[i];
                            experimentController.PreExperimentBlockExecutionCore(Context);
                            // Per-block counters restart at zero for every block, while totals
                            // such as TotalImagesAcquired are reset only once, in Initialize.
                            Context.ExperimentState.ImagesAcquired = 0;
                            Context.ExperimentState.ChannelsCurrent = 0;
                            Context.ExperimentState.TimeSeriesCurrent = 0;
                            Context.ExperimentState.TilesCurrent = 0;
                            Context.ExperimentState.ScenesCurrent = 0;
                            Context.ExperimentState.ZStackCurrent = 0;
                            Context.ExperimentState.PhaseCurrent = 0;
                            // At this point, the actual experiment is performed.
                            executionSuccessfull = PerformExperimentBlock(Context.Experiment.ExperimentBlocks[Context.Experiment.BlockExecutionOrder[i] - 1]);

                            experimentController.PostExperimentBlockExecutionCore(Context);
                            Context.ExperimentBlock = null;
                            // Check to see if the experinet is still running (can be interrupted) and if a jump block command was issues.
                            bool stateChanged;
                            // A true result means a stop, an error or a jump was seen. Pause and
                            // resume are handled inside the call, which then returns false.
                            // Without a positive JumpBlockIndex, the block loop ends.
                            if (IsStateChanged(Context.ExperimentState, out stateChanged))
                            {
                                if (Context.JumpBlockIndex > 0)
                                {
                                    // Inside case jump block: Reset to no command mode
                                    Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                                    // Check to see if the target block is in the future or past direction and adjust in-/decrement accordingy (c.f. for-block)
                                    int index = GetTargetJumpIndex(i, Context.JumpBlockIndex);
                                    // GetTargetJumpIndex returns a position in
                                    // BlockExecutionOrder, and setting i one below it lets the
                                    // loop's increment land exactly on that position. Example:
                                    // with order {1, 2, 3, 4} at i = 1, a jump to block 4 returns
                                    // 3, so i becomes 2 and then 3. A jump to block 1 returns 0,
                                    // so i becomes -1 and then 0. A result of -1 leaves i
                                    // unchanged, and the loop moves on.
                                    if (index >= 0)
                                    {
                                        i = index - 1;
                                    }
                                    // clean up jump block index
                                    Context.JumpBlockIndex = 0;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Break loop imidiately, when ExperimentBlock returns with error.
                            if (!executionSuccessfull)
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from a hook, an action or a block marks the run as failed, and
                    // its message is kept for Error. The finally block still closes storage and
                    // runs the after-setting work.
                    executionSuccessfull = false;
                    Error = ex.Message;
                    ServiceManager.Instance.LogException(ex, "Experiment execution failed");
                }
                finally
                {
                    // Cleanup errors are logged and swallowed, so the result computed above is
                    // returned unchanged.
                    try
                    {
                        // The same condition as at opening decides whether to close, so storage
                        // opened per block in ConfocalSegmentOnly mode is not closed a second time
                        // here.
                        if (Context.Experiment.IsReallyImageAcquired && !Context.Experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly))
                        {
                            CloseStorage(Context);
                        }

                        experimentController.PreAfterExperimentSettingCore(Context);
                        if (Context.Experiment.IsReallyExecuted)
                        {
                            ActionManager.Instance.PerformExperimentAction(Context.Experiment.AfterSetting, false, ActionManager.Mode.Now);
                        }
                        experimentController.PostAfterExperimentSettingCore(Context);

                        Uninitialize();
                    }
                    catch (Exception ex)
                    {
                        ServiceManager.Instance.LogException(ex, "Execution of experiment settings failed");
                    }
                }
                return new AcquisitionEntityResult(executionSuccessfull, null);
            }

            #endregion

            #region private methods

            /// <summary>
            /// Only Dispose calls this, and always with true. The disposed flag keeps the timers,
            /// event and context from being disposed twice.
            /// </summary>
            private void DisposeCore(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        //Cleanup timer
                        if (delayBlockTimer != null)
                        {
                            delayBlockTimer.Dispose();
                            delayBlockTimer = null;
                        }

                        if (waitBlockTimer != null)
                        {
                            waitBlockTimer.Dispose();
                            waitBlockTimer = null;
                        }

                        if (waitBlockCancelEvent != null)
                        {
                            waitBlockCancelEvent.Dispose();
                            waitBlockCancelEvent = null;
                        }

                        if (Context != null)
                        {
                            Context.Dispose();
                            Context = null;
                        }
                    }
                    disposed = true;
                }
            }

            /// <summary>
            /// Initializes the experiment containing block definitions.
            /// </summary>
            /// <returns>True if picture name is OK.</returns>
            private bool Initialize()
            {
                Log.Debug("Initialize()");
                // Loop entity types are found by LoopEntityAttribute and pixel sources by plug-in
                // base type, each time a run starts. GetNextAcquisitionEntity builds the entity
                // tree from these two lists.
                loopEntityTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(LoopEntityAttribute));
                pixelSourceEntityTypes = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(PixelSourceEntity));

                // The derived hook runs before Context.Initialize. The live state is then reset,
                // so a reused state object starts from Started with all counters at zero.
                experimentController.InitializeExperimentBlocksControllerCore(Context);
                Context.Initialize();

                Context.ExperimentState.ExperimentState = ExperimentStateData.State.Started;
                Context.ExperimentState.Name = string.Empty;
                Context.ExperimentState.AcquisitionBlockCurrent = 0;
                Context.ExperimentState.BlockIndexCurrent = 0;
                Context.ExperimentState.ChannelsCurrent = 0;
                Context.ExperimentState.ChannelsCount = 0;
                Context.ExperimentState.TimeSeriesCurrent = 0;
                Context.ExperimentState.TimeSeriesCount = 0;
                Context.ExperimentState.TotalTimeSeriesCurrent = 0;
                Context.ExperimentState.ImagesAcquired = 0;
                Context.ExperimentState.TotalImagesAcquired = 0;

                return true;
            }

            /// <summary>
            /// Uninitializes the acquisition attributes.
            /// </summary>
            private void Uninitialize()
            {
                Log.Debug("Uninitialize()");

                Context.Uninitialize();
                experimentController.UninitializeExperimentBlocksControllerCore(Context);
            }

            /// <summary>
            /// This callback is called every 100 ms if the Timer for the WaitBlock is activated
            /// </summary>
            /// <param name="data"></param>
            /// <remarks>
            /// Evaluated the state of the experiment to check, if the experiment wasn't stopped or jumped.
            /// </remarks>
            private void HandleWaitBlockTimer(object data)
            {
                // Runs on a thread-pool thread every 100 ms, the first time immediately. When a
                // stop, jump or error is detected, the cancel event ends the blocking prompt and a
                // UserInformation with the prompt's UniqueId is sent. A pause during a wait block
                // holds this callback inside the pause loop of IsStateChanged until the mode
                // changes.
                if (Interlocked.CompareExchange(ref waitBlockTimerBusy, 1, 0) != 0)
                    return;
                try
                {
                    bool wasPaused;
                    if (IsStateChanged(Context.ExperimentState, out wasPaused))
                    {
                        waitBlockCancelEvent.Set();
                        ServiceManager.Instance.TakeUserInformationAsync(null, new UserInformation(waitBlockChoiseId));
                        waitBlockChoiseId = string.Empty;
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref waitBlockTimerBusy, 0);
                }
            }

            /// <summary>
            /// Performs an experiment block.
            /// </summary>
            /// <param name="block">Experiment block to perform.</param>
            /// <returns>True, if performing experiment block was successfull, otherwise false.</returns>
            private bool PerformExperimentBlock(ExperimentBlockBase block)
            {
                bool successful = true;
                // Any state held back by the throttle is sent before the block starts, and again
                // after it ends.
                experimentController.SendAnyUnsentState(Context);

                // The block type is decided by casts in the order acquisition, delay, execute,
                // wait. A block of any other type does nothing and counts as successful.
                AcquisitionBlockData acquisitionBlock = block as AcquisitionBlockData;
                DelayBlockData delayBlock = block as DelayBlockData;
                ExecuteBlockData executeBlock = block as ExecuteBlockData;
                WaitBlockData waitBlock = block as WaitBlockData;

                if (acquisitionBlock != null)
                {
                    // Counts acquisition blocks started during this run, so a block revisited by a
                    // jump is counted again.
                    Context.ExperimentState.AcquisitionBlockCurrent += 1;
                    ServiceManager.Instance.LogTiming("ExperimentBlocksController.PerformExperimentBlock() Starting AcquisitionBlock " + Context.ExperimentState.AcquisitionBlockCurrent);

                    PrepareAcquisitionEntities(acquisitionBlock);

                    // Open only storage object once, if all blocks are switched on for acquisition.
                    if (Context.Experiment.IsReallyImageAcquired && Context.Experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly))
                    {
                        if(!OpenStorage(Context, Context.Experiment))
                        {
                            return false;
                        }
                    }

                    // A false return leaves the block early: before the entity runs, before the
                    // post hook and before entity is cleared. Storage opened for this block is
                    // closed first.
                    if (!experimentController.PreAcquisitionBlockExecutionCore(Context))
                    {
                        if (Context.Experiment.IsReallyImageAcquired && Context.Experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly))
                        {
                            CloseStorage(Context);
                        }
                        return false;
                    };

                    if (entity != null)
                    {
                        // If the entity's Initialize returns false, the block fails with a fixed
                        // message and the entity never runs.
                        if (entity.Initialize())
                        {
                            // Pausing the processing right after started must be called here, below Initialize().
                            if (acquisitionBlock.RunMode.HasFlag(AcquisitionBlockRunMode.ProcessingPauseRightAfterStarted))
                            {
                                Context.ProcessingGraphHelper.IsPauseAcquisitionOnProcessingGraphOverloadEnabled = true;
                            }

                            // Prepare processing graph.
                            var graph = Context.ProcessingGraphHelper.GetProcessingGraph(Context.ExperimentState.BlockIndexCurrent);
                            // The graph is looked up by block number. When one exists, the entity
                            // is wired to it and the graph is prepared for starting before Perform
                            // runs.
                            if (graph != null)
                            {
                                entity.PrepareProcessingGraph(graph);
                                graph.PrepareStart();
                            }

                            AcquisitionEntityResult result = entity.Perform();

                            // Entity teardown and graph stop follow Perform before the result is
                            // checked, so both also happen after a failed result.
                            entity.Uninitialize();
                            Context.ProcessingGraphHelper.StopProcessingGraph(Context.ExperimentState.BlockIndexCurrent);

                            // A null result counts as a failure, in which case Error takes the
                            // entity's message.
                            if (result != null && result.Success)
                            {
                                successful = true;
                                Error = string.Empty;
                            }
                            else
                            {
                                successful = false;
                                Error = entity.Error;
                            }
                        }
                        else
                        {
                            Error = "Loop entity initialization failed";
                            successful = false;
                        }
                    }
                    else
                    {
                        Log.ErrorFormat("PerformExperimentBlock(): No acquisition entity available!");
                        Error = "No acquisition entity available";
                        successful = false;
                    }

                    // Close only storage object on the fly, if all blocks are switched on for acquisition.
                    if (Context.Experiment.IsReallyImageAcquired && Context.Experiment.RunMode.HasFlag(ExperimentRunMode.ConfocalSegmentOnly))
                    {
                        CloseStorage(Context);
                    }

                    experimentController.PostAcquisitionBlockExecutionCore(Context);
                    // Clearing entity ends GetAcquisitionEntityOfType results for this block and
                    // stops the Error getter from appending this entity's message later.
                    entity = null;
                }
                else if (delayBlock != null)
                {
                    // The live state is set to Executing before the state message, so the client
                    // sees the delay as running.
                    Context.ExperimentState.ExperimentState = ExperimentStateData.State.Progression;
                    experimentController.PreDelayBlockExecutionCore(Context);
                    if (delayBlock.IsReallyExecuted)
                    {
                        SendExperimentState(true);
                    }

                    // At first store the duration into a seperat variable to be changeable during the delay block
                    DateTime start = DateTime.UtcNow;
                    // Initialize delay block timer in order to interrupt, if e.g. experiment was stopped.
                    delayBlockTimer = new System.Threading.Timer(HandleDelayBlockTimer, null, -1, -1);

                    // The end time stays fixed at start plus DurationInSeconds, so time spent
                    // paused counts toward the delay. Example: a 10 s delay paused at 3 s and
                    // resumed at 5 s wakes, finds about 5000 ms left and waits again. If resumed
                    // after 12 s, it finds no time left and ends. Without a pause, stateChanged
                    // comes back false and the loop runs once.
                    double waitTime;
                    bool stateChanged;
                    do
                    {
                        //Calculate time since start and total duration
                        waitTime = start.AddSeconds(delayBlock.DurationInSeconds).Subtract(DateTime.UtcNow).TotalMilliseconds;
                        Log.DebugFormat("PerformExperimentBlock(): Delay block wait time: {0} msec", waitTime);

                        // When the end time has already passed, no wait happens and only the state
                        // check runs. The timer is one-shot (period -1) and is re-armed with the
                        // remaining time on every pass.
                        if (waitTime > 0)
                        {
                            // Start or restart timer with remaining waitTime
                            Context.ExperimentChanged.Reset();
                            delayBlockTimer.Change((int)waitTime, -1);
                            // Woken either by the timer reaching the remaining time, or early by a
                            // control request that sets ExperimentChanged.
                            Context.ExperimentChanged.WaitOne();
                        }
                        //condition to get out of the DelayBlock
                        if (IsStateChanged(Context.ExperimentState, out stateChanged))
                        {
                            //Cancel this DelayBlock
                            break;
                        }
                    } while (stateChanged);

                    experimentController.PostDelayBlockExecutionCore(Context);
                }
                else if (executeBlock != null)
                {
                    experimentController.PreExecuteBlockExecutionCore(Context);
                    if (executeBlock.IsReallyExecuted)
                    {
                        SendExperimentState(true);
                    }

                    // Asynchronous execute blocks start the action and move on at once.
                    // Synchronous ones run the experiment action and then make a blocking call to
                    // the interaction manager before continuing.
                    if (executeBlock.IsAsynchronous)
                    {
                        ActionManager.Instance.PerformImmediateAction(executeBlock.Setting, ActionManager.Mode.Now);
                    }
                    else
                    {
                        ActionManager.Instance.PerformExperimentAction(executeBlock.Setting, false, ActionManager.Mode.Now);
                        InteractionManager.Instance.PerformImmediateInteractionActionBlocking(false);
                    }
                    experimentController.PostExecuteBlockExecutionCore(Context);
                }
                else if (waitBlock != null)
                {
                    // Initialize wait block timer in order to interrupt, if e.g. experiment was stopped or jump should be performed.
                    waitBlockTimer = new System.Threading.Timer(HandleWaitBlockTimer, null, 0, 100);

                    var localizer = Localizer.Instance;

                    experimentController.PreWaitBlockExecutionCore(Context);
                    if (waitBlock.IsReallyExecuted)
                    {
                        SendExperimentState(true);
                    }
                    // Message text, when present, gets two trailing line breaks. Button 0
                    // continues the experiment and button 1 stops it.
                    string message = waitBlock.MessageText + (string.IsNullOrEmpty(waitBlock.MessageText) ? string.Empty : "\n\n");
                    UserInformation userInfo = new UserInformation(localizer.GetStringFormat("ExperimentBlocksController_WaitBlock", "\n{0}\n", message),
                        new string[] { localizer.GetString("ExperimentBlocksController_Continue", "Continue Experiment"), localizer.GetString("ExperimentBlocksController_Stop", "Stop Experiment") });
                    userInfo.Title = localizer.GetString("ExperimentBlocksController_WaitBlockTitle", "Reached wait block");

                    // Save the desired unique id
                    waitBlockChoiseId = userInfo.UniqueId;
                    // Give polling the chance of being reset
                    waitBlockCancelEvent.Reset();

                    // Blocks until the user picks a button or the poll timer sets
                    // waitBlockCancelEvent. Choices 0 and -1 count as success. Choice 1 fails the
                    // block, which ends the block loop in Perform.
                    int choice = ServiceManager.Instance.TakeUserInformationChoiceBlocking(userInfo, waitBlockCancelEvent);

                    // The poll timer is disposed as soon as the prompt returns, so no further
                    // cancel notices are sent for this block.
                    waitBlockTimer.Dispose();
                    waitBlockTimer = null;
                    experimentController.PostWaitBlockExecutionCore(Context);
                    successful = (choice == 0 || choice == -1);
                }
                experimentController.SendAnyUnsentState(Context);
                return successful;
            }

            /// <summary>
            /// Instantiates the acquisition block entities for the given dimensions.
            /// </summary>
            /// <param name="acquisitionBlock">Acquisition block containing dimensions.</param>
            private void PrepareAcquisitionEntities(AcquisitionBlockData acquisitionBlock)
            {
                AcquisitionEntity acquisitionEntity;
                if (experimentController.InstantiateAcquisitionEntitiesCore(Context, acquisitionBlock, out acquisitionEntity))
                {
                    entity = acquisitionEntity;
                }
                else if (acquisitionEntity == null)
                {
                    entity = GetNextAcquisitionEntity(acquisitionBlock.SubDimensionSetups, null);
                }
                else
                {
                    // A root that is not a loop, returned together with false, is not used, and
                    // entity keeps its previous value.
                    LoopEntity loop = acquisitionEntity as LoopEntity;
                    if (loop != null)
                    {
                        loop.Child = GetNextAcquisitionEntity(acquisitionBlock.SubDimensionSetups, loop);
                        entity = loop;
                    }
                }
            }

            /// <summary>
            /// Returns the next acquisition entity based on the active dimensions.
            /// </summary>
            /// <param name="setups">Dimension setups.</param>
            /// <param name="currentLoop">Currently raising loop.</param>
            /// <returns>Next acquisition loop.</returns>
            private AcquisitionEntity GetNextAcquisitionEntity(IEnumerable<DimensionSetup> setups, LoopEntity currentLoop)
            {
                // Only the first activated setup at each level is used, and later activated
                // siblings are ignored. Example: setups [A off, B on, C on] pick B, and B's own
                // sub-setups decide the child. If no setup is activated, the chain ends with null.
                DimensionSetup setup = setups.FirstOrDefault(s => s.IsActivated);
                if (setup == null)
                {
                    return null;
                }

                // First choice: each pixel source type is instantiated, and the first one whose
                // CanPerform accepts the setup is prepared and returned as a leaf of the tree.
                // Instances that decline are discarded.
                foreach (KeyValuePair<string, TypeInformation> pixelSourceType in pixelSourceEntityTypes)
                {
                    PixelSourceEntity pixelSourceEntity = pixelSourceType.Value.CreateInstance() as PixelSourceEntity;
                    if (pixelSourceEntity != null)
                    {
                        if (pixelSourceEntity.CanPerform(setup))
                        {
                            pixelSourceEntity.PreparePerform(setup);
                            pixelSourceEntity.Parent = currentLoop;
                            pixelSourceEntity.Context = Context;
                            return pixelSourceEntity;
                        }
                    }
                }

                string setupName = AcquisitionBlockHelper.GetNameFromSetup(setup);
                var loopEntityType = loopEntityTypes.Values.FirstOrDefault(t => t.Attribute is LoopEntityAttribute && (t.Attribute as LoopEntityAttribute).SetupName == setupName);
                // Second choice: a loop entity whose attribute's SetupName equals the setup's
                // name. Its child is built recursively from this setup's sub-setups, so the
                // nesting of setups becomes the nesting of loops.
                if (loopEntityType != null)
                {
                    LoopEntity loopEntity = loopEntityType.CreateInstance() as LoopEntity;
                    if (loopEntity != null)
                    {
                        loopEntity.Parent = currentLoop;
                        loopEntity.Context = Context;
                        loopEntity.Child = GetNextAcquisitionEntity(setup.SubDimensionSetups, loopEntity);
                        return loopEntity;
                    }
                }

                // Last choice: a pixel source whose plug-in key contains the setup name as a
                // substring, returned without PreparePerform. If nothing matches, the error goes
                // to the user log and null is returned. At the top level, that null leads to the
                // "No acquisition entity available" failure.
                var pixelSourceEntityType = pixelSourceEntityTypes.Values.FirstOrDefault(t => t.Attribute != null && t.Attribute.Key.Contains(setupName));
                if (pixelSourceEntityType != null)
                {
                    PixelSourceEntity pixelSourceEntity = pixelSourceEntityType.CreateInstance() as PixelSourceEntity;
                    if (pixelSourceEntity != null)
                    {
                        pixelSourceEntity.Parent = currentLoop;
                        pixelSourceEntity.Context = Context;
                        return pixelSourceEntity;
                    }
                }

                UserLog.ErrorFormat("Can't find a loop or pixel source entity, which is assigned to setup '{0}'.", setupName);
                return null;
            }

            /// <summary>
            /// This method calculate the correct index where to jump to when moving changes the direction.
            /// e.g. jump index is at a previousiteration than the index we are at (for-loop), so we need to put it back (--i)
            /// </summary>
            /// <param name="currentIndex"></param>
            /// <param name="targetIndex"></param>
            /// <returns></returns>
            private int GetTargetJumpIndex(int currentIndex, int targetIndex)
            {
                // Searches forward first, then backward, so the nearest later position wins over
                // any earlier one. Example: with order {1, 2, 1, 3} at position 3, target 1 has no
                // later match, and the backward search returns 2. The current position itself is
                // never checked, and a target found nowhere else yields -1.
                for (int i = currentIndex + 1; i < Context.Experiment.BlockExecutionOrder.Count; i++)
                {
                    if (Context.Experiment.BlockExecutionOrder[i] == targetIndex)
                    {
                        Log.DebugFormat("GetTargetJumpIndex(): Jumping forward to position {0} within BlockExecutionOrder", i);
                        return i;
                    }
                }
                for (int i = currentIndex - 1; i >= 0; i--)
                {
                    if (Context.Experiment.BlockExecutionOrder[i] == targetIndex)
                    {
                        Log.DebugFormat("GetTargetJumpIndex(): Jumping backward to position {0} within BlockExecutionOrder", i);
                        return i;
                    }
                }
                Log.Warn("GetTargetJumpIndex(): Found not target experiment block");
                return -1;
            }

            private void SendExperimentState(bool sendAlways)
            {
                // Elapsed times on the live state are refreshed before the check. With sendAlways
                // false, an Executing state is sent only during ConfocalFastTimelapse blocks and
                // dropped otherwise. Any other state, or sendAlways true, sends a clone directly,
                // without the throttle. Every call in this class passes true.
                Context.ExperimentState.ElapsedTime = (int)DateTime.UtcNow.Subtract(Context.AcquistionBlockStart).TotalMilliseconds;
                Context.ExperimentState.TotalElapsedTime = (int)DateTime.UtcNow.Subtract(Context.ExperimentStart).TotalMilliseconds;

                if (Context.ExperimentState.ExperimentState == ExperimentStateData.State.Progression && !sendAlways)
                {
                    var block = Context.ExperimentBlock;
                    if (block != null && block.RunMode.HasFlag(AcquisitionBlockRunMode.ConfocalFastTimelapse))
                    {
                        experimentController.TakeExperimentStateAsync(Context, Context.ExperimentState.Clone() as ExperimentStateData);
                    }
                }
                else
                    experimentController.TakeExperimentStateAsync(Context, Context.ExperimentState.Clone() as ExperimentStateData);
            }

            /// <summary>
            /// Checks to see if the state has changed. This is because, e.g. the quit or pause button has deactivated the experiment.
            /// </summary>
            /// <param name="experimentState">Current experiment state.</param>
            /// <returns>True if state is state is changed, otherwise false.</returns>
            private bool IsStateChanged(ExperimentStateData experimentState, out bool wasPaused)
            {
                // An Error state, set by an earlier stop, makes every later check return true at
                // once, so the block loop, delay waits and wait-block polls all end after a stop.
                wasPaused = false;
                if (experimentState.ExperimentState == ExperimentStateData.State.Aborting)
                {
                    return true;
                }

                // Loops on the command mode because the pause case falls through to whatever mode
                // ends the pause. After a resume it returns false with wasPaused true, and after a
                // stop or jump it returns true. The mode is not reset here for a stop or a jump;
                // Perform resets it after a jump.
                while (Context.ExperimentRequest.Command.CommandMode != ExperimentCommand.CommandModeType.NoCommand)
                {
                    switch (Context.ExperimentRequest.Command.CommandMode)
                    {
                        // Stopping experiment
                        case ExperimentCommand.CommandModeType.Stop:
                            Log.DebugFormat("IsStateChanged(): Stop experiment");
                            experimentState.ExperimentState = ExperimentStateData.State.Aborting;
                            SendExperimentState(true);
                            return true;
                        // Jump to a block
                        case ExperimentCommand.CommandModeType.JumpToBlock:
                            Log.DebugFormat("IsStateChanged(): Jump experiment block");
                            return true;
                        // Pause experiment
                        case ExperimentCommand.CommandModeType.Pause:
                            // The thread waits on ExperimentChanged, resetting it after each wake,
                            // until the mode leaves PauseExperiment. The Executing message after
                            // the loop is sent before the new mode is examined, so even a stop
                            // during a pause first reports Executing.
                            experimentState.ExperimentState = ExperimentStateData.State.Paused;
                            SendExperimentState(true);

                            Log.DebugFormat("IsStateChanged(): Pause experiment");
                            do
                            {
                                Context.ExperimentChanged.WaitOne();
                                Context.ExperimentChanged.Reset();
                            } while (Context.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Pause);

                            experimentState.ExperimentState = ExperimentStateData.State.Progression;
                            SendExperimentState(true);
                            break;
                        // Resume after pause experiment
                        case ExperimentCommand.CommandModeType.Resume:
                            Log.DebugFormat("IsStateChanged(): Resume experiment");
                            // Resuming and then Executing are both sent, so clients see the
                            // transition. The mode goes back to NoCommand, so later checks find no
                            // pending command.
                            experimentState.ExperimentState = ExperimentStateData.State.Resumed;
                            SendExperimentState(true);
                            experimentState.ExperimentState = ExperimentStateData.State.Progression;

                            // Reset to no command mode after resume.
                            Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                            SendExperimentState(true);
                            wasPaused = true;

                            return false;
                    }
                }
                return false;
            }

            /// <summary>
            /// This callback is called every x ms if the Timer for the DelayBlock is activated
            /// </summary>
            /// <param name="data"></param>
            /// <remarks>
            /// Evaluated the state of the experiment to check, if the experiment wasn't stopped or jumped.
            /// </remarks>
            private void HandleDelayBlockTimer(object data)
            {
                // Runs on a thread-pool thread, whose priority is raised before the signal.
                // Setting ExperimentChanged ends the delay wait once the remaining time has
                // passed.
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                Context.ExperimentChanged.Set(); // releases the polling of the DelayBlock
            }

            #endregion
        }

        /// <summary>
        /// Request starting an experiment on the experiment queue.
        /// </summary>
        private class StartExperimentRequest : RequestBase
        {
            #region fields

            /// <summary>
            /// Holds the controller this class uses.
            /// </summary>
            private readonly ExperimentController controller;

            private readonly ExperimentRequest experimentRequest;
            #endregion

            #region constructor

            /// <summary>
            /// Creates a new request.
            /// </summary>
            /// <param name="controller">Experiment controller.</param>
            /// <param name="experimentRequest">Experiment request.</param>
            internal StartExperimentRequest(ExperimentController controller, ExperimentRequest experimentRequest)
                : base(experimentRequest.OriginalRequest)
            {
                this.controller = controller;
                this.experimentRequest = experimentRequest;
            }

            #endregion

            #region public method

            /// <summary>
            /// Starts the experiment.
            /// </summary>
            /// <returns>True if the experiment was successfull, otherwise false.</returns>
            public override bool PerformCore()
            {
                // Runs on the queue worker's thread. The queue is renamed after the experiment id,
                // e.g. "ExperimentRequest (42)", and the experiment runs synchronously, so the
                // next queued start waits until this one ends.
                Queue.QueueName = string.Format("ExperimentRequest ({0})", experimentRequest.Command.ExperimentId);
                return controller.StartExperimentInteral(experimentRequest);
            }

            #endregion
        }

        #endregion
    }
}
