/*
 * Keeps a singleton pool of imaging devices in step with the microscope's state and answers static
 * questions about which camera a track's channels may use. The constructor subscribes to
 * microscope initialization: Initialize starts watching the acquisition manager's imaging device
 * list, rebuilds the pool and sets the dual-camera flag. Uninitialize stops watching, disconnects
 * and clears the pool, and resets the flag. Every change to the watched list reaches
 * OnObservedObjectCollectionChanged, which rebuilds the whole pool and forwards the change through
 * ImagingDevicesPoolChanged. The static helpers walk the light path: upward from a camera to find
 * a dual-camera device, and downward from an adapter to count live cameras.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices.Yokogawa;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public sealed class MultiImagingDeviceHelper : INotifyPropertyChanged, ICollectionChangedHandler
    {
        #region Fields

        /// <summary>
        /// Lazy&lt;T&gt; with the default mode creates the instance once, in a thread-safe way, on
        /// the first read of Instance.
        /// </summary>
        private static readonly System.Lazy<MultiImagingDeviceHelper> lazyInstance = new System.Lazy<MultiImagingDeviceHelper>(() => { return new MultiImagingDeviceHelper(); });

        private WeakCollectionChangedEventListener immediateImagingDevicesListener;
        /// <summary>
        /// Rebuilt from scratch on every change to the manager's list. Cameras in it are new Camera
        /// objects, not the manager's own instances.
        /// </summary>
        private ObservableCollection<ImagingDevice> imagingDevicesPool = new ObservableCollection<ImagingDevice>();
        /// <summary>
        /// Written only by SetIsDualCameraAvailable and Uninitialize. Each write is followed by a
        /// PropertyChanged notification.
        /// </summary>
        private bool isDualCameraAvailable = false;

        #endregion

        #region Constructors

        private MultiImagingDeviceHelper()
        {
            immediateImagingDevicesListener = new WeakCollectionChangedEventListener(this);

            // Subscribing before the check below means a later initialization is still caught. If
            // the microscope is already up, Initialize runs now as well.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;

            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                Initialize();
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler ImagingDevicesPoolChanged;

        #endregion

        #region Properties

        public static MultiImagingDeviceHelper Instance
        {
            get
            {
                return MultiImagingDeviceHelper.lazyInstance.Value;
            }
        }

        public ObservableCollection<ImagingDevice> ImagingDevicesPool
        {
            get
            {
                return this.imagingDevicesPool;
            }
        }

        public bool IsDualCameraAvailable
        {
            get
            {
                return this.isDualCameraAvailable;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prefers the other camera behind a dual device the track already uses. For example,
        /// cameras A and B sit behind one adapter and channel 1 uses A: the adapter's id is found,
        /// B matches it and is unused, so B is returned. If no such camera is free, CameraOnly is
        /// returned, then the first entry of CamerasOnly, without checking these against the track.
        /// Null means no microscope or no camera.
        /// </summary>
        public static ComponentId GetUnusedCameras(TrackSetup existingTrack)
        {
            if (Microscope.Instance == null)
            {
                return null;
            }

            string componentLocation = string.Empty;
            if (IsAnyDualCameraUsed(existingTrack, ref componentLocation))
            {
                string foundCameraLocation = string.Empty;
                foreach (ImagingDevice device in AcquisitionDeviceManager.Instance.ImagingDevices)
                {
                    // Each call rewrites foundCameraLocation, so it always holds this device's
                    // dual-device id, or an empty string if it has none.
                    if (IsCameraAtAnyDualDevice(device, ref foundCameraLocation) && componentLocation == foundCameraLocation
                        && !string.IsNullOrEmpty(componentLocation) && !IsImagingDeviceUsedInTrack(device, existingTrack))
                    {
                        return device.ComponentId;
                    }
                }
            }

            if (AcquisitionDeviceManager.Instance.CameraOnly != null)
            {
                return AcquisitionDeviceManager.Instance.CameraOnly.ComponentId;
            }

            Camera firstUnusedCamera = AcquisitionDeviceManager.Instance.CamerasOnly.FirstOrDefault();
            if (firstUnusedCamera != null)
            {
                return firstUnusedCamera.ComponentId;
            }

            return null;
        }

        /// <summary>
        /// Returns true at the first channel whose selected device is a camera behind a dual
        /// device, with dualDeviceId set to that device's id. Channels with no data grabber setup
        /// or no selected device are skipped.
        /// </summary>
        public static bool IsAnyDualCameraUsed(TrackSetup existingTrack, ref string dualDeviceId)
        {
            if (existingTrack == null || existingTrack.Channels.Count == 0 || Microscope.Instance == null)
            {
                return false;
            }
            bool found = false;
            foreach (ChannelSetup channel in existingTrack.Channels)
            {
                ComponentId cameraId = null;

                DataGrabberSetup setup = channel.DataGrabberSetup;
                if (setup != null)
                {
                    cameraId = setup.SelectedImagingDevice;
                }

                if (!ComponentId.IsNullOrEmpty(cameraId))
                {
                    ImagingDevice camera = Microscope.Instance.GetDeviceByLocation(cameraId.Primary) as ImagingDevice;
                    if (camera != null)
                    {
                        // found is replaced for each camera checked, and the loop breaks as soon
                        // as it turns true.
                        found = IsCameraAtAnyDualDevice(camera, ref dualDeviceId);
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        ///<summary>
        /// Get a flag inidicates if the camera is at the any dual device.
        ///</summary>
        ///<returns><c>Boolean</c> value that indicates if the camera is at the dual device.</returns>
        public static bool IsCameraAtAnyDualDevice(LightPathDevice device, ref string dualDeviceId)
        {
            // Ends the upward walk: there is no device left, or the walk reached a reflector
            // changer or the specimen. In both cases the id is cleared.
            if (device == null || device is ReflectorChanger || device is Specimen || Microscope.Instance == null)
            {
                dualDeviceId = string.Empty;
                return false;
            }

            // && binds tighter than ||, so the CSU port changer counts only when a CSUControl
            // device exists and its configuration is dual-camera. The cast runs only after
            // HasDevice succeeds.
            if (device.ObservationPath.Predecessor is DoubleCameraAdapter
                || device.ObservationPath.Predecessor is DoubleCameraAdapterChanger
                || device.ObservationPath.Predecessor is TwoTVCamerasChanger
                || device.ObservationPath.Predecessor is IntermediateTubeContrastChanger
                || device.ObservationPath.Predecessor is YokogawaCSUPortChanger &&
                   Microscope.Instance.HasDevice("CSUControl") &&
                   ((YokogawaCSU)Microscope.Instance.GetDeviceByLocation("CSUControl")).Configuration.IsDualCamera)
            {
                dualDeviceId = device.ObservationPath.Predecessor.ComponentId.Id;
                return true;
            }

            // Moves one step up the observation path and repeats the test on the predecessor.
            return IsCameraAtAnyDualDevice(device.ObservationPath.Predecessor, ref dualDeviceId);
        }

        /// <summary>
        /// Gets the immediate imaging device parameters.
        /// </summary>
        /// <param name="imagingDeviceId">The imaging device id.</param>
        /// <returns>A ParameterCollection.</returns>
        public static ParameterCollection GetImmediateImagingDeviceParameters(ComponentId imagingDeviceId)
        {
            if (ComponentId.IsNullOrEmpty(imagingDeviceId))
            {
                return null;
            }

            // Parameters stored for the component in the "Immediate" hardware context take
            // priority over the device's live values.
            HardwareContext hardwareContext = HardwareAllocator.Instance.GetContextById("Immediate");
            if (hardwareContext != null)
            {
                ParameterCollection immediateHardwareContextParameters = hardwareContext.GetStoredParametersForComponent(imagingDeviceId);
                if (immediateHardwareContextParameters != null)
                {
                    return immediateHardwareContextParameters;
                }
            }

            if (Microscope.Instance != null && Microscope.Instance.HasDevice(imagingDeviceId.Primary))
            {
                // Fallback: the first group of the device's actual parameters.
                return Microscope.Instance.GetDeviceByLocation(imagingDeviceId.Primary).ActualParameterGroup[0];
            }
            else
            {
                return null;
            }
        }

        ///<summary>
        /// Check for the double camera device if it exists.
        /// Set the Adapter value in the distinct drop down if it exists.
        ///</summary>
        ///<returns><c>Boolean</c> value that indicates if the double camera device exists for the selected channel.</returns>
        private static bool CheckDoubleCameraAdapter(string componentLocation)
        {
            // True only when the location names a live light-path device with at least two live
            // cameras downstream. For example, an adapter with one live camera and one dead camera
            // gives count 1, so the result is false.
            bool found = false;
            if (string.IsNullOrEmpty(componentLocation) || Microscope.Instance == null || !Microscope.Instance.HasDevice(componentLocation))
            {
                return found;
            }

            LightPathDevice device = Microscope.Instance.GetDeviceByLocation(componentLocation) as LightPathDevice;
            if (device == null)
            {
                return false;
            }

            found = device.IsAlive;
            if (found)
            {
                int count = 0;
                CountSuccessorCameras(device, ref count);

                // Double camera adapter has two successor cameras that can be in use.
                if (count < 2)
                {
                    found = false;
                }
            }

            return found;
        }

        // Count all the efficiency live successor cameras.
        private static void CountSuccessorCameras(LightPathDevice device, ref int count)
        {
            if (device == null)
            {
                return;
            }

            // Counting stops at an imaging device and does not descend past it. Other devices pass
            // the count on to all their successors, so a camera reached by two paths is counted
            // twice.
            if (device is ImagingDevice)
            {
                if (device.IsAlive)
                {
                    count++;
                }
                return;
            }

            foreach (LightPathDevice dev in device.ObservationPath.Successors)
            {
                CountSuccessorCameras(dev, ref count);
            }
        }

        private void SetIsDualCameraAvailable()
        {
            // Any one qualifying device is enough. The last term is grouped by &&, so the CSU
            // device must both pass the check and be configured as dual-camera.
            isDualCameraAvailable = CheckDoubleCameraAdapter("MTBDoubleCameraAdapter")
                || CheckDoubleCameraAdapter("MTBDoubleCameraAdapterChanger")
                || CheckDoubleCameraAdapter("MotorizedDoubleCameraAdapterChanger")
                || CheckDoubleCameraAdapter("MTB2TVCamerasChanger")
                || CheckDoubleCameraAdapter("MTBIntermediateTubeContrastChanger")
                || CheckDoubleCameraAdapter("CSUControl") && ((YokogawaCSU)Microscope.Instance.GetDeviceByLocation("CSUControl")).Configuration.IsDualCamera;

            this.OnPropertyChanged("IsDualCameraAvailable");
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
        {
            if (e.Data)
            {
                Initialize();
            }
            else
            {
                Uninitialize();
            }
        }

        private void Initialize()
        {
            if (Microscope.Instance != null)
            {
                // Stopping first means that running Initialize again leaves the list registered
                // only once.
                this.immediateImagingDevicesListener.StopListening(AcquisitionDeviceManager.Instance.ImagingDevices);
                this.immediateImagingDevicesListener.StartListening(AcquisitionDeviceManager.Instance.ImagingDevices);
            }

            this.InitializeImagingDevicesPool(null);
            this.SetIsDualCameraAvailable();
        }

        private void Uninitialize()
        {
            if (Microscope.Instance != null)
            {
                this.immediateImagingDevicesListener.StopListening(AcquisitionDeviceManager.Instance.ImagingDevices);
            }

            // Delegates are cleared before Disconnect so that pooled devices stop calling back
            // into parameter handlers.
            if (this.imagingDevicesPool != null)
            {
                foreach (ImagingDevice imagingDevice in this.imagingDevicesPool)
                {
                    imagingDevice.TargetParametersChangedDelegate = null;
                    imagingDevice.ActualParametersChangedDelegate = null;
                    imagingDevice.Disconnect();
                }

                this.imagingDevicesPool.Clear();
            }

            this.isDualCameraAvailable = false;
            this.OnPropertyChanged("IsDualCameraAvailable");
        }

        /// <summary>
        /// Ignores e when building the pool and simply passes it on to listeners. From Initialize
        /// it is null, so subscribers then receive null event arguments.
        /// </summary>
        private void InitializeImagingDevicesPool(NotifyCollectionChangedEventArgs e)
        {
            if (Microscope.Instance == null)
            {
                return;
            }

            if (this.imagingDevicesPool != null)
            {
                foreach (ImagingDevice imagingDevice in this.imagingDevicesPool)
                {
                    imagingDevice.TargetParametersChangedDelegate = null;
                    imagingDevice.ActualParametersChangedDelegate = null;
                    imagingDevice.Disconnect();
                }

                this.imagingDevicesPool.Clear();
            }

            foreach (ImagingDevice imagingDevice in AcquisitionDeviceManager.Instance.ImagingDevices)
            {
                ImagingDevice device;
                // A new Camera is built from the component id for each camera. Other imaging
                // devices are added as the same object the manager holds.
                if (imagingDevice is Camera)
                {
                    device = new Camera(imagingDevice.ComponentId, true);
                }
                else
                {
                    device = imagingDevice;
                }
                // Completes the connection and raises a change with an empty property name, which
                // signals that the device as a whole changed. Both happen before the device joins
                // the pool.
                device.ConnectComplete();
                device.RaiseRoutedPropertyChanged(string.Empty, device);
                this.imagingDevicesPool.Add(device);
            }

            this.OnImagingDevicesPoolChanged(e);
        }

        private void OnImagingDevicesPoolChanged(
          System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs)
        {
            // Copying the delegate first keeps a subscriber that leaves between the null check and
            // the call from causing a null reference.
            NotifyCollectionChangedEventHandler handlerCopy = this.ImagingDevicesPoolChanged;
            if (handlerCopy != null)
                handlerCopy(this, eventArgs);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handlerCopy = this.PropertyChanged;
            if (handlerCopy != null)
                handlerCopy(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region ICollectionChangedHandler Members

        void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset in the watched list leads to a full rebuild of the pool.
            this.InitializeImagingDevicesPool(e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true if any channel's selected imaging device equals this device's component id.
        /// A null device or track, or a track with no channels, gives false.
        /// </summary>
        private static bool IsImagingDeviceUsedInTrack(ImagingDevice imagingDevice, TrackSetup existingTrack)
        {
            if (imagingDevice == null || existingTrack == null || existingTrack.Channels.Count == 0)
                return false;

            foreach (ChannelSetup channel in existingTrack.Channels)
            {
                DataGrabberSetup setup = channel.DataGrabberSetup;
                if (setup != null && imagingDevice.ComponentId == setup.SelectedImagingDevice)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
