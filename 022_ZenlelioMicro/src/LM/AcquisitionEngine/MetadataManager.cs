/*
 * Fills the image metadata for an acquisition from two sources: the channel settings and a
 * ParameterCollectionGroup snapshot of the hardware state. Initialize looks up a fixed set of
 * stand components by ID and caches them in fields, and every fill method reads those fields, so
 * Initialize must run first; until it does, all component fields are null and the sections that
 * depend on them are skipped. FillChannelMetadata writes the per-channel values into one
 * DimensionChannelMetadata and adds detector, light source, filter set, dichroic and filter
 * entries to the shared InstrumentMetadata. FillGlobalMetadata writes the objective, tube lenses,
 * scaling, microscope type, z-stack spacing, scenes, phase dimension, application and user fields.
 * FillImageAcquisitionData builds a single ChannelData from the current full hardware state and
 * the snap parameters, derives its contrast with GetContrast, and calls both fill methods with a
 * null context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Components.ApoTome;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Fills the image metadata from the channel data and the hardware state.
    /// </summary>
    internal class MetadataManager
    {
        #region private members

        /// <summary>
        /// Holds the single instance. The Lazy constructor that takes only a factory uses
        /// thread-safe ExecutionAndPublication mode, so the private constructor runs once even if
        /// several threads read Instance for the first time together.
        /// </summary>
        private static readonly Lazy<MetadataManager> Lazy = new Lazy<MetadataManager>(() =>
                                                                                        {
                                                                                            return new MetadataManager();
                                                                                        });

        /// <summary>
        /// Logger for the debug traces written by Initialize and Uninitialize.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MetadataManager));

        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(MetadataManager));

        /// <summary>
        /// Reflected-light and fluorescence lamp component IDs that GetLampIntensityByLampChangerID
        /// scans in list order when the reflected-light lamp changer gives no successor ID. The
        /// first ID that resolves to a continuous component with a non-empty intensity string is
        /// used, so the order of this list sets the priority. The external-lamp ID is also in the
        /// transmitted list, so it can be reported for either illumination side.
        /// </summary>
        private static List<string> reflectedLightLamps = new List<string>() { "MTBRLHalogenLamp",
                                                                               "MTBReoRLLamp",
                                                                               "MTBFluoLamp",
                                                                               "MTBHXPLamp",
                                                                               "MTBReoFlLED",
                                                                               "MTBReoFlLED2",
                                                                               "MTBExtLamp",
                                                                               "MTBRLPrescanLamp",
                                                                               "MTBFiberlight1",
                                                                               "MTBFiberlight2",
                                                                               "MTBFiberlight3",
                                                                               "MTBOtherLamp_Fiberlight1",
                                                                               "MTBOtherLamp_Fiberlight2",
                                                                               "MTBOtherLamp_Fiberlight3",
                                                                               "MTBOtherLamp",
                                                                               "MTBOtherLamp_MTBElnerioSD62",
                                                                               "MTBOtherLamp_MTBRLLampPort",
                                                                               "MTBOtherLamp_MTBFLLEDShutter",
                                                                               "MTBOtherLamp_MTBRLLampChanger_left",
                                                                               "MTBOtherLamp_MTBRLLampChanger_right",
                                                                               "MTBLED1",
                                                                               "MTBLED2",
                                                                               "MTBLED3",
                                                                               "MTBLED4",
                                                                               "MTBAOTF1LaserLine1",
                                                                               "MTBAOTF1LaserLine2",
                                                                               "MTBAOTF1LaserLine3",
                                                                               "MTBAOTF1LaserLine4",
                                                                               "MTBAOTF1LaserLine5",
                                                                               "MTBAOTF1LaserLine6",
                                                                               "MTBAOTF2LaserLine1",
                                                                               "MTBAOTF2LaserLine2",
                                                                               "MTBAOTF2LaserLine3",
                                                                               "MTBAOTF2LaserLine4",
                                                                               "MTBAOTF2LaserLine5",
                                                                               "MTBAOTF2LaserLine6",
                                                                               "MTBCSULaserLine1",
                                                                               "MTBCSULaserLine2",
                                                                               "MTBCSULaserLine3",
                                                                               "MTBCSULaserLine4",
                                                                               "MTBCSULaserLine5",
                                                                               "MTBCSULaserLine6",
                                                                               "MTBFRAPLaserLine1",
                                                                               "MTBFRAPLaserLine2",
                                                                               "MTBFRAPLaserLine3",
                                                                               "MTBFRAPLaserLine4",
                                                                               "MTBFRAPLaserLine5",
                                                                               "MTBFRAPLaserLine6",
                                                                               "MTBTIRFLaserLine1",
                                                                               "MTBTIRFLaserLine2",
                                                                               "MTBTIRFLaserLine3",
                                                                               "MTBTIRFLaserLine4",
                                                                               "MTBTIRFLaserLine5",
                                                                               "MTBTIRFLaserLine6"};

        /// <summary>
        /// Transmitted-light lamp component IDs, scanned in order and with the same first-match
        /// rule as the reflected list, used when the transmitted-light lamp changer gives no
        /// successor ID.
        /// </summary>
        private static List<string> transmittedLightLamps = new List<string>() { "MTBTLHalogenLamp",
                                                                                 "MTBReoTLLamp",
                                                                                 "MTBDL450Lamp",
                                                                                 "MTBExtLamp",
                                                                                 "MTBTLPrescanLamp",
                                                                                 "MTBOtherLamp_MTBTLLampPort",
                                                                                 "MTBOtherLamp_MTBTLLampChanger_left",
                                                                                 "MTBOtherLamp_MTBTLLampChanger_right"};

        #endregion

        #region internal members

        /// <summary>
        /// Transmitted-light aperture stop servo. It is read only for the condenser NA, and only
        /// when its configured position unit is "NA".
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbServo condenser;

        /// <summary>
        /// Condenser contrast changer. Only GetContrast consults it, and only when the reflector
        /// turret sits on an empty position.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbChanger contrastChanger;

        /// <summary>
        /// Objective turret. FillGlobalMetadata uses it for the objective entry and its scaling;
        /// GetContrast uses it to check which contrast methods the current objective supports.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbChanger objectiveChanger;

        /// <summary>
        /// Optovar changer. It produces a tube lens entry only when it lies before the camera
        /// adapter in the observation path.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbChanger optovarChanger;

        /// <summary>
        /// Reflector turret. It is used in three places: the filter set in FillChannelMetadata, the
        /// reflector scaling in FillGlobalMetadata, and the contrast decision in GetContrast.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbChanger reflectorChanger;

        /// <summary>
        /// Focus drive. Its direction setting fixes the sign of the z-stack interval written by
        /// FillGlobalMetadata.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbFocus focus;

        /// <summary>
        /// Structured-illumination device. A non-null value is one of the preconditions for
        /// isSimActivated, and its configuration supplies the grids, line frequencies, orientation
        /// and stand magnification used to compute the grating period.
        /// </summary>
        private ApoTomeHardwareDevice apoTomeHardware;

        /// <summary>
        /// TIRF angle adjuster. It supplies the angle range and the penetration-depth calculator,
        /// and is read only for channels whose acquisition mode is "TIRF".
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbTirfAngularAdjust tirf;

        /// <summary>
        /// Eyepiece component. It supplies the total magnification and, together with the zoom, the
        /// depth of focus.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbEyepiece eyepiece;

        /// <summary>
        /// Zoom servo. When present, its position value replaces the optovar scaling written
        /// earlier and is also stored as the zoom magnification.
        /// </summary>
        private Zenlelio.Micro.Components.Mtb.MtbServo zoom;

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="MetadataManager"/> class from being created.
        /// </summary>
        private MetadataManager() 
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static MetadataManager Instance
        {
            // The first read creates the instance through the Lazy field; every later read returns
            // the same object.
            get
            {
                return Lazy.Value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Each lookup uses an `as` cast, so a component that is missing or has a different
            // type leaves its field null instead of throwing. Calling Initialize again resolves
            // all ten fields anew.
            Log.Debug("Initialize()");
            condenser = HardwareManager.Instance.HardwareComponentById("MTBTLApertureStop") as MtbServo;
            contrastChanger = HardwareManager.Instance.HardwareComponentById("MTBCondenserContrastChanger") as MtbChanger;
            objectiveChanger = HardwareManager.Instance.HardwareComponentById("MTBObjectiveChanger") as MtbChanger;
            optovarChanger = HardwareManager.Instance.HardwareComponentById("MTBOptovarChanger") as MtbChanger;
            reflectorChanger = HardwareManager.Instance.HardwareComponentById("MTBReflectorChanger") as MtbChanger;
            focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            apoTomeHardware = HardwareManager.Instance.HardwareComponentById("ApoTome") as ApoTomeHardwareDevice;
            tirf = HardwareManager.Instance.HardwareComponentById("MTBTIRFAngle") as MtbTirfAngularAdjust;
            eyepiece = HardwareManager.Instance.HardwareComponentById("MTBEyePiece") as MtbEyepiece;
            zoom = HardwareManager.Instance.HardwareComponentById("MTBZoom") as MtbServo;
        }

        /// <summary>
        /// Uninitializes this instance.
        /// </summary>
        public void Uninitialize()
        {
            // Only writes a trace; the cached component fields keep their references, so fill
            // calls made afterwards still use them.
            Log.Debug("Initialize()");
        }

        /// <summary>
        /// Fill the metadata structure for a channel with the given parameters
        /// </summary>
        /// <param name="context">The experiment context.</param>
        /// <param name="channelMetadata">the channel metadata.</param>
        /// <param name="instrumentMetadata">the instrument metadata.</param>
        /// <param name="channel">The channels.</param>
        /// <param name="hardwareState">The hardware.</param>
        internal void FillChannelMetadata(ExperimentContext context,
                                          DimensionChannelMetadata channelMetadata,
                                          InstrumentMetadata instrumentMetadata,
                                          ChannelData channel,
                                          ParameterCollectionGroup hardwareState)
        {
            // Pixeltype
            Parameter pixelType = channel.ValidatedCameraParameters.Find(ParameterConstants.ImagePixelType);
            // Gray8 is the fallback when the camera parameters carry no pixel type. The same value
            // is passed to GetEnumFromString as its default when the stored string cannot be
            // parsed.
            PixelType pixelTypeEnum = PixelType.Gray8;
            if (pixelType != null)
            {
                pixelTypeEnum = pixelType.Value.GetEnumFromString(pixelTypeEnum);
            }

            channelMetadata.PixelType = pixelTypeEnum;
            
            // ComponentBitCount
            Parameter componentBitCount = channel.ValidatedCameraParameters.Find(ParameterConstants.ValidBits);

            // Starts from the bit count that the pixel type implies, then lets a ValidBits
            // parameter override it. For example, a ValidBits value of 12 gives 12 whatever the
            // pixel type's own width is.
            int componentBitCountValue = PixelHelper.GetComponentBitCount(pixelTypeEnum);
            if (componentBitCount != null)
            {
                componentBitCountValue = componentBitCount.ToInt32Value(componentBitCountValue);
            }

            channelMetadata.ComponentBitCount = componentBitCountValue;

            // Name
            channelMetadata.Name = channel.Name;
            
            // ExcitationWavelength and EmissionWavelength
            if (channel.DyeMaxExcitation > 0)
            {
                // Only positive wavelengths are written. A zero or negative dye maximum leaves the
                // metadata default in place, and the same rule applies to emission below.
                channelMetadata.ExcitationWavelength = channel.DyeMaxExcitation;
            }

            if (channel.DyeMaxEmission > 0)
            {
                channelMetadata.EmissionWavelength = channel.DyeMaxEmission;
            }

            // DyeId and DyeDbId
            if (!string.IsNullOrWhiteSpace(channel.DyeId))
            {
                channelMetadata.DyeId = channel.DyeId;
            }

            // Guid.Empty means the dye has no database entry, so in that case no DyeDatabaseId
            // string is written.
            if (!channel.DyeDatabaseId.Equals(Guid.Empty))
            {
                channelMetadata.DyeDatabaseId = channel.DyeDatabaseId.ToString();
            }

            // Color
            channelMetadata.Color = channel.PseudoColor;

            // Fluor
            if (!string.IsNullOrWhiteSpace(channel.SelectedChannelContrastObject.Name))
            {
                // The name of the selected contrast object is stored as the fluor, and only when
                // it is not blank.
                channelMetadata.Fluor = channel.SelectedChannelContrastObject.Name;
            }

            // The imaging device is treated as a detector only if it is a data grabber. A null
            // result here skips the detector, acquisition mode and section thickness sections.
            var detector = HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as IDataGrabberComponent;

            Parameter param;

            // Computed once and reused twice: it replaces the detector's acquisition mode, and it
            // gates the grating period calculation further down.
            bool isSimActivated = false;

            // Every link must be present: the structured-illumination device, a detector, a track
            // that is not excluded from it, and a context whose block has the phase setup
            // activated. FillImageAcquisitionData passes a null context, so the flag stays false
            // on that path.
            if (apoTomeHardware != null && detector != null && channel.Track != null && !channel.Track.IsDisabledForApoTome && context != null)
            {
                var experimentBlock = context.ExperimentBlock as AcquisitionBlockData;
                if (experimentBlock != null)
                {
                    var apoTomePhaseData = experimentBlock.GetDimensionSetup<ApoTomePhaseData>();
                    if (apoTomePhaseData != null && apoTomePhaseData.IsActivated)
                    {
                        isSimActivated = true;
                    }
                }
            }

            if (detector != null)
            {
                // The detector entry is keyed by the camera's configured name, and the channel
                // refers to it through the id that Open returns.
                var id = detector.Configuration.Name;

                // Detector
                var detectorMetadata = instrumentMetadata.Detectors.Open("Detector:" + id);
                channelMetadata.DetectorSettings.DetectorRef.Id = detectorMetadata.Id;

                // Name
                detectorMetadata.Name = id;

                // Model
                detectorMetadata.Manufacturer.Model = detector.Configuration.Model;

                // The gamma default is set to 1.0 only when the model string contains this one
                // camera model name; all other models keep whatever default the metadata has.
                if (detectorMetadata.Manufacturer.Model.Contains("CydaViaERc5s"))
                {
                    detectorMetadata.GammaDefault = 1.0;
                }

                // DetectorAdapter
                if (detector is ICameraComponent && (detector as ICameraComponent).CameraAdapter != null)
                {
                    // The adapter model is filled only for camera components that have an adapter
                    // attached; other data grabbers skip it.
                    detectorMetadata.DetectorAdapter.Manufacturer.Model = (detector as ICameraComponent).CameraAdapter.Configuration.Name;
                }

                // Binning
                param = channel.ValidatedCameraParameters.Find(ParameterConstants.Binning);

                if (param != null)
                {
                    // The binning value is stored verbatim as a string, not parsed.
                    channelMetadata.DetectorSettings.BinningString = param.Value;
                }

                // EMGain
                param = channel.ValidatedCameraParameters.Find(ParameterConstants.EMGain);

                // When EM gain lock is on and a lock gain parameter exists, the lock gain replaces
                // the plain EM gain. For example, EMGain 200 with the lock on and lock gain 50
                // stores 50; with the lock off it stores 200.
                Parameter lockParam = channel.ValidatedCameraParameters.Find(ParameterConstants.EMGainLock);

                if (lockParam != null && lockParam.ToBooleanValue(false))
                {
                    Parameter lockGain = channel.ValidatedCameraParameters.Find(ParameterConstants.EMGainLockGain);

                    if (lockGain != null)
                    {
                        param = lockGain;
                    }
                }

                if (param != null)
                {
                    // If the value cannot be converted, 0.0 is written.
                    channelMetadata.DetectorSettings.EMGain = param.ToDoubleValue(0.0);
                }

                // AcquisitionMode
                if (isSimActivated)
                {
                    // A structured-illumination channel always gets this mode, which also means
                    // the later "TIRF" comparisons never match it.
                    channelMetadata.AcquisitionMode = "StructuredIllumination";
                }
                else
                {
                    channelMetadata.AcquisitionMode = detector.AcquisitionMode;
                }
            }

            // ExposureTime
            param = channel.ValidatedCameraParameters.Find(ParameterConstants.ExposureTime);

            if (param != null)
            {
                // Milliseconds are converted to whole nanoseconds. For example, 12.5 ms becomes
                // 12500000. The cast to long drops any fraction of a nanosecond, and a NaN value
                // writes nothing.
                var exposureTimeInMs = param.ToDoubleValue(0.0);

                if (!double.IsNaN(exposureTimeInMs))
                {
                    // convert ms in ns
                    var ms = TimeSpanUnitItem.FromMilliseconds(exposureTimeInMs);
                    channelMetadata.ExposureTimeString = ((long)ms.TotalNanoseconds).ToString();
                }
            }

            // SectionThickness
            if (detector != null)
            {
                // be careful: the apotime parameter is just a copy of the camera parameter and needs to much memory therefore
                var detectorId = detector.ComponentId;
                // Each of the three blocks below can replace this value, and they run in a fixed
                // order. If more than one matches, the CSU block wins over the VVE block, which
                // wins over the processing block.
                Parameter sectionThicknessParam = null;

                var apoTomeParameters = hardwareState.Find(ComponentIds.ApoTomeProcessing);
                var vveParameters = hardwareState.Find(ComponentIds.VivaTome);
                var cbsKosmosParameters = hardwareState.Find(ComponentIds.CSUControl);

                // OpticalSectionDepth/SliceThickness for ApoTome
                if (apoTomeParameters != null)
                {
                    var apoTomeGenericCamera = apoTomeParameters.Find(ParameterConstants.ApoTomeGenericCamera);
                    // The processing parameters apply only when their configured camera ID equals
                    // this detector's component ID.
                    string cameraId = apoTomeGenericCamera.Value;

                    if (detectorId == cameraId)
                    {
                        var acquisitionModeParameter = apoTomeParameters.Find(ParameterConstants.ApoTomeAcquisitionMode);
                        // An unparsable mode defaults to Raw, so only an explicit Optical mode
                        // yields a section depth.
                        ApoTomeAcquisitionMode apoTomeAcquisitionMode = acquisitionModeParameter.Value.GetEnumFromString(ApoTomeAcquisitionMode.Raw);
                        if (apoTomeAcquisitionMode == ApoTomeAcquisitionMode.OpticalSectioning)
                        {
                            sectionThicknessParam = apoTomeParameters.Find(ParameterConstants.OpticalSectionDepth);
                        }
                    }
                }

                // OpticalSectionDepth/SliceThickness for VVE
                if (vveParameters != null)
                {
                    // Only the one camera ID compared here takes its depth from vveParameters. An
                    // unparsable mode defaults to Level4, so only ConfocalSolid is used.
                    if (ComponentId.FromString(detectorId).Primary == "MTBCamera_MTBElnerioSD62")
                    {
                        var acquisitionModeParameter = vveParameters.Find(ParameterConstants.AcquisitionProcessingMode);
                        VivaTomeImageProcessingMode vveAcquisitionMode = acquisitionModeParameter.Value.GetEnumFromString(VivaTomeImageProcessingMode.Level4);
                        if (vveAcquisitionMode == VivaTomeImageProcessingMode.ConfocalSolid)
                        {
                            sectionThicknessParam = vveParameters.Find(ParameterConstants.OpticalSectionDepth);
                        }
                    }
                }

                if (cbsKosmosParameters != null)
                {
                    // Either of the two camera IDs compared here takes its depth from the CSU
                    // control parameters, whatever mode they are in.
                    if ((ComponentId.FromString(detectorId).Primary == "MTBCamera_MTBCSU_Left")
                        || (ComponentId.FromString(detectorId).Primary == "MTBCamera_MTBCSU_Top"))
                    {
                        sectionThicknessParam = cbsKosmosParameters.Find(ParameterConstants.OpticalSectionDepth);
                    }
                }

                if (sectionThicknessParam != null)
                {
                    // If the selected parameter holds no number, 0.0 is written.
                    channelMetadata.SectionThickness = sectionThicknessParam.ToDoubleValue(0.0);
                }
            }

            // only the selected contrast object
            if (channel.SelectedChannelContrastObject != null)
            {
                // Returns the lamp component and its formatted intensity for the illumination
                // side. First is null when no usable lamp is found, and in that case no light
                // source entry is created at all.
                var light = GetLampIntensity(channel.SelectedChannelContrastObject.IlluminationType, hardwareState);
                if (light.First != null)
                {
                    // The id is numbered from the current count, so the third source becomes
                    // "LightSource:3". Every call therefore adds a new entry, even for a lamp
                    // already listed by another channel.
                    var lightsourceMetadata = instrumentMetadata.LightSources.Open(string.Format("LightSource:{0}", instrumentMetadata.LightSources.Count + 1));
                    lightsourceMetadata.Name = light.First.Configuration.Name;

                    // The type checks run in this order and only the first matching branch
                    // applies. An MtbLamp whose lamp type is not listed here gets no light source
                    // type.
                    if (light.First is MtbLamp)
                    {
                        switch ((light.First as MtbLamp).Configuration.LampType)
                        {
                            case LampType.Bulb:
                                lightsourceMetadata.LightSourceType.Filament.Type = "Halogen";
                                break;
                            case LampType.LED:
                            case LampType.MultipleColorLED:
                                lightsourceMetadata.LightSourceType.LightEmittingDiode.SetModified();
                                break;
                            case LampType.Laser:
                                lightsourceMetadata.LightSourceType.Laser.SetModified();
                                break;
                            case LampType.Arc:
                                lightsourceMetadata.LightSourceType.Arc.Type = "Other";
                                break;
                        }
                    }
                    else if (light.First is MtbFluorescenceLamp)
                    {
                        // Fluorescence lamps are always recorded as an arc of type "Other".
                        lightsourceMetadata.LightSourceType.Arc.Type = "Other";
                    }
                    else if (light.First is MtbLED)
                    {
                        var config = light.First.Configuration as LEDConfiguration;
                        if (config != null)
                        {
                            // The LED type is marked only when the configuration really is an
                            // LEDConfiguration.
                            lightsourceMetadata.LightSourceType.LightEmittingDiode.SetModified();
                        }
                    }
                    else if (light.First is MtbLaserLine)
                    {
                        var config = light.First.Configuration as LaserLineConfiguration;
                        if (config != null)
                        {
                            // This lamp class's wavelength needs an explicit double cast; the RT
                            // laser line below assigns its wavelength directly.
                            lightsourceMetadata.LightSourceType.Laser.Wavelength = (double)config.Wavelength;
                            lightsourceMetadata.LightSourceType.Laser.SetModified();
                        }
                    }
                    else if (light.First is MtbRtLaserLine)
                    {
                        var config = light.First.Configuration as RTLaserLineConfiguration;
                        if (config != null)
                        {
                            lightsourceMetadata.LightSourceType.Laser.Wavelength = config.Wavelength;
                            lightsourceMetadata.LightSourceType.Laser.SetModified();
                        }
                    }

                    // The settings object links to the source through its id and is added to the
                    // channel only inside this branch.
                    var lightSettingsMetadata = new LightSourceSettingsMetadata();
                    lightSettingsMetadata.LightSourceRef.Id = lightsourceMetadata.Id;
                    // Holds a string such as "42.50 %" built by GetLampIntensityByComponentID. It
                    // is empty when the lamp gives no intensity, and then nothing is written.
                    if (!string.IsNullOrEmpty(light.Second))
                    {
                        lightSettingsMetadata.Intensity = light.Second;
                    }

                    // Compares against the acquisition mode set above. Without a detector that
                    // value was never set in this call.
                    if (channelMetadata.AcquisitionMode == "TIRF")
                    {
                        if (tirf != null)
                        {
                            // The angle range comes from the adjuster's configured minimum and
                            // maximum positions.
                            lightsourceMetadata.LightSourceType.TIRF.MaxAngle = tirf.Configuration.MaxPosition;
                            lightsourceMetadata.LightSourceType.TIRF.MinAngle = tirf.Configuration.MinPosition;
                        }

                        var tirfParameters = hardwareState.Find(ComponentIds.TIRFSlider);
                        if (tirfParameters != null)
                        {
                            var tirfAngleParamter = tirfParameters.Find(ParameterConstants.TIRFAngle);
                            var tirfCalibratedParameter = tirfParameters.Find(ParameterConstants.IsTIRFAngleCalibrated);
                            if (tirfAngleParamter != null)
                            {
                                lightSettingsMetadata.TIRFAngle = tirfAngleParamter.ToDoubleValue(0.0);

                                if (tirf != null && tirf.Calculator != null)
                                {
                                    // The penetration depth is computed from the fixed first
                                    // argument 550 and the angle just stored, and only when the
                                    // adjuster and its calculator exist.
                                    lightSettingsMetadata.TIRFDepthOfPenetration = tirf.Calculator.CalculatePenetrationDepthFromIncidentAngle(550, lightSettingsMetadata.TIRFAngle);
                                }

                            }

                            if (tirfCalibratedParameter != null)
                            {
                                // If the value cannot be converted, the flag is false.
                                lightSettingsMetadata.IsTIRFCalibrated = tirfCalibratedParameter.ToBooleanValue(false);
                            }
                        }
                    }

                    channelMetadata.LightSourcesSettings.Add(lightSettingsMetadata);
                }
            }

            // reflector data only when a reflector changer exist
            if (reflectorChanger != null)
            {
                // Returns the configuration of the turret's current element in this hardware
                // state, or null, in which case "Empty" is recorded.
                var changerElementConfiguration = reflectorChanger.GetChangerElementConfiguration(hardwareState);

                if (changerElementConfiguration != null)
                {
                    // Only a ReflectorConfiguration carries wavelength areas. Any other element
                    // type records just its name.
                    var reflectorConfig = changerElementConfiguration as ReflectorConfiguration;

                    if (reflectorConfig != null)
                    {
                        channelMetadata.Reflector = reflectorConfig.Name;

                        var filterSetCollection = instrumentMetadata.FilterSets;
                        var dichroicCollection = instrumentMetadata.Dichroics;
                        var filterCollection = instrumentMetadata.Filters;

                        // The filter set and the dichroic are numbered from each collection's
                        // current count, and the channel and the set refer to them by id.
                        var filterSet = filterSetCollection.Open(string.Format("FilterSet:{0}", filterSetCollection.Count + 1));
                        channelMetadata.FilterSetRef.Id = filterSet.Id;

                        var dichroic = dichroicCollection.Open(string.Format("Dichroic:{0}", dichroicCollection.Count + 1));
                        filterSet.DichroicRef.Id = dichroic.Id;

                        // Every wavelength area adds one excitation filter, one emission filter
                        // and one beam-splitter wavelength. With an empty Filters collection and
                        // two areas, the ids come out as Filter:1 and Filter:3 for excitation and
                        // Filter:2 and Filter:4 for emission, provided each Open adds an entry.
                        foreach (var wavelengthArea in reflectorConfig.WavelengthAreas)
                        {
                            var exFilter = filterCollection.Open(string.Format("Filter:{0}", filterCollection.Count + 1));
                            exFilter.TransmittanceRange.CutIn = wavelengthArea.ExcitationLow;
                            exFilter.TransmittanceRange.CutOut = wavelengthArea.ExcitationHigh;

                            filterSet.ExcitationFilterReferences.Add(new ObjectReference { Id = exFilter.Id });

                            var emFilter = filterCollection.Open(string.Format("Filter:{0}", filterCollection.Count + 1));
                            emFilter.TransmittanceRange.CutIn = wavelengthArea.EmissionLow;
                            emFilter.TransmittanceRange.CutOut = wavelengthArea.EmissionHigh;

                            filterSet.EmissionFilterReferences.Add(new ObjectReference { Id = emFilter.Id });

                            dichroic.Wavelengths.Add((double)wavelengthArea.BeamSplitter);
                        }
                    }
                    else
                    {
                        channelMetadata.Reflector = changerElementConfiguration.Name;
                    }
                }
                else
                {
                    // The turret exists but reports no element configuration here.
                    channelMetadata.Reflector = "Empty";
                }
            }

            // NACondenser(TL aperture stop) only if available
            var param1 = hardwareState.Find(ComponentIds.TLApertureStop, ParameterConstants.Position);
            // Read only when the aperture stop exists, reports its position in NA, and has a
            // position parameter. NaN is the fallback so that an unreadable value writes nothing
            // instead of 0.
            if (condenser != null && condenser.Configuration.PositionUnit == "NA" && param1 != null)
            {
                var val = param1.ToDoubleValue(double.NaN);
                if (!double.IsNaN(val))
                {
                    channelMetadata.NACondenser = val;
                }
            }

            if (channel.SelectedChannelContrastObject != null)
            {
                // IlluminationType
                switch (channel.SelectedChannelContrastObject.IlluminationType)
                {
                    // Fluorescence also fixes the contrast method, and the block after this switch
                    // leaves it alone. Incident light and fluorescence both become "Oblique" in
                    // TIRF mode and "Epifluorescence" otherwise.
                    case IlluminationType.None:
                        channelMetadata.IlluminationType = "Other";
                        break;
                    case IlluminationType.Fluorescence:
                        channelMetadata.IlluminationType = (channelMetadata.AcquisitionMode == "TIRF") ? "Oblique" : "Epifluorescence";
                        channelMetadata.ContrastMethod = "Fluorescence";
                        break;
                    case IlluminationType.Reflected:
                        channelMetadata.IlluminationType = (channelMetadata.AcquisitionMode == "TIRF") ? "Oblique" : "Epifluorescence";
                        break;
                    case IlluminationType.Transmitted:
                        channelMetadata.IlluminationType = "Transmitted";
                        break;
                }

                // ContrastMethod, bits set from ContrastMethods
                if (channel.SelectedChannelContrastObject.IlluminationType != IlluminationType.Fluorescence)
                {
                    // Each case matches the exact stored value. Any value not listed, including
                    // Unknown, becomes "Other".
                    switch (channel.SelectedChannelContrastObject.ContrastTypes)
                    {
                        case ContrastTypes.Unknown:
                            channelMetadata.ContrastMethod = "Other";
                            break;
                        case ContrastTypes.PH1:
                        case ContrastTypes.PH2:
                        case ContrastTypes.PH3:
                        case ContrastTypes.Ph4:
                            channelMetadata.ContrastMethod = "Phase";
                            break;
                        case ContrastTypes.DIC_60:
                        case ContrastTypes.DIC_100:
                        case ContrastTypes.DIC_25:
                        case ContrastTypes.DIC_63:
                        case ContrastTypes.DIC_20:
                        case ContrastTypes.DIC_Nikon_10:
                        case ContrastTypes.DIC_Nikon_20:
                        case ContrastTypes.DIC_Nikon_50:
                        case ContrastTypes.DIC_Nikon_100:
                        case ContrastTypes.SoftContrast:
                            channelMetadata.ContrastMethod = "DIC";
                            break;
                        case ContrastTypes.HMC:
                        case ContrastTypes.AC:
                            channelMetadata.ContrastMethod = "Other";
                            break;
                        case ContrastTypes.BF_60:
                        case ContrastTypes.BF_63:
                            channelMetadata.ContrastMethod = "Brightfield";
                            break;
                        case ContrastTypes.DF_60:
                        case ContrastTypes.DF_63:
                            channelMetadata.ContrastMethod = "Darkfield";
                            break;
                        case ContrastTypes.IsolatedContrast:
                            channelMetadata.ContrastMethod = "Other";
                            break;
                        case ContrastTypes.RCP:
                        case ContrastTypes.LmP:
                            channelMetadata.ContrastMethod = "PolarizedLight";
                            break;
                        case ContrastTypes.LumOnly:
                            channelMetadata.ContrastMethod = "Other";
                            break;
                        default:
                            channelMetadata.ContrastMethod = "Other";
                            break;
                    }
                }
            }

            {
                // only for apotome
                if (isSimActivated)
                {
                    // The current grid is read from the hardware state; an unparsable value falls
                    // back to Undefined.
                    var gridParameter = hardwareState.Find(ComponentIds.ApoTome, ParameterConstants.ApoTomeGrid);
                    if (gridParameter != null)
                    {
                        var gridValue = gridParameter.Value.GetEnumFromString(ApoTomeGrid.Undefined);
                        var availableGids = apoTomeHardware.Configuration.Grids;
                        // all values are in lines per mm
                        var configuredGridFrequency = Double.NaN;
                        // Grids and GridLinesPerMillimeter are parallel arrays, and the matching
                        // index picks the frequency. If no grid matches, the value stays NaN and
                        // no SIM settings are written.
                        for (int i = 0; i < availableGids.Length; i++)
                        {
                            if (availableGids[i] == gridValue)
                            {
                                configuredGridFrequency = apoTomeHardware.Configuration.GridLinesPerMillimeter[i];
                                break;
                            }
                        }

                        if (!double.IsNaN(configuredGridFrequency))
                        {
                            // The pixel distances are parsed as a Size. An empty result skips the
                            // calculation.
                            var imagePixelDistances = channel.ValidatedCameraParameters.Find(ParameterConstants.ImagePixelDistances);
                            if (imagePixelDistances != null)
                            {
                                var pixelDistance = imagePixelDistances.Value.GetSizeFromString(Size.Empty);
                                if (!pixelDistance.IsEmpty)
                                {
                                    // take the larger one
                                    var cameraPixelFrequency = Math.Max(pixelDistance.Width, pixelDistance.Height);

                                    var gridOrientation = apoTomeHardware.Configuration.GridOrientation;
                                    var standMagnification = apoTomeHardware.Configuration.StandMagnification;

                                    // The grating period is derived from the grid's lines per
                                    // millimetre, the stand magnification and the larger pixel
                                    // value.
                                    var gratingPeriod = ApoTomeGratingPeriodCalculator.GetGratingPeriod(configuredGridFrequency, standMagnification, cameraPixelFrequency);
                                    // 0 = Vertical, 90 = Horizontal
                                    var gratingRotation = (gridOrientation == ApoTomeGridOrientation.Vertical) ? 0 : 90;

                                    var simMetadata = channelMetadata.SIMSettings;
                                    simMetadata.GratingPeriod = gratingPeriod;
                                    simMetadata.GratingRotation = gratingRotation;
                                }
                            }
                        }
                    }
                }
            }

            // to be able to map the Depth of Focus and the MicroscopeSettings.EyepieceSettings.TotalMagnification
            // we need to use the MTB ComponentProvider directly
            // the DoF is provided from the zoom and because the different channels can have different DoF, we need to store it in the Channel Meatadata section
            if (zoom != null && eyepiece != null)
            {
                // Written only when both the zoom and the eyepiece exist. The value is read from
                // the eyepiece component for every channel.
                channelMetadata.DepthOfFocus = eyepiece.Component.DepthOfField;
            }
        }

        /// <summary>
        /// Fill the metadata structure with the given parameters
        /// </summary>
        /// <param name="context">The experiment context wiht all zstack and region data.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <param name="metadata">the metadata root node.</param>
        /// <param name="channel">The channels.</param>
        /// <param name="hardwareState">The datagrabber parameters for the snap.</param>
        internal void FillGlobalMetadata(ExperimentContext context, InstrumentMetadata instrumentMetadata, ImageMetadataNodeStore metadata, ChannelData channel, ParameterCollectionGroup hardwareState)
        {
            // A shorthand for the information node; every following section writes into it.
            var infoMetadata = metadata.Information;

            // Scaling Objective
            if (objectiveChanger != null)
            {
                // The objective entry always uses the fixed id "Objective:1", so every call writes
                // the same entry. If the current element is not an ObjectiveConfiguration, the
                // entry is opened but left empty.
                var objectiveConfiguration = objectiveChanger.GetChangerElementConfiguration(hardwareState) as ObjectiveConfiguration;
                var objective = instrumentMetadata.Objectives.Open("Objective:1");
                objective.Id = "Objective:1";

                if (objectiveConfiguration != null)
                {
                    // Scaling keeps both the unique name and the display name of the objective.
                    metadata.Scaling.Objective = objectiveConfiguration.UniqueName;
                    metadata.Scaling.ObjectiveName = objectiveConfiguration.Name;
                    objective.Name = objectiveConfiguration.Name;
                    var objectiveSettings = infoMetadata.Image.ObjectiveSettings;
                    objectiveSettings.ObjectiveRef = new ObjectReference { Id = objective.Id };
                    objective.LensNA = objectiveConfiguration.NumericalAperture;
                    objective.NominalMagnification = objectiveConfiguration.Magnification;
                    objective.WorkingDistance = objectiveConfiguration.WorkingDistance;

                    // PupilGeometry(TM = PhaseRing0, PH1 = PhaseRing1, PH2 = PhaseRing2, PH3 = PhaseRing3) only if available
                    var pupilGeometry = GetPupilGeometry(objectiveConfiguration.ContrastMethods);
                    // For example, an objective supporting Ph2 gets "PhaseRing1", and one with no
                    // phase flag gets "Circular".
                    if (!string.IsNullOrEmpty(pupilGeometry))
                    {
                        objective.PupilGeometry = pupilGeometry;
                    }

                    // Immersion
                    switch (objectiveConfiguration.Immersions)
                    {
                        // Any immersion value not listed falls to "Multi".
                        case ObjectiveImmersionTypes.Unknown:
                            objective.Immersion = "Other";
                            break;
                        case ObjectiveImmersionTypes.Air:
                            objective.Immersion = "Air";
                            break;
                        case ObjectiveImmersionTypes.Water:
                            objective.Immersion = "Water";
                            break;
                        case ObjectiveImmersionTypes.Oil:
                            objective.Immersion = "Oil";
                            break;
                        case ObjectiveImmersionTypes.Glycerine:
                            objective.Immersion = "Glycerol";
                            break;
                        case ObjectiveImmersionTypes.Multi:
                        default:
                            objective.Immersion = "Multi";
                            break;
                    }
                }
            }

            // Tube Lens Reference TubeLens:1
            infoMetadata.Image.TubeLensReferences.Clear();

            {
                // A device that is not a camera skips the optovar and reflector scaling, but the
                // microscope section below still runs.
                var cameraComponent = HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as ICameraComponent;

                if (cameraComponent != null)
                {
                    // Numbers the tube lens entries in order. If both the optovar and the
                    // reflector produce one, they become TubeLens:1 and TubeLens:2; the reflector
                    // alone would take TubeLens:1.
                    int tubeLensCount = 1;

                    // Scaling Optovar
                    // Tube Lens Reference Optovar
                    if (optovarChanger != null)
                    {
                        var optovarChangerConfiguration = optovarChanger.GetChangerElementConfiguration(hardwareState);
                        var optovarConfiguration = optovarChangerConfiguration as OptovarConfiguration;

                        // The optovar counts only when it lies before the camera adapter in the
                        // observation path; otherwise no scaling or tube lens comes from it.
                        if (IsPredecessorInObservationPath(cameraComponent.CameraAdapter, optovarChanger))
                        {
                            if (optovarConfiguration != null)
                            {
                                // The magnifying optovar element records its magnification in both
                                // the scaling and the tube lens entry.
                                metadata.Scaling.Optovar = optovarConfiguration.UniqueName;
                                metadata.Scaling.OptovarMagnification = optovarConfiguration.Magnification;
                                var tubeLensMetadata = instrumentMetadata.TubeLenses.Open(string.Format("TubeLens:{0}", tubeLensCount));
                                tubeLensMetadata.Id = string.Format("TubeLens:{0}", tubeLensCount);
                                tubeLensMetadata.Magnification = optovarConfiguration.Magnification;
                                tubeLensMetadata.Name = optovarConfiguration.Name;

                                infoMetadata.Image.TubeLensReferences.AddReference(tubeLensMetadata.Id);
                                tubeLensCount++;
                            }
                            else if (optovarChangerConfiguration != null)
                            {
                                // Any other element is recorded with magnification 1, and the
                                // element whose unique name is "Bertrand" is also typed as a
                                // Bertrand lens.
                                metadata.Scaling.Optovar = optovarChangerConfiguration.UniqueName;
                                metadata.Scaling.OptovarMagnification = 1;
                                var tubeLensMetadata = instrumentMetadata.TubeLenses.Open(string.Format("TubeLens:{0}", tubeLensCount));
                                tubeLensMetadata.Id = string.Format("TubeLens:{0}", tubeLensCount);
                                tubeLensMetadata.Name = optovarChangerConfiguration.Name;
                                if (optovarChangerConfiguration.UniqueName == "Bertrand")
                                {
                                    tubeLensMetadata.Type = "BertrandLens";
                                }

                                infoMetadata.Image.TubeLensReferences.AddReference(tubeLensMetadata.Id);
                                tubeLensCount++;
                            }
                        }
                    }

                    // Scaling Reflector
                    // Tube Lens Reference Reflector
                    if (reflectorChanger != null)
                    {
                        var changerElementConfiguration = reflectorChanger.GetChangerElementConfiguration(hardwareState);
                        var reflectorConfiguration = changerElementConfiguration as OptovarConfiguration;

                        // Only a reflector element that carries a magnification and lies before
                        // the camera adapter gets a tube lens entry, under the current
                        // tubeLensCount.
                        if ((reflectorConfiguration != null) && IsPredecessorInObservationPath(cameraComponent.CameraAdapter, reflectorChanger))
                        {
                            metadata.Scaling.Reflector = reflectorConfiguration.UniqueName;
                            metadata.Scaling.ReflectorMagnification = reflectorConfiguration.Magnification;
                            var tubeLensMetadata = instrumentMetadata.TubeLenses.Open(string.Format("TubeLens:{0}", tubeLensCount));
                            tubeLensMetadata.Id = string.Format("TubeLens:{0}", tubeLensCount);
                            tubeLensMetadata.Magnification = reflectorConfiguration.Magnification;
                            tubeLensMetadata.Name = reflectorConfiguration.Name;

                            infoMetadata.Image.TubeLensReferences.AddReference(tubeLensMetadata.Id);
                        }
                        else if (changerElementConfiguration != null)
                        {
                            // This branch also catches a magnifying element that is not before the
                            // adapter. It records only the name and magnification 1, with no tube
                            // lens entry.
                            metadata.Scaling.Reflector = changerElementConfiguration.UniqueName;
                            metadata.Scaling.ReflectorMagnification = 1;
                        }
                    }
                }
                
                {
                    // Microscope
                    var microscopeMetadata = instrumentMetadata.Microscopes.Open("Microscope:1");

                    // The stand flags are checked in this order, so a stand with both Standard and
                    // Inverted flags is recorded as "Upright". A stand with none of the listed
                    // flags leaves Type unset.
                    if (HardwareManager.Instance.MicroscopeConfiguration.Stand.HasFlag(StandCharacteristic.Standard) ||
                        HardwareManager.Instance.MicroscopeConfiguration.Stand.HasFlag(StandCharacteristic.FixedStage))
                    {
                        microscopeMetadata.Type = "Upright";
                    }
                    else if (HardwareManager.Instance.MicroscopeConfiguration.Stand.HasFlag(StandCharacteristic.Inverted))
                    {
                        microscopeMetadata.Type = "Inverted";
                    }
                    else if (HardwareManager.Instance.MicroscopeConfiguration.Stand.HasFlag(StandCharacteristic.SteREO) ||
                             HardwareManager.Instance.MicroscopeConfiguration.Stand.HasFlag(StandCharacteristic.MacroScope))
                    {
                        microscopeMetadata.Type = "Other";
                    }

                    microscopeMetadata.Name = HardwareManager.Instance.MicroscopeConfiguration.Name;

                    // The image refers to the microscope entry through the id that Open returned.
                    infoMetadata.Image.MicroscopeRef = new ObjectReference { Id = microscopeMetadata.Id };

                    
                    if (eyepiece != null)
                    {
                        // The total magnification is read from the eyepiece component at fill
                        // time.
                        infoMetadata.Image.MicroscopeSettings.EyepieceSettings.TotalMagnification = eyepiece.Component.TotalMagnification;
                    }

                    // Zoom
                    if (zoom != null)
                    {
                        // Scaling Optovar
                        metadata.Scaling.Optovar = zoom.Configuration.UniqueName;
                        // Runs after the optovar block, so the zoom's unique name and position
                        // replace any optovar name and magnification written there. If the
                        // position cannot be converted, 0.0 is used.
                        metadata.Scaling.OptovarMagnification = zoom.PositionParameter.ToDoubleValue(0.0);
                        infoMetadata.Image.MicroscopeSettings.ZoomSettings.Magnification = zoom.PositionParameter.ToDoubleValue(0.0);
                    }
                    if (cameraComponent != null)
                    {
                        if (cameraComponent.CameraAdapter != null)
                        {
                            var cameraAdapter = cameraComponent.CameraAdapter as MtbCameraAdapter;

                            if (cameraAdapter != null)
                            {
                                // Adapter scaling is written only when the adapter is an
                                // MtbCameraAdapter; other adapter types leave it unset.
                                metadata.Scaling.CameraAdapter = cameraAdapter.Configuration.UniqueName;
                                metadata.Scaling.CameraAdapterMagnification = cameraAdapter.Configuration.Magnification;
                            }
                        }
                    }
                }

                //  ImageDescription-ImageDimensions-Z
                //    Positions-Interval: 0, Increment: 100=Zinterval, Z=slices
                if (context != null)
                {
                    var experimentBlock = context.ExperimentBlock as AcquisitionBlockData;
                    if (experimentBlock != null)
                    {
                        if (experimentBlock.ZStackData().IsActivated)
                        {
                            if (focus != null)
                            {
                                var zMetadata = infoMetadata.Image.Dimensions.Z;

                                // the interval.start needs to be relocated from the center of the stack to the start
                                //   for bottom up stacks the interval needs to be negative
                                var isUp = focus.Configuration.IsPositiveDirectionAgainstGravity;
                                // Moves the origin from the stack centre to the first slice.
                                // Example: interval 0.5 with 11 slices on an up-positive focus
                                // gives Start -(10/2)*0.5 = -2.5 and Increment 0.5; on a
                                // down-positive focus, Start is +2.5 and Increment -0.5.
                                var interval = experimentBlock.ZStackData().Interval * (isUp ? 1 : -1);
                                zMetadata.Positions.Interval.Start = -((experimentBlock.ZStackData().SliceCount - 1) / 2.0) * interval;
                                zMetadata.Positions.Interval.Increment = interval;
                            }
                        }

                        if (experimentBlock.RegionsData() != null)
                        {
                            // Scene data is filled only when the regions setup exists and is
                            // activated; the sample holder writes the S dimension itself.
                            if (experimentBlock.RegionsData().IsActivated)
                            {
                                // ImageDescription- ImageDimensions- S
                                //    NumberOfScenes = Number of taken images in experiment
                                //    SceneData-SceneName = "Scene 1"...., each image one scene
                                //    TileRegions-First Tile Region, StagePositionX = "1000000", StagePositionY = "1000000"
                                experimentBlock.RegionsData().SampleHolder.FillScenesDimensionMetadata(infoMetadata.Image.Dimensions.S);
                            }
                        }

                        // Runs only when a context with an acquisition block exists, so it is
                        // skipped on the FillImageAcquisitionData path.
                        TryToFillPhaseAngles(context, infoMetadata, hardwareState);
                    }
                }

                // User/Application
                {
                    // Application name and version are always written. Each user field below is
                    // written only when the initialization value is non-empty, so empty values
                    // leave what is already there.
                    var param = ServiceManager.Instance.InitializationData;
                    infoMetadata.Application.Name = param.ApplicationName;
                    infoMetadata.Application.Version = param.ApplicationVersion;

                    if (!string.IsNullOrEmpty(param.UserID))
                    {
                        infoMetadata.User.Id = param.UserID;
                    }

                    if (!string.IsNullOrEmpty(param.UserFirstName))
                    {
                        infoMetadata.User.FirstName = param.UserFirstName;
                    }

                    if (!string.IsNullOrEmpty(param.UserLastName))
                    {
                        infoMetadata.User.LastName = param.UserLastName;
                    }

                    // Built after the first and last names are set, so it reflects the values just
                    // written.
                    var displayName = infoMetadata.User.CreateDisplayNameFromFirstAndLastName();

                    if (!string.IsNullOrEmpty(displayName))
                    {
                        infoMetadata.User.DisplayName = displayName;
                    }

                    if (!string.IsNullOrEmpty(param.UserAddress))
                    {
                        infoMetadata.User.Address = param.UserAddress;
                    }

                    if (!string.IsNullOrEmpty(param.UserCity))
                    {
                        infoMetadata.User.City = param.UserCity;
                    }

                    if (!string.IsNullOrEmpty(param.UserState))
                    {
                        infoMetadata.User.Country = param.UserState;
                    }

                    if (!string.IsNullOrEmpty(param.UserEmail))
                    {
                        infoMetadata.User.Email = param.UserEmail;
                    }

                    if (!string.IsNullOrEmpty(param.UserPhone))
                    {
                        infoMetadata.User.Phone = param.UserPhone;
                    }

                    if (!string.IsNullOrEmpty(param.UserFax))
                    {
                        infoMetadata.User.Fax = param.UserFax;
                    }

                    if (!string.IsNullOrEmpty(param.UserCompanyName))
                    {
                        // The company name goes into both the user's institution and the
                        // institution node.
                        infoMetadata.User.Institution = param.UserCompanyName;
                        infoMetadata.Institution.Name = param.UserCompanyName;
                    }

                    if (!string.IsNullOrEmpty(param.UserCompanyLogo))
                    {
                        infoMetadata.Institution.Logo = param.UserCompanyLogo;
                    }
                }

                // Specimen
                {
                    // Both indices come from the TIRF slider parameters, if present. Each defaults
                    // to NaN when it cannot be converted and is skipped when its parameter is
                    // absent.
                    var tirfParameter = hardwareState.Find(ComponentIds.TIRFSlider);

                    if (tirfParameter != null)
                    {
                        Parameter specRefrIndx = tirfParameter.Find(ParameterConstants.RefractiveIndex);
                        Parameter embRefrIndx = tirfParameter.Find(ParameterConstants.GlassRefractiveIndex);

                        if (specRefrIndx != null)
                        {
                            infoMetadata.Image.Specimen.TIRFGlassRefractiveIndex = specRefrIndx.ToDoubleValue(Double.NaN);
                        }

                        if (embRefrIndx != null)
                        {
                            infoMetadata.Image.Specimen.EmbeddingRefractiveIndex = embRefrIndx.ToDoubleValue(Double.NaN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the phase dimension metadata when the ApoTome phases are activated
        /// and no valid phase data is present yet.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        /// <param name="infoMetadata">The info metadata.</param>
        /// <param name="hardwareState">State of the hardware.</param>
        internal void TryToFillPhaseAngles(ExperimentContext context, InformationMetadata infoMetadata, ParameterCollectionGroup hardwareState)
        {
            // The test is equivalent to "no H dimension, or an H dimension without valid data";
            // phases already holding valid data are never overwritten.
            if (infoMetadata.Image.Dimensions.HasH == false ||
                (infoMetadata.Image.Dimensions.HasH && infoMetadata.Image.Dimensions.H.HasValidData == false))
            {
                // A null context, as passed by FillImageAcquisitionData, leaves the phase
                // dimension untouched.
                if (context != null)
                {
                    var experimentBlock = context.ExperimentBlock as AcquisitionBlockData;
                    if (experimentBlock != null)
                    {
                        if (experimentBlock.ApoTomePhaseData().IsActivated)
                        {
                            // Document-SubType
                            infoMetadata.Document.SubType = "SIM";

                            // The SubType is set before the phase data fills the H dimension from
                            // the current hardware state.
                            experimentBlock.ApoTomePhaseData().FillPhaseDimensionMetadata(infoMetadata.Image.Dimensions.H, hardwareState);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the metadata for a single image outside an experiment. It stores the hardware
        /// settings, takes a full parameter snapshot, overlays the snap's camera parameters,
        /// derives the contrast from the turrets, and then runs both fill methods on one channel
        /// with a null context. Because the context is null, structured illumination, z-stack,
        /// scenes and phase angles are never filled on this path.
        /// </summary>
        internal void FillImageAcquisitionData(ImageAcquisitionData data, string cameraId, ParameterCollectionSlim cameraParameters)
        {
            data.Metadata = new ImageMetadataStore();
            // The current hardware settings and configuration are stored with the image.
            data.Metadata.HardwareSettingStorage = HardwareManager.Instance.GetHardwareSettingAndConfiguration();

            // The predicate matches only the stage X, stage Y and focus components; how it is
            // applied is up to GetFullParameterCollectionGroup.
            var fullState = HardwareManager.Instance.GetFullParameterCollectionGroup(
                component => component.ComponentId == ComponentIds.StageAxisX.Id ||
                    component.ComponentId == ComponentIds.StageAxisY.Id ||
                    component.ComponentId == ComponentIds.Focus.Id);

            var channel = new ChannelData();
            channel.ImagingDeviceName = cameraId;
            // The camera's own parameters are taken from the snapshot by its component ID.
            channel.ValidatedCameraParameters = fullState.Find(ComponentId.FromString(cameraId));

            // Contrast & Bright
            channel.SelectedChannelContrastObject = GetContrast(fullState, cameraId);

            // Overlays the snap values onto the snapshot. Only names that already exist in the
            // camera collection and contain no "." are updated. For example, "ExposureTime" is
            // copied, while a dotted name such as "A.B" and names unknown to the camera are
            // ignored.
            if (cameraParameters != null)
            {
                // the interesting parameter we can get from the snap parameters are mapped as the DataGrabber parameters
                // the image parameters are simply the last images parameters
                List<string> parameterNames = cameraParameters.GetParameterNames();

                foreach (string parameterName in parameterNames)
                {
                    Parameter param = channel.ValidatedCameraParameters.Find(parameterName);

                    if ((param != null) && (parameterName.Contains(".") == false))
                    {
                        // set the new value withouth parameter event
                        param.SetValue(cameraParameters.Value(parameterName));
                    }
                }
            }

            // this is a hack!
            // With ApoTome there is a bug and ApoTome needs a camera channel, 
            //   but in that case it is not supported by ApoTome.
            // But also in that case the ApoTome information from the camera must be set as metadata  
            // This is Bug 27156

            // the final code should be abble to select the ApoTome setting layer insetead of using the channel layer
            data.Metadata.Information.Image.Dimensions.Channels.SetSize(1);
            // The first channel is filled from the synthetic channel and the snapshot. The
            // detector, exposure, light source, reflector and contrast values therefore describe
            // the state at this moment.
            FillChannelMetadata(null, data.Metadata.Information.Image.Dimensions.Channels[0], data.Metadata.Information.Instrument, channel, fullState);

            // Uses the same snapshot as the channel call, so both describe the same hardware
            // state.
            FillGlobalMetadata(null, data.Metadata.Information.Instrument, data.Metadata, channel, fullState);
        }

        /// <summary>
        /// Derives the illumination and contrast from the current turret positions. A reflector
        /// element means fluorescence. A contrast element on the reflector turret is matched with
        /// the objective in a fixed priority. An empty reflector position falls back to the
        /// condenser contrast changer. Any other element means transmitted brightfield. The result
        /// starts as Unknown and Manual and stays that way when no branch applies, for example when
        /// there is no reflector turret.
        /// </summary>
        private ChannelContrastObject GetContrast(ParameterCollectionGroup hardwareState, string cameraId)
        {
            ChannelContrastObject channelContrastObject = new ChannelContrastObject(String.Empty,
                                                                                    String.Empty,
                                                                                    IlluminationType.None,
                                                                                    ContrastManagerContrastMethods.Unknown,
                                                                                    ContrastTypes.Unknown);
            string description = String.Empty;
            // Without a reflector turret this is null and the whole decision tree is skipped; only
            // the camera override at the end can then change the result.
            ChangerElementConfiguration reflectorMirror = (reflectorChanger == null) ? null : reflectorChanger.GetChangerElementConfiguration(hardwareState);
            if (reflectorMirror != null)
            {
                var reflectorConfig = reflectorMirror as ReflectorConfiguration;
                var contrastConfig = reflectorMirror as ContrastConfiguration;
                if (reflectorConfig != null)
                {
                    channelContrastObject = new ChannelContrastObject(reflectorConfig.Name,
                                                                      reflectorConfig.Name,
                                                                      IlluminationType.Fluorescence,
                                                                      ContrastManagerContrastMethods.ReflectedLightFluorescence,
                                                                      ContrastTypes.Unknown);
                }
                else if (contrastConfig != null)
                {
                    ObjectiveConfiguration objective = (objectiveChanger == null) ? null : objectiveChanger.GetChangerElementConfiguration(hardwareState) as ObjectiveConfiguration;
                    if (objective != null)
                    {
                        // The branches run in priority order and the first match wins: darkfield,
                        // Nikon DIC, DIC, phase, RCP, LmP, then brightfield. Every branch except
                        // brightfield needs both the reflector element and the objective to
                        // support the method.
                        if ((contrastConfig.ContrastMethods & ContrastTypes.DF_63) != 0 &&
                            (objective.ContrastMethods & ContrastTypes.DF_63) != 0)
                        {
                            description = ContrastTypes.DF_63.ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Reflected,
                                                                              ContrastManagerContrastMethods.ReflectedLightDarkfield,
                                                                              ContrastTypes.DF_63);
                        }
                        else if ((contrastConfig.ContrastMethods & (ContrastTypes.DIC_Nikon_10 | ContrastTypes.DIC_Nikon_20 | ContrastTypes.DIC_Nikon_50 | ContrastTypes.DIC_Nikon_100)) != 0 &&
                                 (objective.ContrastMethods & (ContrastTypes.DIC_Nikon_10 | ContrastTypes.DIC_Nikon_20 | ContrastTypes.DIC_Nikon_50 | ContrastTypes.DIC_Nikon_100)) != 0)
                        {
                            // The description comes from the objective's own matching flags. For
                            // example, an objective supporting only DIC_Nikon_20 gives that flag's
                            // localized string.
                            description = (objective.ContrastMethods & (ContrastTypes.DIC_Nikon_10 | ContrastTypes.DIC_Nikon_20 | ContrastTypes.DIC_Nikon_50 | ContrastTypes.DIC_Nikon_100)).ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Reflected,
                                                                              ContrastManagerContrastMethods.ReflectedLightDIC,
                                                                              ContrastTypes.DIC_Nikon_10 | ContrastTypes.DIC_Nikon_20 | ContrastTypes.DIC_Nikon_50 | ContrastTypes.DIC_Nikon_100);
                        }
                        else if ((contrastConfig.ContrastMethods & (ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100)) != 0 &&
                                 (objective.ContrastMethods & (ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100)) != 0)
                        {
                            description = (objective.ContrastMethods & (ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100)).ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Transmitted,
                                                                              ContrastManagerContrastMethods.TransmittedLightDIC,
                                                                              ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100);
                        }
                        else if ((contrastConfig.ContrastMethods & (ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4)) != 0 &&
                                 (objective.ContrastMethods & (ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4)) != 0)
                        {
                            description = (objective.ContrastMethods & (ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4)).ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Transmitted,
                                                                              ContrastManagerContrastMethods.TransmittedLightPhase,
                                                                              ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4);
                        }
                        else if ((contrastConfig.ContrastMethods & ContrastTypes.RCP) != 0 &&
                                 (objective.ContrastMethods & ContrastTypes.RCP) != 0)
                        {
                            description = ContrastTypes.RCP.ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Reflected,
                                                                              ContrastManagerContrastMethods.ReflectedLightPol,
                                                                              ContrastTypes.RCP);
                        }
                        else if ((contrastConfig.ContrastMethods & ContrastTypes.LmP) != 0 &&
                                 (objective.ContrastMethods & ContrastTypes.LmP) != 0)
                        {
                            description = ContrastTypes.LmP.ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Transmitted,
                                                                              ContrastManagerContrastMethods.TransmittedLightPhase,
                                                                              ContrastTypes.LmP);
                        }
                        else if ((contrastConfig.ContrastMethods & ContrastTypes.BF_63) != 0)
                        {
                            description = ContrastTypes.BF_63.ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Reflected,
                                                                              ContrastManagerContrastMethods.ReflectedLightBrightfield,
                                                                              ContrastTypes.BF_63);
                        }
                    }
                }
                else if (reflectorMirror.Type == ChangerElementType.Empty)
                {
                    // The reflector turret is on an empty position, so the condenser contrast
                    // changer and the objective decide the contrast.
                    ObjectiveConfiguration objective = (objectiveChanger == null) ? null : objectiveChanger.GetChangerElementConfiguration(hardwareState) as ObjectiveConfiguration;
                    ContrastConfiguration contrast = (contrastChanger == null) ? null : contrastChanger.GetChangerElementConfiguration(hardwareState) as ContrastConfiguration;

                    if (objective != null)
                    {
                        if (contrast != null)
                        {
                            // One description built from the contrast element's flags is shared by
                            // all of the following cases.
                            description = contrast.ContrastMethods.ToLocalizedString();

                            // These are separate ifs, not else-ifs, so every later match
                            // overwrites an earlier one: LmP beats DIC, which beats phase, then
                            // darkfield, then brightfield. Brightfield also needs the contrast
                            // element itself to be of type Empty.
                            if ((objective.ContrastMethods & ContrastTypes.BF_60) != 0 &&
                                contrast.Type == ChangerElementType.Empty)
                            {
                                channelContrastObject = new ChannelContrastObject(description,
                                                                                  description,
                                                                                  IlluminationType.Transmitted,
                                                                                  ContrastManagerContrastMethods.TransmittedLightBrightfield,
                                                                                  ContrastTypes.BF_60);
                            }

                            if ((objective.ContrastMethods & ContrastTypes.DF_60) != 0 &&
                                (contrast.ContrastMethods & ContrastTypes.DF_60) != 0)
                            {
                                channelContrastObject = new ChannelContrastObject(description,
                                                                                  description,
                                                                                  IlluminationType.Transmitted,
                                                                                  ContrastManagerContrastMethods.TransmittedLightDarkfield,
                                                                                  ContrastTypes.DF_60);
                            }

                            if ((objective.ContrastMethods & (ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4)) != 0 &&
                                (contrast.ContrastMethods & (ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4)) != 0)
                            {
                                channelContrastObject = new ChannelContrastObject(description,
                                                                                  description,
                                                                                  IlluminationType.Transmitted,
                                                                                  ContrastManagerContrastMethods.TransmittedLightPhase,
                                                                                  ContrastTypes.PH1 | ContrastTypes.PH2 | ContrastTypes.PH3 | ContrastTypes.Ph4);
                            }

                            if ((objective.ContrastMethods & (ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100)) != 0 &&
                                (contrast.ContrastMethods & (ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100)) != 0)
                            {
                                channelContrastObject = new ChannelContrastObject(description,
                                                                                  description,
                                                                                  IlluminationType.Transmitted,
                                                                                  ContrastManagerContrastMethods.TransmittedLightDIC,
                                                                                  ContrastTypes.DIC_20 | ContrastTypes.DIC_25 | ContrastTypes.DIC_60 | ContrastTypes.DIC_100);
                            }

                            if ((objective.ContrastMethods & ContrastTypes.LmP) != 0 &&
                                (contrast.ContrastMethods & ContrastTypes.LmP) != 0)
                            {
                                channelContrastObject = new ChannelContrastObject(description,
                                                                                  description,
                                                                                  IlluminationType.Transmitted,
                                                                                  ContrastManagerContrastMethods.TransmittedLightPol,
                                                                                  ContrastTypes.LmP);
                            }
                        }
                        else
                        {
                            // The objective is known but the contrast changer gives no
                            // ContrastConfiguration, so the result is plain transmitted
                            // brightfield.
                            description = ContrastTypes.BF_60.ToLocalizedString();
                            channelContrastObject = new ChannelContrastObject(description,
                                                                              description,
                                                                              IlluminationType.Transmitted,
                                                                              ContrastManagerContrastMethods.TransmittedLightBrightfield,
                                                                              ContrastTypes.BF_60);
                        }
                    }
                }
                else
                {
                    // Any other element type on the reflector turret also results in transmitted
                    // brightfield.
                    description = ContrastTypes.BF_60.ToLocalizedString();
                    channelContrastObject = new ChannelContrastObject(description,
                                                                      description,
                                                                      IlluminationType.Transmitted,
                                                                      ContrastManagerContrastMethods.TransmittedLightBrightfield,
                                                                      ContrastTypes.BF_60);
                }
            }

            // For the three camera IDs compared here the result is always fluorescence, whatever
            // the turrets reported above.
            if (ComponentId.FromString(cameraId).Primary == "MTBCamera_MTBElnerioSD62" ||
                ComponentId.FromString(cameraId).Primary == "MTBCamera_MTBCSU_Left" ||
                ComponentId.FromString(cameraId).Primary == "MTBCamera_MTBCSU_Top")
            {
                description = IlluminationType.Fluorescence.ToLocalizedString();
                channelContrastObject = new ChannelContrastObject(description,
                                                                  description,
                                                                  IlluminationType.Fluorescence,
                                                                  ContrastManagerContrastMethods.ReflectedLightFluorescence,
                                                                  ContrastTypes.Unknown);
            }

            return channelContrastObject;
        }

        /// <summary>
        /// Chooses the lamp list and the lamp changer by illumination side. Unknown illumination
        /// returns (null, empty), so no light source is recorded for it.
        /// </summary>
        private Pair<IHardwareComponent, string> GetLampIntensity(IlluminationType illuminationType, ParameterCollectionGroup hardwareState)
        {
            Pair<IHardwareComponent, string> result = new Pair<IHardwareComponent, string>(null, string.Empty);
            switch (illuminationType)
            {
                case IlluminationType.Reflected:
                case IlluminationType.Fluorescence:
                    result = GetLampIntensityByLampChangerID(hardwareState, reflectedLightLamps, ComponentIds.RLLampChanger.Id);
                    break;
                case IlluminationType.Transmitted:
                    result = GetLampIntensityByLampChangerID(hardwareState, transmittedLightLamps, ComponentIds.TLLampChanger.Id);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Two ways to find the lamp: if the lamp changer names a successor, only that component is
        /// asked; otherwise the list is scanned.
        /// </summary>
        private Pair<IHardwareComponent, string> GetLampIntensityByLampChangerID(ParameterCollectionGroup hardwareState, List<string> lamps, string lampChangerID)
        {
            Pair<IHardwareComponent, string> result = new Pair<IHardwareComponent, string>(null, string.Empty);
            Pair<IHardwareComponent, string> lampIntensity = null;
            string lampChangerSuccessor = null;

            lampChangerSuccessor = GetLampChangerSuccessorByComponentID(hardwareState, lampChangerID);
            // With no successor ID, the scan takes the first lamp that has both a component and a
            // non-empty intensity. Lamps that report a component with an empty intensity are
            // skipped here.
            if (lampChangerSuccessor == null)
            {
                foreach (string lamp in lamps)
                {
                    lampIntensity = GetLampIntensityByComponentID(hardwareState, lamp);
                    if (lampIntensity.First != null && !string.IsNullOrEmpty(lampIntensity.Second))
                    {
                        result = lampIntensity;
                        break;
                    }
                }
            }
            else
            {
                // One of the Lamp-Devices is inactive (does not exist) and therefore the LampChanger
                // delivers the component ID of the current selected LampChanger data.
                result = GetLampIntensityByComponentID(hardwareState, lampChangerSuccessor);
            }
            return result;
        }

        /// <summary>
        /// Returns the SuccessorId of the changer's current element. It returns null when the
        /// changer is missing or the element is not a MirrorConfiguration, which makes the caller
        /// scan the list.
        /// </summary>
        private string GetLampChangerSuccessorByComponentID(ParameterCollectionGroup hardwareState, string componentID)
        {
            string result = null;
            MtbChanger lampChanger = HardwareManager.Instance.HardwareComponentById(componentID) as MtbChanger;
            if (lampChanger != null)
            {
                var changerElementConfiguration = lampChanger.GetChangerElementConfiguration(hardwareState) as MirrorConfiguration;
                if (changerElementConfiguration != null)
                {
                    return changerElementConfiguration.SuccessorId;
                }
            }
            return result;
        }

        /// <summary>
        /// Outcomes: not a continuous component gives (null, ""); no parameters, or no intensity
        /// parameter, gives (component, ""); intensity without an IsEnabled parameter, or with
        /// IsEnabled true, gives (component, formatted intensity); IsEnabled present but false
        /// keeps (null, ""), so the lamp counts as not found.
        /// </summary>
        private Pair<IHardwareComponent, string> GetLampIntensityByComponentID(ParameterCollectionGroup hardwareState, string componentID)
        {
            Pair<IHardwareComponent, string> result = new Pair<IHardwareComponent, string>(null, string.Empty);
            MtbContinual mtbContinual = HardwareManager.Instance.HardwareComponentById(componentID) as MtbContinual;
            if (mtbContinual != null)
            {
                var componentId = ComponentId.FromString(componentID);
                var parameters = hardwareState.Find(componentId);
                if (parameters != null)
                {
                    // The lamp's parameter collection is looked up again by the same ID as above.
                    // A missing intensity leaves 0, which is not used because that case returns an
                    // empty string.
                    Parameter intensityParam = hardwareState.Find(componentId).Find(ParameterConstants.Intensity);
                    double intensityValue = 0;
                    if (intensityParam != null)
                    {
                        intensityValue = intensityParam.ToDoubleValue(0);
                    }

                    Parameter isEnabledParam = hardwareState.Find(componentId).Find(ParameterConstants.IsEnabled);
                    // Stays false when the parameter is missing or cannot be converted, but a
                    // missing parameter is handled by its own branch below.
                    bool isEnabledValue = false;
                    if (isEnabledParam != null)
                    {
                        isEnabledValue = isEnabledParam.ToBooleanValue(false);
                    }

                    // There are two different states, which have no IsEnabled parameter.
                    // First:
                    // There are devices, which support no IsEnabled parameter on hardware site. Inside of the
                    // MTB-DevKit they are realized as enabled devices. These devices are the SZ and the Room-Fanshutter (<15kV)
                    // Second: In the OLD state also the SZ gets ignored and there are only the TL- und RL-Lamps filterd out.
                    // both device types and they return the required states of the both referenced MtbChangers accordingly.
                    //
                    // There exist three possibilities:
                    // 1) What ever component, which is enabled but has no intensity
                    // That can be the SZ or the Room Fanshutter or a defective lamp,
                    // which was enabled but not able to hand it over to the MTB-Framework.
                    // 2) component with with intensity but not enabled
                    // 3) and at least, a component with intensity and enabled
                    //
                    // The result should be possibility 1) and 3), because only the enabled components are valid for ZENIMAGE.
                    // To identify the second possibility, an exist requestig is needed. 
                    if (intensityParam == null)
                    {
                        // This filter leads to the answer, that there is a component with neither an intensity nor the IsEnabled property 
                        result.First = mtbContinual;
                        result.Second = string.Empty; // Intensity is not available and cleared correspondingly
                    }
                    else if (isEnabledParam == null)
                    {
                        // The IsEnabled-Parameter is not present, because the device does not support it and therefore it is simply enabled
                        result.First = mtbContinual;
                        // Uses the invariant culture so the decimal point is always ".". For
                        // example, 42.5 with position unit "%" gives "42.50 %".
                        result.Second = String.Format(CultureInfo.InvariantCulture, "{0:F2} {1}", intensityValue, mtbContinual.Configuration.PositionUnit);
                    }
                    else if (isEnabledValue == true)
                    {
                        // The required IsEnabled-Parameter is present and enabled, so the intensity is valid too
                        result.First = mtbContinual;
                        result.Second = String.Format(CultureInfo.InvariantCulture, "{0:F2} {1}", intensityValue, mtbContinual.Configuration.PositionUnit);
                    }
                }
                else
                {
                    result.First = mtbContinual;
                    result.Second = String.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks Ph1 through Ph4 in order, so an objective with both Ph1 and Ph2 gets
        /// "PhaseRing0". Without any phase flag it returns "Circular".
        /// </summary>
        private string GetPupilGeometry(ContrastTypes contrastTypes)
        {
            if (contrastTypes.HasFlag(ContrastTypes.PH1))
            {
                return "PhaseRing0";
            }

            if (contrastTypes.HasFlag(ContrastTypes.PH2))
            {
                return "PhaseRing1";
            }

            if (contrastTypes.HasFlag(ContrastTypes.PH3))
            {
                return "PhaseRing2";
            }

            if (contrastTypes.HasFlag(ContrastTypes.Ph4))
            {
                return "PhaseRing3";
            }

            return "Circular";
        }

        /// <summary>
        /// Determines whether 'predecessor' is in observation path predecessor of 'component'.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="predecessor">The predecessor.</param>
        /// <returns>
        /// true if 'predecessor' is predecessor in observation path of 'component'; otherwise false.
        /// </returns>
        private bool IsPredecessorInObservationPath(IHardwareComponent component, IHardwareComponent predecessor)
        {
            // A missing camera adapter or a missing changer makes the component count as not in
            // the path.
            if (component == null || predecessor == null)
            {
                return false;
            }

            // Both components are looked up in the observation beam path. The result is true only
            // when both nodes are found and node_2.IsSuccessor(node_1) holds.
            Zenlelio.Micro.Devices.BeamPathNode node_1 = HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[LightPathId.ObservationPath].FindSuccessor(component.ComponentId);
            Zenlelio.Micro.Devices.BeamPathNode node_2 = HardwareManager.Instance.MicroscopeConfiguration.BeamPaths[LightPathId.ObservationPath].FindSuccessor(predecessor.ComponentId);

            return (node_1 != null) && (node_2 != null) && node_2.IsSuccessor(node_1);
        }

        #endregion Public Methods
    }
}
