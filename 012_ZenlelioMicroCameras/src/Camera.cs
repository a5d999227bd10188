/*
 * Runs the driver side of a camera, and concrete cameras override its virtual hooks such as
 * InitializeCore, GetSnapImage, StartLive and ValidateParameters. Callers queue named commands as
 * CameraTask objects in a TaskQueue. A single worker thread running PerformCameraTasks takes tasks
 * one at a time and sends finite ones through PerformTask and continuous ones through a small
 * state machine. After each task the worker merges the task's changed parameters back into the
 * shared currentParameters collection. Continuous tasks such as live are rescheduled after every
 * step, and they are interrupted and later restarted around finite commands. Images go into
 * CameraImageStreamPool under the running task's stream id and are announced, together with
 * progress, error and lifecycle events, through the CameraEvents table, which StartUp must build
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;


namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Basic Class of Camera.
    /// </summary>
    public class Camera
    {
        // The camera's license. The license is delegated to the camera manager,
        //  because by default thats common to all cameras (of the same type).
        private Zenlelio.Micro.ZENLicenseID license;

        /// <summary>
        /// Index of this camera within its CameraManager. Connection-state events that carry any
        /// other id are ignored, and the constructor uses it to look up type and configuration
        /// name.
        /// </summary>
        private int cameraId;				// unique id of the camera
        /// <summary>
        /// Shared by every Camera instance, so the locker ids that Lock hands out are unique across
        /// the process. Unlock compares against staticId - 1, so it only accepts the id issued most
        /// recently by any camera.
        /// </summary>
        private static int staticId = 0;	// for generating unique lockerID's
        /// <summary>
        /// Priority given to the worker thread that StartWorkerThread creates; PerformCameraTasks
        /// then sets its own thread to Normal on entry.
        /// </summary>
        private static ThreadPriority defaultTaskPriority = ThreadPriority.Normal;

        protected const int SnapGroupOrder = 100;
        protected const int LiveGroupOrder = 200;
        protected const int ContGroupOrder = 300;
        protected const int MiscGroupOrder = 400;

        // Notify callback event handler delegate 
        //
        public delegate void CallbackEventHandler(object sender, CameraParameterCollection parameters);
        /// <summary>
        /// Backing delegate for CallbackEvent. The event accessors replace it with
        /// compare-and-swap, and IssueCallbackEvent copies it into a local before invoking it.
        /// </summary>
        private CallbackEventHandler                    callbackEventHandler;

        /// <summary>
        /// Common log4net object for all diagnostic output
        /// </summary>
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(Camera));
        /// <summary>
        /// Holds our worker thread which does the asynchronous image delivery
        /// </summary>
        private System.Threading.Thread deliverThread;
        /// <summary>
        /// Delay in milliseconds after each asynchronously delivered image
        /// </summary>
        private int deliverDelay;
        /// <summary>
        /// Signals if new images were pushed to the image list. 
        /// 
        /// The deliverThread waits for this signal.
        /// </summary>
        private ManualResetEvent deliverImages = new ManualResetEvent(false);
        /// <summary>
        /// Signals if the deliver Thread should stop
        /// </summary>
        private ManualResetEvent stopDeliverThread = new ManualResetEvent(false);
        /// <summary>
        /// FIFO of images waiting for asynchronous delivery. Every access locks the list object
        /// itself, and ClearImageList disposes whatever is still queued instead of delivering it.
        /// </summary>
        private List<CameraImageStream> imageList = new List<CameraImageStream>();
        /// <summary>
        /// allow camera manager to really open
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// interface to camera manager
        /// </summary>
        private CameraManager cameraManager;

        //
        // cameraType refers to kind of camera, which is controled via
        //  certain protocol, which is part of the camera manager type.
        private CameraType                              cameraType;

        /// <summary>
        /// Read and written only by Lock and Unlock under lock(this); no other member of this class
        /// consults it.
        /// </summary>
        private bool isLocked;
        /// <summary>
        /// Loaded from InitializationSettings in PreInitialize, keyed by Model; any non-zero value
        /// is logged during initialization.
        /// </summary>
        private int optionDebugMode;

        /// <summary>
        /// Placeholder identity strings that stay in place when the constructor receives no
        /// CameraManager; otherwise they are overwritten from the manager.
        /// </summary>
        private string name = "NoName";
        private string model = "NoModel";
        private string uniqueName = "NoUniqueName";
        private string displayName = string.Empty;
        private string location = "NoLocation";

        /// <summary>
        /// Timeouts in milliseconds returned by GetTimeout: 20 s for initialization and 5 s for
        /// each of the other operations. Subclasses may change them through the protected
        /// properties.
        /// </summary>
        private int initializeTimeout = 20000;
        private int commandTimeout = 5000;
        private int validateParametersTimeout = 5000;
        private int checkConnectionTimeout = 5000;
        private int shutdownTimeout = 5000;

        /// <summary>
        /// Number of undelivered images a sequence may keep in its stream before
        /// PrepareSequenceImage blocks. ValidateParameters overwrites it on every run from
        /// ImageDeliveryBufferCount.
        /// </summary>
        private int maxSequenceDeliveryCount = 4;

        /// <summary>
        /// Command names in registration order. A task's Operation is an index into this list, so
        /// the order built by AddCommands must stay fixed once StartUp freezes the collection.
        /// </summary>
        private CameraCommands currentCommands = new CameraCommands();
        /// <summary>
        /// Values a subclass records through CacheParameter. IsParameterValueNew compares incoming
        /// values against it, and ClearCachedParameters replaces it with an empty collection.
        /// </summary>
        private CameraParameterCollection cachedState = new CameraParameterCollection();
        /// <summary>
        /// The camera's public parameter state. Every queued task receives a clone of it, and the
        /// worker merges each task's changes back. It is frozen between those merges, and its
        /// change notifications feed the ParameterChanged and ParametersChanged events.
        /// </summary>
        private CameraParameterCollection currentParameters = new CameraParameterCollection();
        /// <summary>
        /// Accumulates the parameters of every task that PerformTask runs. It serves as the
        /// baseline for sequence size calculations, for the live parameter snapshot and for snap
        /// image metadata.
        /// </summary>
        private CameraParameterCollection mergedState = new CameraParameterCollection();
        /// <summary>
        /// Held for a whole validation run and while the external validator is swapped, so
        /// PreValidate, ValidateParameters and PostValidate always run against the same validator.
        /// </summary>
        private object validatorLock = new object();
        /// <summary>
        /// Starts true and is changed by connection-state events, CheckConnection, Disconnect and
        /// Shutdown. While it is false the worker rejects every task except shutdown and continuous
        /// tasks that are finishing.
        /// </summary>
        private bool isConnected = true;
        /// <summary>
        /// Event table. InitializeEvents replaces it during StartUp, so listeners registered before
        /// that are dropped.
        /// </summary>
        private CameraEvents events = new CameraEvents();
        private object liveSync = new object();
        /// <summary>
        /// Id of the continuous task that currently runs live, or -1. StartContinuousTask refuses
        /// to start a second live while it is set, and StopContinuousTask and OnTaskError reset it.
        /// </summary>
        private int liveTaskId = -1;
        /// <summary>
        /// Id of the task executing PerformContinuousAcquisition, or -1.
        /// IndicateCameraReadyCondition raises ready events only while it is set.
        /// </summary>
        private int continuousAcquisitionTaskId = -1;
        /// <summary>
        /// Holds every queued, running and rescheduled task. The worker takes the next one with
        /// Next, and StartTask, Stop and Remove change a task's standing in it.
        /// </summary>
        private TaskQueue taskQueue = new TaskQueue();
        /// <summary>
        /// Manual-reset wake-up signal for the worker loop. It is set whenever a task is started or
        /// rescheduled, and the worker resets it only when the queue yields no task, so an idle
        /// worker polls every 100 ms.
        /// </summary>
        private EventWaitHandle rescheduleWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Continuous tasks that started successfully and keep being rescheduled. Before each
        /// finite task runs, each entry is interrupted and flagged for restart.
        /// </summary>
        private List<CameraTask> continuousTasks = new List<CameraTask>();
        /// <summary>
        /// When false, a SetParameters task leaves the running live task alone instead of stopping
        /// and restarting it. Every other finite command still interrupts live.
        /// </summary>
        private bool interruptLiveOnParameterChange = true;

        /// <summary>
        /// While true, SetProgress(double, double) and SetProgress(int) report nothing, but
        /// SetProgressOverwrite still reports.
        /// </summary>
        private bool overwriteSetProgress;
        /// <summary>
        /// True from StartContinuousAcquisition until the first IndicateCameraReadyCondition call,
        /// which therefore sends InitialCameraReady exactly once and CameraReady after that.
        /// </summary>
        private bool continuousAcquisitionStarted;
        /// <summary>
        /// Named event opened by StartContinuousAcquisition. While it is null,
        /// WaitForSoftwareTrigger returns at once and acquisition runs without a trigger.
        /// </summary>
        private EventWaitHandle softwareTriggerEventWaitHandle;
        /// <summary>
        /// The task the worker is executing, or null. Image delivery, progress, ready and generic
        /// events take the task id and stream id from it, so those helpers only work while a task
        /// is running.
        /// </summary>
        private CameraTask currentTask;
        /// <summary>
        /// InitializeCamera task queued by StartUp. WaitForInitializationFinished waits on its
        /// ReadyEvent and clears the reference once initialization succeeded.
        /// </summary>
        private CameraTask initializationTask;
        /// <summary>
        /// Holds the restart or interrupt flag of the most recent StartContinuousTask or
        /// StopContinuousTask call. Code nested in those calls reads it through
        /// IsContinuousCommandInterrupted.
        /// </summary>
        private bool isContinuousCommandInterrupted;
        /// <summary>
        /// Guard flags for the wait methods. StartTask sets initializationStarted for any task it
        /// starts, WaitForInitializationFinished sets initializationFinished, and Shutdown sets
        /// shutdownStarted.
        /// </summary>
        private bool initializationStarted;
        private bool initializationFinished;
        private bool shutdownStarted;
        /// <summary>
        /// Pause bookkeeping: restartLive records that PauseCameraThread stopped live.
        /// restartParameters holds the parameters StartLiveCore last received and is reused when
        /// live starts again.
        /// </summary>
        private bool restartLive;
        private CameraParameterCollection restartParameters;
        /// <summary>
        /// Set when a finite task interrupted continuous tasks. The worker restarts the flagged
        /// tasks the next time the queue is empty and then clears this flag.
        /// </summary>
        private bool restartContinuousTasks;
        /// <summary>
        /// Base parameters captured by StartLive and set to null by StopLive. Live image metadata
        /// and MergeLiveParameters use this snapshot.
        /// </summary>
        private CameraParameterCollection liveParameters;

        /// <summary>
        /// Type of the camera. For example VISCA or PVCAM
        /// </summary>
        public Zenlelio.Micro.Cameras.CameraType           CameraType
        {
            get { return cameraType; }
        }

        /// <summary>
        /// The Model of the camera, defined in the Configuration Tool.
        /// If this value is empty the camera will be disabled in the Camera Manager.
        /// </summary>
        /// 
        /// <remarks>
        /// This property is set by the sub-class. Make sure to handle the access yourself.
        /// </remarks>
        public string Model
        {
            get { return model; }
            protected set
            {
                // Characters that are invalid in file or path names are stripped, so "Cam:1"
                // becomes "Cam1". An empty result is only logged and still stored.
                string temp = this.FilterPathString(value);

                if (temp.Length < 1)
                    log.WarnFormat("{0} - Model string is empty", this.UniqueName);

                model = temp;
            }
        }

        /// <summary>
        /// The camera's license. The license is delegated to the camera manager,
        ///  because it is, by default, common to all cameras (of the same type).
        /// </summary>
        public ZENLicenseID License
        {
            get { return license; }
        }

        /// <summary>
        /// Name of the camera. Set by the CameraManager. For example "Camera1"
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        private ICameraValidator externalValidator = null;
        /// <summary>
        /// external object pre and post validating parameters
        /// </summary>
        public ICameraValidator ExternalValidator
        {
            get { return externalValidator; }
            set {
                // The validator is swapped while validatorLock is held, and a SetParameters task
                // is queued and started so the worker revalidates the parameters through the new
                // validator. The worker blocks on the same lock until this setter has returned.
                lock (this.validatorLock)
                {
                    this.externalValidator = value;
                    int taskId = this.QueueCommand(CameraCommands.SetParametersCommandKey);
                    this.StartTask(taskId);
                }
            }
        }

        /// <summary>
        /// The id of the camera. Internally defined in CameraManager
        /// </summary>
        public int CameraId
        {
            get { return cameraId; }
        }

        /// <summary>
        /// the CameraManager object this camera was created with.
        /// </summary>
        public CameraManager CameraManager
        {
            get { return cameraManager; }
        }

        /// <summary>
        /// The Unique Name of the camera. The internal name, used to identify the camera for eg the ImageExplorer
        /// </summary>
        public string UniqueName
        {
            get { return uniqueName; }
            protected set
            {
                string temp = this.FilterPathString(value);

                // Unlike Model, an empty name after filtering throws.
                // GetCameraSpecificDocumentsPath uses this name as a folder name.
                if (temp.Length <= 0)
                    throw new System.Exception("Illegal unique name");

                this.uniqueName = temp;
            }
        }

        /// <summary>
        /// The name of the camera shown to the user. Empty names are ignored.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                displayName = value;

                // The value is mirrored into the CameraDisplayName parameter only when
                // currentParameters already contains it. SetParameterValue then raises
                // ParameterChanged for that parameter.
                if (this.HasParameter("CameraDisplayName"))
                    this.SetParameterValue("CameraDisplayName", value);
            }
        }

        /// <summary>
        /// The location of the camera.
        /// </summary>
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>Maximum number of images waiting for delivery. Values below 4 are ignored.</summary>
        protected int MaxSequenceDeliveryCount
        {
            get { return this.maxSequenceDeliveryCount; }
            set {
                // Values of 3 or less are ignored, so this setter never lowers the limit below 4.
                if (value > 3)
                    this.maxSequenceDeliveryCount = value;
            }
        }

        /// <summary>Sets if live mode is interrupted on parameter change</summary>
        /// <remarks>Only used by CameraTask at the moment</remarks>
        protected bool InterruptLiveOnParameterChange
        {
            get { return this.interruptLiveOnParameterChange; }
            set { this.interruptLiveOnParameterChange = value; }
        }

        /// <summary>The camera debug mode read during initialization.</summary>
        protected int OptionDebugMode
        {
            get { return this.optionDebugMode; }
        }

        protected int InitializeTimeout
        {
            get { return this.initializeTimeout; }
            set { this.initializeTimeout = value; }
        }

        protected int CommandTimeout
        {
            get { return this.commandTimeout; }
            set { this.commandTimeout = value; }
        }

        protected int ValidateParametersTimeout
        {
            get { return this.validateParametersTimeout; }
            set { this.validateParametersTimeout = value; }
        }

        protected int CheckConnectionTimeout
        {
            get { return this.checkConnectionTimeout; }
            set { this.checkConnectionTimeout = value; }
        }

        protected int ShutdownTimeout
        {
            get { return this.shutdownTimeout; }
            set { this.shutdownTimeout = value; }
        }

        protected bool IsConnected
        {
            get { return this.isConnected; }
            set { this.isConnected = value; }
        }

        protected CameraParameterCollection MergedState
        {
            get { return this.mergedState; }
        }

        protected bool OverwriteSetProgress
        {
            get { return this.overwriteSetProgress; }
            set { this.overwriteSetProgress = value; }
        }

        /// <summary>The live processingGraph.</summary>
        /// <value>The live processingGraph.</value>
        /// <remarks>The graph must contain an EventFilterSink named "EventSink".</remarks>
        public ProcessingGraph LiveProcessingGraph
        {
            get
            {
                ProcessingGraph graph = null;
                lock (this.threadLock)
                {
                    if (this.liveProcessingGraph != null)
                        this.liveProcessingGraph.CopyViaXml(graph);
                }
                return graph;
            }
            set
            {
                lock (this.threadLock)
                {
                    // A non-null graph must contain an EventFilterSink named EventSink, and that
                    // sink's FinishedEvent becomes LiveFinishedEvent. Assigning null keeps the
                    // previous FinishedEvent.
                    if (value != null)
                    {
                        EventFilterSink eventSink = value.TryGetFilter<EventFilterSink>("EventSink");
                        if (eventSink == null)
                            throw new System.Exception("Illegal live filter graph");
                        this.liveFinishedEvent = eventSink.FinishedEvent;
                    }
                    this.liveProcessingGraph = value;
                }
            }
        }

        protected ManualResetEvent LiveFinishedEvent
        {
            get { return liveFinishedEvent; }
        }

        private ProcessingGraph liveProcessingGraph = null;
        private ManualResetEvent liveFinishedEvent = null;

        /// <summary>The snap processingGraph.</summary>
        /// <value>The snap processingGraph.</value>
        /// <remarks>The graph must contain an EventFilterSink named "EventSink".</remarks>
        public ProcessingGraph SnapProcessingGraph
        {
            get { return this.snapProcessingGraph; }
            set
            {
                // Same rule as the live graph but without threadLock. A graph that lacks EventSink
                // throws and leaves the old graph in place.
                if (value != null)
                {
                    EventFilterSink eventSink = value.TryGetFilter<EventFilterSink>("EventSink");
                    if (eventSink == null)
                        throw new System.Exception("Illegal snap filter graph");
                    this.snapFinishedEvent = eventSink.FinishedEvent;
                }
                this.snapProcessingGraph = value;
            }
        }

        protected ManualResetEvent SnapFinishedEvent
        {
            get { return snapFinishedEvent; }
        }

        private ProcessingGraph snapProcessingGraph = null;
        private ManualResetEvent snapFinishedEvent = null;

        /// <summary>The raw image processingGraph.</summary>
        /// <value>The raw image processingGraph.</value>
        public ProcessingGraph RawProcessingGraph
        {
            get
            {
                ProcessingGraph graph = null;
                lock (this.threadLock)
                {
                    if (this.rawProcessingGraph != null)
                        this.rawProcessingGraph.CopyViaXml(graph);
                }
                return graph;
            }
            set
            {
                lock (this.threadLock)
                {
                    if (value != null)
                    {
                        EventFilterSink eventSink = value.TryGetFilter<EventFilterSink>("EventSink");
                        // Unlike the snap and live graphs, a graph without EventSink is logged and
                        // rejected without an exception. The previous graph and its event stay
                        // unchanged.
                        if (eventSink == null)
                        {
                            log.WarnFormat("{0}.get_RawProcessingGraph - filter graph does not contain an EventSinkFilter named \"EventSink\"", this.UniqueName);
                            return;
                        }
                        this.rawFinishedEvent = eventSink.FinishedEvent;
                    }
                    this.rawProcessingGraph = value;
                }
            }
        }

        protected ManualResetEvent RawFinishedEvent
        {
            get { return rawFinishedEvent; }
        }

        private ProcessingGraph rawProcessingGraph = null;
        private ManualResetEvent rawFinishedEvent = null;

        /// <summary>
        /// Returns the grid point (origin + n * step) nearest to value.
        /// </summary>
        public static double NearestStep(double value, double step, double origin = 0.0)
        {
            // A step within 1e-9 of zero returns value unchanged instead of dividing by it.
            if (Math.Abs(step) < 1e-9)
                return value;

            // Floor picks the grid point at or below value, and upper is the next one. Example:
            // value 7.3, step 2, origin 0 gives steps 3, lower 6 and upper 8; the distances 1.3
            // and 0.7 return 8. An exact tie, such as 7, returns the upper point 8.
            long steps = (long)Math.Floor((value - origin) / step);
            double lower = origin + steps * step;
            double upper = lower + step;

            if (Math.Abs(value - lower) < Math.Abs(value - upper))
                return lower;

            return upper;
        }

        public virtual void SetLogger(ILog2 newLog)
        {
            // log is static, so replacing it changes logging for every Camera instance, not just
            // this one.
            log = newLog;
        }
        /// <summary>Camera for cameramanager</summary>
        /// <param name="cameraManager">CameraManager object that creates this camera</param>
        public Camera(CameraManager cameraManager, int cameraId)
        {
            // Copies type, model, license and configuration name from the manager. The
            // configuration name seeds Name, UniqueName and DisplayName directly, without the
            // filtering that the UniqueName setter applies.
            if (this.isOpen == false)
            {
                this.cameraId = cameraId;
                this.cameraManager = cameraManager;
                if (cameraManager != null)
                {
                    this.cameraType = cameraManager.GetCameraType(cameraId);
                    this.model = cameraManager.Name;
                    this.license = cameraManager.License;
                    this.name = cameraManager.ConfigurationName(cameraId);
                    this.uniqueName = name;
                    this.displayName = name;
                    // The subscription makes the manager hold a reference to this camera until
                    // Shutdown(parameters) unsubscribes.
                    cameraManager.CameraConnectionStateChangedEvent += OnCameraConnectionStateChanged;
                }
                // Hooked for the lifetime of the object. Value changes raise ParameterChanged and
                // Reset notifications raise ParametersChanged, once StartUp has registered those
                // events.
                currentParameters.CollectionChanged += new NotifyCollectionChangedEventHandler(RaiseParametersChangedEvent);
                currentParameters.ParameterValueChanged += new EventHandler<ValueChangedEventArgs>(RaiseParameterChangedEvent);
                this.isOpen = true;
            }
        }

        ~Camera()
        {
            // Runs on the finalizer thread and only stops and removes tasks still left in the
            // queue, logging each of them.
            this.RemoveZombieTasks();
        }

        /// <summary>
        /// Queues an image for delivery by the asynchronous delivery thread.
        /// </summary>
        protected void DeliverImageAsync(CameraImageStream image)
        {
            // Only enqueues the image under the list lock. DeliverImageWorker takes it out later
            // on its own thread and delivers it.
            int count = 0;
            lock (this.imageList)
            {
                this.imageList.Add(image);
                count = this.imageList.Count;
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                log.DebugFormat("{0}.DeliverImageAsync - image list count is {1}", this.UniqueName, count);
        }

        private void ClearImageList()
        {
            // Disposes the images that were never delivered and then empties the list. Both happen
            // under the list lock, so the worker cannot take an image halfway through.
            lock (this.imageList)
            {
                if (this.imageList.Count > 0)
                {
                    foreach (CameraImageStream image in this.imageList)
                        image.Dispose();

                    this.imageList.Clear();
                }

                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    log.DebugFormat("{0}.ClearImageList - image list is empty", this.UniqueName);
            }
        }

        private void DeliverImageWorker()
        {
            // Loops until stopDeliverThread is set, waking at least every 100 ms through the
            // timeout on deliverImages.
            while (!this.stopDeliverThread.WaitOne(0))
            {
                this.deliverImages.WaitOne(100);

                // Drains the list oldest first. The lock is held only while the head is taken, so
                // DeliverImage and the delay run without blocking producers.
                while (this.imageList.Count > 0)
                {
                    int count = 0;
                    CameraImageStream image = null;

                    lock (this.imageList)
                    {
                        if (this.imageList.Count == 0)
                            break;
                        image = this.imageList[0];
                        this.imageList.RemoveAt(0);
                        count = this.imageList.Count;
                    }

                    this.DeliverImage(image);

                    // deliverDelay throttles delivery; for example, 20 ms limits it to at most
                    // about 50 images per second.
                    if (this.deliverDelay > 0)
                        System.Threading.Thread.Sleep(this.deliverDelay);

                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        log.DebugFormat("{0}.DeliverImageWorker - image list count is {1}", this.UniqueName, count);
                }
            }

            log.DebugFormat("{0}.DeliverImageWorker - worker thread done.", this.UniqueName);
        }

        private void InitializeAsynchronousImageDelivery()
        {
            Thread thread = new Thread(new ThreadStart(this.DeliverImageWorker));
            thread.Name = string.Format("{0} DeliverImage Thread", this.UniqueName);
            // A background thread does not keep the process alive when the application exits.
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
            this.deliverThread = thread;
            thread.Start();

            log.DebugFormat("{0}.InitializeAsynchronousImageDelivery - image delivery thread started", this.UniqueName);
        }

        private void FinalizeAsynchronousImageDelivery()
        {
            // Stop is signalled before the list is cleared, so the worker leaves its outer loop
            // after its current pass. Images still queued are disposed rather than delivered.
            this.stopDeliverThread.Set();
            this.ClearImageList();

            if (this.deliverThread != null)
            {
                this.deliverThread.Join();
                this.deliverThread = null;
            }

            log.DebugFormat("{0}.FinalizeAsynchronousImageDelivery - image delivery thread stopped", this.UniqueName);
        }

        /// <summary>Locks camera with ID lockerid</summary>
        /// <param name="lockerId">ID of locker</param>
        /// <returns>true if locking succeeds</returns>
        public bool Lock(ref int lockerId)
        {
            // lock(this) makes the test and the set atomic. A camera that is already locked
            // returns false and leaves lockerId untouched. Example: the first Lock on any camera
            // yields 0 and the next yields 1.
            lock (this)
            {
                if (isLocked == true) return false;
                lockerId = Interlocked.Increment(ref staticId) - 1;
                this.isLocked = true;
            }
            return true;
        }

        /// <summary>Unlocks camera Id locker Id</summary>
        /// <param name="lockerId">ID of locker</param>
        /// <returns>true if unlocking succeeds</returns>
        public bool Unlock(int lockerId)
        {
            lock (this)
            {
                if (this.isLocked == false) return false;

                // Only the newest id issued by any camera is accepted. After ids 0 and 1 were
                // handed out, Unlock(1) succeeds and Unlock(0) returns false.
                if (lockerId != (staticId - 1)) return false;

                this.isLocked = false;
            }
            return true;
        }

        /// <summary>Sets a parameter to a specific value.</summary>
        /// <param name="key">Name of the parameter</param>
        /// <param name="value">Value to assign the parameter</param>
        public void SetParameterValue(string key, string value)
        {
            lock (this.currentParameters)
            {
                // currentParameters is frozen between worker merges. For a single SetValue it is
                // thawed and then refrozen; a collection that is not frozen is left that way.
                if (this.currentParameters.IsFrozen)
                {
                    this.currentParameters.IsFrozen = false;
                    this.currentParameters.SetValue(key, value);
                    this.currentParameters.IsFrozen = true;
                }
                else this.currentParameters.SetValue(key, value);
            }
        }

        /// <summary>Gets a parameter to a specific value.</summary>
        public string GetParameterValue(string key)
        {
            string returnValue = string.Empty;
            lock (this.currentParameters)
            {
                returnValue = this.currentParameters.Value(key);
            }
            return returnValue;
        }

        /// <summary>Returns true if key is in camera parameters</summary>
        public bool HasParameter(string key)
        {
            bool returnValue = false;
            lock (this.currentParameters)
            {
                returnValue = this.currentParameters.HasParameter(key);
            }
            return returnValue;
        }

        /// <summary>Returns PropertyBase dictionary</summary>
        public CameraParameterCollection GetParameters()
        {
            CameraParameterCollection returnValue;
            lock (this.currentParameters)
            {
                // Returns a clone, so callers may edit the result without affecting the camera.
                // QueueCommand and AddTask use it to snapshot the state for each task.
                returnValue = this.currentParameters.Clone();
            }
            return returnValue;
        }

        /// <summary>The command names currently used by the module.</summary>
        public System.Collections.IEnumerable CommandNames
        {
            get
            {
                List<string> returnValue = new List<string>();
                // Copied under the lock so callers enumerate a stable list even if commands change
                // later.
                lock (this.currentCommands)
                    returnValue.AddRange(this.currentCommands.GetCommands());

                return returnValue;
            }
        }

        /// <summary>The parameter names currently used by the module.</summary>
        public System.Collections.IEnumerable ParameterNames
        {
            get
            {
                List<string> returnValue = new List<string>();
                lock (this.currentParameters)
                    returnValue.AddRange(this.currentParameters.GetParameterNames());

                return returnValue;
            }
        }

        //
        // A unit test capability. In theory, your camera has the option to
        //  implement a (multi-purpose) interface for camera unit testing. This
        //  would allow you to get/set a camera specific value in your camera
        //  unit test with parameters like (index :uint) to access certain
        //  camera functionality via the defines for your unit test. Most
        //  cameras don't implement this capability, as it turns out.
        public virtual object PerformUnitTest(int index)
        {
            // The base class returns a boxed false for every index.
            return false;
        }

        /// <summary>
        /// Will take an image directly and return
        /// it to the camera caller. If the camera driver implements the singleshot
        /// feature of the camera hardware, it should support this function.
        /// </summary>
        /// <param name="image">the image to fill</param>
        /// <param name="parameters">the parameters for configuring the camera driver</param>
        public virtual void GetLiveImageCore(CameraImageStream image, CameraParameterCollection parameters)
        {
            throw new NotImplementedException("GetLiveImageCore");
        }

        /// <summary>
        /// Code called via camera task command GetSnapImageCore.
        /// 
        /// Will take an image directly and return
        /// it to the camera caller. If the camera driver implements the singleshot
        /// feature of the camera hardware, it should support this function.
        /// </summary>
        /// <param name="image">the image to fill</param>
        /// <param name="parameters">the parameters for configuring the camera driver</param>
        public virtual void GetSnapImageCore(CameraImageStream image, CameraParameterCollection parameters)
        {
            throw new NotImplementedException("GetSnapImageCore");
        }

        public virtual void PrepareForExternalAcquisition(CameraImageStream image, CameraParameterCollection parameters, bool forLive)
        {
            throw new NotImplementedException("PrepareForExternalAcquisition");
        }

        public virtual void FinishExternalAcquisition(CameraImageStream image, CameraParameterCollection parameters, bool forLive)
        {
            throw new NotImplementedException("FinishExternalAcquisition");
        }

        /// <summary>
        /// Clamps the exposure time(s) to the allowed minimum and maximum.
        /// </summary>
        /// <param name="parameters"></param>
        protected void ValidateExposureTime(CameraParameterCollection parameters)
        {
            // A missing ExposureTime, minimum or maximum is logged and leaves the parameters
            // untouched.
            if (!parameters.HasExposureTime)
            {
                log.Error("ValidateExposureTime - ExposureTime parameter is not available");
                return;
            }

            // Minimum and Maximum return an empty string when no limit exists. The clamp itself
            // then uses the typed MinExposureTime and MaxExposureTime properties.
            string minimumString = parameters.Minimum("ExposureTime");
            if (minimumString == string.Empty)
            {
                log.Error("ValidateExposureTime - MinExposureTime parameter is not available");
                return;           
            }

            string maximumString = parameters.Maximum("ExposureTime");
            if (maximumString == string.Empty)
            {
                log.Error("ValidateExposureTime - MaxExposureTime parameter is not available");
                return;
            }
          
            // We have to ensure that values are within limits!
            double[] exposureTimes = parameters.ExposureTimes;
            // With several exposure times each one is clamped separately and all are written back
            // together. Example: limits 0.1 and 1000 turn {0.05, 500, 2000} into {0.1, 500, 1000}.
            if (exposureTimes.Length > 1)
            {
                string expo_text = string.Empty;
                for (int i = 0; i < exposureTimes.Length; i++)
                {
                    double v = exposureTimes[i];
                    if (v < parameters.MinExposureTime)
                        v = parameters.MinExposureTime;
                    else if (v > parameters.MaxExposureTime)
                        v = parameters.MaxExposureTime;

                    if (i == 0)
                        expo_text = string.Format("{0}", v);
                    else
                        expo_text += string.Format(", {0}", v);

                    exposureTimes[i] = v;
                }

                // validate
                parameters.ExposureTimes = exposureTimes;
            }
            else
            {
                // A single value is clamped the same way; for example, 1500 with a maximum of 1000
                // becomes 1000.
                double v = parameters.ExposureTime;

                if (v < parameters.MinExposureTime)
                    v = parameters.MinExposureTime;
                else if (v > parameters.MaxExposureTime)
                    v = parameters.MaxExposureTime;
                
                parameters.ExposureTime = v;
            }
        }

        /// <summary>list item and min/max validator filter</summary>
        protected void ValidateListItemAndMinMax(CameraParameterCollection parameters)
        {
            // Visits every available parameter and either snaps a list parameter to a valid item
            // or clamps a numeric one to its Minimum and Maximum.
            foreach (string key in parameters.GetParameterNames())
            {
                if (!parameters.IsAvailable(key))
                    continue;

                string value = parameters.Value(key);
                if (value == null)
                    continue;

                // Values that contain ';' or ',' hold several entries and are skipped, because
                // they cannot be read as one number or one list index.
                string[] cleanup = value.Split(new char[] { ';' });
                if (cleanup.Length > 1)
                    continue;

                string[] items = value.Split(new char[] { ',' });
                if (items.Length > 1)
                    continue;
  
                // A parameter that has a companion list-items key is validated as a list; every
                // other parameter is clamped numerically.
                if (parameters.HasParameter(CameraParameterCollection.GetListItemsKey(key)))
                {
                    ValidateListParameter(parameters, key);
                }
                else
                {
                    string StringMin = parameters.Minimum(key);
                    string StringMax = parameters.Maximum(key);
                    // Unparsable values count as 0.0, and each side is checked only when a limit
                    // string exists. Example: value "150" with maximum "100" is written back as
                    // "100".
                    double Value = PropertyConverter.GetDoubleFromInvariantString(parameters.Value(key), 0.0);
                    if (StringMin != string.Empty)
                    {
                        double dblMin = PropertyConverter.GetDoubleFromInvariantString(StringMin, 0.0);
                        if (Value < dblMin) { Value = dblMin; parameters.SetValue(key, PropertyConverter.GetInvariantStringFromDouble(Value)); }
                    }
                    if (StringMax != string.Empty)
                    {
                        double dblMax = PropertyConverter.GetDoubleFromInvariantString(StringMax, 0.0);
                        if (Value > dblMax) { Value = dblMax; parameters.SetValue(key, PropertyConverter.GetInvariantStringFromDouble(Value)); }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the folder for camera settings, creating it if necessary.
        /// </summary>
        /// <returns></returns>
        protected string GetCameraDocumentsPath()
        {
            // Resolves the settings folder under the application data folder and creates it on
            // first use, so callers can write there directly.
            string basePath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings);
            string docsPath = Path.Combine(basePath, Zenlelio.Micro.Devices.Cameras.CameraSettingCollection.SubFolder);

            if (!System.IO.Directory.Exists(docsPath))
                Directory.CreateDirectory(docsPath);

            return docsPath;
        }

        /// <summary>
        /// Returns the settings folder of this camera, creating it if necessary.
        /// </summary>
        /// <returns></returns>
        protected string GetCameraSpecificDocumentsPath()
        {
            string basePath = this.GetCameraDocumentsPath();

            StringBuilder pathStrBuilder = new StringBuilder();
            pathStrBuilder.Append(basePath);
            // One subfolder per UniqueName, so cameras of the same model keep separate settings.
            pathStrBuilder.Append("\\" + this.UniqueName);

            string path = pathStrBuilder.ToString();
                                        
            if(!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Saves the parameters as xml file in the camera's settings folder.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="fileName"></param>
        protected void SaveCameraParameters(CameraParameterCollection parameters, string fileName)
        {
            // The file is named fileName plus ".xml" in the camera's folder, and an existing file
            // is deleted first. Errors while creating or writing the file are logged, not thrown.
            string fullname = string.Format("{0}\\{1}.xml", this.GetCameraSpecificDocumentsPath(), fileName);

            if (File.Exists(fullname))
                File.Delete(fullname);

            try
            {
                FileStream f = File.Create(fullname);
                StreamWriter writer = new StreamWriter(f);
                writer.Write(parameters.Serialize());
                writer.Close();
                log.InfoFormat("{0}.SaveCameraParameters - file \"{1}\"", this.UniqueName, fullname);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("{0}.SaveCameraParameters - error ({1}) saving parameters in file \"{2}\"",
                                this.UniqueName, ex.Message, fullname);
            }
        }

        /// <summary>
        /// Restricts the auto exposure frame to the current frame.
        /// </summary>
        /// <param name="parameters"></param>
        protected void ValidateAutoExposureFrame(CameraParameterCollection parameters)
        {
            if (parameters.HasAutoExposureFrame)
            {
                Rect AEFrame = parameters.AutoExposureFrame;

                // A frame equal to Rect.Empty means no auto-exposure frame is set, and it is left
                // alone.
                if (AEFrame != Rect.Empty)
                {
                    // The frame is clipped to the current frame. Example: frame (0,0,1000,800) and
                    // auto-exposure frame (900,700,300,300) give (900,700,100,100). A frame wholly
                    // outside becomes empty and is replaced by the full frame.
                    AEFrame.Intersect(parameters.Frame);

                    if (AEFrame.IsEmpty || AEFrame.Width == 0.0 || AEFrame.Height == 0.0)
                    {
                        Rect fullframe = parameters.Frame;
                        AEFrame = new Rect(fullframe.X, parameters.Frame.Y, parameters.Frame.Width, parameters.Frame.Height);
                    }

                    parameters.AutoExposureFrame = AEFrame;
                }
            }
        }

        /// <summary>
        /// Ensures that a list item matches an element of the item list AND at least on element exists.
        /// If the current value is not in the list it will take the first item from the list
        /// </summary>
        protected void ValidateListParameter(CameraParameterCollection parameters, string key)
        {
            if (!parameters.HasParameter(key))
            {
                log.ErrorFormat(this.UniqueName + ".ValidateListParameter - parameter {0} does not exist", key);
                return;
            }

            // An unparsable value counts as index 0.
            int listItemValue = PropertyConverter.GetInt32FromString(parameters.Value(key), 0);

            CameraItemCollection list = parameters.ListItems(key);

            if (list == null)
            {
                log.ErrorFormat(this.UniqueName + ".ValidateListItem - parameter {0} does not have a list", key);
                return;
            }

            // A null or empty list is only logged and the value stays as it is.
            if (list.Count < 1)
            {
                log.ErrorFormat(this.UniqueName + ".ValidateListItem - parameter {0} list is empty", key);
                return;
            }

            // Example: items with indexes 2, 4 and 8 and value 5 set the value to 2, while value 4
            // is kept.
            foreach (CameraItem item in list)
            {
                if (listItemValue == item.Index)
                    return;
            }

            // this part is called if nothing was found. So we take the first item in the list
            parameters.SetValue(key, PropertyConverter.GetInvariantStringFromInt32(list[0].Index));

        }

        /// <summary>
        /// Ensures that a list item matches an element of the item list AND at least on element exists.
        /// If the current value is not in the list it will take the first item from the list
        /// </summary>
        protected void ValidateListItem(ref int index, CameraItemCollection list)
        {
            // The same rule for a plain index: a missing or empty list leaves it unchanged, and an
            // index that matches no item becomes the first item's index.
            if (list == null)
            {
                log.Error(this.UniqueName + ".ValidateListItem - list is null");
                return;
            }

            if (list.Count < 1)
            {
                log.Error(this.UniqueName + ".ValidateListItem - list is empty");
                return;
            }

            foreach (CameraItem item in list)
            {
                if (index == item.Index)
                    return;
            }

            // this part is called if nothing was found. So we take the first item in the list
            index = list[0].Index;
        }

        /// <summary>
        /// Custom range validation for double types.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="key"></param>
        protected void ValidateDoubleRange(CameraParameterCollection parameters, string key)
        {
            if (!parameters.HasParameter(key))
                return;

            // The parameter's default value doubles as the fallback for an unparsable value,
            // minimum or maximum. Example: default 5, minimum 0 and maximum 10 turn "abc" into 5
            // and 12 into 10.
            double defaultValue = PropertyConverter.GetDoubleFromInvariantString(parameters.DefaultValue(key), 0.0);

            // get the double value
            double value = PropertyConverter.GetDoubleFromInvariantString(parameters.Value(key), defaultValue);
            // The limits come from the companion min and max keys, not from Minimum and Maximum as
            // in ValidateListItemAndMinMax.
            double min = PropertyConverter.GetDoubleFromInvariantString(parameters.Value(CameraParameterCollection.GetMinKey(key)), defaultValue);
            double max = PropertyConverter.GetDoubleFromInvariantString(parameters.Value(CameraParameterCollection.GetMaxKey(key)), defaultValue);

            // check the range and correct if required
            if (value < min)
                value = min;
            else if (value > max)
                value = max;

            // save the value
            parameters.SetValue(key, PropertyConverter.GetInvariantStringFromDouble(value));
        }

        /// <summary>
        /// Custom range validation for Int32 types.
        /// </summary>
        /// <param name="parameters">Collection which contains the params to validate.</param>
        /// <param name="key">Key of the parameter.</param>
        protected void ValidateInt32Range(CameraParameterCollection parameters, string key)
        {
            if (!parameters.HasParameter(key))
                return;

            // Integer version of ValidateDoubleRange. The result is written back on every call,
            // even when it did not change.
            int defaultValue = PropertyConverter.GetInt32FromString(parameters.DefaultValue(key), 0);

            int value = PropertyConverter.GetInt32FromString(parameters.Value(key), defaultValue);
            int min = PropertyConverter.GetInt32FromString(parameters.Value(CameraParameterCollection.GetMinKey(key)), defaultValue);
            int max = PropertyConverter.GetInt32FromString(parameters.Value(CameraParameterCollection.GetMaxKey(key)), defaultValue);

            // check the range and correct if necessary
            if (value < min)
                value = min;
            else if (value > max)
                value = max;

            // save the value for future usage.
            parameters.SetValue(key, PropertyConverter.GetInvariantStringFromInt32(value));
        }

        protected string GetCachedParameterValue(string key)
        {
            // Returns an empty string for a key that was never cached, so callers cannot tell it
            // apart from a cached empty value.
            string value = string.Empty;

            lock (this.cachedState)
            {
                if (this.cachedState.HasParameter(key))
                    value = this.cachedState.Value(key);
            }

            return value;
        }

        protected void CacheParameter(string key, bool value)
        {
            lock (this.cachedState)
            {
                // Adds the key on first use, or when RemoveCachedParameter has marked it
                // unavailable, and otherwise overwrites it. All overloads store invariant-culture
                // strings, so true is stored the same way on every system.
                if (!this.cachedState.IsAvailable(key))
                    this.cachedState.AddParameter(key, PropertyConverter.GetInvariantStringFromBoolean(value));
                else
                    this.cachedState.SetValue(key, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        /// <summary>
        /// Integer overload; for example, 42 is stored as "42".
        /// </summary>
        protected void CacheParameter(string key, int value)
        {
            lock (this.cachedState)
            {
                if (!this.cachedState.IsAvailable(key))
                    this.cachedState.AddParameter(key, PropertyConverter.GetInvariantStringFromInt32(value));
                else
                    this.cachedState.SetValue(key, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Uses invariant formatting, so 0.5 is cached as "0.5" whatever the thread culture.
        /// </summary>
        protected void CacheParameter(string key, double value)
        {
            lock (this.cachedState)
            {
                if (!this.cachedState.IsAvailable(key))
                    this.cachedState.AddParameter(key, PropertyConverter.GetInvariantStringFromDouble(value));
                else
                    this.cachedState.SetValue(key, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        protected void CacheParameter(string key, string value)
        {
            lock (this.cachedState)
            {
                if (!this.cachedState.IsAvailable(key))
                    this.cachedState.AddParameter(key, value);
                else
                    this.cachedState.SetValue(key, value);
            }
        }

        protected void RemoveCachedParameter(string key)
        {
            lock (this.cachedState)
            {
                // Marks the key unavailable instead of deleting it, so the next CacheParameter for
                // that key takes the add branch.
                this.cachedState.SetAvailable(key, false);
            }
        }

        protected bool HasCachedParameter(string key)
        {
            bool value = false;

            lock (this.cachedState)
            {
                value = this.cachedState.HasParameter(key);
            }

            return value;
        }

        protected bool IsParameterValueNew(CameraParameterCollection parameters, string key)
        {
            bool parameterValueIsNew = false;

            // False when the incoming collection does not make the key available. Otherwise true
            // if nothing is cached or the strings differ. The comparison is textual, so "1.0"
            // against a cached "1" counts as new.
            if (parameters.IsAvailable(key))
            {
                lock (this.cachedState)
                {
                    parameterValueIsNew = (!this.cachedState.HasParameter(key) ||
                                            this.cachedState.Value(key) != parameters.Value(key));
                }
            }

            return parameterValueIsNew;
        }

        /// <summary>
        /// The base reports connected in every case. CheckConnection stores the result in
        /// IsConnected.
        /// </summary>
        protected virtual bool CheckConnectionCore()
        {
            // Must be implemented by each camera to realize check if camera is still connected and operational
            return true;
        }

        protected virtual void OnCameraConnectionStateChanged(object sender, CameraConnectionStateEventArgs args)
        {
            // The manager raises this event for all its cameras, so events for other ids are
            // ignored. Reasons other than Connected and Disconnected leave isConnected as it is.
            if (args.CameraId != this.cameraId)
                return;

            if (args.Reason == CameraConnectionStateEventArgs.EventReason.Disconnected)
            {
                this.isConnected = false;
            }
            else if (args.Reason == CameraConnectionStateEventArgs.EventReason.Connected)
            {
                this.isConnected = true;
            }
        }

        protected Rect FromImageToCameraOrientation(CameraParameterCollection parameters, Rect rect, Rect fullRect)
        {
            ImageOrientation cameraOri = parameters.CameraOrientation;
            ImageOrientation imageOri = parameters.ImageOrientation;

            // r is the inverse of the orientation that FromCameraToImageOrientation applies, so
            // the image-to-camera and camera-to-image methods undo each other.
            ImageOrientation r = ImageOrientationHelper.Inverse(
                ImageOrientationHelper.Combine(imageOri, ImageOrientationHelper.Inverse(cameraOri)));

            // The full rectangle is transformed first. Its new top-left corner gives the offset
            // that moves the transformed rect back to coordinates starting at zero.
            fullRect = ImageOrientationHelper.Transform(r, fullRect);

            return ImageOrientationHelper.Transform(r, rect, new Vector(-fullRect.Left, -fullRect.Top));
        }

        protected Size FromImageToCameraOrientation(CameraParameterCollection parameters, Size size)
        {
            ImageOrientation cameraOri = parameters.CameraOrientation;
            ImageOrientation imageOri = parameters.ImageOrientation;

            ImageOrientation r = ImageOrientationHelper.Inverse(
                ImageOrientationHelper.Combine(imageOri, ImageOrientationHelper.Inverse(cameraOri)));

            // Sizes need no offset, only the orientation change.
            return ImageOrientationHelper.Transform(r, size);
        }

        protected Rect FromCameraToImageOrientation(CameraParameterCollection parameters, Rect rect, Rect fullRect)
        {
            ImageOrientation cameraOri = parameters.CameraOrientation;
            ImageOrientation imageOri = parameters.ImageOrientation;

            ImageOrientation r = ImageOrientationHelper.Combine(imageOri, ImageOrientationHelper.Inverse(cameraOri));

            // The reverse path: the rect is shifted by the full rectangle's origin in camera
            // orientation, and then r is applied.
            fullRect = ImageOrientationHelper.Transform(ImageOrientationHelper.Inverse(r), fullRect);
            Rect rc = rect;
            rc.Offset(new Vector(fullRect.Left, fullRect.Top));

            return ImageOrientationHelper.Transform(r, rc);
        }

        protected Size FromCameraToImageOrientation(CameraParameterCollection parameters, Size size)
        {
            ImageOrientation cameraOri = parameters.CameraOrientation;
            ImageOrientation imageOri = parameters.ImageOrientation;

            ImageOrientation r = ImageOrientationHelper.Combine(imageOri, ImageOrientationHelper.Inverse(cameraOri));

            return ImageOrientationHelper.Transform(r, size);
        }

        protected virtual void GetBias(CameraParameterCollection parameters, ref ushort gray)
        {
            // CameraBias is cast straight to ushort. The colour overload below uses the same value
            // for all three channels.
            gray = (ushort)parameters.CameraBias;
        }

        protected virtual void GetBias(CameraParameterCollection parameters, ref ushort red, ref ushort green, ref ushort blue)
        {
            red = green = blue = (ushort)(parameters.CameraBias);
        }

        // In rare cases tasks can remain in the queue oddly. This function will find
        //  all of them, print a warning, then remove them from the queue. This will
        //  invariably cause trouble with the Camera and/or The Acquisition driver
        //  that is running it. But it is better than an unstoppable program.
        void RemoveZombieTasks()
        {
            // If there are tasks remaining in the queue, theyre not running because the worker
            //  thread was terminated already. This is suspicious and breaks everything. Empty
            //  the queue while asserting a warning and leave the building.
            if (taskQueue != null && !taskQueue.IsEmpty())
            {
                // Each leftover task is stopped and removed separately, so one failing removal
                // does not leave the others in the queue.
                List<int> taskList = taskQueue.GetAllTasks();
                foreach (int taskId in taskList)
                {
                    log.WarnFormat("{0}.RemoveZombieTasks - force remove of task id #{1}", this.uniqueName, taskId.ToString());
                    try
                    {
                        taskQueue.Stop(taskId);
                        taskQueue.Remove(taskId);
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormat("{0}.RemoveZombieTasks - exception {1} caught while removing task id #{2}", 
                            this.uniqueName, ex.ToString(), taskId.ToString());
                    }
                }
            }
        }

        private string FilterPathString(string input)
        {
            string invalidFileChars = new string(Path.GetInvalidFileNameChars());
            string invalidPathChars = new string(Path.GetInvalidPathChars());

            StringBuilder outputBuilder = new StringBuilder();

            // Drops every character found in either invalid set and keeps the rest in order, so
            // "Cam:1/A" becomes "Cam1A". An input made only of invalid characters yields an empty
            // string.
            for (int index = 0; index < input.Length; index++)
            {
                char currentChar = input[index];

                if (invalidFileChars.IndexOf(currentChar) > -1 ||
                    invalidPathChars.IndexOf(currentChar) > -1)
                {
                    continue;
                }
                else
                {
                    outputBuilder.Append(currentChar);
                }
            }

            return outputBuilder.ToString();
        }

        /// <summary>
        /// Checks whether the camera is still connected. If the connection is lost while a task
        /// is active, an error is raised for that task.
        /// </summary>
        public bool CheckConnection()
        {
            // Polls the hardware through CheckConnectionCore. If the connection is lost while a
            // task is active, that task gets a ConnectionError and an Error event is raised, but
            // the task is not stopped here.
            this.IsConnected = this.CheckConnectionCore();

            if (!this.IsConnected && this.IsTaskActive())
            {
                string error = string.Format("{0}.CheckConnection - disconnected while performing '{1}'.",
                    this.uniqueName, this.GetCommandName(this.currentTask.Operation));

                CameraTaskException exception = new CameraTaskException(CameraErrorCategories.CameraDisconnected, error);

                // An error already recorded on the task is kept; only the event carries the new
                // one.
                if (this.currentTask.ErrorData == null)
                    this.currentTask.ErrorData = exception;

                this.RaiseTaskErrorEvent(this.currentTask, exception);
            }

            return this.IsConnected;
        }

        /// <summary>
        /// The camera thread synchronization flags used to pause and resume the
        /// camera thread requests during live mode when other parameter changes
        /// occur.
        /// </summary>
        public void PauseCameraThread()
        {
            // workerThreadPaused is reset first so the wait below cannot see a signal left from an
            // earlier pause. The wait returns only after the worker loop sets it, so this method
            // must not run on the worker thread itself.
            this.workerThreadPaused.Reset();

            //tell the worker thread to pause
            this.pauseWorkerThread.Set();

            //and wait until it has done it
            while (!this.workerThreadPaused.WaitOne())
            {
                System.Threading.Thread.Sleep(10);
            }
            // Live is stopped through StopLiveCore on the calling thread only when a live task
            // exists, and restartLive records it for ResumeCameraThread.
            this.restartLive = false;
            if (this.liveTaskId >= 0)
            {
                bool ok = true;
                // Do not stop (restart) the hardware continuous acq in case it is still active
                if (this.restartParameters != null)
                {
                    // Hardware continuous live keeps running across the pause, so it is neither
                    // stopped here nor restarted later.
                    ok = !this.restartParameters.HasLiveMode || this.restartParameters.LiveMode != (int)Zenlelio.Micro.Cameras.LiveMode.HardwareContinuous;
                }
                if (ok)
                {
                    this.StopLiveCore(this.restartParameters);
                    this.restartLive = true;
                }
            }
        }

        public void ResumeCameraThread(CameraParameterCollection parameters)
        {
            // New base parameters are merged over the stored restart parameters, so values changed
            // during the pause take effect when live restarts. A clone is kept so later edits by
            // the caller do not leak in.
            CameraParameterCollection parameters2 = (this.restartParameters != null) ?
            this.restartParameters : new CameraParameterCollection();

            if (parameters != null)
                parameters2.MergeParameters(parameters.GetBaseParameters());

            this.restartParameters = parameters2.Clone();

            if (this.restartLive)
            {
                this.StartLiveCore(this.restartParameters);
                this.restartLive = false;
            }

            // The pause signal is cleared last, so the worker resumes only after live has been
            // restarted.
            this.pauseWorkerThread.Reset();
        }

        /// <summary>
        /// Function that returns a Camera's commands, depending on the
        /// command index. Added during the Cables2 project.
        /// </summary>
        public string GetCommandName(int taskOperation)
        {
            // Maps a task's Operation index back to its command name. Any index outside the
            // command list yields NullTaskCommandKey.
            if (taskOperation >= 0 && taskOperation < this.currentCommands.GetCommands().Count)
                return this.currentCommands.GetCommands()[taskOperation];

            return CameraCommands.NullTaskCommandKey;
        }

        /// <summary>
        /// Function that returns a Camera's task operation. Added during the 
        /// Cables2 project.
        /// </summary>
        public int GetTaskOperation(string command)
        {
            List<string> commands = this.currentCommands.GetCommands();

            // Linear, case-sensitive search. An unknown command yields CameraTask.NullTask, and
            // the worker stops and removes such a task with a warning.
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i] == command)
                    return i;
            }

            return CameraTask.NullTask;
        }

        /// <summary>
        /// Adds a task to the camera's task list.
        /// </summary>
        /// <remarks>Not thread safe, StartTask must be called.</remarks>
        public int AddTask(CameraTask task)
        {
            // The task receives a snapshot of the current parameters and an empty command
            // parameter set. It stays idle until StartTask is called with its id.
            CameraTaskInputData data = new CameraTaskInputData(this.GetParameters(), new CameraParameterCollection());

            task.InputData = data;
            this.taskQueue.Add(task);

            return task.Id;
        }

        /// <summary>
        /// Starts a task.
        /// </summary>
        public void StartTask(int taskId)
        {
            // Wakes the worker through rescheduleWaitHandle. Any task started here sets
            // initializationStarted, not only the initialization task.
            this.taskQueue.Start(taskId);
            this.rescheduleWaitHandle.Set();
            this.initializationStarted = true;
        }

        /// <summary>
        /// Waits until the camera finsihed initialization. If an error during initialization occured, 
        /// WaitForInitialization rethrows it.
        /// </summary>
        public void WaitForInitializationFinished()
        {
            // Throws when no task was ever started, because there is nothing to wait on.
            if (!this.initializationStarted)
            {
                log.ErrorFormat("{0}.WaitForInitializationFinished - initialization never started", this.uniqueName);
                throw new System.Exception("Camera initialization never started");
            }

            if (this.initializationTask != null)
            {
                // A timeout is only logged and the method continues as if initialization had
                // finished; the default 20000 ms is logged as 20 seconds.
                if (!this.initializationTask.ReadyEvent.WaitOne(this.initializeTimeout, false))
                    log.WarnFormat("{0}.WaitForInitializationFinished - timeout after {1} seconds", this.uniqueName, this.initializeTimeout / 1000);

                // An exception from the initialization task is rethrown on the caller's thread.
                // The task reference is kept in that case, so a second call throws again.
                if (this.initializationTask.ErrorData is System.Exception)
                    throw this.initializationTask.ErrorData as System.Exception;

                this.initializationTask = null;
                this.initializationFinished = true;
            }
        }

        /// <summary>
        /// Shuts the camera down
        /// </summary>
        public void Shutdown()
        {
            // Without a worker thread there is nothing to stop, and no shutdown task is queued.
            if (this.workerThread == null)
                return;

            // Stop all queued background tasks
            this.StopAll();

            // Enqueue shutdown task and wait for it to finish
            CameraTask task = new CameraTask();
            // Lowest priority puts the task behind anything queued in the meantime. After running
            // it the worker loop exits, stops the remaining continuous tasks and calls Disconnect.
            task.Operation = this.GetTaskOperation(CameraCommands.ShutdownCameraCommandKey);
            task.QueuePriority = Task.TaskPriority.Lowest;

            this.AddTask(task);

            this.StartTask(task.Id);
            this.shutdownStarted = true;

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                log.InfoFormat("{0}.Shutdown - started ShutdownCamera task #{1}", this.uniqueName, task.Id);
        }

        /// <summary>
        /// Waits until the camera finished shutdown. Times out after the specified time.
        /// </summary>
        public void WaitForShutdownFinished()
        {
            if (!this.shutdownStarted)
            {
                log.ErrorFormat("{0}.WaitForShutdownFinished - shutdown never started", this.uniqueName);
                return;
            }

            if (this.workerThread == null)
            {
                log.InfoFormat("{0}.WaitForShutdownFinished - worker thread is <null>", this.uniqueName);
                return;
            }

            // Waits up to ShutdownTimeout ms for the worker's terminated signal. A timeout is only
            // logged, and leftover tasks are purged in either case.
            if (!this.workerThreadTerminatedEvent.WaitOne(this.shutdownTimeout))
                log.WarnFormat("{0} WaitForShutdownFinished - timeout after {1} seconds", this.uniqueName, this.shutdownTimeout / 1000);

            // On shutdown, check the queue for any remaining items and if any are there, complain about them
            //  and remove them. If maybe had a thread interfere with the task queue, but if it makes it to this
            //  point and there are tasks left in it, it is definately an error.
            this.RemoveZombieTasks();
        }

        /// <summary>
        /// Queues a camera command which is performed by the camera's tasking engine at some future time.
        /// </summary>
        /// <param name="command">
        /// The name of the camera command that is to be executed. The user can query
        /// the set of supported commands using the camera's GetCommands.
        /// </param>
        /// <param name="parameters">
        /// The parameters for the specified camera command.
        /// The parameters that are required by a command cab be queried using the camera's GetCommands.
        /// </param>
        /// <returns>The id of the task created for the command.</returns>
        public int QueueCommand(string command, CameraParameterCollection parameters, object userData)
        {
            // Only creates and enqueues the task. The caller must pass the returned id to
            // StartTask before the worker runs it.
            bool isContinuous = IsContinuousCommand(command);
            CameraTask task = new CameraTask(isContinuous);

            CameraTaskInputData data = null;
            lock (this.currentParameters)
            {
                // The task input combines a clone of the current parameters with the command's own
                // parameters. Both are taken under the parameter lock, so a concurrent
                // SetParameterValue is never seen half done.
                data = new CameraTaskInputData(this.GetParameters(), parameters);
                data.UserData = userData;
            }

            task.InputData = data;

            task.Operation = this.GetTaskOperation(command);

            // Continuous tasks are queued with Low priority and finite ones with Normal.
            // Continuous tasks start in state Starting, which makes their first pass the
            // initialize phase of PerformContinuousCameraTask.
            if (task.IsContinuous)
            {
                task.QueuePriority = Task.TaskPriority.Low;
                task.CState = CameraTask.ContinuousState.Starting;
            }
            else
            {
                task.QueuePriority = Task.TaskPriority.Normal;
            }

            this.taskQueue.Add(task);
            return task.Id;
        }

        /// <summary>
        /// Queues a camera command which is performed by the camera's tasking engine at some future time.
        /// </summary>
        /// <param name="command">
        /// The name of the camera command that is to be executed. The user can query
        /// the set of supported commands using the camera's GetCommands.
        /// </param>
        /// <param name="parameters">
        /// The parameters for the specified camera command.
        /// The parameters that are required by a command cab be queried using the camera's GetCommands.
        /// </param>
        /// <returns>The id of the task created for the command.</returns>
        public int QueueCommand(string command, CameraParameterCollection parameters)
        {
            return this.QueueCommand(command, parameters, null);
        }

        /// <summary>
        /// Queues a camera command which is performed by the camera's tasking engine at some future time.
        /// </summary>
        /// <param name="command">
        /// The name of the camera command that is to be executed. The user can query
        /// the set of supported commands using the camera's GetCommands.
        /// </param>
        /// <returns>The id of the task created for the command.</returns>
        public int QueueCommand(string command)
        {
            return this.QueueCommand(command, null, null);
        }

        /// <summary>
        /// Synchronously executes a camera command
        /// </summary>
        /// <param name="command">id of the camera command to be executed</param>
        /// <param name="parameters">parameters for executing the command</param>
        /// <param name="timeout">a timeout in milliseconds for this operation</param>
        /// <returns>The id of the task created for the command</returns>
        public int ExecuteCommand(string command, CameraParameterCollection parameters, object userData, int timeout)
        {
            // Continuous commands cannot be run synchronously and are refused with -1.
            if (this.IsContinuousCommand(command))
            {
                log.ErrorFormat("{0} Invoke - cannot invoke continuous command {1}", this.uniqueName, command);
                return -1;
            }

            CameraTaskInputData data = null;
            lock (this.currentParameters)
            {
                data = new CameraTaskInputData(this.GetParameters(), parameters);
                data.UserData = userData;
            }

            CameraTask task = new CameraTask(this.IsContinuousCommand(command));
            task.InputData = data;
            task.Operation = this.GetTaskOperation(command);
            task.QueuePriority = Task.TaskPriority.Normal;

            this.taskQueue.Add(task);
            int taskId = task.Id;

            // The task is started at once and the worker woken, then the caller blocks on
            // ReadyEvent for up to timeout ms.
            this.taskQueue.Start(taskId);
            this.rescheduleWaitHandle.Set();

            // On a timeout the exception is thrown while the task stays queued and started, so it
            // may still run later.
            if (!task.ReadyEvent.WaitOne(timeout, false))
                throw new System.Exception("Invoke timed out");

            // A task failure is rethrown to the caller. An error object that is not an exception
            // becomes a generic exception.
            if (task.ErrorData != null)
            {
                Exception ex = task.ErrorData as Exception;

                if (ex != null)
                    throw ex;
                else
                    throw new System.Exception("Unspecific exception");
            }

            return taskId;
        }

        /// <summary>
        /// Stops and removes a task from the camera's task queue
        /// </summary>
        public void StopTask(int taskId)
        {
            CameraTask currentTask = this.taskQueue.FindTask(taskId) as CameraTask;

            // Continuous tasks are not stopped directly. They are marked Finishing and the worker
            // is woken; its next pass runs their stop phase, and this call waits up to 10 s for
            // ReadyEvent.
            if (currentTask != null && currentTask.IsContinuous)
            {
                lock (currentTask)
                {
                    currentTask.CState = CameraTask.ContinuousState.Finishing;
                }

                this.rescheduleWaitHandle.Set();

                if (currentTask != null)
                    currentTask.ReadyEvent.WaitOne(10000);
            }
            else
            {
                // Finite tasks are stopped in the queue, then polled with up to 10000
                // one-millisecond sleeps until PerformTask clears IsRunning. A task still running
                // after that is logged and removed anyway.
                this.taskQueue.Stop(taskId);
                if (currentTask != null)
                {
                    int count = 10000;
                    while (count-- > 0 && currentTask.IsRunning)
                        System.Threading.Thread.Sleep(1);

                    if (currentTask.IsRunning)
                        log.WarnFormat("{0}.Stop - couldn't stop task #{1}", this.uniqueName, taskId);
                }
                this.taskQueue.Remove(taskId);

                if (currentTask != null)
                {
                    // Finished and completed events are raised even for a task that was stopped
                    // before it finished.
                    this.RaiseTaskFinishedEvent(currentTask);
                    //Added to report taskCompleted to sub modules
                    currentTask.RaiseCameraTaskCompletedEvent();
                }

                this.rescheduleWaitHandle.Set();
            }
        }

        /// <summary>
        /// Tells if the worker thread is currently performing a task
        /// </summary>
        public bool IsTaskActive()
        {
            // currentTask is read once into a local because the worker may set the field to null
            // at any moment.
            CameraTask currentTask = this.currentTask;

            if (currentTask == null)
                return false;

            lock (currentTask)
            {
                if (currentTask.Status != Task.TaskStatus.Active)
                    return false;

                // A Finishing continuous task already counts as inactive, which makes
                // PrepareSequenceImage and WaitForSoftwareTrigger give up on it.
                if (currentTask.CState == CameraTask.ContinuousState.Finishing)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// To be called from within PerformContinuousCameraTask and nested methods (e.g. StartLumnumator)
        /// to check whether PerformContinuousCameraTask has been called with interrupted = true.
        /// If interrupted is true, any operation MUST NOT access anything but the required
        /// hardware shutdown functionality, i.e. currentTask must not be changed.
        /// </summary>
        /// <returns></returns>
        protected bool IsContinuousCommandInterrupted()
        {
            return this.isContinuousCommandInterrupted;
        }

        /// <summary>
        /// Initializes camera object.
        /// </summary>
        protected void StartUp()
        {
            // The order matters. Events come first, and commands are registered and frozen before
            // parameters so Operation indexes stay fixed. Standard parameters precede subclass
            // ones, the worker thread starts next, and only then is the InitializeCamera task
            // queued.
            this.InitializeEvents();

            this.AddCommands(this.currentCommands);
            this.currentCommands.IsFrozen = true;

            //Add ccameraDisplayName first to produce new correct order
            CameraParameterCollection.CreateStandardParameters(this.currentParameters);

            this.AddParameters(this.currentParameters);

            this.StartWorkerThread();

            // Queue and start the initialize camera task
            int taskId = this.QueueCommand(CameraCommands.InitializeCameraCommandKey);
            // Kept so WaitForInitializationFinished can wait on the task's ReadyEvent.
            this.initializationTask = (CameraTask)this.taskQueue.FindTask(taskId);

            this.StartTask(taskId);

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                log.InfoFormat("{0}.StartUp - started InitializeCamera task #{1}", this.uniqueName, taskId);
        }

        /// <summary>
        /// Prepares an image delivery, i.e. performs all preparative steps so that the caller is able
        /// to serve the image desired after this, as quickly as possible
        /// </summary>
        /// <returns></returns>
        protected CameraImageStream PrepareSequenceImage()
        {
            // Wait while we run over the delivery limit
            if (this.maxSequenceDeliveryCount <= 0)
                return this.PrepareImage();

            // A limit of zero or less skips the wait and falls back to PrepareImage. The stream id
            // comes from the current task, so this works only inside a running task.
            CameraTaskInputData data = (CameraTaskInputData)this.currentTask.InputData;
            if (data == null)
                throw new NullReferenceException("task data");

            // Back-pressure: while the pool holds maxSequenceDeliveryCount or more images for this
            // stream, acquisition waits in 5 ms steps. Example: a limit of 4 with 4 undelivered
            // images waits until the consumer takes one. A task that stops meanwhile ends the wait
            // with null.
            while (CameraImageStreamPool.Instance.GetLength(data.CameraImageStreamId) >= this.maxSequenceDeliveryCount)
            {
                if (!this.IsTaskActive())
                    return null;

                // changed from 1 to 5 to save cpu power
                System.Threading.Thread.Sleep(5);
            }

            // BeginPush reserves the next image slot of the stream; DeliverImage or DisposeImage
            // must later close it with EndPush.
            return CameraImageStreamPool.Instance.BeginPush(data.CameraImageStreamId) as CameraImageStream;
        }

        /// <summary>
        /// Prepares an image delivery, i.e. performs all preparative steps so that the caller is able
        /// to serve the image desired after this, as quickly as possible
        /// </summary>
        protected CameraImageStream PrepareImage()
        {
            // Same as PrepareSequenceImage but without waiting for the consumer.
            CameraTaskInputData data = (CameraTaskInputData)this.currentTask.InputData;
            if (data == null)
                throw new NullReferenceException("task data");

            return CameraImageStreamPool.Instance.BeginPush(data.CameraImageStreamId) as CameraImageStream;
        }

        /// <summary>
        /// Waits for a software trigger if available.
        /// </summary>
        /// <returns>true if trigger is available</returns>
        protected bool WaitForSoftwareTrigger()
        {
            // Without a trigger handle acquisition runs freely and true is returned at once.
            if (this.softwareTriggerEventWaitHandle != null)
            {
                while (this.IsTaskActive())
                {
                    // Checks the trigger every 10 ms while the task is active and resets it after
                    // each use, so one trigger releases exactly one wait. A task that stops
                    // returns false.
                    if (this.softwareTriggerEventWaitHandle.WaitOne(10))
                    {
                        this.softwareTriggerEventWaitHandle.Reset();
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Stops all active, but not continuous tasks
        /// </summary>
        void StopAllFiniteCommands()
        {
            // Continuous tasks are skipped. Each finite active task goes through StopTask, which
            // waits for it to end.
            List<int> activeTasks = this.taskQueue.GetActiveTasks();

            foreach (int taskId in activeTasks)
            {
                CameraTask task = (CameraTask)this.taskQueue.FindTask(taskId);

                if (task != null && !task.IsContinuous)
                    this.StopTask(taskId);
            }
        }

        /// <summary>
        /// Dispatches a camera command to the appropriate internal function.
        /// </summary>
        /// <param name="task">The task that is to be performed</param>
        private void PerformTask(CameraTask task, CameraParameterCollection parameters)
        {
            bool done = false;
            bool garbageCollection = false, continuousAcquisitionActive = false;

            // mergedState absorbs the task's parameters first, so subclass code reading
            // MergedState during the command already sees them.
            this.mergedState.MergeParameters(parameters);

            StopwatchTracer tracer = new StopwatchTracer();

            // currentTask is set for the whole command so delivery and event helpers called by the
            // command find this task; the finally block clears it.
            this.currentTask = task;
            task.IsRunning = true;

            try
            {
                string command = this.GetCommandName(task.Operation);
                // Commands are compared case-insensitively against the registered keys.
                string commandKey = command.ToLowerInvariant();

                // Initialization applies the parameters at once and then replaces mergedState with
                // a copy of them, making the initialized set the new baseline.
                if (commandKey == CameraCommands.InitializeCameraCommandKey.ToLowerInvariant())
                {
                    done = true;
                    this.Initialize(parameters);
                    this.SetParameters(parameters);
                    this.mergedState.CopyFrom(parameters);
                }
                else if (commandKey == CameraCommands.ShutdownCameraCommandKey.ToLowerInvariant())
                {
                    done = true;
                    this.Shutdown(parameters);
                }

                else if (commandKey == CameraCommands.SetParametersCommandKey.ToLowerInvariant())
                {
                    // These first commands skip the general validation step below. SetParameters,
                    // and the reset and default-state commands after their own work, validate
                    // through SetParameters instead.
                    done = true;
                    this.SetParameters(parameters);
                }
                else if (commandKey == CameraCommands.ResetCameraCommandKey.ToLowerInvariant())
                {
                    done = true;
                    this.ResetCamera();
                    this.SetParameters(parameters);
                }
                else if (commandKey == CameraCommands.SetToDefaultStateCommandKey.ToLowerInvariant())
                {
                    done = true;
                    this.SetToDefaultState(parameters);
                    this.SetParameters(parameters);
                }
                else if (commandKey == CameraCommands.GetSensorTemperatureCommandKey.ToLowerInvariant())
                {
                    done = true;
                    this.GetSensorTemperature(parameters);
                }
                else
                {
                    // validate all paramters that might not be required to be set explicitely by the application
                    this.ValidateParametersInternal(parameters);

                    // perform the other commmands
                    parameters.ResetDirty();

                    // Validation and ResetDirty have already run for the acquisition commands, so
                    // only the changes the command itself makes are dirty and later merged into
                    // currentParameters.
                    if (commandKey == CameraCommands.GetSnapImageCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.GetSnapImage(parameters);
                    }
                    else if (commandKey == CameraCommands.GetLiveSnapImageCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.GetLiveSnapImage(parameters);
                    }
                    else if (commandKey == CameraCommands.DefineBlackReferenceCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.DefineBlackReference(parameters);
                        // Reference definition, exposure calculation, continuous acquisition and
                        // sequence finalization request a full GC.Collect in the finally block.
                        garbageCollection = true;
                    }
                    else if (commandKey == CameraCommands.DefineShadingReferenceCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.DefineShadingReference(parameters);
                        garbageCollection = true;
                    }
                    else if (commandKey == CameraCommands.SetWhiteBalanceAutomaticCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.SetWhiteBalanceAutomatic(parameters);
                    }
                    else if (commandKey == CameraCommands.SetWhiteBalanceInteractiveCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.SetWhiteBalanceInteractive(parameters);
                    }
                    else if (commandKey == CameraCommands.CalculateExposureTimeCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.CalculateExposureTime(parameters);
                        garbageCollection = true;
                    }
                    else if (commandKey == CameraCommands.PerformContinuousAcquisitionCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        // StartContinuousAcquisition opens the optional trigger first.
                        // continuousAcquisitionActive makes the finally block run
                        // StopContinuousAcquisition even when the acquisition throws.
                        this.StartContinuousAcquisition(task.Id, parameters);
                        continuousAcquisitionActive = true;
                        this.PerformContinuousAcquisition(parameters);
                        garbageCollection = true;
                    }
                    else if (commandKey == CameraCommands.InitializeSequenceAcquisitionCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.InitializeSequenceAcquisition(parameters);
                    }
                    else if (commandKey == CameraCommands.StartSequenceAcquisitionCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.StartSequenceAcquisition(parameters);
                    }
                    else if (commandKey == CameraCommands.FinalizeSequenceAcquisitionCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.FinalizeSequenceAcquisition(parameters);
                        garbageCollection = true;
                    }
                    else if (commandKey == CameraCommands.ExecuteCallbackCommandKey.ToLowerInvariant())
                    {
                        done = true;
                        this.IssueCallbackEvent(parameters);
                    }
                }

                // Any command not matched above, including subclass commands, reaches
                // PerformNamedTask after validation; the base throws NotImplementedException.
                if (!done)
                {
                    // call specific task
                    this.PerformNamedTask(command, parameters);
                }
            }
            catch (CameraOperationAbortedException)
            {
            }
            catch (Exception ex)
            {
                // A CameraOperationAbortedException ends the command silently. Anything else is
                // logged and rethrown to PerformCameraTask, which records it as the task's error.
                log.DebugFormat("{0}.PerformTask - task #{1} exception {2} caught and rethrown", 
                    uniqueName, currentTask.Id.ToString(), ex.Message);
                throw;
            }
            finally
            {
                // Cleanup runs in this order: stop continuous acquisition, merge the final
                // parameters into mergedState, collect garbage, and then clear currentTask and
                // IsRunning, which StopTask polls.
                if (continuousAcquisitionActive)
                    this.StopContinuousAcquisition();

                //Report merged state back to camera manager
                this.mergedState.MergeParameters(parameters);

                if (garbageCollection)
                    GC.Collect();

                this.currentTask = null;
                task.IsRunning = false;
            }
        }

        /// <summary>
        /// Phases of one pass of PerformContinuousCameraTask, derived from the task's
        /// ContinuousState.
        /// </summary>
        enum TaskPhase
        {
            InitializeTask,
            ExecuteTask,
            StopTask,
            FinalizeTask
        };

        /// <summary>
        /// Guards the live and raw processing graph references and the external delegate
        /// properties.
        /// </summary>
        private object threadLock = new object();

        /// <summary>
        /// Performes a continuous (live) camera task
        /// </summary>
        /// <param name="task">The continuous camera task to be performed</param>
        private void PerformContinuousCameraTask(CameraTask task)
        {
            StopwatchTracer tracer = new StopwatchTracer();

            // Under the task lock the state picks this pass's phase and advances. Starting runs
            // initialize and becomes Running, Running executes one step, Finishing runs stop and
            // becomes Stopped, and any other state finalizes and becomes Stopped.
            TaskPhase taskPhase;
            lock (task)
            {
                switch (task.CState)
                {
                    case CameraTask.ContinuousState.Starting:
                        taskPhase = TaskPhase.InitializeTask;
                        task.CState = CameraTask.ContinuousState.Running;
                        break;

                    case CameraTask.ContinuousState.Running:
                        taskPhase = TaskPhase.ExecuteTask;
                        break;


                    case CameraTask.ContinuousState.Finishing:
                        taskPhase = TaskPhase.StopTask;
                        task.CState = CameraTask.ContinuousState.Stopped;
                        break;

                    default:
                        taskPhase = TaskPhase.FinalizeTask;
                        task.CState = CameraTask.ContinuousState.Stopped;
                        break;
                }
            }

            CameraTaskInputData data = task.InputData as CameraTaskInputData;

            data.MergedParameters.IsFrozen = true;
            data.MergedParameters.IsFrozen = false;

            task.ErrorData = null;

            try
            {
                switch (taskPhase)
                {
                    case TaskPhase.InitializeTask:
                        // true means live already runs under another task. The state goes back to
                        // Starting so the next pass retries; a second StartLive thus keeps waiting
                        // until the first one has set liveTaskId back to -1.
                        if (this.StartContinuousTask(task, data.MergedParameters, false) == true)
                        {
                            lock (task)
                            {
                                task.CState = CameraTask.ContinuousState.Starting;
                            }
                        }
                        else
                        {
                            // Only tasks that really started join continuousTasks, which
                            // PerformCameraTask interrupts and the worker later restarts.
                            this.continuousTasks.Add(task);
                            this.RaiseTaskStartedEvent(task);
                        }
                        break;

                    case TaskPhase.ExecuteTask:
                        // One step yields at most one image. A slot is reserved, filled by
                        // PerformContinuousTask and always closed with EndPush, but ImageAvailable
                        // is raised only when a new image was acquired.
                        CameraImageStream image = CameraImageStreamPool.Instance.BeginPush(data.CameraImageStreamId) as CameraImageStream;

                        bool result = this.PerformContinuousTask(task, data.MergedParameters, image);

                        CameraImageStreamPool.Instance.EndPush(data.CameraImageStreamId);

                        // Only deliver if a new image was acquired
                        if (result == true)
                        {
                            // A missing acquisition time is logged and replaced by the current UTC
                            // time.
                            if(! image.AcquisitionTime.HasValue)
                            {
                                log.ErrorFormat("{0} PerformContinuousCameraTask - image acquisition time not defined", this.uniqueName);

                                image.AcquisitionTime = System.DateTime.UtcNow;
                            }

                            this.RaiseImageAcquiredEvent(task);
                        }
                        break;

                    case TaskPhase.StopTask:
                    case TaskPhase.FinalizeTask:
                        // Stop and finalize both report completion, leave continuousTasks and stop
                        // the hardware with interrupt set to false.
                        this.RaiseTaskFinishedEvent(task);

                        // Remove the task from the continous list
                        this.continuousTasks.Remove(task);

                        this.StopContinuousTask(task, data.MergedParameters, false);
                        break;
                }

                // Only a Finishing task leaves the queue here. Every other phase reschedules the
                // task and wakes the worker, so the next step follows at once.
                if (taskPhase == TaskPhase.StopTask)
                {
                    this.taskQueue.Stop(task.Id);

                    // Remove the task from the queue
                    if (task.LifeTime != Task.TaskLifetime.LeaveInQueue)
                        this.taskQueue.Remove(task.Id);

                    //Added to report taskCompleted to sub modules
                    task.RaiseCameraTaskCompletedEvent();
                }
                else
                {
                    this.taskQueue.Reschedule(task);
                    this.rescheduleWaitHandle.Set();
                }
            }
            catch (Exception ex)
            {
                // A failure in any phase ends the task for good: it is removed from the queue and
                // from continuousTasks, and its error is raised below.
                log.ErrorFormat("PerformContinuousCameraTask - exception caught ({0})", ex.Message);

                this.taskQueue.Stop(task.Id);
                this.taskQueue.Remove(task.Id);

                // Making an error here doesnt seem to result in a CameraError event
                //  back to CydaViaDriver (we now hook CameraReady instead).
                task.ErrorData = ex;
                this.continuousTasks.Remove(task);
            }

            // Parameters changed by this step are merged into currentParameters and into the base
            // parameters of every other continuous task, so all continuous tasks keep the same
            // view.
            if (data.MergedParameters.IsCollectionDirty)
            {
                lock (currentParameters)
                {
                    this.currentParameters.IsFrozen = false;
                    this.currentParameters.MergeDirtyParameters(data.MergedParameters);
                    this.currentParameters.IsFrozen = true;
                }

                foreach (CameraTask t in this.continuousTasks)
                {
                    if (t != task)
                    {
                        CameraTaskInputData d = t.InputData as CameraTaskInputData;

                        d.BasicParameters.MergeDirtyParameters(data.MergedParameters);
                        d.MergeParameters();
                    }
                }
            }

            // Fire an error event for the failed task command
            if (task.ErrorData != null)
            {
                // Errors go to the task's own listeners, to the Error event and to OnTaskError,
                // which frees liveTaskId when live failed.
                task.RaiseCameraTaskErrorEvent();
                this.RaiseTaskErrorEvent(task, task.ErrorData as System.Exception);

                // add support for handling errors
                this.OnTaskError(task);
            }

            // Dirty flags are cleared so the next step reports only its own changes.
            data.MergedParameters.ResetDirty();
        }

        /// <summary>
        /// Performs a camera task, copies back the task's parameters if something has changed,
        /// stops and removes the task from the queue.
        /// </summary>
        /// <param name="task">The camera task that is to be performed.</param>
        private void PerformCameraTask(CameraTask task)
        {
            // Continuous tasks take a separate path; everything below handles finite tasks.
            if (task.IsContinuous)
            {
                this.PerformContinuousCameraTask(task);
                return;
            }

            StopwatchTracer tracer = new StopwatchTracer();

            List<CameraTask> removeTasks = new List<CameraTask>();

            bool isSetParametersTask = this.GetCommandName(task.Operation) == CameraCommands.SetParametersCommandKey;
            bool isInitializeTask = this.GetCommandName(task.Operation) == CameraCommands.InitializeCameraCommandKey;

            // Stop continuous tasks if necessary
            foreach (CameraTask t in this.continuousTasks)
            {
                try
                {
                    // Every continuous task is interrupted before a finite task runs, with one
                    // exception: live stays on when interruptLiveOnParameterChange is false and
                    // the finite task is SetParameters. With the flag false, GetSnapImage still
                    // stops live but SetParameters does not.
                    bool interrupt = ((t.Id != this.liveTaskId) ||
                                      (t.Id == this.liveTaskId && this.interruptLiveOnParameterChange == true) ||
                                      (t.Id == this.liveTaskId && this.interruptLiveOnParameterChange == false && isSetParametersTask == false));

                    if (interrupt)
                    {
                        CameraTaskInputData d = t.InputData as CameraTaskInputData;

                        // An interrupted task stops its hardware with interrupt set to true, stops
                        // in the queue and gets Restart, so the worker restarts it once the queue
                        // is empty.
                        this.StopContinuousTask(t, d.MergedParameters, true);
                        this.taskQueue.Stop(t.Id);

                        this.restartContinuousTasks = true;
                    }

                    t.Restart = interrupt;
                }
                catch (Exception ex)
                {
                    // A continuous task that fails to stop is removed from the queue and its error
                    // is raised. It is taken out of continuousTasks after the loop, because the
                    // list cannot change while it is being enumerated.
                    log.ErrorFormat("PerformCameraTask(Stop continuous task): exception caught - removed task (Error: {0})", ex.Message);

                    this.taskQueue.Stop(t.Id);
                    this.taskQueue.Remove(t.Id);

                    t.ErrorData = ex;

                    // Fire an error event for the failed task command
                    t.RaiseCameraTaskErrorEvent();
                    this.RaiseTaskErrorEvent(t, ex);

                    // add support for handling errors
                    this.OnTaskError(t);

                    removeTasks.Add(t);
                }
            }

            // Remove failed continuous tasks from running task list
            foreach (CameraTask t in removeTasks)
            {
                this.continuousTasks.Remove(t);
            }

            CameraTaskInputData data = task.InputData as CameraTaskInputData;
            // Dirty flags are cleared before the command runs, so afterwards they mark exactly
            // what the command changed.
            data.MergedParameters.ResetDirty();
            task.ErrorData = null;

            try
            {
                this.RaiseTaskStartedEvent(task);

                this.PerformTask(task, data.MergedParameters);
            }
            catch (Exception ex)
            {
                // An exception from the command is recorded as ErrorData and the worker thread
                // keeps running.
                log.ErrorFormat("PerformCameraTask: exception caught ({0})", ex.Message);

                task.ErrorData = ex;
            }

            // Results flow back into currentParameters. SetParameters forces all its values dirty
            // in the merge, initialization replaces the whole collection, and any other command
            // merges only dirty values. A command that changed nothing merges nothing.
            if (data.MergedParameters.IsCollectionDirty || isSetParametersTask || isInitializeTask)
            {
                lock (this.currentParameters)
                {
                    this.currentParameters.IsFrozen = false;

                    if (isSetParametersTask)
                    {
                        this.currentParameters.MergeParametersForceDirty(data.MergedParameters);
                    }
                    else if (isInitializeTask)
                    {
                        this.currentParameters.CopyFrom(data.MergedParameters);
                    }
                    else
                    {
                        this.currentParameters.MergeDirtyParameters(data.MergedParameters);
                    }

                    this.currentParameters.IsFrozen = true;
                }

                foreach (CameraTask t in this.continuousTasks)
                {
                    CameraTaskInputData d = t.InputData as CameraTaskInputData;

                    // After SetParameters each continuous task gets a clone of the full set as its
                    // base; after other commands it gets only the dirty values. MergeParameters
                    // then rebuilds the task's merged parameters for the restart.
                    if (isSetParametersTask)
                    {
                        // just the values in the set parameters collection are stored and used when restarting
                        // the live engine
                        d.BasicParameters = data.MergedParameters.Clone();
                    }
                    else
                    {
                        d.BasicParameters.MergeDirtyParameters(data.MergedParameters);
                    }

                    d.BasicParameters.HasParameter("CameraImageStreamId");
                    d.MergeParameters();
                }
            }

            // Tasks marked LeaveInQueue stay queued after stopping; all others are removed.
            this.taskQueue.Stop(task.Id);

            // Remove the camera task from the queue
            if (task.LifeTime != Task.TaskLifetime.LeaveInQueue)
                this.taskQueue.Remove(task.Id);

            // Fire an error event for the failed task command
            if (task.ErrorData != null)
            {
                // Exactly one outcome is reported: either error events together with OnTaskError,
                // or finished and completed events.
                task.RaiseCameraTaskErrorEvent();
                this.RaiseTaskErrorEvent(task, task.ErrorData as System.Exception);

                // add support for handling errors
                this.OnTaskError(task);
            }
            else
            {
                this.RaiseTaskFinishedEvent(task);
                //Added to report taskCompleted to sub modules
                task.RaiseCameraTaskCompletedEvent();
            }

            data.MergedParameters.ResetDirty();
        }

        /// <summary>
        /// Performs all camera task in the queue. Called by workerThread.
        /// </summary>
        private void PerformCameraTasks()
        {
            // Worker loop that runs until it has performed the shutdown task.
            bool wasPaused = false;
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;

            while (true) // be exited by the Shutdown task
            {
                //check for a pause command
                if (this.pauseWorkerThread.WaitOne(0))
                {
                    //make sure we signal that we actually paused
                    if (!this.workerThreadPaused.WaitOne(0))
                    {
                        // While paused the loop only idles in 10 ms steps. workerThreadPaused is
                        // set once per pause, which releases PauseCameraThread.
                        wasPaused = true;
                        this.workerThreadPaused.Set();
                        log.DebugFormat("{0}.PerformCameraTasks - thread paused", this.uniqueName);
                    }
                    System.Threading.Thread.Sleep(10);
                    continue;
                }
                else
                {
                    if (wasPaused)
                    {
                        log.DebugFormat("{0}.PerformCameraTasks - thread resumed", this.uniqueName);
                        wasPaused = false;
                    }
                }

                //Wait until somethings happens or i got a reschedule request
                this.rescheduleWaitHandle.WaitOne(100 /*milliseconds*/);

                // Get next task and process it
                Task tmpTask = this.taskQueue.Next();
                // After waiting up to 100 ms for a wake-up the queue is asked for the next task; a
                // task that is not a CameraTask counts as none.
                CameraTask task = tmpTask as CameraTask;

                if (task == null)
                {
                    // The queue is empty, so the wake-up signal is reset and continuous tasks
                    // interrupted earlier are restarted now, after all finite work has run.
                    this.rescheduleWaitHandle.Reset();

                    if (this.restartContinuousTasks)
                    {
                        List<CameraTask> removeTasks = new List<CameraTask>();

                        foreach (CameraTask t in this.continuousTasks)
                        {
                            if (t.Restart)
                            {
                                try
                                {
                                    // A restart puts the task back into the queue's running set
                                    // and restarts its hardware with restart set to true.
                                    // Parameter changes made while restarting are merged into
                                    // currentParameters.
                                    this.taskQueue.Start(t.Id);

                                    CameraTaskInputData data = t.InputData as CameraTaskInputData;

                                    this.StartContinuousTask(t, data.MergedParameters, true);

                                    if (data.MergedParameters.IsCollectionDirty)
                                    {
                                        log.DebugFormat("{0}.PerformCameraTasks - restart parameters dirty", this.uniqueName);
                                        lock (this.currentParameters)
                                        {
                                            this.currentParameters.IsFrozen = false;
                                            this.currentParameters.MergeDirtyParameters(data.MergedParameters);
                                            this.currentParameters.IsFrozen = true;
                                        }
                                    }

                                    data.MergedParameters.ResetDirty();
                                    t.Restart = false;
                                }
                                catch (Exception ex)
                                {
                                    // A task whose restart fails is dropped and its error raised,
                                    // while the other tasks still restart.
                                    log.ErrorFormat("{0}.PerformCameraTask - restarting continuous task {1} threw exception {2}, task stopped and removed",
                                        this.uniqueName, this.GetCommandName(t.Operation), ex.Message);

                                    this.taskQueue.Stop(t.Id);
                                    this.taskQueue.Remove(t.Id);

                                    t.ErrorData = ex;

                                    // Fire an error event for the failed task command
                                    t.RaiseCameraTaskErrorEvent();
                                    this.RaiseTaskErrorEvent(t, ex);

                                    // add support for handling errors
                                    this.OnTaskError(t);

                                    removeTasks.Add(t);
                                }
                            }
                        }

                        foreach (CameraTask remove in removeTasks)
                        {
                            this.continuousTasks.Remove(remove);
                        }

                        this.restartContinuousTasks = false;
                    }
                }
                else
                {
                    // A disconnected camera runs only shutdown and finishing continuous tasks. Any
                    // other task fails at once with a ConnectionError, and a continuous one also
                    // has its hardware stopped.
                    bool anyway = this.PerformTaskEvenIfDisconnected(task);

                    if (!this.IsConnected && !anyway)
                    {
                        string error = string.Format("{0}.PerformCameraTask - disconnected, stopping task '{1}'",
                            this.uniqueName, this.GetCommandName(task.Operation));

                        task.ErrorData = new CameraTaskException(CameraErrorCategories.CameraDisconnected, error);

                        log.ErrorFormat("{0}.PerformCameraTask - raising error {1}", this.uniqueName, error);

                        this.taskQueue.Stop(task.Id);
                        this.taskQueue.Remove(task.Id);

                        if (task.IsContinuous)
                        {
                            this.continuousTasks.Remove(task);

                            CameraTaskInputData data = task.InputData as CameraTaskInputData;
                            this.StopContinuousTask(task, (data == null) ? null : data.MergedParameters, false);
                        }

                        // Fire an error event for the failed task command
                        task.RaiseCameraTaskErrorEvent();
                        this.RaiseTaskErrorEvent(task, task.ErrorData as System.Exception);

                        // add support for handling errors
                        this.OnTaskError(task);
                    }
                    else
                    {
                        bool isShutdown = (this.GetCommandName(task.Operation) == CameraCommands.ShutdownCameraCommandKey);

                        // A task whose command is unknown carries NullTask. It is discarded with
                        // finished events and a warning instead of being run.
                        if (tmpTask.Operation != CameraTask.NullTask)
                        {
                            if (this.IsConnected || anyway)
                            {
                                this.PerformCameraTask(task);
                            }
                        }
                        else
                        {
                            this.taskQueue.Stop(tmpTask.Id);
                            this.taskQueue.Remove(tmpTask.Id);

                            if (task != null)
                            {
                                this.RaiseTaskFinishedEvent(task);
                                //Added to report taskCompleted to sub modules
                                task.RaiseCameraTaskCompletedEvent();
                            }

                            log.WarnFormat("{0}.PerformCameraTask : null task stopped and removed", this.uniqueName);
                        }

                        // The shutdown task ends the loop whether or not it succeeded.
                        if (isShutdown)
                            break;
                    }
                }
            }

            // Stop all remaining tasks.
            foreach (CameraTask t in this.continuousTasks)
            {
                // After the loop every continuous task is stopped and removed; a stop error is
                // logged and the removal still happens.
                try
                {
                    this.taskQueue.Stop(t.Id);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("{0}.PerformCameraTask - stopping continuous task {1} threw exception {2}",
                        this.uniqueName, this.GetCommandName(t.Operation), ex.Message);
                }

                this.taskQueue.Remove(t.Id);
            }

            try
            {
                // Disconnect errors are logged so that the terminated signal below is still set.
                this.Disconnect();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("{0}.PerformCameraTask - Disconnect threw exception ({1})", this.uniqueName, ex.Message);
            }

            // exit the thread after shutting do the hardware
            this.workerThreadTerminatedEvent.Set();
            // The terminated event releases WaitForShutdownFinished, and a null workerThread makes
            // later Shutdown calls return at once.
            this.workerThread = null;

            log.DebugFormat("{0}.PerformCameraTasks - worker thread done.", this.uniqueName);
        }

        private void ValidateParametersInternal(CameraParameterCollection parameters)
        {
            // External pre-validation, the camera's own ValidateParameters and external
            // post-validation run in that order under one lock, so a validator swapped through
            // ExternalValidator never covers only half of a run.
            lock (this.validatorLock)
            {
                if (this.externalValidator != null)
                    this.externalValidator.PreValidate(parameters);

                this.ValidateParameters(parameters);

                if (this.externalValidator != null)
                    this.externalValidator.PostValidate(parameters);
            }
        }

        /// <summary>
        /// Stops all queued tasks
        /// </summary>
        private void StopAll()
        {
            // Works on a snapshot of ids, so tasks may be stopped and removed while the loop runs.
            // Each StopTask may block for up to about 10 s.
            List<int> taskIds = this.taskQueue.GetAllTasks();

            foreach (int taskId in taskIds)
                this.StopTask(taskId);
        }

        private bool PerformTaskEvenIfDisconnected(CameraTask task)
        {
            // These exceptions let a camera that lost its connection still be shut down and still
            // end its continuous tasks.
            if (task == null)
                return false;

            if (this.GetCommandName(task.Operation) == CameraCommands.ShutdownCameraCommandKey)
                return true;

            if (task.IsContinuous && task.CState == CameraTask.ContinuousState.Finishing)
                return true;

            return false;
        }

        private void StartWorkerThread()
        {
            if (this.workerThread == null)
            {
                // The terminated event is reset before the thread starts, so
                // WaitForShutdownFinished waits for this thread and not an earlier one.
                this.workerThreadTerminatedEvent.Reset();

                this.workerThread = new Thread(new ThreadStart(this.PerformCameraTasks));
                this.workerThread.Name = string.Format("{0} Worker Thread", this.uniqueName);
                this.workerThread.IsBackground = true;
                this.workerThread.Priority = defaultTaskPriority;
                this.workerThread.Start();
            }
        }

        /// <summary>
        /// Calculates the maximum number of frames that can be stored in the the specified amount of memory.
        /// </summary>
        /// <param name="parameters">The parameter collection for snap configuration</param>
        /// <param name="memorySize">the amount of memory</param>
        /// <returns>the number of frames that can be stored in memorySize</returns>
        public virtual long GetMaximumSequenceCount(CameraParameterCollection parameters, long memorySize)
        {
            // A memory size of zero or less yields -1.
            if (memorySize <= 0)
                return -1;

            // The request is applied to a clone of mergedState and validated, so the calculation
            // uses validated values without touching mergedState. Example: 1,000,000,000 bytes at
            // an ImageByteSize of 8,388,608 (2048 × 2048 × 2 bytes) gives 119 frames.
            CameraParameterCollection mergedParameters = this.mergedState.Clone();
            mergedParameters.MergeExistingParameters(parameters);
            this.ValidateParameters(mergedParameters);

            return memorySize / mergedParameters.ImageByteSize;
        }

        /// <summary>
        /// Calculates the memory needed to store a sequence as configured in parameters
        /// </summary>
        /// <param name="parameters">The parameters to be tested</param>
        /// <returns>the size required to store this sequence in memory in byte</returns>
        public virtual long GetSequenceMemorySize(CameraParameterCollection parameters)
        {
            // Same merge and validation as above. The product is formed in 64 bits, so 8,388,608
            // bytes × 100 frames gives 838,860,800 bytes without overflow.
            CameraParameterCollection mergedParameters = this.mergedState.Clone();
            mergedParameters.MergeExistingParameters(parameters);
            this.ValidateParameters(mergedParameters);

            return (long)mergedParameters.ImageByteSize * mergedParameters.SequenceCount;
        }

        /// <summary>Get Timeout for camera operation</summary>
        /// <param name="parameters">the parameters for configuring the camera driver</param>
        /// <param name="type">the type of camera operation for which the timeout is to be retrieved</param>
        public virtual int GetTimeout(CameraParameterCollection parameters, TimeoutType type)
        {
            // The base ignores the parameters. An unknown type is logged and gets 5000 ms.
            switch (type)
            {
                case TimeoutType.InitializeTimeout:
                    return this.initializeTimeout;
                case TimeoutType.CommandTimeout:
                    return this.commandTimeout;
                case TimeoutType.ValidateParameters:
                    return this.validateParametersTimeout;
                case TimeoutType.CheckConnectionTimeout:
                    return this.checkConnectionTimeout;
                case TimeoutType.ShutdownTimeout:
                    return this.shutdownTimeout;
                default:
                    log.ErrorFormat(this.UniqueName + ".GetTimeout - unrecognized timeout type {0}", (int)type);
                    return 5000;
            }
        }

        public virtual bool GetAutoExposureImage(CameraImageStream image, CameraParameterCollection parameters, bool forLive)
        {
            throw new NotImplementedException("GetAutoExposureImage");
        }

        /// <summary>
        /// Used to install shading references for later use.
        /// </summary>
        public virtual void ClearShadingReferences()
        {
        }

        /// <summary>
        /// Used to install shading references for later use.
        /// </summary>
        public virtual void AddShadingReference(BinaryData binaryData, string identifier)
        {
        }

        /// <summary>
        /// Used to use a certain shading reference for today's job.
        /// </summary>
        public virtual bool UseShadingReference(string identifier)
        {
            // The base class keeps no shading references, so nothing is stored and using one fails
            // in every case.
            return false;
        }

        /// <summary>
        /// Used to use a certain DualCameraCalibration calibration for today's job.
        /// </summary>
        protected virtual bool UseDualCameraCalibration(String identifier)
        {
            return false;
        }

        /// <summary>
        /// Used to install DualCameraCalibration calibrations for later use.
        /// </summary>
        public virtual void ClearDualCameraCalibrations()
        {
        }

        /// <summary>
        /// Used to install DualCameraCalibration calibration for later use.
        /// </summary>
        public virtual void AddDualCameraCalibration(DualCameraCalibration calibration, String identifier)
        {
        }

        public virtual Boolean IsContinuousAcquisitionAvailable(ParameterCollection parameters)
        {
            return false;
        }

        public virtual Boolean UseBlackReference(BinaryData binaryData)
        {
            return false;
        }
        public virtual void DisableBlackReference()
        {
        }

        /// <summary>
        /// Merges the specified parameters into the live parameters.
        /// </summary>
        internal void MergeLiveParameters(CameraParameterCollection parameters)
        {
            // Valid only while live runs, because liveParameters is set by StartLive and becomes
            // null after StopLive.
            this.liveParameters.MergeParameters(parameters.GetBaseParameters());
        }

        /// <summary>
        /// Disconnects the camera HW
        /// </summary>
        protected virtual void Disconnect()
        {
            // The worker calls this after leaving its loop; the base only clears the connected
            // flag.
            this.isConnected = false;
        }

        /// <summary>
        /// Add Parameters after the standard parametrization of the Camera.
        /// </summary>
        protected virtual void AddParameters(CameraParameterCollection parameters)
        {
        }

        #region Task Handler routines

        /// <summary>
        /// StartContinuousTask routine, called to start a continuous camera task.
        /// </summary>
        /// <param name="task">The task to start</param>
        /// <param name="parameters">The task's parameters</param>
        /// <param name="restart">True if it's a restart because of parameter change, false otherwise</param>
        /// <returns>True if the task is already finished but needs to be kept in the continuous tasks queue - the task will receive a StopContinousTask call as soon as its "natural" ending would be, so the task does not have to to anything in StopContinousTask.</returns>
        protected virtual bool StartContinuousTask(CameraTask task, CameraParameterCollection parameters, bool restart)
        {
            // The restart flag is visible through IsContinuousCommandInterrupted while the start
            // runs.
            this.isContinuousCommandInterrupted = restart;
            bool isAlreadyDone = false;
            this.currentTask = task;
            try
            {
                string command = this.GetCommandName(task.Operation);

                if (command == CameraCommands.StartLiveCommandKey)
                {
                    // Only one live runs at a time: a StartLive while liveTaskId is set reports
                    // already done. Parameters are validated before StartLive, and liveTaskId is
                    // taken only after StartLive succeeds.
                    if (this.liveTaskId < 0)
                    {
                        this.ValidateParametersInternal(parameters);
                        this.StartLive(parameters);
                        this.liveTaskId = task.Id;
                    }
                    else
                    {
                        isAlreadyDone = true;
                    }
                }
            }
            finally
            {
                // currentTask is cleared even when starting fails, so a continuous task never
                // stays current between steps.
                this.currentTask = null;
            }

            return isAlreadyDone;
        }

        /// <summary>
        /// PerformContinuousTask routine, called to run a too small part of the continuous camera task, either to set the next image or to continue station etc.
        /// </summary>
        /// <param name="task">The task to start</param>
        /// <param name="parameters">The task's parameters</param>
        /// <returns>True if a new image was acquired, false otherwise</returns>
        protected virtual bool PerformContinuousTask(CameraTask task, CameraParameterCollection parameters, CameraImageStream image)
        {
            this.currentTask = task;
            try
            {
                // Only the live task acquires images here, through GetLiveImage; an abort counts
                // as no image.
                if (task.Id == this.liveTaskId && image != null)
                {
                    return this.GetLiveImage(image, parameters);
                }
                else
                {
                    return false;
                }
            }
            catch (CameraOperationAbortedException)
            {
                return false;
            }
            finally
            {
                this.currentTask = null;
            }
        }

        /// <summary>
        /// StopContinuousTask routine, called to stop a continuous camera task.
        /// </summary>
        /// <param name="task">The task to stop</param>
        /// <param name="parameters">The task's parameters</param>
        /// <param name="interrupt">True if the task is interrupted and restarted later, false otherwise</param>
        protected virtual void StopContinuousTask(CameraTask task, CameraParameterCollection parameters, bool interrupt)
        {
            this.isContinuousCommandInterrupted = interrupt;
            this.currentTask = task;
            try
            {
                // liveTaskId is cleared before StopLive, so even a failing StopLive frees the slot
                // for the next StartLive.
                if (task.Id == this.liveTaskId)
                {
                    this.liveTaskId = -1;
                    this.StopLive(parameters);
                }
            }
            finally
            {
                this.currentTask = null;
            }
        }

        protected virtual bool IsContinuousCommand(string command)
        {
            // Decides when a command is queued whether it becomes a continuous task. Subclasses
            // that extend it send their own commands down the continuous path.
            return (command == CameraCommands.StartLiveCommandKey);
        }

        /// <summary>
        /// error handling of camera commands
        /// </summary>
        protected virtual void OnTaskError(Task task)
        {
            // Frees the live slot so that a new StartLive can start after a failed live.
            if (task.Id == this.liveTaskId)
                this.liveTaskId = -1;
        }

        /// <summary>
        /// Adds the commands supported by the base camera.
        /// </summary>
        /// <param name="commands"></param>
        protected virtual void AddCommands(CameraCommands commands)
        {
            // The registration order defines each command's Operation index, which GetCommandName
            // and GetTaskOperation rely on.
            currentCommands.AddCommand(CameraCommands.GetLiveSnapImageCommandKey);
            currentCommands.AddCommand(CameraCommands.GetSnapImageCommandKey);
            currentCommands.AddCommand(CameraCommands.InitializeCameraCommandKey);
            currentCommands.AddCommand(CameraCommands.ResetCameraCommandKey);
            currentCommands.AddCommand(CameraCommands.SetParametersCommandKey);
            currentCommands.AddCommand(CameraCommands.SetToDefaultStateCommandKey);
            currentCommands.AddCommand(CameraCommands.ShutdownCameraCommandKey);
            currentCommands.AddCommand(CameraCommands.StartLiveCommandKey);
            currentCommands.AddCommand(CameraCommands.ExecuteCallbackCommandKey);
        }
        #endregion

        #region CachedState routines

        /// <summary>
        /// SetCachedParameters routine, updates state, set by GetCachedParameters, for new state parameters, and the dirtiness and smartness of the parameters (they are overwritten).
        /// </summary>
        /// <param name="parameters">The new parameters</param>
        protected virtual void SetCachedParameters(CameraParameterCollection parameters)
        {
            // Replaces the cache contents with a copy of the given parameters.
            this.cachedState.CopyFrom(parameters);
        }

        /// <summary>
        /// SetCachedParameters routine, clears the state. It also clears the dirtiness and smartness of the contained parameters.
        /// </summary>
        protected virtual void ClearCachedParameters()
        {
            // An empty collection replaces the cache, so the next IsParameterValueNew treats every
            // value as new.
            this.cachedState = new CameraParameterCollection();
        }

        #endregion

        #region Task Processor routines

        /// <summary>
        /// GetSnapImage routine, called to take one picture with snap settings and deliver it via the messaging thread.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void GetSnapImage(CameraParameterCollection parameters)
        {
            // Reserves a pool slot, lets the subclass fill it and delivers it on success. A false
            // result closes the push through DisposeImage, as any exception does before it is rethrown.
            CameraImageStream image = this.PrepareImage();
            if (image != null)
            {
                try
                {
                    if (this.GetSnapImage(image, parameters))
                        this.DeliverImage(image);
                    else
                        this.DisposeImage(image);
                }
                catch
                {
                    // dispose of the image if there is any error
                    this.DisposeImage(image);
                    throw;
                }
            }
        }

        /// <summary>
        /// Code called via camera task command GetSnapImage.
        /// 
        /// Will take an image direct via shutter button, so it can be called by the hardware directly (eg by somebody
        /// pressing the shutter button)
        /// </summary>
        /// <param name="image">The acquired image</param>
        /// <param name="parameters">The camera image parameter needed for camera class functions</param>
        /// <returns>If false image was not taken (maybe cancelled)</returns>
        protected virtual bool GetSnapImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // The base acquires nothing and reports false, so nothing is delivered.
            return false;
        }

        /// <summary>
        /// GetLiveSnapImage routine, called to take one picture with live settings and deliver it via the messaging thread.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void GetLiveSnapImage(CameraParameterCollection parameters)
        {
            // ScanLive snap mode hands the whole command to GetLiveScanImage and skips the pool
            // handling below.
            bool isScanMode = parameters.HasSnapMode && parameters.SnapMode == (int)SnapMode.ScanLive;

            if (isScanMode)
            {
                this.GetLiveScanImage(parameters);
                return;
            }

            CameraImageStream image = this.PrepareImage();
            if (image != null)
            {
                try
                {
                    if (this.GetLiveSnapImage(image, parameters))
                        this.DeliverImage(image);
                    else
                        this.DisposeImage(image);
                }
                catch
                {
                    // dispose of the image if there is any error
                    this.DisposeImage(image);
                    throw;
                }
            }
        }

        /// <summary>
        /// Code called via camera task command GetLiveSnapImage.
        /// </summary>
        /// <param name="parameters">The camera image parameter needed for camera class functions.</param>
        protected virtual void GetLiveScanImage(CameraParameterCollection parameters)
        {
        }

        /// <summary>
        /// Code called via camera task command GetLiveSnapImage.
        /// </summary>
        /// <param name="image">The acquired image</param>
        /// <param name="parameters">The camera image parameter needed for camera class functions</param>
        /// <returns>If false image was not taken (maybe cancelled)</returns>
        protected virtual bool GetLiveSnapImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            return false;
        }

        /// <summary>
        /// Code called via camera task command StartLive.
        /// </summary>
        /// <param name="parameters">The camera image parameter needed for camera class functions</param>
        protected virtual void StartLiveCore(CameraParameterCollection parameters)
        {
            // Keeps a clone as restartParameters, which PauseCameraThread and ResumeCameraThread
            // reuse.
            this.restartParameters = (parameters != null) ? parameters.Clone() : new CameraParameterCollection();
        }

        /// <summary>
        /// Code called via camera task command StopLive.
        /// </summary>
        /// <param name="parameters"></param>
        protected virtual void StopLiveCore(CameraParameterCollection parameters)
        {
        }

        protected virtual void StartLive(CameraParameterCollection parameters)
        {
            // Records the merged base parameters as the live snapshot that live image metadata is
            // taken from.
            this.mergedState.MergeParameters(parameters);
            this.liveParameters = this.mergedState.GetBaseParameters();
        }

        protected virtual void StopLive(CameraParameterCollection parameters)
        {
            this.liveParameters = null;
        }

        /// <summary>
        /// Called by PerformContinuousTask to acquire the next live image.
        /// </summary>
        /// <param name="image">The image to fill</param>
        /// <param name="parameters">The parameters for configuring the camera driver</param>
        /// <returns>true if the image is filled, false otherwise</returns>
        protected virtual bool GetLiveImage(CameraImageStream image, CameraParameterCollection parameters)
        {
            // The base live path reuses snap acquisition, so a camera that overrides only
            // GetSnapImage also delivers live images.
            return this.GetSnapImage(image, parameters);
        }

        /// <summary>
        /// PerformContinuousAcquisition routine, called to take a whole image sequence.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void PerformContinuousAcquisition(CameraParameterCollection parameters)
        {
        }
        #endregion

        #region  Configuration routines

        /// <summary>
        /// PreInitialize routine. Called before InitializeCore.
        /// </summary>
        /// <param name="parameters">The initialization parameters.</param>
        protected virtual void PreInitialize(CameraParameterCollection parameters)
        {
            // Clearing the cache makes IsParameterValueNew treat every value as new after
            // initialization.
            this.ClearCachedParameters();

            // Looked up by Model with the current value as the default. A non-zero value is logged
            // in decimal and hex, so 5 appears as 5=0x00000005.
            this.optionDebugMode = InitializationSettings.Instance.GetValue(this.Model, "CameraDebugMode", this.optionDebugMode);
            if (this.optionDebugMode != 0)
                log.InfoFormat("{0}.PreInitialize - camera debug mode is {1}=0x{1:X8}", this.UniqueName, this.optionDebugMode);
        }

        /// <summary>
        /// Initialize routine. Do usual initialization stuff.
        /// </summary>
        /// <param name="parameters">The initialization parameters.</param>
        protected virtual void InitializeCore(CameraParameterCollection parameters)
        {
            // CameraDisplayName is exposed read-only and filled from displayName.
            parameters.HasCameraDisplayName = true;
            parameters.CameraDisplayName = displayName;
            parameters.SetMode("CameraDisplayName", ParameterMode.ReadOnly | ParameterMode.Apply);
            parameters.SetGuiHint("CameraDisplayName", GuiHintType.RefreshClient);

            // ImageDeliveryBufferCount defaults to 4, and ValidateParameters copies it into
            // maxSequenceDeliveryCount.
            CameraParameterCollection.CreateStandardParameter(parameters, "ImageDeliveryBufferCount", 4);
            parameters.SetGuiHint("ImageDeliveryBufferCount", GuiHintType.RefreshClient);
        }

        /// <summary>
        /// PostInitialize routine, called after InitializeCore. Can be overridden to perform post-actions after basic initialization.
        /// </summary>
        /// <param name="parameters">The initialization parameters.</param>
        protected virtual void PostInitialize(CameraParameterCollection parameters)
        {
        }

        /// <summary>
        /// Initialize routine, which is called on the real physical camera to initialize or power up. Calls PreInitialize(), InitializeCore() and PostInitialize().
        /// </summary>
        /// <param name="parameters">The initialization parameters.</param>
        /// 
        protected virtual void Initialize(CameraParameterCollection parameters)
        {
            // The fixed order lets subclasses override each stage on its own.
            PreInitialize(parameters);

            // Camera specific init
            InitializeCore(parameters);

            PostInitialize(parameters);
        }

        /// <summary>
        /// Shutdown routine, called to power down and close camera's ports.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void Shutdown(CameraParameterCollection parameters)
        {
            // Unsubscribing releases the manager's reference to this camera; the camera is then
            // marked disconnected.
            if (this.cameraManager != null)
            {
                this.cameraManager.CameraConnectionStateChangedEvent -= OnCameraConnectionStateChanged;
            }
            this.IsConnected = false;
        }

        /// <summary>
        /// ResetCamera routine, called to reinit it, e.g. after power failures in order to restore normal use.
        /// </summary>
        protected virtual void ResetCamera()
        {
            // The base only clears the cache, so every value counts as new afterwards.
            this.ClearCachedParameters();
        }

        /// <summary>
        /// SetToDefaultState routine, called to setup a default state, e.g. after power failures in order to restore normal use, normally all dumb!!! parameters are reset.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void SetToDefaultState(CameraParameterCollection parameters)
        {
            // Every writable parameter that has a default gets it, and afterwards the frame is
            // widened to MaxFrame.
            foreach (string key in parameters.GetParameterNames())
            {
                if (parameters.HasDefaultValue(key) && !parameters.IsReadonly(key))
                {
                    parameters.SetValue(key, parameters.DefaultValue(key));
                }
            }

            if (parameters.HasFrame)
                parameters.Frame = parameters.MaxFrame;
        }
        #endregion

        #region Parameter routines

        /// <summary>
        /// SetCameraValues is a function that will try setting the parameters to the driver 
        /// WITHOUT overwriting the parameters, trying best guess, etc. This function will
        /// be able to tell you is there's a problem or not.
        /// </summary>
        /// <param name="parameters">The parameters to try to set</param>
        /// <param name="forLive">True if the current mode is live and the parameters to be set are live parameters</param>
        protected virtual void SetCameraValues(CameraParameterCollection parameters, bool forLive)
        {
            // validate at the beginning, because DirectX-Camera needs it BEFORE 
            this.ValidateParametersInternal(parameters);
        }

        /// <summary>
        /// HardwareSetParameters routine, called to transmit changes in camera's state via _eplCurrentParameters.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void SetParameters(CameraParameterCollection parameters)
        {
            // The base only validates, through the external validator and ValidateParameters.
            this.ValidateParametersInternal(parameters);
        }

        /// <summary>
        /// Validate Parameters
        /// </summary>
        protected virtual void ValidateParameters(CameraParameterCollection parameters)
        {
            // Assigns the field directly, so the setter's lower bound of 4 does not apply here.
            // The validation runs in GetMaximumSequenceCount and GetSequenceMemorySize also update
            // the limit.
            if (this.maxSequenceDeliveryCount != parameters.ImageDeliveryBufferCount)
                this.maxSequenceDeliveryCount = parameters.ImageDeliveryBufferCount;
        }

        /// <summary>
        /// SetWhiteBalanceAutomatic routine, calculate white balance for color camera and store correction in L table.
        /// </summary>
        protected virtual void SetWhiteBalanceAutomatic(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("SetWhiteBalanceAutomatic");
        }

        /// <summary>
        /// SetWhiteBalanceInteractive routine, calculate white balance for color camera and store correction in L table.
        /// </summary>
        protected virtual void SetWhiteBalanceInteractive(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("SetWhiteBalanceInteractive");
        }

        #endregion

        #region Sequence and Misc Commands

        /// <summary>
        /// Performs a camera command not given by the cameralibrary
        /// </summary>
        protected virtual void PerformNamedTask(string taskName, CameraParameterCollection parameters)
        {
            // Reached for every command that PerformTask does not dispatch itself. The base
            // throws, and PerformCameraTask records that as the task's error.
            throw new NotImplementedException(taskName);
        }

        /// <summary>
        /// InitializeSequenceAcquisition routine, called to VALIDATE a whole image sequence and prepare for task InitializeCameraCommand. The return value is set by WaitOne, when the message InitializeCameraCommand has been sent to hardware camera.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void InitializeSequenceAcquisition(CameraParameterCollection parameters)
        {
            // Sequence commands run only in subclasses; the base throws, so an unsupported command
            // fails as a task error.
            throw new NotImplementedException("InitializeSequenceAcquisition");
        }

        /// <summary>
        /// StartSequenceAcquisition routine, called to START a whole image sequence.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void StartSequenceAcquisition(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("StartSequenceAcquisition");
        }
        /// <summary>
        /// FinalizeSequenceAcquisition routine, called to FINALIZE a whole image sequence.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void FinalizeSequenceAcquisition(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("FinalizeSequenceAcquisition");
        }

        #endregion

        #region Optimizing commands
        /// <summary>
        /// CalculateExposureTime routine, called to calculate the exposure time for a snap picture.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void CalculateExposureTime(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("CalculateExposureTime");
        }

        /// <summary>
        /// DefineBlackReference routine, called to calculate the black reference for a snap or live picture.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void DefineBlackReference(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("DefineBlackReference");
        }

        /// <summary>
        /// DefineShadingReference routine, called to calculate the shading reference for a snap or live picture.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void DefineShadingReference(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("DefineShadingReference");
        }

        /// <summary>
        /// GetSensorTemperature routine, called to get the temerature of the senor during snap or live.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void GetSensorTemperature(CameraParameterCollection parameters)
        {
            throw new NotImplementedException("GetSensorTemperature");
        }
        #endregion

        #region Image processing and delivery routines

        /// <summary>
        /// HardwareGetBinningExposureDependency routine gets the dependency between different sampling modes (binning) and exposure time. 
        /// 1. turn off sharpness, pixel correction, API processing; 
        /// 2. take a snap picture; 
        /// 3. get strength of (more exposure) noise in L
        /// </summary>
        /// <returns></returns>
        protected virtual int GetBinningExposureDependency(CameraParameterCollection parameters)
        {
            // The base reports no dependency between binning and exposure.
            return (int)BinningExposureModes.None;
        }

        protected virtual ushort GetMaximumPixelValue(CameraParameterCollection parameters, bool forLive)
        {
            // Largest value at the valid bit depth: 12 valid bits give (1 << 12) - 1 = 4095. Live
            // uses LiveValidBits instead.
            if (!forLive)
                return (ushort)((1 << parameters.ValidBits) - 1);
            else
                return (ushort)((1 << parameters.LiveValidBits) - 1);
        }

        /// <summary>
        /// PrepareDelivery routine
        /// </summary>
        protected virtual void PrepareDelivery(BinaryData[] context, CameraParameterCollection parameters)
        {
        }

        /// <summary>
        /// Delivers an image to the CameraManager.
        /// </summary>
        /// <param name="image"></param>
        protected virtual void DeliverImage(CameraImageStream image)
        {
            // A missing acquisition time is logged as an error and set to the current UTC time, so
            // the image still carries one.
            if(! image.AcquisitionTime.HasValue)
            {
                log.ErrorFormat("{0} DeliverImage - image acquisition time not defined", this.uniqueName);

                image.AcquisitionTime = System.DateTime.UtcNow;
            }

            // Relies on currentTask, so it must be called while the worker performs a task.
            // EndPush closes the slot BeginPush reserved, and ImageAvailable announces it.
            CameraTaskInputData data = (CameraTaskInputData)this.currentTask.InputData;
            if (data == null)
                throw new System.Exception("task input data not defined");

            int cameraImageStreamId = data.CameraImageStreamId;

            CameraImageStreamPool.Instance.EndPush(cameraImageStreamId);

            this.RaiseImageAcquiredEvent(this.currentTask);
        }

        protected virtual void DeliverImage(CameraImageStream image, string eventName, CameraParameterCollection parameters)
        {
            // Same delivery, but the image is announced through the named event with the caller's
            // parameters instead of ImageAvailable; here a missing time is only a warning.
            if (!image.AcquisitionTime.HasValue)
            {
                log.WarnFormat("{0} DeliverImage - image acquisition time not defined", this.uniqueName);
                image.AcquisitionTime = System.DateTime.UtcNow;
            }                
   
            CameraTaskInputData data = (CameraTaskInputData)this.currentTask.InputData;
            if (data == null)
                throw new System.Exception("task input data not defined");

            int cameraImageStreamId = data.CameraImageStreamId;

            CameraImageStreamPool.Instance.EndPush(cameraImageStreamId);

            this.RaiseCameraEvent(this.currentTask, eventName, parameters);
        }

        protected virtual void DisposeImage(CameraImageStream image)
        {
            // Closes the push like DeliverImage but raises no event, so no listener hears about
            // the image.
            CameraTaskInputData data = (CameraTaskInputData)this.currentTask.InputData;
            if (data == null)
                throw new System.Exception("task input data not defined");

            int cameraImageStreamId = data.CameraImageStreamId;

            CameraImageStreamPool.Instance.EndPush(cameraImageStreamId);
        }

        protected virtual void InitializeCameraImageMetadata(CameraImageStream image, CameraParameterCollection parameters, bool forLive)
        {
            image.CameraImageMetadata.Name = this.cameraManager.Name;
            image.CameraImageMetadata.UniqueName = this.uniqueName;
            // Live images take the snapshot made at StartLive, which is null when live does not
            // run. Snap images take mergedState after the call's parameters have been merged into
            // it.
            if (forLive)
            {
                image.CameraImageMetadata.AcquisitionParameters = (this.liveParameters == null) ? null : this.liveParameters.GetBaseParameters();
            }
            else
            {
                this.mergedState.MergeParameters(parameters);
                image.CameraImageMetadata.AcquisitionParameters = this.mergedState.GetBaseParameters();
            }
            image.CameraImageMetadata.IsLive = forLive;
        }

        /// <summary>
        /// StartContinuousAcquisition routine, called to prepare whole image sequence.
        /// </summary>
        /// <param name="parameters">The camera parameter needed for calling camera class functions.</param>
        protected virtual void StartContinuousAcquisition(int taskId, CameraParameterCollection parameters)
        {
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                log.InfoFormat("{0}.StartContinuousAcquisition - ENTRY", this.UniqueName);

            this.continuousAcquisitionTaskId = taskId;
            this.continuousAcquisitionStarted = true;

            // The trigger is cleared first, so a handle from an earlier acquisition is never
            // reused.
            this.softwareTriggerEventWaitHandle = null;

            try
            {
                if (parameters.HasContinuousAcquisitionTriggerEventName && parameters.ContinuousAcquisitionTriggerEventName != String.Empty)
                {
                    // Opens an existing named event. A missing name or a failure to open leaves
                    // the handle null, so WaitForSoftwareTrigger does not wait and acquisition
                    // runs untriggered.
                    this.softwareTriggerEventWaitHandle = EventWaitHandle.OpenExisting(parameters.ContinuousAcquisitionTriggerEventName);
                }
            }
            catch (System.Exception ex)
            {
                log.WarnFormat("{0} BeginContinuousAcquisition - unable to open software trigger {1} event handle: {2}", this.uniqueName, parameters.ContinuousAcquisitionTriggerEventName, ex.Message);
            }
        }

        /// <summary>
        /// StopContinuousAcquisition routine, called to clean up after whole image sequence has been captured.
        /// </summary>
        protected virtual void StopContinuousAcquisition()
        {
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                log.InfoFormat("{0}.StopContinuousAcquisition - ENTRY", this.UniqueName);

            // Resets all continuous acquisition state, which silences IndicateCameraReadyCondition
            // and drops the trigger.
            this.continuousAcquisitionStarted = false;
            this.continuousAcquisitionTaskId = -1;

            if (this.softwareTriggerEventWaitHandle != null)
                this.softwareTriggerEventWaitHandle.Close();
            this.softwareTriggerEventWaitHandle = null;
        }
        #endregion

        #region Callback stuff, event deprecated

        private void IssueCallbackEvent(CameraParameterCollection parameters)
        {
            // The delegate is read once, so a concurrent remove cannot null it between the check
            // and the call. It runs on the worker thread as the ExecuteCallback command.
            CallbackEventHandler callback = this.callbackEventHandler;

            if (callback != null)
            {
                callback(this, parameters);
            }
        }

        /// <summary>Event which is signaled from camera driver when a callback is generated.</summary>
        /// <remarks>Useful for kown events like Pentamic or ESP but not intended for those cases where the camera does not know about their special context (eg switching filterwheel)</remarks>  
        public event CallbackEventHandler CallbackEvent
        {
            add
            {
                CallbackEventHandler callback = callbackEventHandler;
                CallbackEventHandler callbackPrevious;

                // Lock-free subscribe: the new delegate is built from the last value seen and
                // swapped in only if the field still holds it. If another thread changed it
                // meanwhile, CompareExchange returns that newer value and the loop retries with
                // it.
                do
                {
                    callbackPrevious = callback;
                    CallbackEventHandler callbackNew = (CallbackEventHandler)Delegate.Combine(callbackPrevious, value);
                    callback = Interlocked.CompareExchange<CallbackEventHandler>(ref callbackEventHandler, callbackNew, callbackPrevious);
                }
                while (callback != callbackPrevious);
            }
            remove
            {
                CallbackEventHandler callback = callbackEventHandler;
                CallbackEventHandler callbackPrevious;

                // The same compare-and-swap loop with Delegate.Remove, so a concurrent add and
                // remove never lose each other's change.
                do
                {
                    callbackPrevious = callback;
                    CallbackEventHandler callbackNew = (CallbackEventHandler)Delegate.Remove(callbackPrevious, value);
                    callback = Interlocked.CompareExchange<CallbackEventHandler>(ref callbackEventHandler, callbackNew, callbackPrevious);
                }
                while (callback != callbackPrevious);
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// External function to get an snap image. Used by CamraTask
        /// </summary>
        public delegate void ExternalGetImage(Camera camera, CameraImageStream image, CameraParameterCollection parameters);
        /// <summary>
        /// External function to get an live image. Used by CamraTask
        /// </summary>
        public delegate void ContinuousImageAcquired(Camera camera, CameraParameterCollection parameters);

        /// <summary>
        /// External function called after a line scan image has been acquired.
        /// </summary>
        public delegate void LineScanImageAcquired(int imageCount, ref bool deliverImages);

        /// <summary>
        /// Set by the worker after it has disconnected, and reset by StartWorkerThread.
        /// </summary>
        private ManualResetEvent workerThreadTerminatedEvent = new ManualResetEvent(false);	// worker thread signals termination
        /// <summary>
        /// Set by PauseCameraThread and cleared last by ResumeCameraThread; the worker loop polls
        /// it on every pass.
        /// </summary>
        private ManualResetEvent pauseWorkerThread = new ManualResetEvent(false);			// pauses the worker thread
        /// <summary>
        /// Set by the worker to confirm it has stopped taking tasks, which releases
        /// PauseCameraThread.
        /// </summary>
        private ManualResetEvent workerThreadPaused = new ManualResetEvent(false);			// worker thread signals pause completion

        /// <summary>
        /// Null while no worker runs; Shutdown and WaitForShutdownFinished check it.
        /// </summary>
        private System.Threading.Thread workerThread = null;

        /// <summary>
        /// External delegates; their properties read and write them under threadLock.
        /// </summary>
        private ExternalGetImage externalSnapDelegate = null;
        private ExternalGetImage externalLiveDelegate = null;
        private ContinuousImageAcquired continuousImageDelegate = null;

        private LineScanImageAcquired lineScanImageAcquiredDelegate = null;
        /// <summary>
        /// Delegate called after a line scan image has been acquired.
        /// </summary>
        public LineScanImageAcquired LineScanImageAcquiredDelegate
        {
            get
            {
                LineScanImageAcquired temp = null;
                lock (this.threadLock)
                {
                    // The reference is copied under threadLock, and invoking it is left to the
                    // caller.
                    temp = this.lineScanImageAcquiredDelegate;
                }
                return temp;
            }
            set
            {
                lock (this.threadLock)
                {
                    this.lineScanImageAcquiredDelegate = value;
                }
            }
        }

        /// <summary>
        /// Delegate called after a continuous image has been acquired.
        /// </summary>
        public ContinuousImageAcquired ContinuousImageAcquiredDelegate
        {
            get
            {
                ContinuousImageAcquired temp = null;
                lock (this.threadLock)
                {
                    temp = this.continuousImageDelegate;
                }
                return temp;
            }
            set
            {
                lock (this.threadLock)
                {
                    this.continuousImageDelegate = value;
                }
            }
        }

        /// <summary>
        /// External function to get a live image.
        /// </summary>
        public ExternalGetImage ExternalLiveDelegate
        {
            get
            {
                ExternalGetImage temp = null;
                lock (this.threadLock)
                {
                    temp = this.externalLiveDelegate;
                }
                return temp;
            }
            set
            {
                lock (this.threadLock)
                {
                    this.externalLiveDelegate = value;
                }
            }
        }

        /// <summary>
        /// External function to get a snap image.
        /// </summary>
        public ExternalGetImage ExternalSnapDelegate
        {
            get
            {
                ExternalGetImage temp = null;
                lock (this.threadLock)
                {
                    temp = this.externalSnapDelegate;
                }
                return temp;
            }
            set
            {
                lock (this.threadLock)
                {
                    this.externalSnapDelegate = value;
                }
            }
        }

        #region Debug Options
        /// <summary>
        /// The debug options (those flags) can be used in each class. The
        ///  global debug options flags are used by the CameraManager to initialize
        ///  the debug flags of each containing camera. So this will enable some
        ///  functionality within all cameras. If you need camera specific debug options
        ///  then use this same structure to allow for the extra options, but use
        ///  it in a camera local debug options variable and initialize it to a non-
        ///  zero default. To set up debug flags when the camera is initialized, 
        ///  use the 'camera_name.Debug' debug option to set the flags during camera
        ///  intiialization.
        /// </summary>
        [Flags]
        protected enum DebugOptions
        {
            /// <summary>
            /// Bit flags combined with OR; for example, LiveBlackReferenceCorrection | LiveSharpen
            /// gives 5.
            /// </summary>
            LiveBlackReferenceCorrection = 1, // enables black reference correction in live
            LiveNoiseCorrection = 2, // enables noise correction in live
            LiveSharpen = 4, // enables sharpen in live
            CalculateBlackReferenceStatistics = 8, // computes black reference mean values
            CalculateShadingReferenceStatistics = 16, // computes shading reference mean values
            UseOverwriteBufferMode = 32, //enables usage of overwrite buffer
        }

        #endregion

        /// <summary>
        /// Types of camera operations that have a timeout.
        /// </summary>
        public enum TimeoutType
        {
            InitializeTimeout,
            CommandTimeout,
            ValidateParameters,
            CheckConnectionTimeout,
            ShutdownTimeout
        }

        /// <summary>
        /// Adds an event key to the camera's event list. If a listener is registered for a certain
        /// event it is triggered via FireGeneric (wich should in need of specific event data generated 
        /// by inherited specialized cameras)
        /// </summary>
        /// <param name="key">The key of the live data event to be added</param>
        protected void AddEvent(string key)
        {
            // Blank keys are rejected with a warning. Adding an existing key does nothing, so
            // subclasses may call this repeatedly.
            if (string.IsNullOrWhiteSpace(key))
            {
                log.WarnFormat("{0}.AddEvent - illegal event key", this.UniqueName);
                return;
            }

            if (!this.events.HasEvent(key))
                this.events.AddEvent(key);
        }

        /// <summary>
        /// Set progress info for background swaps and forwards it to the UserInteface. For example used in PentaCam. 
        /// </summary>
        protected void SetProgress()
        {
            // Reads currentTask once; outside a task nothing is reported.
            CameraTask t = this.currentTask;
            if (t != null)
                this.SetProgress(t, new TaskProgressIndeterminate());
        }

        /// <summary>
        /// Set free text progress info for background swaps and forwards it to the UserInteface.  
        /// </summary>
        protected void SetProgress(string status)
        {
            CameraTask task = this.currentTask;
            if (task != null)
                this.SetProgress(task, new TaskProgressIndeterminate(status));
        }

        /// <summary>
        /// Regular check. overwrites the new value, used for example for overview acqu.  
        /// </summary>
        protected void SetProgressOverwrite(double value, double maxValue)
        {
            // Reports even while OverwriteSetProgress is set, which the other numeric overloads
            // respect.
            this.SetProgressIntern(value, maxValue);
        }

        /// <summary>
        /// Regular check.  
        /// </summary>
        protected void SetProgress(double value, double maxValue)
        {
            // Suppressed while OverwriteSetProgress is true; otherwise 30 of 120 is sent as
            // percent progress.
            if (OverwriteSetProgress)
                return;

            this.SetProgressIntern(value, maxValue);
        }

        /// <summary>
        /// The predefined amount of time has passed from the begin of e.g. saving image to hard disk and it was saved.    
        /// </summary>
        protected void SetProgress(int runtimeMS)
        {
            // Timer progress also respects the overwrite flag.
            if (OverwriteSetProgress)
                return;

            CameraTask task = this.currentTask;
            if (task != null)
                this.SetProgress(task, new TaskProgressTimer(runtimeMS));
        }

        /// <summary>Sends an camera ready event to all that listen. Usually used after a camera settings change.</summary>
        /// <remarks>Used by CydaVia200</remarks>
        protected void IndicateCameraReadyCondition()
        {
            // only do, if continuous acquisition is running.
            if (this.continuousAcquisitionTaskId >= 0)
            {
                // The first call after StartContinuousAcquisition sends InitialCameraReady and
                // clears the flag; later calls send CameraReady. Outside continuous acquisition
                // nothing is sent.
                if (this.continuousAcquisitionStarted)
                {
                    this.RaiseCameraReadyEvent("InitialCameraReady");
                    this.continuousAcquisitionStarted = false;
                }
                else
                {
                    this.RaiseCameraReadyEvent("CameraReady");
                }
            }
        }

        private void RaiseCameraReadyEvent(string message)
        {
            // Uses currentTask, and the overload it calls reads the task's id, so it needs a
            // running task.
            this.RaiseCameraReadyEvent(this.currentTask, message);
        }

        private void SetProgressIntern(double value, double max_value)
        {
            CameraTask t = this.currentTask;
            if (t != null)
                this.SetProgress(t, new TaskProgressPercent(value, max_value));
        }

        /// <summary>Initializes events</summary>
        private void InitializeEvents()
        {
            // event table
            events = new CameraEvents();

            // The names registered here are the base set that subclasses extend with AddEvent.
            events.AddEvent("ParametersChanged");

            //holds key and parameterCollection of changed parameter
            events.AddEvent("ParameterChanged");

            //notify user that there is data available (image)
            events.AddEvent("ImageAvailable");

            //notify user of progress within Task operation
            events.AddEvent("Progress");

            //notify user of an Error
            events.AddEvent("Error");

            //notify user of Completion of Task
            events.AddEvent("TaskFinished");

            //notify user of currently launched Task handling start
            events.AddEvent("TaskStarted");

            //notify user of Cameras ready condition
            events.AddEvent("CameraReady");

            // live start and stop
            events.AddEvent("LiveStarted");
            events.AddEvent("LiveStopped");

            // notify of arrived image
            events.AddEvent("ContinuousImageAcquired");

            // notify user of (new) live scan format
            events.AddEvent("ScanModeFormatChanged");

            // notify user of (new) Scan Mode frame data available to read
            events.AddEvent("ScanModeDataAvailable");

            // notify user of a finished Scan Mode frame
            events.AddEvent("ScanModeFrameFinished");

            // notify user of the need for a client update
            events.AddEvent("UpdateClient");
        }

        #region Event Functionality

        #region Public side
        public System.Collections.IEnumerable EventNames
        {
            get
            {
                return events.GetEventNames();
            }
        }

        public void SetSequenceProgress(int currentFrame, int maxFrames)
        {
            // Unlike SetProgress, this also works without a current task by leaving out Id and
            // Operation. It always sets the status text SequenceAcquisitionProgress, so for
            // example frame 3 of 10 is reported under that text.
            if (this.events.HasEvent("Progress"))
            {
                CameraTask ct = this.currentTask;
                CameraParameterCollection parameters = new CameraParameterCollection();
                if (ct != null)
                {
                    parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(ct.Id));
                    parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(ct.Operation));
                }
                TaskProgressPercent taskProgress = new TaskProgressPercent(currentFrame, maxFrames);
                taskProgress.StatusText = "SequenceAcquisitionProgress";
                parameters.AddParameter("Progress", TaskProgressHelper.ToXml(taskProgress));

                CameraEventData data = new CameraEventData(ct, taskProgress);
                this.events.IssueCameraEvent(this, "Progress", parameters, data);
            }
        }

        /// <summary>
        /// Adds an event listener to a known event. The listener is triggered as soon as the required event
        /// has been fired
        /// </summary>
        /// <param name="eventName">The name of the event the listener should be regstered for. For information
        /// about actual supported events refer to EventNames</param>
        /// <param name="listener">The object to be notified if an event has taken place</param>
        /// <exception cref="ArgumentException">No such event exists</exception>
        /// <exception cref="ArgumentException">The listener is already registered for this event</exception>
        public void AddEventListener(string eventName, ICameraEventListener listener)
        {
            // add the listener to all events
            if (string.IsNullOrEmpty(eventName))
            {
                // A null or empty name registers the listener for every event that exists now;
                // events added later are not included.
                List<string> eventNames = this.events.GetEventNames();

                for (int i = 0; i < eventNames.Count; i++)
                {
                    this.events.AddEventListener(eventNames[i], listener);
                }
            }
            else
            {
                this.events.AddEventListener(eventName, listener);
            }
        }

        /// <summary>
        /// Removes an Event Listener from a known event, which has benn registered before.
        /// </summary>
        /// <param name="eventName">The name of the event to remove the listener from</param>
        /// <param name="listener">The listener to be removed</param>
        public void RemoveEventListener(string eventName, ICameraEventListener listener)
        {
            // remove the listener from all events
            if (string.IsNullOrEmpty(eventName))
            {
                // A null or empty name removes the listener from every current event.
                List<string> eventNames = this.events.GetEventNames();

                for (int i = 0; i < eventNames.Count; i++)
                {
                    this.events.RemoveEventListener(eventNames[i], listener);
                }
            }
            else
            {
                this.events.RemoveEventListener(eventName, listener);
            }
        }
        #endregion

        #region Private side
        /// <summary>
        /// Raises the named event with task information and optional generic data.
        /// </summary>
        protected void RaiseGenericCameraEvent(string eventName, CameraParameterCollection eventParameters, object genericData = null)
        {
            if (this.events.HasEvent(eventName))
            {
                // Task id, operation and image stream id are added only while a task runs.
                // Otherwise the parameters are passed on as given, which may be null.
                if (this.currentTask != null)
                {
                    if (eventParameters == null)
                        eventParameters = new CameraParameterCollection();

                    eventParameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(this.currentTask.Id));
                    eventParameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(this.currentTask.Operation));

                    CameraTaskInputData data = this.currentTask.InputData as CameraTaskInputData;

                    if (data != null)
                        eventParameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));
                }

                CameraEventData cameraEventData = new CameraEventData(this.currentTask, null, genericData);
                this.events.IssueCameraEvent(this, eventName, eventParameters, cameraEventData);
            }
        }

        /// <summary>
        /// Set the supplied event via this. So an command class (eg set paremeters) can transfer an event
        /// to the caller.
        /// </summary>
        protected void RaiseCameraEvent(CameraTask task, string eventName, CameraParameterCollection eventParameters)
        {
            // A null task falls back to currentTask, so one of the two must be set.
            if (task == null)
                task = this.currentTask;

            if (this.events.HasEvent(eventName))
            {
                if (eventParameters == null)
                    eventParameters = new CameraParameterCollection();

                eventParameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                eventParameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                if (data != null)
                    eventParameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                CameraEventData cameraEventData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, eventName, eventParameters, cameraEventData);
            }
        }

        protected void RaiseCameraReadyEvent(CameraTask task, string message)
        {
            if (this.events.HasEvent("CameraReady"))
            {
                CameraParameterCollection parameters = new CameraParameterCollection();

                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                if (data != null)
                    parameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                // The message is optional; IndicateCameraReadyCondition passes InitialCameraReady
                // or CameraReady.
                if (message != null)
                    parameters.AddParameter("Message", message);

                CameraEventData progressData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, "CameraReady", parameters, progressData);
            }
        }

        /// <summary>
        /// Set progress info for background swaps and forwards it to the UserInteface.  
        /// Same for all cameras. 
        /// </summary>
        protected void SetProgress(CameraTask task, ITaskProgress progress)
        {
            if (this.events.HasEvent("Progress"))
            {
                CameraParameterCollection parameters = new CameraParameterCollection();

                // Progress event always contains task and operation identifier
                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                // The progress object travels twice: serialized as XML in the parameters and as an
                // object in the event data.
                parameters.AddParameter("Progress", TaskProgressHelper.ToXml(progress));

                CameraEventData data = new CameraEventData(task, progress);
                this.events.IssueCameraEvent(this, "Progress", parameters, data);
            }
        }

        protected void RaiseImageAcquiredEvent(CameraTask task)
        {
            if (this.events.HasEvent("ImageAvailable"))
            {
                CameraParameterCollection parameters = new CameraParameterCollection();

                // ImageAvailable event always contains task and operation identifier and image stream 
                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                // Without task input data there is no stream id to report, so the event is dropped
                // with a warning.
                if (data == null)
                {
                    log.WarnFormat("{0}.RaiseImageAcquiredEvent - task input data is <null>", this.UniqueName);
                    return;
                }

                parameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                CameraEventData imageData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, "ImageAvailable", parameters, imageData);
            }
        }

        protected void RaiseTaskErrorEvent(CameraTask task, System.Exception exception)
        {
            if (this.events.HasEvent("Error"))
            {
                // A null exception raises nothing; otherwise the exception's type name and message
                // are added to the parameters.
                if (exception == null)
                    return;

                CameraParameterCollection parameters = new CameraParameterCollection();

                // Error event always contains task and operation identifier
                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                if (data != null)
                    parameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                parameters.AddParameter("Type", exception.GetType().ToString());
                parameters.AddParameter("Message", exception.Message);

                CameraEventData errorData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, "Error", parameters, errorData);
            }
        }

        protected void RaiseTaskFinishedEvent(CameraTask task)
        {
            // Every finished task also asks clients to refresh through UpdateClient, which is
            // raised first.
            this.RaiseUpdateClientEvent();

            if (this.events.HasEvent("TaskFinished"))
            {
                CameraParameterCollection parameters = new CameraParameterCollection();

                // TaskFinished event always contains task and operation identifier
                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                if (data != null)
                    parameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                CameraEventData taskFinishedData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, "TaskFinished", parameters, taskFinishedData);
            }
        }

        protected void RaiseTaskStartedEvent(CameraTask task)
        {
            if (this.events.HasEvent("TaskStarted"))
            {
                CameraParameterCollection parameters = new CameraParameterCollection();

                // TaskStarted event always contains task and operation identifier
                parameters.AddParameter("Id", PropertyConverter.GetInvariantStringFromInt32(task.Id));
                parameters.AddParameter("Operation", PropertyConverter.GetInvariantStringFromInt32(task.Operation));

                CameraTaskInputData data = task.InputData as CameraTaskInputData;

                if (data != null)
                    parameters.AddParameter("ImageId", PropertyConverter.GetInvariantStringFromInt32(data.CameraImageStreamId));

                CameraEventData taskStartedData = new CameraEventData(task);
                this.events.IssueCameraEvent(this, "TaskStarted", parameters, taskStartedData);
            }
        }

        protected virtual void RaiseParametersChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Reset notifications raise ParametersChanged; single additions and removals are
            // ignored.
            if (args.Action != NotifyCollectionChangedAction.Reset)
                return;

            if (this.events.HasEvent("ParametersChanged"))
            {
                CameraEventData data = new CameraEventData(null, null, args);
                this.events.IssueCameraEvent(this, "ParametersChanged", null, data);
            }
        }

        protected virtual void RaiseUpdateClientEvent()
        {
            if (this.events.HasEvent("UpdateClient"))
            {
                this.events.IssueCameraEvent(this, "UpdateClient", null, null);
            }
        }

        protected virtual void RaiseParameterChangedEvent(object sender, ValueChangedEventArgs args)
        {
            CameraParameterCollection collection = sender as CameraParameterCollection;

            if (collection != null)
            {
                // Parameters whose base key carries the InternalReadOnly mode flag are not
                // reported; includeReadOnly is true for all other parameters.
                bool includeReadOnly = ((collection.Mode(CameraParameterCollection.GetBaseKey(args.Name)) & ParameterMode.InternalReadOnly) == 0);

                if (includeReadOnly && this.events.HasEvent("ParameterChanged"))
                {
                    CameraParameterCollection newParameterCollection = new CameraParameterCollection();
                    // The event carries only the changed key and its value in a new collection.
                    newParameterCollection.AddParameter(args.Name, args.Value);

                    this.events.IssueCameraEvent(this, "ParameterChanged", newParameterCollection, null);

                    // Debug logging starts only after initialization has finished, so
                    // initialization does not flood the log with initial values.
                    if (this.initializationFinished && Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        log.DebugFormat("{0}.RaiseParameterChangedEvent - {1} = {2}", this.UniqueName, args.Name, args.Value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Wrapping structure around data of CameraEvents, thus allowing passing many different arguments
        /// to event callback functions
        /// </summary>
        public struct ProgressEventData
        {
            /// <summary>
            /// Holds task and progress privately; no member in this class reads them.
            /// </summary>
            private CameraTask task;
            private ITaskProgress progress;

            public ProgressEventData(CameraTask task, ITaskProgress progress)
            {
                this.task = task;
                this.progress = progress;
            }
        }
        #endregion

        #endregion
    }
}
