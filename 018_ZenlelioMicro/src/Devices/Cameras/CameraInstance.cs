/*
 * Keeps one live-view controller per camera component and drives live streaming for a main camera
 * and an optional second camera through device-manager service requests. StartLive builds a shared
 * live image document with one channel per camera, sends the start commands with those channel
 * names, and records the request id so that a rejection can undo the running state. Responses
 * arrive on the device manager's event and are matched by sender id. A live-input response resizes
 * the matching channel and starts a wait-handle watcher, whose signals then count frames and
 * refresh the view at a throttled rate. Display colours, gamma and bit ranges are written on the
 * document's dispatcher whenever the format changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// A BindableObject wrapper for a Camera device instance.
    /// </summary>
    public class CameraInstance : BindableObject
    {
        #region Members
        /// <summary>
        /// Shared by all instances of this type.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CameraInstance));

        /// <summary>
        /// Copied from the representative in the constructor and used as the target of the main
        /// camera's start and stop commands.
        /// </summary>
        private ComponentId componentId;
        /// <summary>
        /// Guards isLiveRunning and the whole start, stop and slave-swap sequence, and is also
        /// taken by the frame handler.
        /// </summary>
        private object instanceLock = new object();
        /// <summary>
        /// Main camera. Channel 0 of the live document and the first entry when display settings
        /// are committed.
        /// </summary>
        private Camera cameraRepresentative;
        /// <summary>
        /// Optional second camera. When it is set, the live document gets a second channel at index
        /// 1.
        /// </summary>
        private Camera slaveCameraRepresentative;
        /// <summary>
        /// Started by StartLive, stopped by StopLive and advanced once per watcher signal.
        /// </summary>
        private FramesPerSecondCalculator framesPerSecondCalculator = new FramesPerSecondCalculator();
        private LiveImageDocument liveImageDocument;
        /// <summary>
        /// Access mutexes for channel 0 and channel 1. They are replaced each time SetupLiveData
        /// rebuilds the channels.
        /// </summary>
        private Mutex sharedLiveImageMutex;
        private Mutex slaveSharedLiveImageMutex;
        /// <summary>
        /// Watches channel 0's event handle. It only exists between a live-input response and
        /// StopLive, so frames that arrive before the first format response are not counted.
        /// </summary>
        private WaitHandleWatcher sharedLiveImageWatcher;
        /// <summary>
        /// Both times start at construction and throttle thumbnail and view refreshes in
        /// Watcher_Signaled.
        /// </summary>
        private DateTime lastThumbnailUpdateTime = DateTime.UtcNow;
        private DateTime lastImageDocumentUpdateTime = DateTime.UtcNow;
        /// <summary>
        /// Set to "&lt;componentId&gt;.Instance". It is sent with every request, and responses
        /// whose sender id differs are ignored.
        /// </summary>
        private string senderId;
        /// <summary>
        /// Empty means that no start or stop request is waiting for a state response.
        /// </summary>
        private string startLiveRequestId = string.Empty;
        private string stopLiveRequestId = string.Empty;
        private bool isLiveRunning;
        /// <summary>
        /// Created on first use and then reused for every later live session with the same channel
        /// count.
        /// </summary>
        private DisplaySetting singleCameraDisplaySetting;
        private DisplaySetting multiCameraDisplaySetting;

        /// <summary>
        /// Registry with one instance per component id, guarded by locking the dictionary itself.
        /// </summary>
        private static Dictionary<ComponentId, CameraInstance> instances = new Dictionary<ComponentId, CameraInstance>();
        /// <summary>
        /// Counter appended to live image names so that each session gets a new name within the
        /// process.
        /// </summary>
        private static int liveAcquisitionId = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInstance"/> class.
        /// </summary>
        /// <param name="representative">The representative np representing the camera hardware.</param>
        public CameraInstance(Camera representative)
        {
            componentId = representative.ComponentId;
            cameraRepresentative = representative;
            // For example, a component id that prints as "Cam1" gives the sender id
            // "Cam1.Instance".
            senderId = this.componentId.ToString() + ".Instance";

            // Both handlers listen to the same event, and each one returns early unless the
            // response Id is the kind it handles.
            DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ImageAcquisitionUpdated;
            DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager__ServiceRequestStateAvailable;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the frames per second calculator object used to calculate camera's frames per second while aquiring live images
        /// </summary>
        public FramesPerSecondCalculator FramesPerSecondCalculator
        {
            get { return framesPerSecondCalculator; }
        }

        /// <summary>
        /// Gets the representative camera device.
        /// </summary>
        public Camera Representative
        {
            get
            {
                return cameraRepresentative;
            }
        }

        /// <summary>
        /// Gets or sets the slave camera device.
        /// </summary>
        public Camera SlaveRepresentative
        {
            get
            {
                return slaveCameraRepresentative;
            }

            set
            {
                // Assigning the same camera again does nothing and raises no notification.
                if (value != slaveCameraRepresentative)
                {
                    // Monitor locks are reentrant, so StopLive and StartLive can take instanceLock
                    // again inside this block.
                    lock (instanceLock)
                    {
                        // A running session is restarted so that SetupLiveData rebuilds the
                        // document with the new channel count and the new camera receives its own
                        // start command.
                        if (this.isLiveRunning)
                        {
                            StopLive();
                            slaveCameraRepresentative = value;
                            StartLive();
                        }
                        else
                        {
                            slaveCameraRepresentative = value;
                        }
                    }

                    OnPropertyChanged("SlaveRepresentative");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether changes in exposure time or gain configuration properties of one camera
        /// shall affect the synchronized camera or not. 
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                // Delegates to the main camera. Without one it reads false, and setting it is
                // ignored.
                if (cameraRepresentative != null)
                {
                    return cameraRepresentative.IsSynchronized;
                }

                return false;
            }

            set
            {
                if ((value != this.IsSynchronized) && (cameraRepresentative != null))
                {
                    cameraRepresentative.IsSynchronized = value;
                    OnPropertyChanged("IsSynchronized");
                }
            }
        }

        /// <summary>
        /// Gets the document holding the live image.
        /// </summary>
        public LiveImageDocument LiveImageDocument
        {
            get
            {
                // Created lazily on first access, with no lock. StartLive and the format handlers
                // all reach the document through this getter.
                if (liveImageDocument == null)
                {
                    liveImageDocument = new LiveImageDocument(this);
                }

                return liveImageDocument;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instance is in live image acquisition mode or not.
        /// </summary>
        public bool IsLiveRunning
        {
            get
            {
                bool result = false;
                lock (instanceLock)
                {
                    result = isLiveRunning;
                }

                return result;
            }
        }
        #endregion

        #region Methods

        #region Instance management

        /// <summary>
        /// Gets the camera instance for the specified camera device.
        /// </summary>
        /// <param name="camera">The camera device.</param>
        /// <returns>Camera instance for the specified camera device.</returns>
        public static CameraInstance GetCameraInstance(Camera camera)
        {
            // The check and the add run under the same lock, so concurrent callers for one camera
            // get the same instance.
            lock (instances)
            {
                if (!instances.ContainsKey(camera.ComponentId))
                {
                    instances.Add(camera.ComponentId, new CameraInstance(camera));
                }

                return instances[camera.ComponentId];
            }
        }

        /// <summary>
        /// Gets the camera instance for the specified camera component id.
        /// </summary>
        /// <param name="componentId">The camera component id.</param>
        /// <returns>Camera instance for the specified camera component id.</returns>
        public static CameraInstance GetCameraInstance(ComponentId componentId)
        {
            // The device lookup runs before the registry check, so this overload throws when the
            // id matches no camera device, even if an instance is already registered.
            lock (instances)
            {
                Camera camera = null;
                foreach (LightPathDevice device in DeviceManager.Instance.FindDevices(componentId))
                {
                    // The first device that is a Camera wins, and other device types with the same
                    // id are skipped.
                    camera = device as Camera;
                    if (camera != null)
                    {
                        break;
                    }
                }

                if (camera == null)
                {
                    string message = string.Format("Cannot create camera instance with component ID {0}: the component ID is not registered with the device manager", componentId);
                    throw new ArgumentException(message);
                }

                if (!instances.ContainsKey(componentId))
                {
                    instances.Add(componentId, new CameraInstance(camera));
                }

                return instances[componentId];
            }
        }
        #endregion

        #region Live image acquisition mode

        /// <summary>
        /// Starts the live image acquisition mode.
        /// </summary>
        public void StartLive()
        {
            lock (instanceLock)
            {
                // A second call while running sends no commands, but the notification below is
                // still raised.
                if (isLiveRunning == false)
                {
                    // Stops the second camera's own live mode first, so that it streams only into
                    // this instance's second channel.
                    if (slaveCameraRepresentative != null)
                    {
                        // sometimes this instance of slave camera was running live. that caused the second camera to display empty live image earlier
                        slaveCameraRepresentative.StopLive();
                    }

                    this.framesPerSecondCalculator.Start();

                    // Channels must exist before the commands are built, because the commands
                    // carry the channel names. A 0 by 0 live rectangle still gives 1 by 1
                    // channels.
                    SetupLiveData(GetUniqueName(), this.Representative.LiveImagePixelType, (int)this.Representative.LiveImageRectangle.Width, (int)this.Representative.LiveImageRectangle.Height);

                    if (slaveCameraRepresentative != null)
                    {
                        // The second camera gets channel 1's name and is started before the main
                        // camera. If the document has fewer than two channels, no name is sent.
                        ParameterCollection slaveParameters = new ParameterCollection();
                        if ((liveImageDocument != null) && (liveImageDocument.SubBlocks.Count >= 2))
                        {
                            slaveParameters.Add(new Parameter("ImageChannelName", liveImageDocument.SubBlocks[1].CrossProcessChannelName));
                        }

                        HardwareCommand slavePacketPayload = new HardwareCommand("StartLive", slaveCameraRepresentative.ComponentId, slaveParameters);
                        ServiceRequest slaveServiceRequest = new ServiceRequest(senderId, "ExecuteCommand", slavePacketPayload);
                        DeviceManager.Instance.SendServiceRequest(slaveServiceRequest);
                    }

                    ParameterCollection parameters = new ParameterCollection();
                    if ((liveImageDocument != null) && (liveImageDocument.SubBlocks.Count >= 1))
                    {
                        parameters.Add(new Parameter("ImageChannelName", liveImageDocument.SubBlocks[0].CrossProcessChannelName));
                    }

                    HardwareCommand packetPayload = new HardwareCommand("StartLive", componentId, parameters);
                    ServiceRequest serviceRequest = new ServiceRequest(senderId, "ExecuteCommand", packetPayload);
                    
                    DeviceManager.Instance.SendServiceRequest(serviceRequest);

                    // Only the main camera's request id is kept, so only a rejection of that
                    // request resets the running state.
                    startLiveRequestId = serviceRequest.RequestId;

                    // Removing the handler before adding it keeps exactly one subscription, even
                    // when start is called again after a rejection that left the handler attached.
                    cameraRepresentative.PropertyChanged -= new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);
                    cameraRepresentative.PropertyChanged += new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);

                    if (slaveCameraRepresentative != null)
                    {
                        slaveCameraRepresentative.PropertyChanged -= new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);
                        slaveCameraRepresentative.PropertyChanged += new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);
                    }

                    // Set as soon as the requests are sent. A later Rejected state for the start
                    // request clears it again.
                    isLiveRunning = true;
                }

                OnPropertyChanged("IsLiveRunning");
            }
        }

        /// <summary>
        /// Stops the live image acquisition mode.
        /// </summary>
        public void StopLive()
        {
            lock (instanceLock)
            {
                // Does nothing when not running, and in that case no notification is raised.
                if (isLiveRunning == true)
                {
                    this.framesPerSecondCalculator.Stop();
                    cameraRepresentative.PropertyChanged -= new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);

                    if (this.slaveCameraRepresentative != null)
                    {
                        // Mirrors StartLive: the second camera is unsubscribed and stopped before
                        // the main camera.
                        this.slaveCameraRepresentative.PropertyChanged -= new PropertyChangedEventHandler(this.CameraRepresentative_PropertyChanged);

                        HardwareCommand slavePacketPayload = new HardwareCommand("StopLive", this.slaveCameraRepresentative.ComponentId);
                        ServiceRequest slaveServiceRequest = new ServiceRequest(senderId, "ExecuteCommand", slavePacketPayload);
                        DeviceManager.Instance.SendServiceRequest(slaveServiceRequest);
                    }

                    HardwareCommand packetPayload = new HardwareCommand("StopLive", componentId);
                    ServiceRequest serviceRequest = new ServiceRequest(senderId, "ExecuteCommand", packetPayload);
                    
                    DeviceManager.Instance.SendServiceRequest(serviceRequest);

                    // Recorded only so that the matching state response can clear it. The stop
                    // result itself is not acted on.
                    this.stopLiveRequestId = serviceRequest.RequestId;

                    // Stops frame counting and refreshes. The live document and its channels are
                    // kept until the next SetupLiveData.
                    StopWatcher();

                    isLiveRunning = false;
                    OnPropertyChanged("IsLiveRunning");
                }
            }
        }

        private static string GetUniqueName()
        {
            // Concatenates the process id and the incremented counter with no separator. For
            // example, process 1234 and the first session give "LIVE12341", and the channels
            // become "LIVE12341_0" and "LIVE12341_1".
            return "LIVE" + Process.GetCurrentProcess().Id.ToString() + (++liveAcquisitionId).ToString();
        }
        #endregion

        #region Live image handling

        private void DeviceManager__ServiceRequestStateAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "ServiceRequestState")
            {
                return;
            }

            if (!e.Response.SenderId.Equals(this.senderId))
            {
                return;
            }

            // The first state response for the start request is examined and then the id is
            // cleared. Later states for the same request are therefore ignored.
            if ((this.startLiveRequestId != string.Empty) && (e.Response.RequestId == this.startLiveRequestId))
            {
                ServiceRequestState state = e.Response.GetPayload<ServiceRequestState>();
                // On rejection, both cameras are marked not live and their own live documents are
                // paused. Event subscriptions, the frames-per-second calculator and the channels
                // stay as StartLive left them.
                if ((state != null) && (state.State == ServiceRequestStateType.Rejected))
                {
                    lock (instanceLock)
                    {
                        if (slaveCameraRepresentative != null)
                        {
                            slaveCameraRepresentative.IsLiveRunning = false;
                            slaveCameraRepresentative.LiveImageDocument.SetPause(true);
                        }

                        cameraRepresentative.IsLiveRunning = false;
                        cameraRepresentative.LiveImageDocument.SetPause(true);

                        isLiveRunning = false;
                        OnPropertyChanged("IsLiveRunning");
                    }
                }

                startLiveRequestId = string.Empty;
            }
            else if ((this.stopLiveRequestId != string.Empty) && (e.Response.RequestId == this.stopLiveRequestId))
            {
                stopLiveRequestId = string.Empty;
            }
        }

        /// <summary>
        /// Runs on the device manager's thread. The actual work is queued to the WPF application
        /// dispatcher asynchronously.
        /// </summary>
        private void DeviceManager_ImageAcquisitionUpdated(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "ImageAcquisition")
            {
                return;
            }

            if (!e.Response.SenderId.Equals(this.senderId))
            {
                return;
            }

            ImageAcquisitionData imageAcquisitionResponse = e.Response.GetPayload<ImageAcquisitionData>();
            // The payload is captured by the closure, so each queued call works on its own
            // response.
            ThreadStart executor = () =>
                {
                    switch (imageAcquisitionResponse.Mode)
                    {
                        // A live-input response reports the real image format for one channel,
                        // identified by its image name.
                        case ImageAcquisitionData.AcquisitionMode.LiveInput:
                            ChangeLiveImageFormat(imageAcquisitionResponse.ImageName, imageAcquisitionResponse.PixelType, imageAcquisitionResponse.SizeX, imageAcquisitionResponse.SizeY);
                            break;
                        case ImageAcquisitionData.AcquisitionMode.LiveFrame:
                            break;
                        case ImageAcquisitionData.AcquisitionMode.None:
                            // Thrown inside the dispatcher call, not on the device manager's
                            // thread.
                            throw new InvalidProgramException("AcquisitionMode must be defined.");
                        case ImageAcquisitionData.AcquisitionMode.ExternalInput:
                            break;
                    }
                };

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, executor);
        }

        private void SetupLiveData(string imageName, PixelType pixelType, int sizeX, int sizeY)
        {
            // One channel for the main camera alone and two when a second camera is assigned.
            // Channel i belongs to camera i in CommitLiveImageFormatChanges.
            int numberOfChannels = (slaveCameraRepresentative == null) ? 1 : 2;
            // Existing channels are dropped, so the document never mixes channels from an earlier
            // session.
            LiveImageDocument.SubBlocks.Clear();
            LiveImageDocument.Bounds.SizeC = numberOfChannels;

            if (numberOfChannels > 1)
            {
                this.EnsureMultiCameraDisplaySetting();

                LiveImageDocument.Metadata.DisplaySetting = multiCameraDisplaySetting;
            }
            else
            {
                this.EnsureSingleCameraDisplaySetting();

                LiveImageDocument.Metadata.DisplaySetting = singleCameraDisplaySetting;
            }

            // Raised by hand because the display setting object is swapped rather than edited.
            LiveImageDocument.RaisePropertyChanged("DisplaySetting");

            for (int i = 0; i < numberOfChannels; i++)
            {
                ImageSubBlock channel = new ImageSubBlock(imageName + "_" + i.ToString());
                // Sizes are clamped to at least 1, so a camera that has not reported a size still
                // gets a valid 1 by 1 channel, which the live-input response later resizes.
                channel.Initialize(pixelType, Math.Max(sizeX, 1), Math.Max(sizeY, 1));
                channel.Fill(0);
                LiveImageDocument.SubBlocks.Add(channel);

                // Places each channel at its own index on the channel axis, 0 for the main camera
                // and 1 for the second camera.
                channel.Bounds.StartC = i;
                channel.Bounds.SizeC = 1;

                if (i == 0)
                {
                    // Channel 0's mutex goes to the main field and any other channel's mutex goes
                    // to the slave field.
                    if (sharedLiveImageMutex != null)
                    {
                        sharedLiveImageMutex.Close();
                    }

                    sharedLiveImageMutex = channel.CreateAccessMutex();
                }
                else
                {
                    if (slaveSharedLiveImageMutex != null)
                    {
                        slaveSharedLiveImageMutex.Close();
                    }

                    slaveSharedLiveImageMutex = channel.CreateAccessMutex();
                }
            }

            // Runs after the channels exist, so gamma and bit ranges are applied to the new
            // layout.
            CommitLiveImageFormatChanges();
        }

        private void EnsureSingleCameraDisplaySetting()
        {
            if (singleCameraDisplaySetting == null)
            {
                singleCameraDisplaySetting = new DisplaySetting();
                ChannelSettingCollection channelSettings = singleCameraDisplaySetting.Channels;

                // A single channel is shown white with a predefined colour mode.
                channelSettings.SetSize(1);
                channelSettings[0].Color = Colors.White;
                channelSettings[0].ColorMode = ChannelColorModes.Predefined;
            }
        }

        private void EnsureMultiCameraDisplaySetting()
        {
            if (multiCameraDisplaySetting == null)
            {
                multiCameraDisplaySetting = new DisplaySetting();
                ChannelSettingCollection channelSettings = multiCameraDisplaySetting.Channels;

                // Two channels are shown blue for the main camera and yellow for the second
                // camera, both in custom colour mode.
                channelSettings.SetSize(2);
                channelSettings[0].Color = Colors.Blue;
                channelSettings[0].ColorMode = ChannelColorModes.Custom;
                channelSettings[1].Color = Colors.Yellow;
                channelSettings[1].ColorMode = ChannelColorModes.Custom;
            }
        }

        private void StartWatcher()
        {
            // Any existing watcher is detached first, so repeated format changes never leave two
            // watchers raising signals.
            StopWatcher();

            // starts the WaitHandle observation
            if ((liveImageDocument != null) && (liveImageDocument.SubBlocks.Count >= 1))
            {
                // Only channel 0's event handle is watched, so frame counting and refreshes follow
                // the main camera.
                this.sharedLiveImageWatcher = new WaitHandleWatcher(liveImageDocument.SubBlocks[0].EventHandle);
                this.sharedLiveImageWatcher.Signaled += this.Watcher_Signaled;
                this.sharedLiveImageWatcher.EnableRaisingEvents = true;
            }
            else
            {
                this.sharedLiveImageWatcher = null;
            }
        }

        private void StopWatcher()
        {
            if (sharedLiveImageWatcher != null)
            {
                this.sharedLiveImageWatcher.EnableRaisingEvents = false;
                this.sharedLiveImageWatcher.Signaled -= this.Watcher_Signaled;
                this.sharedLiveImageWatcher = null;
            }
        }

        /// <summary>
        /// Runs once for each signal on channel 0's handle.
        /// </summary>
        private void Watcher_Signaled(object sender, EventArgs e)
        {
            DateTime currentTime;
            lock (instanceLock)
            {
                // Frames
                FramesPerSecondCalculator.NextFrameArrived();

                // Visual data
                currentTime = DateTime.UtcNow;
                var diff = currentTime.Subtract(lastImageDocumentUpdateTime);
                // Limits view refreshes to about 25 per second. For example, with frames 10 ms
                // apart, roughly every fifth frame passes the strict 0.04 s test, and frames in
                // between are counted but not redrawn.
                if (diff.TotalSeconds > 0.04)
                {
                    LiveImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.VisualDataChanged));
                    lastImageDocumentUpdateTime = currentTime;
                }

                // Thumbnails are refreshed at most about once per second, on the first frame after
                // a full second has passed.
                if ((currentTime.Subtract(this.lastThumbnailUpdateTime)).TotalSeconds > 1)
                {
                    LiveImageDocument.InvalidateThumbnail();
                    this.lastThumbnailUpdateTime = currentTime;
                }
            }
        }

        /// <summary>
        /// Called on the application dispatcher after a live-input response.
        /// </summary>
        private void ChangeLiveImageFormat(string imageName, PixelType pixelType, int sizeX, int sizeY)
        {
            if (LiveImageDocument != null)
            {
                foreach (ImageSubBlock subBlock in LiveImageDocument.SubBlocks)
                {
                    // Only the channel whose name matches the response is resized. The other
                    // channel keeps its current size.
                    if (subBlock.CrossProcessChannelName == imageName)
                    {
                        // The channel index is saved before Reinitialize and restored afterwards,
                        // so the channel stays at index 0 or 1.
                        int startC = subBlock.Bounds.StartC;
                        subBlock.Reinitialize(pixelType, new SubsetBounds(sizeX, sizeY), new SubsetBounds(sizeX, sizeY));
                        subBlock.Bounds.StartC = startC;
                        subBlock.Bounds.SizeC = 1;
                        subBlock.Fill(0);
                    }
                }

                // Re-applies bit ranges for the new pixel type, then restarts the watcher on
                // channel 0's current handle while live mode is running.
                CommitLiveImageFormatChanges();
                if (this.IsLiveRunning)
                {
                    StartWatcher();
                }
            }
        }

        private void CameraRepresentative_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.IsLiveRunning)
            {
                // Only changes in ValidBits while running trigger a commit, because the bit ranges
                // depend on it.
                if (e.PropertyName == "ValidBits")
                {
                    this.CommitLiveImageFormatChanges();
                }
            }
        }

        private void CommitLiveImageFormatChanges()
        {
            // Runs synchronously on the dispatcher that created the document, so the caller blocks
            // until the settings are written.
            LiveImageDocument.CreatingDispatcher.Invoke(
                new ThreadStart(
                    delegate
                        {
                            // Index i pairs each camera with display channel i. A null second
                            // camera is skipped, as is a camera with no matching channel setting.
                            Camera[] cameras = { cameraRepresentative, slaveCameraRepresentative };
                            for (int i = 0; i < cameras.Length; ++i)
                            {
                                Camera camera = cameras[i];
                                if ((camera != null) && (i < LiveImageDocument.Metadata.DisplaySetting.Channels.Count))
                                {
                                    ChannelSetting setting = LiveImageDocument.Metadata.DisplaySetting.Channels[i];
                                    if (setting != null)
                                    {
                                        // A gamma of 0.45 is used only when the camera offers a
                                        // colour mode and ColorMode is 1, otherwise 1. The
                                        // detector default is cleared to NaN.
                                        setting.Gamma = camera.IsColorModeAvailable && (camera.ColorMode == 1) ? 0.45 : 1;
                                        setting.DetectorGammaDefault = double.NaN;
                                        // This model string forces a gamma of 1 and a detector
                                        // default of 1, overriding the values just set.
                                        if (camera.Configuration.Model.Contains("CydaViaERc5s"))
                                        {
                                            setting.Gamma = 1.0;
                                            setting.DetectorGammaDefault = 1;
                                        }

                                        PixelType pixelType = camera.LiveImagePixelType;
                                        // The live bit depth wins unless it is 0. For example,
                                        // with LiveValidBits 0 and ValidBits 12, the channel range
                                        // is set for 12 bits.
                                        int bitCount = ((camera.LiveValidBits == 0) ? (camera.ValidBits) : (camera.LiveValidBits));
                                        setting.AdjustLowAndHigh(bitCount, pixelType);
                                        // Channels without an id get one based on their index
                                        // before the id is used as the metadata key below.
                                        if (string.IsNullOrEmpty(setting.Id))
                                        {
                                            setting.AssignIdForIndex(i);
                                        }

                                        InformationImageMetadata imageInformation = LiveImageDocument.Metadata.Information.Image;
                                        imageInformation.Dimensions.Channels.OpenAndInitialize(setting.Id, bitCount, pixelType);

                                        // The main camera alone sets the image-level pixel type
                                        // and bit count.
                                        if (i == 0)
                                        {
                                            imageInformation.PixelType = pixelType;
                                            imageInformation.ComponentBitCount = bitCount;
                                        }
                                    }
                                }
                            }

                            // Bounds and data-changed notifications are raised once, after all
                            // channels are updated.
                            LiveImageDocument.RecalculateBounds();
                            LiveImageDocument.RaiseDataChanged();
                        }));
        }
        #endregion

        #endregion
    }
}
