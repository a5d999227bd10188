/*
 * Region feature selection that takes both its hierarchy list and its valid features from
 * FeatureManager's condition feature groups, leaving the rest to the shared auto-features base
 * class. MeasurementFeatureInfo is a plain property with no side effects.
 */
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("RegionFeatureSelectionViewModel")]    
    public class RegionFeatureSelectionViewModel : AutoFeaturesSelectionViewModelBase
	{
        private MeasurementFeatureInfo measurementFeatureInfo;
        public MeasurementFeatureInfo MeasurementFeatureInfo
        {
            get { return measurementFeatureInfo; }
            set { measurementFeatureInfo = value; }
        }

        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            return GetValidFeatures(this.SelectedFeatureHierarchy, FeatureManager.Instance.AvailableConditionFeaturesGroups);
        }

        public override void SetFeatureHierarchies()
        {
            this.SetFeatureHierarchies(FeatureManager.Instance.AvailableConditionFeaturesGroups);
        }
    }
}
