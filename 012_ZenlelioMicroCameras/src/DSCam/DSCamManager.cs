/*
 * Lists DirectShow video input devices, but only when the setting for unsupported cameras is on,
 * and builds a camera driver for a chosen device. Initialize fills capDevices once and starts a
 * watchdog. CameraIds reports which positions in that list pass IsCameraAvailable.
 * CreateCameraCore turns such a position back into a device from the same list, so an id stays
 * meaningful only while the list is unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Cameras.DShowNET;
using Zenlelio.Micro.Cameras.DShowNET.Device;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Cameras.DSCam
{
    [CameraManager]
    public class DSCamManager : CameraManager
    {
        static ILog2 log = Log4NetWrapper.GetLogger(typeof(DSCamManager));

        /// <summary>
        /// Device list filled by Initialize; it stays null until enumeration succeeds, and
        /// CameraIds then returns an empty list.
        /// </summary>
        ArrayList capDevices;

        public override System.Collections.Generic.List<int> CameraIds
        {
            get
            {
                // i counts every device, not just accepted ones, so each id is the device's
                // position in capDevices; for [Hamamatsu cam, webcam with camera control] the
                // result is [1].
                int i = 0;
                System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
                if (capDevices != null)
                {
                    foreach (DsDevice item in capDevices)
                    {
                        // Each check binds a COM filter and creates a graph builder, so every read
                        // of CameraIds probes all devices again.
                        if (IsCameraAvailable(capDevices[i] as DsDevice))
                        {
                            result.Add(i);
                        }
                        i++;
                    }
                }
                return result;
            }
        }

        public override string Description
        {
            get { return "DSCam Manager"; }
        }

        public override string Name
        {
            get { return "DSCam"; }
        }

        public override string VendorVersion
        {
            get { return "Version 0.0"; }
        }

        /// <summary>
        /// Returns false without listing any devices unless the setting is on, and also when the
        /// DirectX check or the enumeration fails.
        /// </summary>
        public override bool Initialize()
        {
            // this driver is only valid for unsupported cameras.
            if (!Zenlelio.Micro.InitializationSettings.Instance.GetValue("Internal", "ShowUnsupportedCameras", false))
            {
                return false;
            }

            if (DsUtils.IsCorrectDirectXVersion())
            {
                if (DsDev.GetDevicesOfCat(FilterCategory.VideoInputDevice, out capDevices))
                {
                    // The watchdog runs every two seconds and is started only after the device
                    // list exists.
                    StartCameraWatchdog(TimeSpan.FromSeconds(2));
                    return true;
                }
                else
                {
                    log.Debug("DSCam: GetDevicesOfCat failed.");
                }
            }
            else
            {
                log.Debug("DSCam: DirectX not ready.");
            }

            return false;
        }

        #region Private methods

        /// <summary>
        /// Actually creates the camera.
        /// </summary>
        /// <param name="id">The camera id</param>
        /// <returns>the camera</returns>
        protected override Camera CreateCameraCore(int id)
        {
            DsDevice device = null;
            // An id that is negative or past the end leaves device null and leads to the exception
            // below; the id is not checked against IsCameraAvailable here.
            if (id >= 0 && capDevices.Count > id)
            {
                device = capDevices[id] as DsDevice;
            }

            if (device == null)
            {
                throw new Exception(string.Format("Unable to create a DirectShow camera with index {0}", id));
            }

            return new DSCamDriver(id, device, this);
        }
        /// <summary>
        /// Checks whether a camera on a particular device is available.
        /// </summary>
        /// <param name="device">The device to check</param>
        /// <returns>Whether a camera on a particular device is available</returns>
        private bool IsCameraAvailable(DsDevice device)
        {
            // Filter-out camera that must be handled by hardware abstraction layers (Cool Snap, Rolera).
            if (device == null)
            {
                return false;
            }

            // These prefix checks are case-sensitive, so a name that differs only in letter case
            // is not filtered out.
            if (device.Name.StartsWith("Hamamatsu"))
            {
                return false;
            }

            // Filter-out camera that are handled by MT20CamManager
            if (device.Name.StartsWith("USB Video Device") || device.Name.StartsWith("ZenlelioMikroskopkamera"))
            {
                return false;
            }

            // Any other device is available if it offers a camera control interface
            IBaseFilter baseFilter = null;
            object capFilterObj = null;

            ICaptureGraphBuilder2 capGraphBuilder = null;
            object o = null;
            try
            {
                // Create the capture filter
                Guid iid = typeof(IBaseFilter).GUID;
                // Binds the device moniker to its capture filter object, which the probe below
                // needs.
                device.Mon.BindToObject(null, null, ref iid, out capFilterObj);
                baseFilter = (IBaseFilter)capFilterObj;

                // Find the IAMCameraControl interface
                Guid classId = Clsid.CaptureGraphBuilder2;
                Guid riid = typeof(ICaptureGraphBuilder2).GUID;
                o = DsBugWO.CreateDsInstance(ref classId, ref riid);
                capGraphBuilder = (ICaptureGraphBuilder2)o;
                Guid captureCat = PinCategory.Capture;
                Guid mediaTypeVideo = MediaType.Video;
                Guid iidAmCameraControl = typeof(IAMCameraControl).GUID;
                Object pp;
                // Looks for IAMCameraControl on the filter's video capture pin path; only an
                // HRESULT of 0 counts as available, and any other result or thrown exception means
                // unavailable.
                int hr = capGraphBuilder.FindInterface(ref captureCat, ref mediaTypeVideo, baseFilter, ref iidAmCameraControl, out pp);
                if (pp != null)
                {
                    Marshal.ReleaseComObject(pp);
                }
                return hr == 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                baseFilter = null;
                // The null checks are needed because binding or creation may fail before these
                // objects are assigned; the release runs after success, failure or an exception.
                if (capFilterObj != null)
                {
                    Marshal.ReleaseComObject(capFilterObj);
                }
                capFilterObj = null;

                capGraphBuilder = null;
                if (o != null)
                {
                    Marshal.ReleaseComObject(o);
                }
                o = null;
            }
        }
        #endregion
    }
}
