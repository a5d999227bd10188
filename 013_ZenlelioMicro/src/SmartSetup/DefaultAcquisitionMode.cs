/*
 * Default mode: per channel it reads camera values from a freshly created instance of the imaging
 * device rather than from the immediate parameters, so the channel gets that new instance's values
 * instead of the current camera state. Only the exposure floor is applied afterwards; track and
 * mode settings are untouched, and no state of its own is persisted.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Configuration for the default acquisition mode.
    /// </summary>
    public class DefaultAcquisitionMode : SmartAcquisitionMode
    {
        public const string PersistenceElement = "DefaultMode";

        /// <summary>
        /// C-tor.
        /// </summary>
        public DefaultAcquisitionMode() : base("Defaults") { }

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

            // The new instance supplies the exposure time, adjust factor, auto-exposure flag and
            // EM gain; the live device is used only for its minimum exposure time.
            Camera dummy = imagingDevice.CreateNewInstance() as Camera;
            GatherCameraDeviceParameters(dummy, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out eMGain);

            Camera camera = imagingDevice as Camera;
            if (camera == null)
                throw new InvalidOperationException("The specified imaging device must be a Camera");

            // With a minimum exposure of 1, a value of 1 from the new instance becomes 20.
            if (exposureTime <= camera.MinExposureTime)
                exposureTime = 20;

            cameraFrameSetup.ExposureTime = exposureTime;
            cameraFrameSetup.ExposureAdjust = exposureAdjust;
            cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
            cameraFrameSetup.EMGain = eMGain;
        }

        /// <summary>
        /// There are no fields of its own, so loading and saving only delegate to the base.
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
