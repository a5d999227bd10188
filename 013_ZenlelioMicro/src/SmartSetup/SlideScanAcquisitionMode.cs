/*
 * Adapts a slide-scan acquisition in three steps. If the setup lacks a parameter collection for
 * the chosen camera, it registers a fallback collection. It restores LED or HXP lamp intensities
 * from before-track settings captured earlier. It sets per-channel exposure. Exposure starts from
 * the immediate camera parameters and is raised to 20 when at or below the camera's minimum; the
 * adjust factor is then replaced per illumination type, and the exposure time by an explicit
 * per-contrast entry if one is listed. Callers fill ChannelContrastMappingParameters and
 * BeforeTrackSettingsToRestore through their getters before the adapt methods run, and the three
 * adjust factors round-trip through XML storage.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Configuration for the slide scan acquisition mode.
    /// </summary>
    public class SlideScanAcquisitionMode : SmartAcquisitionMode
    {
        private static readonly Diagnostics.ILog2 Log = Diagnostics.Log4NetWrapper.GetLogger(typeof(SlideScanAcquisitionMode));

        public const string PersistenceElement = "SlideScanMode";

        /// <summary>
        /// Only this component id is searched when lamp intensity is copied; other lamp ids are
        /// left alone by AdjustHXPsIntensity.
        /// </summary>
        private static readonly List<ComponentId> HXPComponentIds = new List<ComponentId> 
        { 
            ComponentIds.HXP120V        
        };
         
        /// <summary>
        /// C-tor
        /// </summary>
        public SlideScanAcquisitionMode() : base("SlideScan") { }

        /// <summary>
        /// Defines what exposure time to apply when no exposure time is available from
        /// the "before" device setting.
        /// This parameter collection typically represents a camera device (see ImagingDevice).
        /// </summary>
        public ParameterCollection FallbackCameraParameters { get; set; }

        #region Transmitted Light

        /// <summary>
        /// Exposure adjust factors per illumination type replace whatever factor the immediate
        /// camera parameters supplied; the defaults 0.8, 0.8 and 0.5 stay in force unless
        /// LoadFromXmlCore finds stored values.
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
        /// Container class capturing the necessary exposure time
        /// parameter.
        /// </summary>
        public class ChannelContrastMappingParameter
        {
            /// <summary>
            /// ContrastObject is compared by Equals with the channel's selected contrast object; an
            /// entry with a null ExposureTime still ends the search but leaves the gathered
            /// exposure time in place.
            /// </summary>
            public ChannelContrastObject ContrastObject { get; set; }
            public double? ExposureTime { get; set; }
        }

        /// <summary>
        /// The getter creates the list lazily, so AdaptChannelCore reads this field directly and
        /// treats null the same as an empty list.
        /// </summary>
        private IList<ChannelContrastMappingParameter> channelContrastMappingParameters = null;
        public IList<ChannelContrastMappingParameter> ChannelContrastMappingParameters
        {
            get 
            {
                if (channelContrastMappingParameters == null)
                {
                    channelContrastMappingParameters = new List<ChannelContrastMappingParameter>();
                }
                return channelContrastMappingParameters;
            }
        }

        /// <summary>
        /// Each pair holds a track setup and the before-track hardware setting captured for it.
        /// AdaptTrackCore matches pairs to the current track by the dye name of the first channel.
        /// The list is created lazily, like the mapping list.
        /// </summary>
        private IList<Tuple<TrackSetup, HardwareSetting>> beforeTrackSettingsToRestore = null;
        public IList<Tuple<TrackSetup, HardwareSetting>> BeforeTrackSettingsToRestore
        {
            get 
            {
                if (beforeTrackSettingsToRestore == null)
                {
                    beforeTrackSettingsToRestore = new List<Tuple<TrackSetup, HardwareSetting>>();
                }
                return beforeTrackSettingsToRestore;   
            }
        }

        /// <summary>
        /// Implementation to adapt the acquisition mode.
        /// </summary>
        protected override void AdaptAcquisitionModeCore(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice imagingDevice)
        {
            // The camera's parameter collection is looked up by component id, and the fallback is
            // added only when none exists, so an existing collection is never replaced.
            ParameterCollection detectorGroup = acquisitionModeSetup.DetectorsParameterGroup.Find(imagingDevice.ComponentId);

            if (detectorGroup == null && FallbackCameraParameters != null)
            {
                Log.DebugFormat("AdaptAcquisitionModeCore(): Adding the FallbackCameraParameters " +
                    "because the DetectorsParameterGroup was not found for camera '{0}'", imagingDevice.ComponentId);
                // If the group is missing and no fallback is set, nothing is added and the camera
                // keeps whatever the base setup provides.
                acquisitionModeSetup.DetectorsParameterGroup.Add(FallbackCameraParameters);
            }

            // Runs whether or not a collection was added.
            acquisitionModeSetup.SelectedImagingDevice = imagingDevice.ComponentId;
        }

        /// <summary>
        /// Implementation to adapt the proposed device setting.
        /// </summary>
        protected override void AdaptTrackCore(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting)
        {
            // With no captured settings, the proposed before-track setting is left unchanged.
            if (beforeTrackSettingsToRestore != null && beforeTrackSettingsToRestore.Count > 0)
            {
                Log.DebugFormat("AdaptTrackCore(): Checking 'before track' settings: trackSetup = {0}, beforeTrackSetting = {1}", trackSetup.Name, beforeTrackSetting.Name);
                // check before setting adjustments
                foreach (Tuple<TrackSetup, HardwareSetting> tuple in beforeTrackSettingsToRestore)
                {
                    var originalTrackSetup = tuple.Item1;
                    var originalTrackBeforeSetting = tuple.Item2; 

                    // check the original setting captured when the SlideScanMode was initially set
                    //
                    // test if track setup dye names match: if they match we are setup on the 
                    // same track, so that we can find a proper location for adapting the device settings
                    bool isMatching = IsOriginalBeforeTrackSettingMatching(originalTrackSetup, trackSetup);
                    // Only the first matching pair is applied. LED intensities take precedence: if
                    // any LED intensity was copied, the loop ends without touching the HXP lamp;
                    // otherwise the HXP intensity is copied and the loop ends anyway.
                    if (isMatching)
                    {
                        // should be only one matching track

                        //
                        // LED
                        //
                        if (AdjustLEDsIntensity(originalTrackBeforeSetting, beforeTrackSetting))
                        {
                            break;
                        }

                        //
                        // HXP
                        //
                        AdjustHXPsIntensity(originalTrackBeforeSetting, beforeTrackSetting);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Implementation to adapt the proposed channel setup.
        /// </summary>
        protected override void AdaptChannelCore(ChannelProposal channelProposal, ChannelSetup channelSetup, ImagingDevice imagingDevice, ParameterCollection immediateCameraParameters, CameraFrameSetup cameraFrameSetup)
        {
            double exposureTime, exposureAdjust, eMGain;
            bool isAutoExposureChecked;
            // All four starting values come from the immediate camera parameters; the exposure
            // time and adjust factor may be overridden below.
            GatherChannelCameraParameters(immediateCameraParameters, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out eMGain);

            Camera camera = imagingDevice as Camera;
            if (camera == null)
                throw new InvalidOperationException("The specified imaging device must be a Camera");

            // For example, with a camera minimum of 1, a gathered exposure of 0.5 or 1 becomes 20,
            // while 35 is kept.
            if (exposureTime <= camera.MinExposureTime)
                exposureTime = 20;

            ChannelContrastObject channelContrastObject = channelSetup.SelectedChannelContrastObject;
            // Illumination types other than the three listed keep the exposure adjust gathered
            // from the camera parameters.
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
            
            // check for explicit exposure time
            if (this.channelContrastMappingParameters != null && this.channelContrastMappingParameters.Count > 0)
            {
                // The first entry whose contrast object equals the channel's decides, and later
                // duplicates are ignored. The explicit time is applied after the floor, so it is
                // not raised to 20 even when it is below the camera minimum.
                foreach (ChannelContrastMappingParameter chParam in this.channelContrastMappingParameters)
                {
                    if (chParam.ContrastObject.Equals(channelContrastObject))
                    {
                        if (chParam.ExposureTime.HasValue)
                            exposureTime = (double)chParam.ExposureTime.Value;

                        break;
                    }
                }                
            }
    
            // All five values are written unconditionally, so the frame setup's earlier values
            // never survive this call.
            cameraFrameSetup.ExposureTime = exposureTime;
            cameraFrameSetup.ExposureAdjust = exposureAdjust;
            cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
            cameraFrameSetup.EMGain = eMGain;
            // Only the slide-scan mode sets this flag; the other modes do not touch it.
            cameraFrameSetup.IsShadingReferenceUsed = true;
        }

        /// <summary>
        /// Stored values are read after the base data so that they overwrite the field defaults.
        /// The current value is passed as the fallback, so a missing element keeps 0.8, 0.8 or 0.5.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            transmittedLightExposureAdjust = st.GetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            reflectedLightExposureAdjust = st.GetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            fluorescenceExposureAdjust = st.GetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }

        /// <summary>
        /// Writes, after the base data, the same three element names that LoadFromXmlCore reads.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
            st.SetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
            st.SetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
        }

        /// <summary>
        /// Two tracks match only when both first-channel dye names are non-empty and equal by
        /// ordinal comparison, e.g. "DAPI" matches "DAPI" but not "dapi"; a track with no channels
        /// never matches.
        /// </summary>
        private static bool IsOriginalBeforeTrackSettingMatching(TrackSetup originalTrackSetup, TrackSetup targetTrackSetup)
        {
            string srcDyeName = GetDyeName(originalTrackSetup);
            string dstDyeName = GetDyeName(targetTrackSetup);

            if (!String.IsNullOrEmpty(dstDyeName) && !String.IsNullOrEmpty(srcDyeName))
            {
                // track setup dye names match: if they match we are setup on the 
                // same track, so that we can find a proper location for adapting the device setting
                if (srcDyeName == dstDyeName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first channel is inspected, so tracks whose later channels differ still count
        /// as the same track.
        /// </summary>
        private static string GetDyeName(TrackSetup trackSetup)
        {
            // use first channel
            if (trackSetup.Channels.Count > 0)
            {
                var channelSetup = trackSetup.Channels[0];
                return channelSetup.SelectedChannelContrastObject.Name;
            }
            return null;
        }

        /// <summary>
        /// For each LED id in the base list, copies Intensity from the original to the target
        /// setting only when all of these hold: both settings have a group for that LED, both
        /// IsEnabled flags read as true (an unreadable flag counts as false), and both groups have
        /// an Intensity parameter. Returns true if at least one LED was copied, which tells
        /// AdaptTrackCore to skip the HXP lamp.
        /// </summary>
        private static bool AdjustLEDsIntensity(HardwareSetting originalSetting, HardwareSetting targetSetting)
        {
            Log.DebugFormat("AdjustLEDsIntensity(): Checking LEDs intensity for setting '{0}'", originalSetting.Name);

            bool hasAdjustedIntensity = false;
            foreach (ComponentId id in SmartAcquisitionMode.LEDComponentIds)
            {
                ParameterCollection origGroup = originalSetting.Find(id);
                ParameterCollection targetGroup = targetSetting.Find(id);

                if (origGroup != null && targetGroup != null)
                {
                    // check if LED is enabled
                    Parameter origEnabled = origGroup.Find("IsEnabled");
                    Parameter targetEnabled = targetGroup.Find("IsEnabled");
                    if (origEnabled != null && targetEnabled != null)
                    {
                        bool orgIsEnabled = origEnabled.ToBooleanValue(false);
                        bool targetIsEnabled = targetEnabled.ToBooleanValue(false);
                        if (orgIsEnabled && targetIsEnabled)
                        {
                            Parameter origIntensity = origGroup.Find("Intensity");
                            Parameter targetIntensity = targetGroup.Find("Intensity");

                            if (origIntensity != null && targetIntensity != null)
                            {
                                Log.DebugFormat("AdjustLEDsIntensity(): Adjusting LED '{0}' intensity: {1}", id.ToString(), origIntensity.Value);
                                // The value is copied as is, without scaling.
                                targetIntensity.SetValue(origIntensity.Value);
                                hasAdjustedIntensity = true;
                            }
                        }
                    }
                }
            }
            return hasAdjustedIntensity;
        }

        /// <summary>
        /// Unlike the LED path, there is no IsEnabled check: whenever both settings hold a group
        /// and an Intensity parameter for the lamp, the original intensity is copied.
        /// </summary>
        private static void AdjustHXPsIntensity(HardwareSetting originalSetting, HardwareSetting targetSetting)
        {
            Log.DebugFormat("AdjustHXPsIntensity(): Checking HXPs intensity for setting '{0}'", originalSetting.Name);

            foreach (ComponentId id in HXPComponentIds)
            {
                ParameterCollection origGroup = originalSetting.Find(id);
                ParameterCollection targetGroup = targetSetting.Find(id);

                if (origGroup != null && targetGroup != null)
                {
                    Parameter origIntensity = origGroup.Find("Intensity");
                    Parameter targetIntensity = targetGroup.Find("Intensity");
                    if (origIntensity != null && targetIntensity != null)
                    {
                        Log.DebugFormat("AdjustHXPsIntensity(): Adjusting HXP lamp '{0}' intensity: {1}", id.ToString(), origIntensity.Value);
                        targetIntensity.SetValue(origIntensity.Value);
                    }
                }
            }           
        } 
    }
}
