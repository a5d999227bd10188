/*
 * Two camera managers find attached cameras through native libraries and create one driver per
 * camera. Each picks the 64-bit or 32-bit DLL by process bitness and loads it with LoadLibrary.
 * Only after a successful load does it ask for a camera count, turning a count n into the ids 0 to
 * n-1. Initialize starts a camera watchdog; CameraIds writes log lines only when
 * WasNotCalledByWatchDog is true. The two managers differ only in DLL names and driver type.
 */
namespace Zenlelio.Micro.Cameras.CydaVia
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Win32;

    [CameraManager]
    public class CydaViaHSManager : CameraManager
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaHSManager));

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        public override string Description
        {
            get
            {
                return "CydaViaHS";
            }
        }

        public override string Name
        {
            get
            {
                return "CydaViaHS";
            }
        }

        public override string VendorVersion
        {
            get
            {
                return "Version 1.2.25";
            }
        }

        /// <summary>
        /// Recomputed on every read: it loads the DLL, asks for the count and returns the ids 0 to
        /// count-1, so a count of 3 gives [0, 1, 2].
        /// </summary>
        public override List<int> CameraIds
        {
            get
            {
                var result = new List<int>();
                var cameraCount = 0;

                var dllName = Environment.Is64BitProcess ? "mcamhs64.dll" : "mcamhs.dll";
                var loaded = LoadLibrary(dllName);
                if (loaded != IntPtr.Zero)
                {
                    cameraCount = Environment.Is64BitProcess ? DllCydaViaHS_64.McamGetNumberofCameras() : DllCydaViaHS.McamGetNumberofCameras();
                }
                else
                {
                    // A failed load yields an empty list without querying the count; the message
                    // is logged only outside watchdog calls.
                    if (this.WasNotCalledByWatchDog)
                        log.InfoFormat("{0}.CameraIds - could not load {1}", this.ToString(), dllName);

                    return result;
                }
                // A count of zero or less also yields an empty list. The message pluralizes for
                // any count other than 1, so 0 reads "0 cameras detected".
                if (cameraCount <= 0)
                {
                    if (this.WasNotCalledByWatchDog)
                        log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), cameraCount, cameraCount != 1 ? "s" : string.Empty);
                }
                else
                {
                    for (int i = 0; i < cameraCount; i++)
                        result.Add(i);
                }

                return result;
            }
        }

        public override bool Initialize()
        {
            // Starts the watchdog with a two-second time span and always reports success.
            this.StartCameraWatchdog(TimeSpan.FromSeconds(2));
            return true;
        }

        protected override Camera CreateCameraCore(int id)
        {
            // Each driver receives its index and this manager.
            return new CydaViaHSDriver(id, this);
        }
    }

    /// <summary>
    /// Follows the same scheme as CydaViaHSManager, but with the mcam DLL names, the HR import
    /// classes and CydaViaHRDriver.
    /// </summary>
    [CameraManager]
    public class CydaViaHRManager : CameraManager
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaHRManager));

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        public override string Description
        {
            get
            {
                return "CydaViaHR";
            }
        }

        public override string Name
        {
            get
            {
                return "CydaViaHR";
            }
        }

        public override string VendorVersion
        {
            get
            {
                return "Version 1.2.25";
            }
        }

        public override List<int> CameraIds
        {
            get
            {
                var result = new List<int>();
                var cameraCount = 0;

                var dllName = Environment.Is64BitProcess ? "mcam64.dll" : "mcam.dll";
                var loaded = LoadLibrary(dllName);
                if (loaded != IntPtr.Zero)
                {
                    cameraCount = Environment.Is64BitProcess ? DllCydaViaHR_64.McamGetNumberofCameras() : DllCydaViaHR.McamGetNumberofCameras();
                }
                else
                {
                    if (this.WasNotCalledByWatchDog)
                        log.InfoFormat("{0}.CameraIds - could not load {1}", this.ToString(), dllName);

                    return result;
                }
                if (cameraCount <= 0)
                {
                    if (this.WasNotCalledByWatchDog)
                        log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), cameraCount, cameraCount != 1 ? "s" : string.Empty);
                }
                else
                {
                    for (int i = 0; i < cameraCount; i++)
                        result.Add(i);
                }

                return result;
            }
        }

        public override bool Initialize()
        {
            this.StartCameraWatchdog(TimeSpan.FromSeconds(2));
            return true;
        }

        protected override Camera CreateCameraCore(int id)
        {
            return new CydaViaHRDriver(id, this);
        }
    }
}
