/*
 * Fills image display channel settings from an experiment's acquisition settings, once per channel
 * id. InitializeDisplayDisplaySettingsIfNeeded matches each display channel of an image document
 * to experiment channel setups by name. For each match, UpdateChannelSettingFromChannelSetup
 * copies descriptions, display ranges or a default gamma, plus the color mode chosen by
 * GetChannelColorMode. Ids of filled channels are remembered in an instance list, so later calls
 * skip them until ClearCache empties it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public class ExperimentImageDisplaySettingsHelper
    {
        /// <summary>
        /// This list grows with each filled channel and is emptied only by ClearCache.
        /// </summary>
        private readonly List<string> channelsWithInitializedDisplaySettings = new List<string>();

        public void ClearCache()
        {
            // After clearing, the next call fills every matching channel again, overwriting the
            // values set by the earlier fill and any changes made since.
            channelsWithInitializedDisplaySettings.Clear();
        }

        public bool InitializeDisplayDisplaySettingsIfNeeded(ImageDocument imageDocument,
            HardwareExperiment experiment)
        {
            // Returns false without touching the cache when either argument is null.
            if (ReferenceEquals(imageDocument, null) || ReferenceEquals(experiment, null))
                return false;

            var imageDocumentChanged = false;
            // Returns true if at least one channel was filled. Channels with no name match in any
            // acquisition block stay out of the cache and are tried again on every call.
            foreach (var channelSetting in imageDocument.Metadata.DisplaySetting.Channels)
                if (!channelsWithInitializedDisplaySettings.Contains(channelSetting.Id))
                    foreach (var experimentBlock in experiment.ExperimentBlocks)
                        if (experimentBlock is AcquisitionBlock)
                        {
                            var acqusitionBlock = experimentBlock as AcquisitionBlock;
                            foreach (var dimensionBlock in acqusitionBlock.GetDimensionSetups())
                                if (dimensionBlock is MultiTrackSetup)
                                {
                                    var multiTrackSetup = dimensionBlock as MultiTrackSetup;
                                    foreach (var trackSetup in multiTrackSetup.Tracks)
                                    {
                                        foreach (var channelSetup in trackSetup.Channels)
                                        {
                                            // Matching is by name only. If several channel setups
                                            // across tracks or blocks share the name, each one
                                            // updates the setting in turn, so values taken from
                                            // the channel setup come from the last match.
                                            if (channelSetting.Name == channelSetup.Name)
                                            {
                                                UpdateChannelSettingFromChannelSetup(channelSetting, channelSetup,
                                                    experiment);
                                                channelsWithInitializedDisplaySettings.Add(channelSetting.Id);
                                                imageDocumentChanged = true;
                                            }
                                        }
                                    }
                                }
                        }

            return imageDocumentChanged;
        }

        private static void UpdateChannelSettingFromChannelSetup(ChannelSetting channelSetting,
            ChannelSetup channelSetup, HardwareExperiment experiment)
        {
            Parameter imagePixelType = null;
            MultiTrackSetup multiTrackSetup = null;
            var foundMultiTrackSetup = false;

            foreach (var experimentBlock in experiment.ExperimentBlocks)
            {
                if (experimentBlock is AcquisitionBlock)
                {
                    var acusitionBlock = experimentBlock as AcquisitionBlock;
                    // Here the MultiTrackSetup comes from GetDimensionSetup<MultiTrackSetup>
                    // rather than from enumerating the block's dimension setups.
                    var multiTrackSetupResult = acusitionBlock.GetDimensionSetup<MultiTrackSetup>();
                    if (multiTrackSetupResult != null)
                        foreach (var trackSetup in multiTrackSetupResult.Tracks)
                        {
                            foreach (var channelSetupSample in trackSetup.Channels)
                            {
                                if (channelSetupSample.Name == channelSetup.Name)
                                {
                                    multiTrackSetup = multiTrackSetupResult;
                                    foundMultiTrackSetup = true;
                                    // The first block whose MultiTrackSetup holds a channel with
                                    // the same name is the one used; this break and the ones below
                                    // end the search there.
                                    break;
                                }
                            }

                            if (foundMultiTrackSetup)
                                break;
                        }

                    if (foundMultiTrackSetup)
                    {
                        var acquisitionSetup = acusitionBlock.GetHelperSetup<AcquisitionModeSetup>();
                        if (acquisitionSetup != null)
                        {
                            // Detector parameters are looked up by the channel's selected imaging
                            // device, first in DetectorsParameterGroup. Only if that yields no
                            // ImagePixelType does the search fall back to
                            // DetectorsAllParametersGroup.
                            var currentDetectorParameterGroup =
                                acquisitionSetup.DetectorsParameterGroup.Find(channelSetup.DataGrabberSetup
                                    .SelectedImagingDevice);

                            if (currentDetectorParameterGroup != null)
                            {
                                imagePixelType = currentDetectorParameterGroup.Find("ImagePixelType");
                            }

                            if (imagePixelType == null)
                            {
                                var currentDetectorParameterGroupSample = acquisitionSetup.DetectorsAllParametersGroup.Find(
                                    channelSetup.DataGrabberSetup.SelectedImagingDevice);

                                if (currentDetectorParameterGroupSample != null)
                                {
                                    imagePixelType = currentDetectorParameterGroupSample.Find("ImagePixelType");
                                }
                            }

                            // The color mode uses the first group even when the pixel type came
                            // from the fallback, and it receives null when that group was not
                            // found. It is set only when the block has an AcquisitionModeSetup.
                            channelSetting.ColorMode = GetChannelColorMode(channelSetup.PseudoColor, multiTrackSetup,
                                currentDetectorParameterGroup);
                        }
                    }

                    if (foundMultiTrackSetup)
                        break;
                }
            }

            var imagePixelTypeFound = false;
            var pixelType = default(PixelType);
            if (imagePixelType != null)
            {
                // The parameter's string value is parsed into a PixelType, with default(PixelType)
                // passed as the default value; the flag records only that the parameter existed.
                pixelType = PropertyConverter.GetEnumFromString(imagePixelType.Value, pixelType);
                imagePixelTypeFound = true;
            }

            // These three values are copied on every fill, whether or not a matching block or
            // pixel type was found.
            channelSetting.Description = channelSetup.Description;
            channelSetting.ShortName = channelSetup.SelectedChannelContrastObject.ShortName;
            channelSetting.IlluminationType = channelSetup.SelectedChannelContrastObject.IlluminationType;
            // apply display settings if available
            if (channelSetup.DisplayComponentBitCount > 0)
            {
                // A positive DisplayComponentBitCount marks stored display values on the channel
                // setup, and these replace the channel's own. AdjustLowAndHigh is called only when
                // the pixel type is known.
                channelSetting.IsAutoApplyEnabled = channelSetup.DisplayIsAutoApplyEnabled;
                channelSetting.AutoApplyMode = channelSetup.DisplayAutoApplyMode;
                channelSetting.Gamma = channelSetup.DisplayGamma;
                channelSetting.Low = channelSetup.DisplayLow;
                channelSetting.High = channelSetup.DisplayHigh;
                channelSetting.LowerBestFitThreshold = channelSetup.DisplayLowerBestFit;
                channelSetting.UpperBestFitThreshold = channelSetup.DisplayUpperBestFit;
                if (imagePixelTypeFound)
                {
                    channelSetting.AdjustLowAndHigh(channelSetup.DisplayComponentBitCount, pixelType, true);
                }
            }
            // else default is specified by detector
            else
            {
                // Without stored values, the detector default gamma is used unless it is NaN.
                // Otherwise the pixel-type default applies, and with neither available the gamma
                // stays as it was.
                if (!double.IsNaN(channelSetting.DetectorGammaDefault))
                {
                    channelSetting.Gamma = channelSetting.DetectorGammaDefault;
                }
                else if (imagePixelTypeFound)
                {
                    channelSetting.Gamma = DataMapping.GetDefaultGamma(pixelType);
                }
            }
        }

        private static ChannelColorModes GetChannelColorMode(Color channelColor, MultiTrackSetup multiTrackSetup,
            ParameterCollection acquisitionParameters)
        {
            // default is FalseColor
            var colorMode = ChannelColorModes.Pseudo;
            // Counts the active channels of the whole MultiTrackSetup, not just those of the
            // channel's own track.
            var activeChannelCount = multiTrackSetup.GetActiveChannels().Count();
            var isSingleChannelTCHaInScanningSetup = activeChannelCount <= 1;

            var isTCHaEnabled = false;
            if (acquisitionParameters != null)
            {
                var colorMode1 = acquisitionParameters.Find("ColorMode");
                if (colorMode1 != null)
                {
                    // This is an exact string comparison with "1"; any other text, or a missing
                    // ColorMode parameter or group, leaves the flag false.
                    if (colorMode1.Value == 1.ToString())
                    {
                        isTCHaEnabled = true;
                    }
                }
            }

            // && binds tighter than ||, so Gray results when at most one channel is active and
            // ColorMode is "1", or when the pseudo color is Transparent regardless of the rest.
            // For example, two active channels with ColorMode "1" and a red pseudo color give
            // FalseColor, while one active channel with the same settings gives Gray.
            if (isSingleChannelTCHaInScanningSetup && isTCHaEnabled || channelColor == Colors.Transparent)
            {
                colorMode = ChannelColorModes.Grayscale;
            }

            return colorMode;
        }
    }
}
