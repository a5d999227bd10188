namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;
    using CyriTix;
    using CyriTix.View;

    #endregion Using Directives.

    /// <summary>
    /// Contains helper methods to get and set the depth of focus in the meta data store.
    /// </summary>
    public class DepthOfFocusUtility
    {
        #region Methods

        /// <summary>
        /// Gets the depth of focus as float value out of metadata store by using the index of selected channel.
        /// </summary>
        /// <param name="document">The instance of an <see cref="CyriTix.ImageDocument"/>.</param>
        /// <returns>Returns depth of focus as float value, or Double.NaN if information in metadata is not available.</returns>
        public static double GetValue(ImageDocument document)
        {
            // Uses only the first selected display channel; with no selected channel or a null
            // document the result is NaN.
            if (document != null)
            {
                ChannelSettingCollection channels = document.Metadata.DisplaySetting.Channels;
                for (int iChannel = 0; iChannel < channels.Count; iChannel++)
                {
                    ChannelSetting channelSetting = channels[iChannel];
                    if (channelSetting.IsSelected)
                    {
                        return DepthOfFocusUtility.GetValue(iChannel, document);
                    }
                }
            }
            return Double.NaN;
        }

        /// <summary>
        /// Gets the depth of focus as float value out of metadata store by using the index of the given channel.
        /// </summary>
        /// <param name="channelIndex">The index of the given channel.</param>
        /// <param name="document">The instance of an <see cref="CyriTix.ImageDocument"/>.</param>
        /// <returns>Returns depth of focus as float value, or Double.NaN if information in metadata is not available.</returns>
        public static double GetValue(int channelIndex, ImageDocument document)
        {
            if (document == null)
            {
                return Double.NaN;
            }

            InformationMetadata informationMetadata = null;
            DimensionChannelMetadata dimensionChannel = null;

            // Without information, image, dimensions or channels, or with an index outside the
            // display settings, dimensionChannel stays null and the next overload uses the
            // objective-only fallback.
            if (document.Metadata.HasInformation)
            {
                informationMetadata = document.Metadata.Information;

                if (informationMetadata.HasImage &&
                    informationMetadata.Image.HasDimensions &&
                    informationMetadata.Image.Dimensions.HasChannels &&
                    channelIndex >= 0 &&
                    channelIndex < document.Metadata.DisplaySetting.Channels.Count)
                {
                    // Display settings and dimension channels are matched by id, not by position,
                    // so the two lists may differ in order.
                    var idOfChannelSetting = document.Metadata.DisplaySetting.Channels[channelIndex].Id;
                    dimensionChannel = informationMetadata.Image.Dimensions.Channels.Find(idOfChannelSetting);
                }
            }

            return GetValue(dimensionChannel, informationMetadata);
        }

        /// <summary>
        /// Gets the depth of focus as float value out of metadata by using the given <see cref="DimensionChannelMetadata"/>.
        /// </summary>
        /// <param name="dimensionChannel">The instance of the given <see cref="DimensionChannelMetadata"/>.</param>
        /// <param name="informationMetadata">Instance of the <see cref="InformationMetadata"/> which are required
        /// to calculate a depth of focus as fallback.</param>
        /// <returns>Returns depth of focus as float value, or Double.NaN if calculation is not possible.</returns>
        public static double GetValue(DimensionChannelMetadata dimensionChannel, InformationMetadata informationMetadata)
        {
            if (dimensionChannel == null)
            {
                if (informationMetadata == null)
                {
                    return Double.NaN;
                }
                return CalculateFallbackIfNoChannelInformationIsAvailable(informationMetadata);
            }

            double dof = dimensionChannel.DepthOfFocus;
            // A stored depth of focus takes precedence; it is computed only when the channel holds
            // NaN.
            if (Double.IsNaN(dof)) // If channel has no depth of focus.
            {
                return CalculateValue(dimensionChannel, informationMetadata);
            }
            return dof;
        }

        /// <summary>
        /// Calculates the depth of focus depending on following information from passed metadata.
        /// The instance of the given <see cref="DimensionChannelMetadata"/> and the given <see cref="InformationMetadata"/>.
        /// Calculation approach:
        ///   - Use wavelength information from given <see cref="DimensionChannelMetadata"/>
        ///   - Use info if there is a pinhole calculation method is already applied. Don't use this method in this case!
        ///   - Use objective immersion refractive index, with the objective's design immersion as fallback.
        ///   - Use objective lens na information.
        /// </summary>
        /// <param name="dimensionChannel">The instance of the <see cref="DimensionChannelMetadata"/> which may contain required information.</param>
        /// <param name="informationMetadata">The instance of the <see cref="InformationMetadata"/> which may contain required information.</param>
        /// <returns>Returns a value of the depth of focus or Double.NaN if calcution is not possible.</returns>
        internal static double CalculateValue(DimensionChannelMetadata dimensionChannel, InformationMetadata informationMetadata)
        {
            if (dimensionChannel == null || informationMetadata == null)
            {
                return Double.NaN;
            }

            // Channels with a pinhole value are left uncalculated and yield NaN, because this
            // formula is not applied to pinhole data.
            bool hasPinholeParameter = (dimensionChannel.HasValue("PinholeSize") || dimensionChannel.HasValue("PinholeSizeAiry"));
            InstrumentObjectiveMetadata objective = null;
            if (informationMetadata.HasImage &&
                informationMetadata.Image.HasObjectiveSettings &&
                informationMetadata.HasInstrument)
            {
                objective = informationMetadata.Image.ObjectiveSettings.GetObjective(informationMetadata.Instrument);
            }

            if (!hasPinholeParameter && objective != null)
            {
                // Depth of field = (2 * index of refraction * wavelength) / (lens NA * lens NA)

                double na = objective.LensNA;
                // NA must be positive because it is squared in the denominator; zero would divide
                // by zero.
                if (!Double.IsNaN(na) && na > 0)
                {
                    double imm = informationMetadata.Image.ObjectiveSettings.GetImmersionRefractiveIndexAllowBestGuess(); // If channel has no information of immersion, try global value.
                    // Falls back to the objective's design immersion when the settings give no
                    // refractive index.
                    if (Double.IsNaN(imm))
                    {
                        imm = objective.GetDesignImmersionRefractiveIndexAllowBestGuess();
                    }

                    double wavelength = dimensionChannel.EmissionWavelength;
                    // Wavelength fallback order is emission, then the detection peak or range
                    // mean, then 550 nm, so wavelength is never NaN past this point.
                    if (Double.IsInfinity(wavelength) || Double.IsNaN(wavelength))
                        wavelength = dimensionChannel.DetectionWavelength.SinglePeakOrMeanRangeValue;
                    if (Double.IsInfinity(wavelength) || Double.IsNaN(wavelength))
                        wavelength = 550.0; // Use 550 nm as fallback.

                    if (!Double.IsNaN(imm) && !Double.IsNaN(wavelength))
                    {
                        // Example: n = 1.518, wavelength = 520 nm, NA = 1.4 gives 2 * 1.518 * 520
                        // * 0.001 / 1.96, about 0.805 um.
                        return (2 * imm * wavelength) * 0.001 / (na * na); // convert nm into um.
                    }
                }
            }
            return Double.NaN;
        }

        /// <summary>
        /// This method calculates a fallback depth of focus if no channel information is available.
        /// Calculation approach:
        ///   - Use objective lens na information to calculate DoF with a wavelength of 550 nm.
        /// </summary>
        /// <param name="informationMetadata">The instance of the <see cref="InformationMetadata"/> which may contain required information.</param>
        /// <returns>Returns a value of the depth of focus or Double.NaN if calculation is not possible.</returns>
        internal static double CalculateFallbackIfNoChannelInformationIsAvailable(InformationMetadata informationMetadata)
        {
            if (informationMetadata != null &&
                informationMetadata.HasImage &&
                informationMetadata.Image.HasObjectiveSettings &&
                informationMetadata.HasInstrument)
            {
                InstrumentObjectiveMetadata objective = informationMetadata.Image.ObjectiveSettings.GetObjective(informationMetadata.Instrument);
                if (objective != null)
                {
                    var na = objective.LensNA;
                    if (!Double.IsNaN(na) && na > 0)
                    {
                        // Same formula as CalculateValue with n = 1 and 550 nm: 2 * 550 * 0.001 /
                        // 2 = 0.55, so NA = 0.8 gives 0.55 / 0.64, about 0.86 um.
                        return 0.55 / (na * na); // wavelength value of 550 is taken as fallback.
                    }
                }
            }
            // else not an error, just return NaN, if no calculation is possible and default/fallback value will be taken for application.
            return Double.NaN;
        }

        #endregion Methods.
    }
}
