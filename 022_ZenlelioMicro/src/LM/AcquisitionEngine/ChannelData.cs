/*
 * One acquisition channel: the stored channel setup plus display mapping values, dye details and
 * the camera it images with. LoadFromXmlCore reads these and, for older experiment versions,
 * recovers the imaging device name from the older layout. InitializeAfterLoading must run
 * afterwards. It takes the detector parameters of that device from the block's acquisition mode
 * setup, overlays the channel's own activated device parameters, and lets the hardware component
 * validate the result into ValidatedCameraParameters. The merge methods contribute no hardware
 * settings.
 */
using System;
using System.Linq;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows.Media;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The acquisition channel parameter set.
    /// See MHscanIntManager::fetchChannelInfo() for details.
    /// </summary>
    public class ChannelData : Acquisition.ChannelSetup
    {
        /// <summary>
        /// Set only by the TrackData constructor overload; channels built with the parameterless
        /// constructor, such as those of CameraLiveData, have no track.
        /// </summary>
        public TrackData Track { get; private set; }

        public string ShortName { get; private set; }

        public IlluminationType IlluminationType { get; private set; }

        public double DyeMaxEmission { get; private set; }

        public double DyeMaxExcitation { get; private set; }

        public String DyeId { get; private set; }

        public Guid DyeDatabaseId { get; private set; }

        /// <summary>
        /// Filled by InitializeAfterLoading from the hardware manager; null when the name is
        /// unknown there or the component is not a data grabber.
        /// </summary>
        public IDataGrabberComponent ImagingDevice { get; internal set; }

        public string ImagingDeviceName { get; internal set; }

        /// <summary>
        /// Starts as an empty collection and is reassigned by InitializeAfterLoading, but only for
        /// activated channels whose block has an acquisition mode setup.
        /// </summary>
        public ParameterCollection ValidatedCameraParameters { get; internal set; }

        // Display parameters
        public double? DisplayGamma { get; private set; }

        public double? DisplayLow { get; private set; }

        public double? DisplayHigh { get; private set; }

        public double? DisplayLowerBestFit { get; private set; }

        public double? DisplayUpperBestFit { get; private set; }

        public int? DisplayComponentBitCount { get; private set; }

        public bool? DisplayIsAutoApplyEnabled { get; private set; }

        public AutoMappingMode? DisplayAutoApplyMode { get; private set; }

        // The flags.
        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        public ChannelData()
        {
            ImagingDeviceName = string.Empty;
            ValidatedCameraParameters = new ParameterCollection();
            // New channels default to a white pseudo colour.
            PseudoColor = Color.FromRgb(255, 255, 255);
        }

        public ChannelData(TrackData track)
            : this()
        {
            Track = track;
        }

        public void RecalculateFlags()
        {
            // IsReallyExecuted mirrors IsActivated at the time of the call, and
            // IsReallyImageAcquired is always reset to false here.
            IsReallyExecuted = IsActivated;
            IsReallyImageAcquired = false;
        }

        //
        // IDependencySetup implementation
        //

        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            // Use the valid camera parameters of the master track.
            if (IsActivated)
            {
                // Requires ImagingDeviceName to be loaded already; with no acquisition mode setup
                // in the block, the channel keeps its previous ValidatedCameraParameters and
                // ImagingDevice.
                AcquisitionModeData setup = block.AcquisitionModeData();
                if (setup != null)
                {
                    // OpenById gives the detector group's collection for this device, adding one when
                    // there is none. It is cloned, and the writes below go to the object Clone()
                    // returns rather than to the collection held by the acquisition mode setup.
                    ValidatedCameraParameters = setup.DetectorsParameterGroup.OpenById(new ComponentId(ImagingDeviceName)).Clone();

                    // Update camera parameters with imaging info. (see the code trunk 
                    // getDfwChannelAcqParameter() function for details)
                    if (DataGrabberSetup != null)
                    {
                        // Only activated device parameters are applied: a name already present
                        // gets its value overwritten and a new name is added. For example, a
                        // detector collection with Exposure 10 and an activated channel Exposure
                        // 20 ends with Exposure 20, while an inactive channel value is ignored.
                        foreach (var parameter in DataGrabberSetup.DeviceParameters)
                        {
                            if (parameter.IsActivated)
                            {
                                if (ValidatedCameraParameters.Contains(parameter.Name))
                                {
                                    ValidatedCameraParameters[parameter.Name].Value = parameter.Value;
                                }
                                else
                                {
                                    ValidatedCameraParameters.Add(parameter);
                                }
                            }
                        }
                    }

                    // Get the actual imaging device and check.
                    ImagingDevice = HardwareManager.Instance.HardwareComponentById(ImagingDeviceName) as IDataGrabberComponent;
                    // Without a matching data grabber, the merged but unvalidated parameters are
                    // kept.
                    if (ImagingDevice != null)
                    {
                        ParameterCollection validatedParameters;
                        // Validation yields a separate collection through the out parameter, which
                        // replaces the merged one below.
                        ImagingDevice.ValidateParameters(ValidatedCameraParameters, out validatedParameters);

                        // Copy id since ValidateParameter will remove it!
                        validatedParameters.Id = ValidatedCameraParameters.Id;
                        ValidatedCameraParameters = validatedParameters;
                    }
                }
            }
        }

        public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Load the display parameters.
            if (st.HasElement("Gamma"))
            {
                // Each display value becomes null when its element is absent, so consumers can
                // tell a missing stored value from a stored zero.
                DisplayGamma = st.GetElementValue("Gamma", 0.0);
            }
            else
            {
                DisplayGamma = null;
            }

            if (st.HasElement("Low"))
            {
                DisplayLow = st.GetElementValue("Low", 0.0);
            }
            else
            {
                DisplayLow = null;
            }

            if (st.HasElement("High"))
            {
                DisplayHigh = st.GetElementValue("High", 0.0);
            }
            else
            {
                DisplayHigh = null;
            }

            if (st.HasElement("LowerBestFit"))
            {
                DisplayLowerBestFit = st.GetElementValue("LowerBestFit", 0.0);
            }
            else
            {
                DisplayLowerBestFit = null;
            }

            if (st.HasElement("UpperBestFit"))
            {
                DisplayUpperBestFit = st.GetElementValue("UpperBestFit", 0.0);
            }
            else
            {
                DisplayUpperBestFit = null;
            }

            if (st.HasElement("BitCountRange"))
            {
                DisplayComponentBitCount = st.GetElementValue("BitCountRange", 8);
            }
            else
            {
                DisplayComponentBitCount = null;
            }

            if (st.HasElement("IsAutoApplyEnabled"))
            {
                DisplayIsAutoApplyEnabled = st.GetElementValue("IsAutoApplyEnabled", false);
            }
            else
            {
                DisplayIsAutoApplyEnabled = null;
            }

            if (st.HasElement("AutoApplyMode"))
            {
                // The stored text is converted to AutoMappingMode, with BestFit given as the
                // fallback value.
                DisplayAutoApplyMode = PropertyConverter.GetEnumFromString(st.GetElementValue("AutoApplyMode", string.Empty), AutoMappingMode.BestFit);
            }
            else
            {
                DisplayAutoApplyMode = null;
            }

            // Ad-hoc upgrade from version 1.0 and 1.1. MOSAL 5260.

            ParameterCollection validCameraParameters = null;
            // Only experiments of version 1.0 and 1.1 take an upgrade path; for other versions
            // this method leaves ImagingDeviceName unchanged.
            double version = Acquisition.HardwareExperiment.GetVersionFromUserState(st);

            if (version == 1.0)
            {
                // Version 1.0 stores the device name directly in SelectedCamera.
                ImagingDeviceName = st.GetElementValue("SelectedCamera", string.Empty);

                // Load the original collection.
                var deviceParameters = st.GetElement("DeviceParameters");
                if (deviceParameters != null)
                {
                    validCameraParameters = new ParameterCollection(ComponentId.FromString(ImagingDeviceName));
                    deviceParameters.LoadElementData(validCameraParameters);
                }
            }
            else
            {
                if (version == 1.1)
                {
                    // Load the original collection.
                    var imagingDeviceSetup = st.GetElement("DataGrabberSetup");
                    if (imagingDeviceSetup != null)
                    {
                        var setupElements = imagingDeviceSetup.GetElements();
                        // Every child of DataGrabberSetup is checked in order: a CameraFrameSetup
                        // supplies the id of its selected imaging device and an
                        // LsmAcquisitionSetup supplies a fixed device name; if both occur, the
                        // later element decides.
                        for (int i = 0; i < setupElements.Length; ++i)
                        {
                            if (setupElements[i].Name.Equals("CameraFrameSetup", StringComparison.Ordinal) == true)
                            {
                                var setup = new Acquisition.CameraFrameSetup();
                                setupElements[i].LoadElementData(setup);
                                ImagingDeviceName = setup.SelectedImagingDevice.Id;
                                validCameraParameters = setup.DeviceParameters;
                            }

                            if (setupElements[i].Name.Equals("LsmAcquisitionSetup", StringComparison.Ordinal) == true)
                            {
                                ImagingDeviceName = "MTBLSM700ImagingDevice";
                            }
                        }
                    }
                }
            }

            // Load dye info
            IXStorage additionalDyeInformation = st.GetElement("AdditionalDyeInformation");
            // Dye values are set only when AdditionalDyeInformation exists; otherwise they keep
            // what they held before this load.
            if (additionalDyeInformation != null)
            {
                ShortName = additionalDyeInformation.GetElementValue("ShortName", string.Empty);
                IlluminationType = additionalDyeInformation.GetConvertedElementValue<IlluminationType>("IlluminationType", default(IlluminationType));
                DyeMaxEmission = additionalDyeInformation.GetElementValue("DyeMaxEmission", 0.0);
                DyeMaxExcitation = additionalDyeInformation.GetElementValue("DyeMaxExcitation", 0.0);
                DyeId = additionalDyeInformation.GetElementValue("DyeId", string.Empty);

                // An unparseable DyeDatabaseId stores Guid.Empty, since TryParse leaves the out
                // value empty on failure; a missing element leaves the previous id.
                if (additionalDyeInformation.HasElement("DyeDatabaseId"))
                {
                    Guid guid;
                    Guid.TryParse(additionalDyeInformation.GetElementValue("DyeDatabaseId", string.Empty), out guid);
                    DyeDatabaseId = guid;
                }
            }
        }
    }
}
