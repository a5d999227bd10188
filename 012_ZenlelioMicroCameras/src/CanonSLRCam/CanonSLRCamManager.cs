/*
 * Lets the host application discover and open Canon digital SLR cameras through the EDSDK native
 * library, and does nothing when that library cannot be loaded. The constructor moves SDK start-up
 * onto the UI dispatcher, and the finalizer shuts the SDK down. CameraIds opens each attached
 * camera in turn, reads its body ID and caches the list in camerasAvailable. Initialize registers
 * a camera-added callback with the SDK and starts the base-class watchdog. CreateCameraCore then
 * builds one driver per ID.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Cameras;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using EDSDKLib;

namespace Zenlelio.Micro.Cameras.CanonSLRCam
{   
    [ CameraManager ]
    public class CanonSLRCamManager : CameraManager
    {        
        /// <summary>
        /// Held in a field so the delegate passed to native code stays referenced for as long as
        /// the SDK may call it; DestructInternal clears it.
        /// </summary>
        private EDSDK.EdsCameraAddedHandler edsCameraAddedHandler;
       
        public CanonSLRCamManager()
		{
			// Init must run on the UI thread. The WPF application dispatcher is tried first, then
			// ApplicationEnvironment.MainDispatcher. Invoke blocks until ConstructInternal has
			// finished, so the object is ready when the constructor returns.
			if (System.Windows.Application.Current != null && (Dispatcher.CurrentDispatcher != System.Windows.Application.Current.Dispatcher))
			{					
				System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(ConstructInternal));
				return;
			}

			if (ApplicationEnvironment.MainDispatcher != null && (Dispatcher.CurrentDispatcher != ApplicationEnvironment.MainDispatcher))
			{				
				ApplicationEnvironment.MainDispatcher.Invoke(new ThreadStart(ConstructInternal));
				return;
			}
			
			// Reached when already on the right dispatcher or when neither dispatcher exists, for
			// example without a WPF application.
			ConstructInternal();
        }

        ~CanonSLRCamManager()
		{
			// Runs at garbage collection, on the finalizer thread rather than the UI thread.
			DestructInternal();
        }

        /// <summary>
        /// True only after EdsInitializeSDK was called; it stops EdsTerminateSDK from running when
        /// the SDK never started.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Created even when the library is absent, so CameraIds can always call Clear on it.
        /// </summary>
        private List<int> camerasAvailable;
        
        private void ConstructInternal()
		{
            if (IsLibraryPresent())
            {
                EDSDK.EdsInitializeSDK();
                isInitialized = true;
            }
            camerasAvailable = new List<int>();
		}

        private void DestructInternal()
        {
            if (isInitialized)
            {
                EDSDK.EdsTerminateSDK();
            }
            edsCameraAddedHandler = null;
        }

        /// <summary>
        /// Lists body IDs of attached cameras. Any SDK error ends the loop and the getter returns
        /// an empty list, even if some IDs were already read.
        /// </summary>
        public override List<int> CameraIds
        {
            get
            {
                List<int> IdList = new List<int>();
                IntPtr cameraList;
                int count = 0;
                uint err = 0;

                // Without EDSDK.dll no SDK call is made and the list is empty.
                if (!IsLibraryPresent())
                    return IdList;

                err = EDSDK.EdsGetCameraList(out cameraList);
                bool gotList = err == EDSDK.EDS_ERR_OK;

                if (err == EDSDK.EDS_ERR_OK)
                    err = EDSDK.EdsGetChildCount(cameraList, out count);

                if (err == EDSDK.EDS_ERR_OK)
                {
                    for (int i = 0; i < count && err == EDSDK.EDS_ERR_OK; ++i)
                    {
                        IntPtr deviceInfo;
                        uint cameraid = 0;
                        UInt32 dataSize = (UInt32)Marshal.SizeOf(cameraid);

                        err = EDSDK.EdsGetChildAtIndex(cameraList, i , out deviceInfo);
                        bool gotDevice = err == EDSDK.EDS_ERR_OK;

                        if (err == EDSDK.EDS_ERR_OK)
                        {
                            // The result of opening the session is not checked; only the following
                            // property read decides whether the ID is kept.
                            EDSDK.EdsOpenSession(deviceInfo);
                        }
                        if (err == EDSDK.EDS_ERR_OK)
                        {                           
                            err = EDSDK.EdsGetPropertyData(deviceInfo, EDSDK.PropID_BodyIDEx, 0, out cameraid);
                        }
                        if (err == EDSDK.EDS_ERR_OK)
                        {
                            uint removeRemoteBit = 0x80000000;
                            // Bit 31 is cleared so the same body always gives the same positive
                            // int, e.g. 0x80001234 becomes 0x1234 (4660).
                            cameraid = cameraid & ~removeRemoteBit;
                            IdList.Add((int)cameraid);
                        }
                        if (gotDevice)
                        {
                            EDSDK.EdsCloseSession(deviceInfo);
                            EDSDK.EdsRelease(deviceInfo);
                        }
                    }
                }
                if (gotList)
                    EDSDK.EdsRelease(cameraList);
                if (err == EDSDK.EDS_ERR_OK)
                {
                    // The cache now holds a copy of the returned list.
                    camerasAvailable = new List<int>(IdList);
                    return IdList;
                }
                else
                {
                    camerasAvailable.Clear();
                    return new List<int>();
                }
            }
        }

        public override string Description
        {
            get
            {
                return "CanonSLRCam Manager";
            }
        }

        public override ZENLicenseID License
        {
            get
            {
                return ZENLicenseID.CanonSLRCam;
            }
        }

        public override string Name
        {
            get
            {
                return "CanonSLRCam";
            }
        }

        public override string VendorVersion
        {
            get
            {
                return "Version 2.7";
            }
        }

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string fileName);

        private static bool IsLibraryPresent()
        {
            // A non-zero module handle means the DLL was found on the search path.
            return (LoadLibrary("EDSDK.dll") != IntPtr.Zero) ? true : false;
        }

        /// <summary>
        /// Returns false without registering anything when EDSDK.dll is missing, so the watchdog is
        /// only started when the SDK can be used.
        /// </summary>
        public override bool Initialize()
        {
            if (!IsLibraryPresent())
            {
                return false;
            }

            edsCameraAddedHandler = new EDSDK.EdsCameraAddedHandler(CameraAdded);

            EDSDK.EdsSetCameraAddedHandler(edsCameraAddedHandler, IntPtr.Zero);

			StartCameraWatchdog(TimeSpan.FromSeconds(2));

            return true;
        }
        
        /// <summary>
        /// SDK callback run when a camera connects. It walks the camera list and opens a session on
        /// each camera to read its body ID with the top bit cleared. IdList starts empty and
        /// nothing is added to it, so the first ID read closes its session and returns EDS_ERR_OK
        /// at once. Otherwise the last SDK error code is returned.
        /// </summary>
        private static UInt32 CameraAdded(IntPtr inContext)
        {
            List<int> IdList = new List<int>();
            IntPtr cameraList;
            int count = 0;
            uint err = 0;

            err = EDSDK.EdsGetCameraList(out cameraList);
            bool gotList = err == EDSDK.EDS_ERR_OK;

            if (err == EDSDK.EDS_ERR_OK)
                err = EDSDK.EdsGetChildCount(cameraList, out count);

            if (err == EDSDK.EDS_ERR_OK)
            {
                for (int i = 0; i < count; ++i)
                {
                    IntPtr deviceInfo;
                    uint cameraid = 0;
                    UInt32 dataSize = (UInt32)Marshal.SizeOf(cameraid);

                    err = EDSDK.EdsGetChildAtIndex(cameraList, i, out deviceInfo);
                    bool gotDevice = err == EDSDK.EDS_ERR_OK;

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsOpenSession(deviceInfo);
                    }
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetPropertyData(deviceInfo, EDSDK.PropID_BodyIDEx, 0, out cameraid);

                        if (err == EDSDK.EDS_ERR_OK)
                        {
                            uint removeRemoteBit = 0x80000000;
                            cameraid = cameraid & ~removeRemoteBit;
                            if (IdList.IndexOf((int)cameraid) == -1)
                            {
                                EDSDK.EdsCloseSession(deviceInfo);
                                EDSDK.EdsRelease(deviceInfo);
                                EDSDK.EdsRelease(cameraList);
                                return err;
                            }
                        }
                        EDSDK.EdsCloseSession(deviceInfo);
                    }
                    if (gotDevice)
                        EDSDK.EdsRelease(deviceInfo);
                }
            }
            if (gotList)
                EDSDK.EdsRelease(cameraList);
            return err;
            
        }

        /// <summary>
        /// Each driver gets this manager and one body ID as returned by CameraIds.
        /// </summary>
        protected override Camera CreateCameraCore(int id)
        {
            return new CanonSLRCamDriver(this, id);
        }
    }
}
