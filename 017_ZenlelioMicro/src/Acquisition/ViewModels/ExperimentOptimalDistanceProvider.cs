/*
 * Computes the optimal distance for a hardware experiment from its current acquisition block.
 * GetOptimalDistanceInternal resolves the experiment, its block and the block's multi-track setup.
 * GatherOptimalDistanceParameters then walks the active tracks and channels, collecting camera
 * device locations and the smallest excitation and emission values of the dyes. These three
 * results go to the base class overload, which does the calculation itself. Replacing the
 * experiment raises the base change notification so that dependents can recompute.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.LM;
    using System.Collections.Generic;

    /// <summary>
    /// Provides the optimal distance of an <see cref="HardwareExperiment"/>.
    /// </summary>
    public class ExperimentOptimalDistanceProvider : OptimalDistanceProviderBase
    {
        /// <summary>The <see cref="HardwareExperiment"/> instance to provide the optimal distance of.</summary>
        private HardwareExperiment hardwareExperiment;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentOptimalDistanceProvider"/> class.
        /// </summary>
        /// <param name="hardwareExperiment">The <see cref="HardwareExperiment"/>.</param>
        public ExperimentOptimalDistanceProvider(HardwareExperiment hardwareExperiment)
        {
            // Stored without a null check; a null experiment is only rejected later, when the
            // distance is requested.
            this.hardwareExperiment = hardwareExperiment;
        }

        /// <summary>Gets or sets the <see cref="HardwareExperiment"/> to provide the optimal distance of.</summary>
        public virtual HardwareExperiment HardwareExperiment
        {
            get
            {
                return this.hardwareExperiment;
            }

            set
            {
                // This is a reference comparison, so assigning the same experiment again raises no
                // change notification.
                if (value != this.hardwareExperiment)
                {
                    this.hardwareExperiment = value;
                    // Raised after the field is updated, so a listener that reads
                    // HardwareExperiment during the notification gets the new value.
                    this.OnOptimalDistanceChanged();
                }
            }
        }


        /// <summary>
        /// <inheritdoc cref="OptimalDistanceProviderBase.GetOptimalDistanceInternal" />
        /// </summary>
        /// <remarks>
        /// Uses the specific <see cref="HardwareExperiment"/> to determine the additional distance parameters.
        /// </remarks>
        protected override double GetOptimalDistanceInternal()
        {
            // Read through the virtual property, so a derived class that overrides
            // HardwareExperiment supplies the experiment used here.
            HardwareExperiment hardwareExperiment = this.HardwareExperiment;
            if (hardwareExperiment == null)
            {
                throw OptimalDistanceExceptions.MissingHardwareExperiment();
            }

            // Only an AcquisitionBlock can be measured; any other current block type, or none,
            // ends in the exception below.
            AcquisitionBlock acquisitionBlock = hardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                throw OptimalDistanceExceptions.MissingAcquisitionBlock();
            }


            // Stays null when the block has no MultiTrackSetup. The gatherer then returns its
            // start values (positive infinity for both wavelengths and an empty camera list)
            // instead of failing.
            IEnumerable<TrackSetup> tracks = null;

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrackSetup != null)
            {
                tracks = multiTrackSetup.Tracks;
            }

            double minExcitationWavelength;
            double minEmissionWavelength;
            List<string> usedCamerasLocations;


            GatherOptimalDistanceParameters(tracks, out minExcitationWavelength, out minEmissionWavelength, out usedCamerasLocations);
            return base.GetOptimalDistanceInternal(minExcitationWavelength, minEmissionWavelength, usedCamerasLocations);
        }

        /// <summary>Gathers the relevant data needed for the optimal distance calculation from certain acquisition settings.</summary>
        /// <param name="tracks">The <see cref="TrackSetup"/> instances.</param>
        /// <param name="minExcitationWavelength">The minimum excitation wavelength.</param>
        /// <param name="minEmissionWavelength">The minimum emission wavelength.</param>
        /// <param name="usedCamerasLocations">The camera device locations.</param>
        private static void GatherOptimalDistanceParameters(IEnumerable<TrackSetup> tracks, out double minExcitationWavelength, out double minEmissionWavelength, out List<string> usedCamerasLocations)
        {
            // Both minimums start at positive infinity so the first dye value found always
            // replaces them. If no active camera channel has dye data, they reach the base
            // calculation unchanged as infinity.
            minEmissionWavelength = double.PositiveInfinity;
            minExcitationWavelength = double.PositiveInfinity;
            usedCamerasLocations = new List<string>();

            // experiment without tracks
            if (tracks == null)
            {
                return;
            }

            foreach (TrackSetup trackSetup in tracks)
            {
                // inactive track setup
                if (!trackSetup.IsActivated)
                {
                    continue;
                }

                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    // inactive channel setup
                    if (!channelSetup.IsActivated)
                    {
                        continue;
                    }

                    // Channels whose data grabber is not a CameraFrameSetup are skipped entirely,
                    // their dye included, so only camera channels shape the result.
                    CameraFrameSetup cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;

                    // camera frame setup is required
                    if (cameraFrameSetup != null)
                    {
                        if (!ComponentId.IsNullOrEmpty(cameraFrameSetup.SelectedImagingDevice))
                        {
                            // Adds one entry per active camera channel without removing
                            // duplicates, so two channels on the same device add its Primary
                            // location twice. The location is added whether or not the channel's
                            // contrast is a fluorescence dye.
                            usedCamerasLocations.Add(cameraFrameSetup.SelectedImagingDevice.Primary);
                        }

                        FluorescenceContrastObject fluorescenceContrastObject =
                            channelSetup.SelectedChannelContrastObject as FluorescenceContrastObject;

                        if (fluorescenceContrastObject != null)
                        {

                            Purl.Net.Exeml.Emission emission = fluorescenceContrastObject.Dye.Emission;
                            if (emission != null)
                            {
                                // Compares the X value of the emission data's Maximum. For
                                // example, active dyes with values 520 and 610 leave
                                // minEmissionWavelength at 520.
                                double maximum = emission.Data.Maximum.X;
                                if (maximum < minEmissionWavelength)
                                {
                                    minEmissionWavelength = maximum;
                                }
                            }

                            Purl.Net.Exeml.Excitation excitation = fluorescenceContrastObject.Dye.Excitation;
                            Purl.Net.Exeml.Extinction extinction = fluorescenceContrastObject.Dye.Extinction;

                            // Excitation data is preferred. The dye's Extinction data is used only
                            // when it has no Excitation, so a dye never contributes both.
                            if (excitation != null)
                            {
                                double minimum = excitation.Data.Maximum.X;
                                if (minimum < minExcitationWavelength)
                                {
                                    minExcitationWavelength = minimum;
                                }

                            }
                            else if (extinction != null)
                            {
                                double minimum = extinction.Data.Maximum.X;
                                if (minimum < minExcitationWavelength)
                                {
                                    minExcitationWavelength = minimum;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
