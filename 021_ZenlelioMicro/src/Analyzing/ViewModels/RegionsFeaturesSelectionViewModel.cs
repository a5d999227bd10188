/*
 * Feature selection for region sets that takes both the hierarchy list and the valid features from
 * FeatureManager's regions feature groups. Feature display is switched off at construction.
 */
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("RegionsFeaturesSelectionViewModel")]
    public class RegionsFeaturesSelectionViewModel : AutoFeaturesSelectionViewModelBase
    {
        public RegionsFeaturesSelectionViewModel()
        {
            this.IsFeatureDisplayEnabled = false;
        }

        SelectedFeatures selectedFeatures;
        public SelectedFeatures SelectedFeatures
        {
            get { return selectedFeatures; }
            set { selectedFeatures = value; }
        }

        AvailableMeasurementFeatureInfoCollection fic = new AvailableMeasurementFeatureInfoCollection();

        /// <summary>
        /// Selected features come from the property a caller assigns, not from a current element;
        /// the result is null until SelectedFeatures is set.
        /// </summary>
        protected override SelectedFeatures GetSelectedFeatures()
        {
            return this.SelectedFeatures;
        }

        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            return GetValidFeatures(this.SelectedFeatureHierarchy, FeatureManager.Instance.AvailableRegionsFeaturesGroups);
        }

        public override void SetFeatureHierarchies()
        {
            SetFeatureHierarchies(FeatureManager.Instance.AvailableRegionsFeaturesGroups);
        }
    }
}
