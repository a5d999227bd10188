/*
 * Builds the list of measurement features that the user can pick, from feature groups stored by
 * hierarchy. GetValidFeatures picks the groups to include and passes each feature either straight
 * through or through AddRGBFeatureInfos. AddRGBFeatureInfos turns one feature into one entry per
 * image channel, plus red, green and blue entries for color channels. Because that expansion reads
 * ImageChannelInformations, the channel list has to be assigned before features are requested.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using Zenlelio.Micro;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Processing.ViewModels;

#nullable enable

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	public class AutoFeaturesSelectionViewModelBase : FeatureSelectionViewModelBase
	{
		/// <summary>
		/// Channel list shared with AddRGBFeatureInfos; each entry there yields one or four copies
		/// of every per-channel feature, so changing it changes the offered list the next time
		/// features are requested.
		/// </summary>
		private List<ImageChannelInformation>? imageChannelInformations;
		public List<ImageChannelInformation>? ImageChannelInformations { get => this.imageChannelInformations; set { this.imageChannelInformations = value; } }

		public String FeatureSelectionHint => Localizer.Instance.GetString("ImageAnalysisWizard_FeatureSelectionHint", "FeatureSelectionHint");

		/// <summary>
		/// Gets features for one hierarchy: the matching group if the collection holds it, every
		/// group when All is asked for and has no group of its own, and otherwise an empty
		/// collection.
		/// </summary>
		protected AvailableMeasurementFeatureInfoCollection GetValidFeatures(FeatureHierarchy hierarchy, FeatureGroupItemCollection featureGroupCollection)
		{
			AvailableMeasurementFeatureInfoCollection validFeatures = new AvailableMeasurementFeatureInfoCollection();

			if (featureGroupCollection.Contains(hierarchy))
			{
				foreach (var featureInfo in featureGroupCollection[hierarchy].Features)
				{
					// Region set, analysis object, tracking and image measure features are
					// measured per channel and get expanded, while every other hierarchy is added
					// once, unchanged.
					switch (hierarchy)
					{
						case FeatureHierarchy.RegionSetsHierarchies:
						case FeatureHierarchy.ImageAnalysisObjectsHierarchies:
						case FeatureHierarchy.TrackingHierarchies:
						case FeatureHierarchy.ImageMeasureHierarchies:
							this.AddRGBFeatureInfos(featureInfo, validFeatures);
							break;
						default:
							validFeatures.Add(featureInfo);
							break;
					}
				}
			}
			else
			{
				// not found => add all
				if (hierarchy == FeatureHierarchy.All)
				{
					// Uses each group's own hierarchy, not the requested All, to decide
					// whether to expand its features.
					foreach (var featureGroupItem in featureGroupCollection)
					{
						var fHierarchy = featureGroupItem.Hierarchy;
						foreach (var featureInfo in featureGroupItem.Features)
						{
							switch (fHierarchy)
							{
								case FeatureHierarchy.RegionSetsHierarchies:
								case FeatureHierarchy.ImageAnalysisObjectsHierarchies:
								case FeatureHierarchy.TrackingHierarchies:
								case FeatureHierarchy.ImageMeasureHierarchies:
									this.AddRGBFeatureInfos(featureInfo, validFeatures);
									break;
								default:
									validFeatures.Add(featureInfo);
									break;
							}
						}
					}
				}
			}
			return validFeatures;
		}

		/// <summary>
		/// Adds channel-specific copies of featureInfo. With channels DAPI (not color) and RGB
		/// (color), one feature becomes five entries: DAPI, then RGB gray, red, green and blue.
		/// </summary>
		protected void AddRGBFeatureInfos (AvailableMeasurementFeatureInfo featureInfo, AvailableMeasurementFeatureInfoCollection validFeatures)
		{
			var localizer = Localizer.Instance;

			var measureUnitType = featureInfo.MeasureUnitType;
			var featureIntensitySuffix = localizer.GetString("Feature_IntensitySuffix", String.Empty);

			foreach (var imageChannelInformation in this.ImageChannelInformations)
			{
				Boolean isColor = imageChannelInformation.IsColor;
				String channel = imageChannelInformation.ChannelName;

				String featureName = featureInfo.Name;
				String featureLocalizedName = localizer.GetString("Feature_" + featureName, featureName);

				String nameLocalized;
				// The localized pattern gets {0} as the channel name and {1} as the color part,
				// which is the gray label for color channels and empty otherwise.
				if (isColor)
				{
					featureLocalizedName += featureIntensitySuffix;
					String S_Gray = localizer.GetString("S_Gray", "Gray");
					nameLocalized = String.Format(featureLocalizedName, channel, S_Gray);
				}
				else
				{
					featureLocalizedName += featureIntensitySuffix;
					nameLocalized = String.Format(featureLocalizedName, channel, String.Empty);
				}

				// With an empty color part, a pattern such as "Mean {0}, {1}" gives "Mean DAPI, ",
				// and removing commas and trimming makes it "Mean DAPI".
				nameLocalized = nameLocalized.Replace(",", "");
				nameLocalized = nameLocalized.Trim();

				// The copy keeps everything from the source feature but records the channel name,
				// and an empty color part for the gray or single-channel entry.
				var newFeatureInfo = new AvailableMeasurementFeatureInfo(
					featureName,
					featureInfo.FeatureGroup,
					featureInfo.Hierarchy,
					measureUnitType,
					featureInfo.UnitText,
					featureInfo.IconSource,
					featureInfo.Expression,
					featureInfo.MeasureStatisticType,
					featureInfo.FeaturesResult,
					featureInfo.NeedNoRegions,
					featureInfo.TypeInformation,
					featureInfo.ReturnValueType,
					channel,
					String.Empty)
				{
					NameLocalized = nameLocalized
				};
				validFeatures.Add(newFeatureInfo);


				// Color channels also get one entry per red, green and blue component, tagged with
				// the untranslated color name, while the label uses the localized one.
				if (isColor)
				{
					String[] channelColors = { "Red", "Green", "Blue" };
					foreach (String channelColor in channelColors)
					{
						String S_Color = localizer.GetString("S_" + channelColor, channelColor);

						nameLocalized = String.Format(featureLocalizedName, channel , S_Color);

						newFeatureInfo = new AvailableMeasurementFeatureInfo(
							featureName,
							featureInfo.FeatureGroup,
							featureInfo.Hierarchy,
							measureUnitType,
							featureInfo.UnitText,
							featureInfo.IconSource,
							featureInfo.Expression,
							featureInfo.MeasureStatisticType,
							featureInfo.FeaturesResult,
							featureInfo.NeedNoRegions,
							featureInfo.TypeInformation,
							featureInfo.ReturnValueType,
							channel,
							channelColor)
						{
							NameLocalized = nameLocalized
						};

						validFeatures.Add(newFeatureInfo);
					}
				}
			}
		}
	}
}
