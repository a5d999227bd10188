/*
 * Feature picker for drawing that takes its groups from the draw feature groups of FeatureManager
 * and not from a general feature list. Valid features are built by the base class's per-channel
 * expansion for the selected hierarchy. The chosen features are held in SelectedFeatures and
 * handed to the base class through GetSelectedFeatures.
 */
using System;
using System.Runtime.CompilerServices;

using Zenlelio.Micro;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Processing.ViewModels;

#nullable enable

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	[DataContextEntry("DrawFeaturesSelectionViewModel")]
	public class DrawFeaturesSelectionViewModel : AutoFeaturesSelectionViewModelBase
	{
		private SelectedFeatures? selectedFeatures;
		public Boolean IsRegionsDraw { get; set; }

		public SelectedFeatures? SelectedFeatures {
			get { return this.selectedFeatures; }
			set { this.selectedFeatures = value; }
		}

		protected override SelectedFeatures? GetSelectedFeatures()
		{
			return this.SelectedFeatures;
		}

		/// <summary>
		/// The base class expands per-channel hierarchies, so ImageChannelInformations must be set
		/// before this is called.
		/// </summary>
		protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
		{
			return GetValidFeatures(
								this.SelectedFeatureHierarchy,
								FeatureManager.Instance.AvailableDrawFeaturesGroups);
		}

		/// <summary>
		/// Builds the hierarchy choices from the same draw groups that GetValidFeatures reads, so
		/// every hierarchy offered can be resolved there.
		/// </summary>
		public override void SetFeatureHierarchies()
		{
			this.SetFeatureHierarchies(FeatureManager.Instance.AvailableDrawFeaturesGroups);
		}
	}
}
