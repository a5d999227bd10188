/*
 * Base class for named acquisition modes that adjust camera, LED and attenuator settings. The
 * public Adapt, LoadFromXml and SaveToXml methods do the shared work and then call protected
 * virtual Core hooks, which do nothing here, so a subclass changes behaviour by overriding the
 * hooks. The protected helpers read exposure and gain values from parameters or from a camera, set
 * the intensity of enabled LEDs, pick the most transmissive attenuator position and build a
 * ResolutionCalculator for the current objective. The only state kept here is the name, which is
 * written to and read from XML before each subclass's own data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;




namespace Zenlelio.Micro.SmartSetup
{
    public class SmartAcquisitionMode : IXPersistable
    {
        // methods

        public SmartAcquisitionMode() : this(DefaultName)
        {
        }

        /// <summary>
        /// Name is set only here and in LoadFromXml; the parameterless constructor passes
        /// DefaultName, "none".
        /// </summary>
        public SmartAcquisitionMode(string name)
        {
            this.Name = name;
        }

        public void AdaptAcquisitionMode(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice camera)
        {
            // Forwards unchanged; any adaptation happens in an override of the hook.
            this.AdaptAcquisitionModeCore(acquisitionModeSetup, camera);
        }

        public void AdaptTrack(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting )
        {
            this.AdaptTrackCore( trackProposal, trackSetup, beforeTrackSetting, afterTrackSetting );
        }

        public void AdaptChannel(ChannelProposal channelProposal, ChannelSetup channelSetup, ParameterCollection immediateCameraParameters)
        {
            // The camera is the reference device at the leaf of the acquisition path. If that
            // device is not an ImagingDevice, the channel setup is left untouched and the hook is
            // not called.
            ImagingDevice camera = channelProposal.AcquisitionPath.Leaf.ReferenceDevice as ImagingDevice;
            if (camera == null)
            {
                return;
            }

            // A missing grabber setup, or one of another type, is replaced by a new
            // CameraFrameSetup, so the hook always receives a frame setup that is attached to
            // channelSetup.
            CameraFrameSetup cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
            if (cameraFrameSetup == null)
            {
                cameraFrameSetup = new CameraFrameSetup();
                channelSetup.DataGrabberSetup = cameraFrameSetup;
            }

            ComponentId cameraComponentId = camera.ComponentId;
            // Binds the frame setup to the camera found above before the hook runs.
            cameraFrameSetup.SelectedImagingDevice = cameraComponentId;

            this.AdaptChannelCore(channelProposal, channelSetup, camera, immediateCameraParameters, cameraFrameSetup);
        }

        public void LoadFromXml(IXStorage st)
        {
            // A missing name attribute yields an empty string. The name is read before the
            // subclass data, in the same order in which SaveToXml writes it.
            this.Name = st.GetAttributeValue("name", string.Empty);
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("name", this.Name);
            this.SaveToXmlCore(st);
        }

        /// <summary>
        /// Default hooks do nothing, so without an override the public methods perform only their
        /// shared steps.
        /// </summary>
        protected virtual void AdaptAcquisitionModeCore(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice camera)
        {
        }

        protected virtual void AdaptTrackCore(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting)
        {
        }

        protected virtual void AdaptChannelCore(ChannelProposal channelProposal, ChannelSetup channelSetup, ImagingDevice camera, ParameterCollection immediateCameraParameters, CameraFrameSetup cameraFrameSetup)
        {
        }

        protected void GatherChannelCameraParameters(ParameterCollection parameters, out double exposureTime, out double exposureAdjust, out bool isAutoExp, out double emGain)
        {
            exposureTime = 0.0;
            exposureAdjust = 0.0;
            isAutoExp = false;
            emGain = 0.0;

            if (parameters == null)
            {
                return;
            }

            Parameter exposureTimeParameter = parameters.Find("ExposureTime");
            if (exposureTimeParameter != null)
            {
                exposureTime = exposureTimeParameter.ToDoubleValue(20);
            }

            Parameter isAutoExpParameter = parameters.Find("AutoExposure");
            if (isAutoExpParameter != null)
            {
                isAutoExp = isAutoExpParameter.ToBooleanValue(false);
            }

            Parameter exposureAdjustParameter = parameters.Find("Adjust");
            if (exposureAdjustParameter != null)
            {
                exposureAdjust = exposureAdjustParameter.ToDoubleValue(0.8);
            }

            Parameter emGainParameter = parameters.Find("EMGain");
            if (emGainParameter != null)
            {
                emGain = emGainParameter.ToDoubleValue(0);
            }
        }

        protected void GatherCameraDeviceParameters(Devices.Cameras.Camera camera, out double exposureTime, out double exposureAdjust, out bool isAutoExp, out double emGain)
        {
            // Same zero defaults as GatherChannelCameraParameters; with a camera, all four values
            // are read from its current properties.
            exposureTime = 0.0;
            exposureAdjust = 0.0;
            isAutoExp = false;
            emGain = 0.0;

            if (camera == null)
            {
                return;
            }

            exposureTime = camera.ExposureTime;
            exposureAdjust = camera.Adjust;
            isAutoExp = camera.IsAutoExposure;
            emGain = camera.EMGain;
        }

        protected void AdjustLEDIntensity(HardwareSetting setting, double adjustedIntensity)
        {
            // Only LEDs from LEDComponentIds whose IsEnabled parameter exists and is true get the
            // new intensity. A missing Intensity parameter is not added, and disabled or absent
            // LEDs keep their values.
            foreach (ComponentId ledComponentId in LEDComponentIds)
            {
                Parameter ledIsEnabled = setting.Find(ledComponentId, "IsEnabled");
                if (ledIsEnabled != null)
                {
                    bool isEnabled = ledIsEnabled.ToBooleanValue(false);
                    if (isEnabled)
                    {
                        Parameter ledIntensity = setting.Find(ledComponentId, "Intensity");
                        if (ledIntensity != null)
                        {
                            ledIntensity.SetValue(adjustedIntensity);
                        }
                    }
                }
            }
        }

        protected void RemoveAttenuators(HardwareSetting beforeTrackSetting, TrackProposal trackProposal)
        {
            // Only the first channel proposal is inspected, so the track must have at least one.
            ChannelProposal channelProposal = trackProposal.ChannelProposals[0];

            foreach (ComponentId attComponentId in AttenuatorComponentIds)
            {
                // Attenuators that are not in this channel's illumination path are skipped.
                if (channelProposal.IlluminationPath.HasDevice(attComponentId.Primary))
                {
                    NodeProposal attNodeProposal = channelProposal.IlluminationPath.FindNode(attComponentId.Primary);
                    // The parameter is keyed by the node's head device, while the current element
                    // and the element list come from its reference device; both are cast to
                    // Changer.
                    Zenlelio.Micro.Devices.LightPathDevice attCheckerDevice = attNodeProposal.Head;
                    Zenlelio.Micro.Devices.LightPathDevice attDevice = attNodeProposal.ReferenceDevice;

                    if (attCheckerDevice is Devices.Mtb.Changer)
                    {
                        Devices.Mtb.Changer attChecker = attCheckerDevice as Devices.Mtb.Changer;
                        Devices.Mtb.Changer att = attDevice as Devices.Mtb.Changer;

                        // if no position is set use position with transmission = 1 or the position with highest transmission

                        if (!beforeTrackSetting.Contains(attChecker.ComponentId, "Position"))
                        {
                            // Runs only when beforeTrackSetting has no Position for the
                            // attenuator, so an explicit choice there is kept. If the current
                            // element is not a filter, nothing is written.
                            Devices.Mtb.ChangerElementConfiguration currentCfg = att.CurrentChangerItem;
                            int currentPosition = currentCfg.Position;

                            if (currentCfg is Devices.Mtb.FilterConfiguration)
                            {
                                Devices.Mtb.FilterConfiguration currentFilter = currentCfg as Devices.Mtb.FilterConfiguration;
                                double currentTransmission = currentFilter.Transmission;
                                int position = currentPosition;

                                // Elements are scanned in configuration order. The first Aperture
                                // wins outright with transmission 1 and ends the scan, even if a
                                // stronger filter came before it. Otherwise a filter wins only
                                // with a transmission strictly above the best so far, starting
                                // from the current filter, so ties keep the current position.
                                // Example: current 0.1 at position 2, elements 1: 0.5, 2: 0.1, 3:
                                // aperture gives 3; without the aperture it gives 1.
                                foreach (Devices.Mtb.ChangerElementConfiguration changerElement in att.Configuration.ChangerElements)
                                {
                                    if (changerElement.Type == Devices.ChangerElementType.Aperture)
                                    {
                                        currentTransmission = 1.0;
                                        position = changerElement.Position;
                                        break;
                                    }

                                    if (changerElement is Devices.Mtb.FilterConfiguration)
                                    {
                                        Devices.Mtb.FilterConfiguration filter = changerElement as Devices.Mtb.FilterConfiguration;
                                        if (filter.Transmission > currentTransmission)
                                        {
                                            currentTransmission = filter.Transmission;
                                            position = changerElement.Position;
                                        }
                                    }
                                }

                                ParameterCollection attParameters;
                                // When beforeTrackSetting has no collection for the attenuator,
                                // one is created with event routing and activation on, so the
                                // chosen position always ends up in that setting.
                                if (beforeTrackSetting.Contains(attChecker.ComponentId))
                                {
                                    attParameters = beforeTrackSetting.Find(attChecker.ComponentId);
                                }
                                else
                                {
                                    attParameters = new ParameterCollection(attChecker.ComponentId);
                                    attParameters.IsEventRoutingEnabled = true;
                                    attParameters.IsActivated = true;
                                    beforeTrackSetting.Add(attParameters);
                                }

                                Parameter attPositionParameter;
                                if (attParameters.Contains("Position"))
                                {
                                    attPositionParameter = beforeTrackSetting.Find(attChecker.ComponentId, "Position");
                                }
                                else
                                {
                                    attPositionParameter = new Parameter("Position");
                                    attParameters.Add(attPositionParameter);
                                }
                                // The Position parameter is activated as well as set, whether it
                                // already existed or was just added.
                                attPositionParameter.SetValue(position);
                                attPositionParameter.IsActivated = true;
                            }
                        }
                    }
                }
            }
        }

        protected ResolutionCalculator SetupResolutionCalculator(Zenlelio.Micro.Devices.ImagingDevice camera)
        {
            // Each link in the chain must exist: the objective changer, its current objective, the
            // camera adapter directly before the camera, and that adapter's configuration. The
            // first missing link makes the method return null, which callers must handle.
            Devices.Microscope microscope = Devices.Microscope.Instance;

            Devices.Mtb.ObjectiveChanger objectiveChanger = microscope.GetDeviceByLocation(ComponentIds.ObjectiveChanger.Primary) as Devices.Mtb.ObjectiveChanger;
            if (objectiveChanger == null)
            {
                return null;
            }

            Devices.Mtb.ObjectiveConfiguration objective = objectiveChanger.CurrentChangerItem as Devices.Mtb.ObjectiveConfiguration;
            if (objective == null)
            {
                return null;
            }

            Devices.Mtb.CameraAdapter cameraAdapter = camera.ObservationPath.Predecessor as Devices.Mtb.CameraAdapter;
            if (cameraAdapter == null)
            {
                return null;
            }

            Devices.Mtb.CameraAdapterConfiguration cameraAdapterConfiguration = cameraAdapter.Configuration;
            if (cameraAdapterConfiguration == null)
            {
                return null;
            }

            // One fixed average wavelength is used for every camera and channel.
            const double averageWavelength = 550;
            return new ResolutionCalculator(averageWavelength, objective, cameraAdapterConfiguration, camera);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        // fields

        private const string DefaultName = "none";

        /// <summary>
        /// Shared by all instances: the fields are readonly but the lists are not, so a change to
        /// their contents affects every mode.
        /// </summary>
        protected static readonly List<ComponentId> LEDComponentIds = new List<ComponentId>
            {
                Zenlelio.Micro.Devices.ComponentIds.LED1,
                Zenlelio.Micro.Devices.ComponentIds.LED2,
                Zenlelio.Micro.Devices.ComponentIds.LED3,
                Zenlelio.Micro.Devices.ComponentIds.LED4,
            };

        /// <summary>
        /// The attenuators that RemoveAttenuators looks for in the first channel's illumination
        /// path.
        /// </summary>
        protected static readonly List<ComponentId> AttenuatorComponentIds = new List<ComponentId>
            {
                Zenlelio.Micro.Devices.ComponentIds.FLAttenuator,
            };

        // properties
        
        public string Name
        {
            get;
            // Set only by the constructors and LoadFromXml.
            private set;
        }
    }
}
