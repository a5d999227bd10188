/*
 * Adapts the automatic acquisition. At mode level it sets the camera's binning to the one
 * ResolutionCalculator rates best for signal. Per channel it takes the immediate camera
 * parameters, raises the exposure time to 20 when it is at or below the camera minimum, and swaps
 * in a per-illumination exposure adjust factor. Track settings are left untouched. The three
 * adjust factors default to 0.8, 0.8 and 0.5 and round-trip through XML storage.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Configuration for the standard acquisition mode.
    /// </summary>
    public class AutomaticAcquisitionMode : SmartAcquisitionMode
    {
        public const string PersistenceElement = "AutomaticMode";

        /// <summary>
        /// C-tor
        /// </summary>
        public AutomaticAcquisitionMode() : base("Auto") { }

        #region Transmitted Light

        /// <summary>
        /// Replaces the gathered exposure adjust for transmitted-light channels; the reflected and
        /// fluorescence fields below work the same way.
        /// </summary>
        private double transmittedLightExposureAdjust = 0.8;
        #endregion

        #region Reflected Light

        private double reflectedLightExposureAdjust = 0.8;
        #endregion

        #region Fluorescence

        private double fluorescenceExposureAdjust = 0.5;
        #endregion

        /// <summary>
        /// Implementation to adapt the acquisition mode.
        /// </summary>
        protected override void AdaptAcquisitionModeCore(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice camera)
        {
            // A null calculator, or no binning whose rating is non-negative on both axes, leaves
            // the binning parameter as it was.
            ResolutionCalculator calculator = SetupResolutionCalculator(camera);
            if (calculator == null) return;

            ResolutionCalculator.Binning signalBinning = calculator.FindSignalBinning();
            if (signalBinning == null) return;

            ParameterCollectionGroup detectorsGroup = acquisitionModeSetup.DetectorsParameterGroup;
            // The binning is stored as the camera item's index, written as an invariant-culture
            // integer string (index 1 becomes "1"), not as the item's identifier such as "2x2".
            ParameterCollection cameraParameters = detectorsGroup.OpenById(camera.ComponentId);
            Parameter binningParameter = cameraParameters.Open("BinningList");
            binningParameter.Value = PropertyConverter.GetInvariantStringFromInt32(signalBinning.CameraItem.Index);
        }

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
            // The immediate camera parameters supply all four starting values.
            GatherChannelCameraParameters(immediateCameraParameters, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out eMGain);

            Camera camera = imagingDevice as Camera;
            if (camera == null)
                throw new InvalidOperationException("The specified imaging device must be a Camera");

            // An exposure of 0, or any value not above camera.MinExposureTime, is replaced by 20;
            // larger values pass through.
            if (exposureTime <= camera.MinExposureTime)
                exposureTime = 20;

            ChannelContrastObject channelContrastObject = channelSetup.SelectedChannelContrastObject;
            // Other illumination types keep the gathered factor. There is no per-contrast exposure
            // override here, and the shading reference flag is not set.
            switch (channelContrastObject.IlluminationType)
            {
                case IlluminationType.Transmitted:
                    exposureAdjust = transmittedLightExposureAdjust;
                    break;
                case IlluminationType.Reflector:
                    exposureAdjust = reflectedLightExposureAdjust;
                    break;
                case IlluminationType.Fluorescence:
                    exposureAdjust = fluorescenceExposureAdjust;
                    break;
            }
            
            // Every field is written, so values from an earlier channel do not carry over.
            cameraFrameSetup.ExposureTime = exposureTime;
            cameraFrameSetup.ExposureAdjust = exposureAdjust;
            cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
            cameraFrameSetup.EMGain = eMGain;
        }

        /// <summary>
        /// Stored values are read after the base data; the current field value is the fallback, so
        /// missing elements keep their defaults.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            transmittedLightExposureAdjust = st.GetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            reflectedLightExposureAdjust = st.GetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            fluorescenceExposureAdjust = st.GetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }

        /// <summary>
        /// Writes the element names that LoadFromXmlCore reads.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            st.SetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            st.SetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }
    }
}
