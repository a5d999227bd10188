/*
 * Gives access to dual camera calibrations. The static lookup builds the binning and frame
 * parameter keys for a component and asks the calibration manager for matching calibrations in the
 * device manager's current parameter group, filtered by component id and configuration name. The
 * Lazy-backed instance is created on first access only.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices.Compounds;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// This class is responsible for providing the dual camera calibration data
    /// </summary>
    public sealed class MultiCameraController
    {
        #region Singleton
        // This is the "more lazy Singleton", only supported in .NET 4.0 or above.
        // The instance is only created when requested.

        /// <summary>
        /// Gets the single <see cref="MultiCameraController"/> instance.
        /// </summary>
        public static MultiCameraController Instance
        {
            get { return lazy.Value; }
        }

        // Instance creator 
        private static readonly Lazy<MultiCameraController> lazy = new Lazy<MultiCameraController>(() => new MultiCameraController());
        #endregion

        public MultiCameraController()
        {
        }

        public static IEnumerable<DualCameraCalibration> GetDualCameraCalibrations(ComponentId componentId, CameraConfiguration configuration)
        {
            // Each key is the component id, a colon and the parameter name, for example
            // Cam1:Binning and Cam1:Frame for the id Cam1.
            var parameterKeys = new List<string>
                                    {
                                        componentId.Id + ':' + "Binning",
                                        componentId.Id + ':' + "Frame"
                                    };

            // The parameter group is read on every call, so the result follows the device
            // manager's current settings.
            var actualGroup = DeviceManager.Instance.GetActualParameterGroup();
            return CalibrationManager.Instance.GetCalibrationsFor<DualCameraCalibration>(actualGroup, parameterKeys, false, false, componentId.Id, configuration.UniqueName, null);
        }
    }
}
