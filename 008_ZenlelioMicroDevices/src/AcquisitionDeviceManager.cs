// The acquisition's view of the microscope's imaging devices (cameras, scanners): the list of them and the one that acquisition uses now.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Devices.Cameras;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Keeps the imaging devices of the microscope and the active one. The list follows the devices
    /// registered at the microscope; the active device stays while it is in the list, else the first
    /// imaging device (or none) becomes active.
    /// </summary>
    public sealed class AcquisitionDeviceManager
    {
        private static readonly Lazy<AcquisitionDeviceManager> LazyInstance = new Lazy<AcquisitionDeviceManager>(() => new AcquisitionDeviceManager());

        private readonly object syncRoot = new object();
        private readonly ImagingDeviceCollection imagingDevices = new ImagingDeviceCollection();
        private ImagingDevice activeImagingDevice;

        private AcquisitionDeviceManager()
        {
            Microscope microscope = Microscope.Instance;
            if (microscope != null)
            {
                microscope.PropertyChanged += Microscope_PropertyChanged;
            }

            UpdateImagingDevices();
        }

        /// <summary>
        /// Raised when another imaging device (or none) becomes the active one.
        /// </summary>
        public event EventHandler ActiveImagingDeviceChanged;

        public static AcquisitionDeviceManager Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// The devices of the microscope that take images.
        /// </summary>
        public ImagingDeviceCollection ImagingDevices
        {
            get { return imagingDevices; }
        }

        /// <summary>
        /// The imaging devices that are cameras.
        /// </summary>
        public IEnumerable<Camera> CamerasOnly
        {
            get
            {
                lock (syncRoot)
                {
                    return imagingDevices.OfType<Camera>().ToList();
                }
            }
        }

        /// <summary>
        /// The active imaging device if it is a camera, else null.
        /// </summary>
        public Camera CameraOnly
        {
            get { return activeImagingDevice as Camera; }
        }

        /// <summary>
        /// The imaging device that acquisition uses now; null while the microscope has none.
        /// </summary>
        public ImagingDevice ActiveImagingDevice
        {
            get { return activeImagingDevice; }
            set { SetActiveImagingDevice(value); }
        }

        /// <summary>
        /// Makes the imaging device with the given id the active one; an id that names no imaging
        /// device leaves the active device as it is.
        /// </summary>
        public void UpdateActiveImagingDevice(ComponentId imagingDeviceId)
        {
            if (ComponentId.IsNullOrEmpty(imagingDeviceId))
            {
                return;
            }

            ImagingDevice device;
            lock (syncRoot)
            {
                device = imagingDevices.FirstOrDefault(d => d.ComponentId == imagingDeviceId);
            }

            if (device != null)
            {
                SetActiveImagingDevice(device);
            }
        }

        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "DeviceIds")
            {
                UpdateImagingDevices();
            }
        }

        private void UpdateImagingDevices()
        {
            Microscope microscope = Microscope.Instance;
            List<ImagingDevice> current = microscope == null
                ? new List<ImagingDevice>()
                : microscope.DeviceIds.Select(id => microscope.GetDeviceById(id)).OfType<ImagingDevice>().ToList();

            ImagingDevice active;
            lock (syncRoot)
            {
                foreach (ImagingDevice gone in imagingDevices.Where(d => !current.Contains(d)).ToList())
                {
                    imagingDevices.Remove(gone);
                }

                foreach (ImagingDevice added in current.Where(d => !imagingDevices.Contains(d)))
                {
                    imagingDevices.Add(added);
                }

                active = activeImagingDevice != null && imagingDevices.Contains(activeImagingDevice)
                    ? activeImagingDevice
                    : imagingDevices.FirstOrDefault();
            }

            SetActiveImagingDevice(active);
        }

        private void SetActiveImagingDevice(ImagingDevice device)
        {
            if (ReferenceEquals(activeImagingDevice, device))
            {
                return;
            }

            activeImagingDevice = device;
            ActiveImagingDeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
