/*
 * Current mode: per channel it keeps the camera values exactly as the immediate camera parameters
 * give them, changing only an exposure time at or below the camera minimum to 20. The exposure
 * adjust factor is not replaced by illumination type, track settings are left alone, and no state
 * of its own is persisted.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Configuration for the standard acquisition mode.
    /// </summary>
    public class CurrentAcquisitionMode : SmartAcquisitionMode
    {
        public const string PersistenceElement = "CurrentMode";

        /// <summary>
        /// C-tor.
        /// </summary>
        public CurrentAcquisitionMode() : base("Current") { }

        /// <summary>
        /// Implementation to adapt the proposed device setting.
        /// </summary>
        protected override void AdaptTrackCore(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting)
        {
        }

        /// <summary>
        /// Implementation to adapt the proposed channel setup.
        /// </summary>
        protected override void AdaptChannelCore(ChannelProposal channelProposal, ChannelSetup channelSetup, ImagingDevice imagingDevice, ParameterCollection immediateCameraParameters, CameraFrameSetup cameraFrameSetup)
        {
            double exposureTime, exposureAdjust, eMGain;
            bool isAutoExposureChecked;
            // Unlike the default mode, values come from the live parameters passed in, so the
            // channel reflects the camera's current state.
            GatherChannelCameraParameters(immediateCameraParameters, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out eMGain);

            Camera camera = imagingDevice as Camera;
            if (camera == null)
                throw new InvalidOperationException("The specified imaging device must be a Camera");

            // Same floor as the other modes: 0 becomes 20, while anything above the minimum passes
            // through.
            if (exposureTime <= camera.MinExposureTime)
                exposureTime = 20;
            
            cameraFrameSetup.ExposureTime = exposureTime;
            cameraFrameSetup.ExposureAdjust = exposureAdjust;
            cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
            cameraFrameSetup.EMGain = eMGain;
        }

        /// <summary>
        /// There is nothing of its own to store, so both methods only call the base.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
        }
    }
}
