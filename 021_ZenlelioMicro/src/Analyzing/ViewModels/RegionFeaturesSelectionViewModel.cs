/*
 * Feature selection view model for region measurements, built on the shared auto-features base
 * class. It offers the region feature groups from the FeatureManager singleton, hands the base
 * class whatever SelectedFeatures was assigned, and turns the feature display off when
 * constructed.
 */
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// A view model that provides property for the region features
    /// </summary>
    [DataContextEntry("RegionFeaturesSelectionViewModel")]
    public class RegionFeaturesSelectionViewModel : AutoFeaturesSelectionViewModelBase
    {
        private SelectedFeatures selectedFeatures;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionFeaturesSelectionViewModel"/> class.
        /// </summary>
        public RegionFeaturesSelectionViewModel()
        {
            // Turns off the base class's feature display flag when the view model is created.
            IsFeatureDisplayEnabled = false;
        }

        /// <summary>
        /// Gets or sets the selected features.
        /// </summary>
        public SelectedFeatures SelectedFeatures
        {
            get
            {
                return selectedFeatures;
            }
            set
            {
                selectedFeatures = value;
            }
        }

        /// <summary>
        /// Gets all the filled selected features
        /// </summary>
        protected override SelectedFeatures GetSelectedFeatures()
        {
            // Returns the injected value unchanged; it is null until SelectedFeatures is set.
            return this.SelectedFeatures;
        }

        /// <summary>
        /// Gets all the filled valid features.
        /// </summary>
        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            // Uses the region feature groups, where the condition view model uses the condition
            // groups.
            return GetValidFeatures(SelectedFeatureHierarchy, FeatureManager.Instance.AvailableRegionFeaturesGroups);
        }

        /// <summary>
        /// Sets the feature hierarchies
        /// </summary>
        public override void SetFeatureHierarchies()
        {
            SetFeatureHierarchies(FeatureManager.Instance.AvailableRegionFeaturesGroups);
        }
    }
}
