/*
 * Provides a simulated camera manager that reports a set of scientific cameras numbered from zero
 * up to a configurable count, and builds a TestCamDriver for each id. Initialize reads the count
 * from the initialization settings under this manager's Name, using the current value as the
 * default. It must therefore run before CameraIds or camera creation if the configured count is to
 * take effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Cameras.TestCam
{
    [CameraManagerAttribute]
    public class TestCamManager : CameraManager
    {
        #region Private Members
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TestCamManager));
        /// <summary>
        /// Static, so the count is shared by every manager instance; it starts at four and
        /// Initialize may replace it.
        /// </summary>
        private static int    maxCameras = 4;
        #endregion

        #region CameraManager implementation
        public override string Description
        {
            get { return "TestCam Manager"; }
        }

        public override string Name
        {
            get { return "TestCam"; }
        }

        public override string VendorVersion
        {
            get { return "Version 0.0"; }
        }

        public override List<int> CameraIds
        {
            get
            {
                List<int> cameraIds = new List<int>();
                // Ids run from 0 to maxCameras - 1, so the default count of 4 yields 0, 1, 2, 3.
                for (int id = 0; id < maxCameras; ++id)
                    cameraIds.Add(id);
                return cameraIds;
            }
        }

        public override bool Initialize()
        {
            log.InfoFormat("Initialize - TimeSpan.TicksPerMillisecond is {0}", TimeSpan.TicksPerMillisecond);
            log.InfoFormat("Initialize - StopWatch.Frequency is {0}", Stopwatch.Frequency);
            maxCameras = Zenlelio.Micro.InitializationSettings.Instance.GetValue(Name, "MaximumCameraCount", maxCameras);

            return true;
        }

        public override CameraType GetCameraType(int cameraId)
        {
            return CameraType.Scientific;
        }

        protected override Camera CreateCameraCore(int id)
        {
            // An id at or above the configured count throws; with the default count, id 4 is
            // rejected.
            if (id < maxCameras)
            {
                return new TestCamDriver(id, this);
            }
            else
            {
                throw new Exception("Exceeded Camera Count");
            }
        }
        #endregion
    }
}
