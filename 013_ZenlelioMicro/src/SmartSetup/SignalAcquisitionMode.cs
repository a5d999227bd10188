/*
 * Signal-optimised mode, working at three levels. At mode level it applies the binning
 * ResolutionCalculator rates best for signal. On every track it passes a fixed LED intensity to
 * the base helper for the before-track setting. Per channel it raises the exposure time to 20 when
 * at or below the camera minimum and swaps in per-illumination exposure adjust factors. Its
 * defaults are intensity 75 and factors 1.0, 1.0 and 0.9, and all four values round-trip through
 * XML storage.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    public class SignalAcquisitionMode : SmartAcquisitionMode
    {
        public const string PersistenceElement = "SignalMode";

        /// <summary>
        /// C-tor.
        /// </summary>
        public SignalAcquisitionMode() : base("Signal") { }

        #region Colibri
        /// <summary>
        /// Handed to AdjustLEDIntensity for every track; the same value is used regardless of
        /// channel or dye.
        /// </summary>
        private double colibriLEDIntensity = 75;
        #endregion

        #region Transmitted Light

        /// <summary>
        /// Replaces the gathered adjust factor for transmitted-light channels; the reflected and
        /// fluorescence fields work the same way.
        /// </summary>
        private double transmittedLightExposureAdjust = 1.0;
        #endregion

        #region Reflected Light

        private double reflectedLightExposureAdjust = 1.00;
        #endregion

        #region Fluorescence

        private double fluorescenceExposureAdjust = 0.9;
        #endregion

        /// <summary>
        /// Implementation to adapt the acquisition mode.
        /// </summary>
        protected override void AdaptAcquisitionModeCore(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice camera)
        {
            // Same binning choice as the automatic mode: without a calculator or a qualifying
            // binning, the camera's binning parameter is left unchanged.
            ResolutionCalculator calculator = SetupResolutionCalculator(camera);
            if (calculator == null) return;

            ResolutionCalculator.Binning signalBinning = calculator.FindSignalBinning();
            if (signalBinning == null) return;

            ParameterCollectionGroup detectorsGroup = acquisitionModeSetup.DetectorsParameterGroup;
            ParameterCollection cameraParameters = detectorsGroup.OpenById(camera.ComponentId);
            Parameter binningParameter = cameraParameters.Open("BinningList");
            // The item's index, not its identifier, is written as an invariant-culture string.
            binningParameter.Value = PropertyConverter.GetInvariantStringFromInt32(signalBinning.CameraItem.Index);
        }

        /// <summary>
        /// Implementation to adapt the proposed device setting.
        /// </summary>
        protected override void AdaptTrackCore(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting)
        {
            // Only the before-track setting is changed; the after-track setting is not touched.
            AdjustLEDIntensity(beforeTrackSetting, colibriLEDIntensity);
        }

        /// <summary>
        /// Implementation to adapt the proposed channel setup.
        /// </summary>
        protected override void AdaptChannelCore(ChannelProposal channelProposal, ChannelSetup channelSetup, ImagingDevice imagingDevice, ParameterCollection immediateCameraParameters, CameraFrameSetup cameraFrameSetup)
        {
            double exposureTime, exposureAdjust, eMGain;
            bool isAutoExposureChecked;
            // The gathered values are the starting point; only the exposure time and adjust factor
            // may change below.
            GatherChannelCameraParameters(immediateCameraParameters, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out eMGain);

            Camera camera = imagingDevice as Camera;
            if (camera == null)
                throw new InvalidOperationException("The specified imaging device must be a Camera");

            // An exposure time at or below the camera minimum, such as 0, becomes 20.
            if (exposureTime <= camera.MinExposureTime)
                exposureTime = 20;

            ChannelContrastObject channelContrastObject = channelSetup.SelectedChannelContrastObject;
            // Other illumination types keep the factor gathered from the camera parameters.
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
            
            cameraFrameSetup.ExposureTime = exposureTime;
            cameraFrameSetup.ExposureAdjust = exposureAdjust;
            cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
            cameraFrameSetup.EMGain = eMGain;
        }

        /// <summary>
        /// The current field values serve as fallbacks, so elements missing from storage keep their
        /// defaults.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            colibriLEDIntensity = st.GetElementValue("ColibriLEDIntensity", colibriLEDIntensity);
            transmittedLightExposureAdjust = st.GetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            reflectedLightExposureAdjust = st.GetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            fluorescenceExposureAdjust = st.GetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }

        /// <summary>
        /// Writes the four element names that LoadFromXmlCore reads.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("ColibriLEDIntensity", colibriLEDIntensity);
            st.SetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            st.SetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            st.SetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }
    }
}
