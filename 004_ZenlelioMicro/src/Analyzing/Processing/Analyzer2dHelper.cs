/*
 * Two static helpers for the 2D analyzers. GetAnalyzer maps the setting's script description name
 * to an analyzer, and only the built-in multichannel name is recognised. EnsureFeatureImages
 * prepares the images that measurement reads intensities from. It cuts the input to the first Z/T
 * plane within the computed bounds and splits that plane into channel images. It then matches each
 * feature channel against the document's display channels by name, registers missing images in the
 * analyzer data and adds one intensity module per feature. If any region class ignores regions,
 * the mask and frame images already held are added as well. Any missing piece ends the method
 * silently.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Measurement;
using CyriTix.View;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Processing
{
    public class Analyzer2dHelper
    {
        public static IAnalyzer2d GetAnalyzer(ImageAnalysisSetting ias)
        {
            if (ias == null)
            {
                return null;
            }

            IAnalyzer2d analyzer2d;
            // Any other name yields null, so callers must handle a missing analyzer.
            switch (ias.ScriptDescription.Name)
            {
                case "Builtin Multichannel":
                    analyzer2d = new Analyzer2dMultiChannel(ias);
                    break;
                default:
                    return null;
            }

            return analyzer2d;
        }

		public static void EnsureFeatureImages(Zenlelio.Micro.Analyzing.Apl.Analyzer2dData analyzerData, Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter ap)
		{
			if (analyzerData == null)
			{
				return;
			}

			ImageAccessor imageAccessor = ap.InputImageAccessor;
			if (imageAccessor == null)
			{
				return;
			}

			ImageAnalysisSetting imageAnalysisSetting = analyzerData.ImageAnalysisSetting;
			if (imageAnalysisSetting == null)
			{
				return;
			}

			SubsetBounds subsetBounds = Analyzer2dParameter.GetBounds(analyzerData, ap);
			if (subsetBounds == null)
			{
				return;
			}

			// Only the first sub-image of the Z/T split is used below; the rest are not read.
			ImageAccessorCollection imageAccessorCollection = imageAccessor.Split3d(ImageDimension.ZdimT, subsetBounds);
			if (imageAccessorCollection.Count < 1)
			{
				return;
			}

			// Split2d gives one accessor per channel, and the index found in the display channel
			// list is used directly as a position in this collection, so both must be in the same
			// order.
			ImageAccessorCollection imageAccessorCollection2c = imageAccessorCollection[0].Split2d();
			if (imageAccessorCollection2c.Count < 1)
			{
				return;
			}

			if (imageAccessorCollection2c.Count < 1)
			{
				return;
			}

			ImageAccessor imageAccessor2d = imageAccessorCollection2c[0];
			if (imageAccessor2d == null)
			{
				return;
			}

			// Channel names come from the owning ImageDocument's display settings, so an accessor
			// whose container is not an ImageDocument stops the method here.
			ImageDocument imageDocument = imageAccessor2d.Container as ImageDocument;
			if (imageDocument == null)
			{
				return;
			}

			DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
			if (displaySetting == null)
			{
				return;
			}

			ChannelSettingCollection channelInfos = displaySetting.Channels;
			if (channelInfos == null)
			{
				return;
			}

			FeatureImageChannel[] imageChannelNames = Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSettingHelper.GetImageNamesRest(imageAnalysisSetting);

            Measure2dIntensityCollection intensityCollection = analyzerData.Measure.IntensityCollection;
            if (intensityCollection == null)
            {
                return;
            }

			foreach (FeatureImageChannel fea in imageChannelNames)
			{
				string imageChannelName = fea.ImageChannelName;
				ImageComponent component = fea.ImageComponent;
				string componentS = ImageComponentHelper.GetImageComponent(component);
				string imageName2 = MeasurementFeatureInfo.GetImageName(imageChannelName, componentS);
				// Example: a feature on the channel at position 2 of the display list takes
				// imageAccessorCollection2c[2]; a name not in the list gives -1 and takes the
				// branch that reads an existing image.
				int index = channelInfos.IndexOf(imageChannelName);
				if (index < 0)
				{
					// feature name keep the same with input image.
					intensityCollection.AddIntensityModule(imageName2, analyzerData.Images[imageName2]);
				}
				else
				{
					ImageAccessor imageAccessorTmp = imageAccessorCollection2c[index];
					// An image already registered under this name is reused, so repeated calls add
					// no second image; the intensity module is still added on every call.
					if (!analyzerData.Images.Contains(imageName2))
					{
						// The image size is set once from the first channel, before the first
						// image is added.
						if (analyzerData.Images.Count <= 0)
						{
							analyzerData.SetImageSize(imageAccessorCollection2c[0], 0);
						}

						analyzerData.AddImage(imageName2, imageAccessorTmp, component);
					}

                    intensityCollection.AddIntensityModule(imageName2, analyzerData.Images[imageName2]);
				}
			}

            {
                // One region class with IgnoreRegions set is enough, and the loop stops at the
                // first such class.
                bool bIgnoreRegions = false;
                {
                    IList<RegionClass> rcs = imageAnalysisSetting.GetRegionClassList(true, true);
                    foreach (RegionClass rc in rcs)
                    {
                        if (rc.IgnoreRegions)
                        {
                            bIgnoreRegions = true;
                            break;
                        }
                    }

                    if (bIgnoreRegions)
                    {
                        // Each extra image is added only if it is already present under its fixed
                        // name.
                        if (analyzerData.Images.Contains("RegionsMaskImage"))
                        {
                            intensityCollection.AddIntensityModule("RegionsMaskImage", analyzerData.Images["RegionsMaskImage"]);
                        }

                        if (analyzerData.Images.Contains("RegionsFrameImage"))
                        {
                            intensityCollection.AddIntensityModule("RegionsFrameImage", analyzerData.Images["RegionsFrameImage"]);
                        }
                    }
                }
            }
        }
    }
}
