/*
 * Lets the user choose which measurement features count as valid, one hierarchy at a time, working
 * on the feature objects owned by FeatureManager. FeatureHierarchies lazily builds a list headed
 * by an All entry, followed by one entry per available feature group. Selecting a hierarchy swaps
 * AvailableFeatures for that group's features. SelectAllFeatures and DeselectAllFeatures flip the
 * Valid flag on the shown features, then ask FeatureManager to recompute its valid-feature state.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("FeatureSubsetViewModel")]
    public class FeatureSubsetViewModel : ViewModelBase
    {
        private MetadataListItemCollection featureHierarchies;
        private FeatureHierarchy selectedFeatureHierarchy;
        private ObservableCollection<AvailableMeasurementFeatureInfo> availableFeatures;

        public MetadataListItemCollection FeatureHierarchies
        {
            get
            {
                if (this.featureHierarchies == null)
                {
                    // Building the list also sets SelectedFeatureHierarchy to the first entry,
                    // which fills AvailableFeatures.
                    this.SetFeatureHierarchies();
                }

                return this.featureHierarchies;
            }
        }

        public FeatureHierarchy SelectedFeatureHierarchy
        {
            get
            {
                return this.selectedFeatureHierarchy;
            }

            set
            {
                // The list is recomputed only on a real change.
                if (this.selectedFeatureHierarchy != value)
                {
                    this.selectedFeatureHierarchy = value;
                    this.AvailableFeatures = GetAvailableFeatures(value);
                    this.OnPropertyChanged("SelectedFeatureHierarchy");
                }
            }
        }

        public ObservableCollection<AvailableMeasurementFeatureInfo> AvailableFeatures
        {
            get
            {
                // Loads lazily on first read; a null result stays null and is tried again on every
                // get.
                if (this.availableFeatures == null)
                {
                    this.availableFeatures = GetAvailableFeatures(this.SelectedFeatureHierarchy);
                }

                return this.availableFeatures;
            }

            set
            {
                if (this.availableFeatures != value)
                {
                    this.availableFeatures = value;
                    this.OnPropertyChanged("AvailableFeatures");
                }
            }
        }

        public void SelectAllFeatures()
        {
            foreach (AvailableMeasurementFeatureInfo feature in this.AvailableFeatures)
            {
                // The items are the manager's own feature objects, so the flag changes shared
                // state; UpdateValidFeatures runs once, after the loop.
                feature.Valid = true;
            }

            FeatureManager.Instance.UpdateValidFeatures();
        }

        public void DeselectAllFeatures()
        {
            foreach (AvailableMeasurementFeatureInfo feature in this.AvailableFeatures)
            {
                feature.Valid = false;
            }

            FeatureManager.Instance.UpdateValidFeatures();
        }

        /// <summary>
        /// A hierarchy present among the manager's groups returns that group's own Features
        /// collection. For All, a new collection gets the FeatureExtra features already marked
        /// Valid plus every feature of every group; for example, two extra features with one valid
        /// and groups of 3 and 4 give 8 entries. Any other hierarchy yields null.
        /// </summary>
        private static ObservableCollection<AvailableMeasurementFeatureInfo> GetAvailableFeatures(FeatureHierarchy featureHierarchy)
        {
            if (FeatureManager.Instance.AvailableFeaturesGroups.Contains(featureHierarchy))
            {
                return FeatureManager.Instance.AvailableFeaturesGroups[featureHierarchy].Features;
            }
            else if (featureHierarchy == FeatureHierarchy.All)
            {
                ObservableCollection<AvailableMeasurementFeatureInfo> allSupportedFeatures = new ObservableCollection<AvailableMeasurementFeatureInfo>();

                if (FeatureExtra.Features != null)
                {
                    foreach (AvailableMeasurementFeatureInfo feature in FeatureExtra.Features)
                    {
                        if (feature.Valid)
                        {
                            allSupportedFeatures.Add(feature);
                        }
                    }
                }

                FeatureGroupItemCollection addtionGroups = FeatureManager.Instance.AvailableFeaturesGroups;
                if (addtionGroups != null)
                {
                    foreach (FeatureGroupItem item in addtionGroups)
                    {
                        foreach (AvailableMeasurementFeatureInfo feature in item.Features)
                        {
                            allSupportedFeatures.Add(feature);
                        }
                    }

                    return allSupportedFeatures;
                }
            }

            return null;
        }

        private void SetFeatureHierarchies()
        {
            FeatureGroupItemCollection featureHierarchyItem = FeatureManager.Instance.AvailableFeaturesGroups;
            if (this.featureHierarchies == null)
            {
                this.featureHierarchies = new MetadataListItemCollection();
            }

            // The reused collection is cleared, so repeated calls never duplicate entries.
            this.featureHierarchies.Clear();
            // All always comes first, labelled by the localize id S_All.
            this.featureHierarchies.Add(new MetadataListItem(FeatureHierarchy.All, FeatureHierarchy.All.ToString(), "S_All"));
            
            MetadataListItem item;
            foreach (FeatureGroupItem groupItem in featureHierarchyItem)
            {
                item = new MetadataListItem(groupItem.Hierarchy, groupItem.Name, groupItem.NameLocalizeID);
                this.featureHierarchies.Add(item);
            }

            // Index 0 is always All, so every rebuild resets the selection to All and reloads
            // AvailableFeatures.
            this.SelectedFeatureHierarchy = (FeatureHierarchy)this.featureHierarchies[0].Value;
        }
    }
}
