/*
 * Holds the analysis setting and the region setup exchanged with the instrument, and builds the
 * region part from a hardware experiment. GetSettingFrom reads the current acquisition block,
 * merging its ROI and background layers into one collection and counting its active channels.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.Linq;

    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Graphics;

    /// <summary>
    /// Represents the image analysis script type exchanged between the PC and the MTB adapter.
    /// </summary>
    public class ImageAnalysisScript
    {
        /// <summary>
        /// Gets or sets the analysis setting.
        /// </summary>
        public ImageAnalysisSetting AnalysisSetting { get; set; }

        /// <summary>
        /// Gets or sets the interactive ROI setting.
        /// </summary>
        public InteractiveMeasurementSetting InteractiveMeasurementSetting { get; set; }
    }

    /// <summary>
    /// This class organize settings for the interactive measurement feature of the MTB adapters.
    /// </summary>
    public class InteractiveMeasurementSetting
    {
        /// <summary>
        /// Gets or sets the ROIs layers for the interactive measurement.
        /// Covers both the physiology ROIs and background ROIs.
        /// </summary>
        public GraphicLayerCollection RoisLayers { get; set; }

        /// <summary>
        /// Gets or sets the number of channel of the associated experiment. 
        /// The ROI can be renamed also depending on the channel information.
        /// </summary>
        public int ChannelCount { get; set; }
        
        /// <summary>
        /// Constructs a new instance to be sent from PC to Microscope Hardware from the current experiment.
        /// </summary>
        /// <param name="experiment">The current hardware experiment.</param>
        public static InteractiveMeasurementSetting GetSettingFrom(HardwareExperiment experiment)
        {
            if (experiment == null)
            {
                // No experiment gives null, not an empty setting.
                return null;
            }

            var ret = new InteractiveMeasurementSetting();

            // Any other block type yields an empty setting with null layers and a ChannelCount of
            // 0.
            if (experiment.CurrentExperimentBlock is AcquisitionBlock)
            {
                var expBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
                var physiologyRoiSetup = expBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
                if (physiologyRoiSetup != null)
                {
                    // Both layers go into one new collection, ROI layer first and background layer
                    // second; without a PhysiologyROISetup, RoisLayers stays null.
                    var layers = new GraphicLayerCollection();
                    layers.Merge(physiologyRoiSetup.PhysiologyROILayer);
                    layers.Merge(physiologyRoiSetup.PhysiologyBackgroundLayer);
                    ret.RoisLayers = layers;
                }

                var multiTrackSetup = expBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null)
                {
                    var activesChannels = multiTrackSetup.GetActiveChannels();
                    // Only active channels are counted; without a MultiTrackSetup, ChannelCount
                    // stays 0.
                    ret.ChannelCount = activesChannels.Count();
                }
            }

            // The result may be only partly filled, since each setup is read independently.
            return ret;
        }
    }
}
