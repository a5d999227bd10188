/*
 * Builds an InteractiveMeasurementSetting from the experiment's current block, filling in ROI
 * layers and the number of active channels when the block provides them.
 */
using System;
using System.Dynamic;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AcquisitionFeedback
{
	public static class AnalysisFeedbackHelper
	{
		public static InteractiveMeasurementSetting GetInteractiveMeasurementSetting(HardwareExperiment experiment)
		{
			// A null experiment yields null, whereas a current block that is not an
			// AcquisitionBlock yields an empty setting.
			if (experiment == null)
                return null;
		    
			InteractiveMeasurementSetting imSetting = new InteractiveMeasurementSetting();
			
			AcquisitionBlock acquisitionBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
			if (acquisitionBlock != null)
			{
				//RoiLayers
				PhysiologyData physiologyData = acquisitionBlock.GetHelperSetup(typeof(PhysiologyData)) as PhysiologyData;
				if (physiologyData != null)
				{
					var roiLayers = new Zenlelio.Micro.Graphics.GraphicLayerCollection();
					// The ROI layer is merged first and the background layer after it, into one
					// new collection.
					roiLayers.Merge(physiologyData.PhysiologyROILayer);
					roiLayers.Merge(physiologyData.PhysiologyBackgroundLayer);
					imSetting.RoisLayers = roiLayers;
				}

				//ChannelCount
				MultiTrackData multiTrackData = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackData)) as MultiTrackData;
				if (multiTrackData != null)
				{
					// Counts activated channels over all tracks: tracks with two and one channels,
					// of which two are activated in total, give 2.
					imSetting.ChannelCount = multiTrackData.Tracks.SelectMany(trackData => trackData.Channels).Count(channelData => channelData.IsActivated);
				}
			}
			return imSetting;
		}
    }
}
