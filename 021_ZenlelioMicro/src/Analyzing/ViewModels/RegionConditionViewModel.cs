/*
 * Edits the min/max conditions of the selected region class, grouped into OR blocks, where each
 * block is a collection of FeatureMinMax items. Once ImageAnalysisSetting is assigned, the setter
 * takes the shared default collection views over the block list and the valid features and moves
 * each to its first item. The add, delete, empty, remove and copy commands all act on the view's
 * current block, which the UI moves as the user selects. ImageAnalysisSetting must be assigned
 * before FeatureMinMaxCollections or SelectedRegionClass is read, because both go through it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Reflection;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// A view model that provides properties for the region features
    /// </summary>
    [DataContextEntry("RegionConditionViewModel")]
    public class RegionConditionViewModel : AutoFeaturesSelectionViewModelBase
    {
        /// <summary>
        /// Stored and returned by SelectedFeatures; nothing else in this class reads it.
        /// </summary>
        private SelectedFeatures selectedFeatures;

        // ReSharper disable NotAccessedField.Local
        private ListCollectionView minmaxCollectionView;

        /// <summary>
        /// Default view over ValidFeatures, kept so its current item can be reset to the first
        /// entry whenever the setting changes.
        /// </summary>
        private ListCollectionView validFeaturesCollectionView;
        
        // ReSharper restore NotAccessedField.Local

        #region ImageAnalysisSetting property

        // ReSharper disable FieldCanBeMadeReadOnly.Local
        private ImageAnalysisSetting imageAnalysisSetting;

        // ReSharper restore FieldCanBeMadeReadOnly.Local

        /// <summary>
        /// Gets or sets the ImageAnalysis setting.
        /// </summary>
        /// <value>The ImageAnalysis setting.</value>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return imageAnalysisSetting;
            }
            set
            {
                imageAnalysisSetting = value;
                OnPropertyChanged("ImageAnalysisSetting");
                
                // FeatureMinMaxCollections is null when no region class is selected or the class
                // has no min/max condition; in that case no block view is kept.
                if (FeatureMinMaxCollections != null)
                {
                    // GetDefaultView returns the one view that every binding to this collection
                    // shares, so its CurrentItem follows the block the UI shows as current.
                    minmaxCollectionView = CollectionViewSource.GetDefaultView(FeatureMinMaxCollections.Collection) as ListCollectionView;
                }
                else
                {
                    minmaxCollectionView = null;
                }

                if (minmaxCollectionView != null)
                {
                    // Makes the first block current, so AddCondition fills an existing block
                    // rather than creating a new one.
                    minmaxCollectionView.MoveCurrentToFirst();
                    minmaxCollectionView.CurrentChanged += minmaxCollectionView_CurrentChanged;
                }
                
                validFeaturesCollectionView = CollectionViewSource.GetDefaultView(ValidFeatures) as ListCollectionView;
                if (validFeaturesCollectionView != null)
                {
                    validFeaturesCollectionView.MoveCurrentToFirst();
                }
            }
        }

        void minmaxCollectionView_CurrentChanged(object sender, System.EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Deletes the min max item.
        /// </summary>
        public void DeleteMinMaxItem()
        {
            // Selection works on two levels: the current OR block from the outer view, then the
            // current condition from that block's own default view.
            var minMaxCollection = minmaxCollectionView == null ? null : minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
            if (minMaxCollection == null)
            {
                // Nothing is removed when no block is current.
                return;
            }
            var minMaxCollectionView = CollectionViewSource.GetDefaultView(minMaxCollection.Collection) as ListCollectionView;

            var minMaxItem = minMaxCollectionView.CurrentItem as FeatureMinMax;
            if (minMaxItem == null)
            {
                // Nothing is removed when the block has no current condition.
                return;
            }

            minMaxCollection.Collection.Remove(minMaxItem);
        }

        /// <summary>
        /// Determines whether this instance [can delete min max item].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance [can delete min max item]; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDeleteMinMaxItem
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Performs the actual delete operation
        /// </summary>
        protected override void DeleteCore()
        {
            // The base class's delete operation always removes the current condition of the
            // current OR block.
            DeleteMinMaxItem();
        }

        /// <summary>
        /// Determines whether this instance [can delete core].
        /// </summary>
        protected override bool CanDeleteCore()
        {
            return true;
        }

        /// <summary>
        /// Gets the feature min max collections.
        /// </summary>
        /// <value>The feature min max collections.</value>
        public FeatureMinMaxCollections FeatureMinMaxCollections
        {
            get
            {
                // Recomputed on every read from the selected region class, so it tracks the class
                // currently selected in ImageAnalysisSetting.
                var regionClass = ImageAnalysisSetting.SelectedRegionClass;
                if (regionClass == null)
                {
                    return null;
                }

                // Only the first AnalysisConditionMinMax among the class's conditions is used, and
                // any later ones are ignored; null is returned when there is none.
                foreach (var condition in regionClass.Conditions)
                {
                    var conditionMiMax = condition as AnalysisConditionMinMax;
                    if (conditionMiMax != null)
                    {
                        return conditionMiMax.FeatureMinMaxCollections;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the selected object class.
        /// </summary>
        public RegionClass SelectedRegionClass
        {
            get
            {
                return ImageAnalysisSetting.SelectedRegionClass;
            }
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
        /// Gets all the filled valid features.
        /// </summary>
        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            // Offers the condition feature groups, filtered by SelectedFeatureHierarchy in the
            // base class, rather than the region feature groups.
            return GetValidFeatures(SelectedFeatureHierarchy, FeatureManager.Instance.AvailableConditionFeaturesGroups);
        }

        /// <summary>
        /// Sets the feature hierarchies
        /// </summary>
        public override void SetFeatureHierarchies()
        {
            SetFeatureHierarchies(FeatureManager.Instance.AvailableConditionFeaturesGroups);
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        public void AddCondition()
        {
            if (ValidFeaturesSelection != null)
            {
                // One new condition is made for each feature selected in the valid-features list,
                // and all of them go into the same current block.
                foreach (AvailableMeasurementFeatureInfo availableMeasureMentFeatureInfo in ValidFeaturesSelection)
                {
                    if (minmaxCollectionView == null)
                    {
                        continue;
                    }

                    // When no block is current, a new empty block is appended and made current,
                    // and the loop continues with it.
                    var minmaxCollection = minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
                    if (minmaxCollection == null)
                    {
                        AddOrBlock();
                        minmaxCollection = minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
                        if (minmaxCollection == null)
                        {
                            return;
                        }
                    }

                    var newcondition = new FeatureMinMax(availableMeasureMentFeatureInfo, true, 1e-50, true, 0);

                    // Skips a feature already in the block and goes on with the rest; for a
                    // selection A, B, C where only B is present, A and C are added.
                    if (minmaxCollection.Collection.Contains(newcondition))
                        continue;

                    if (availableMeasureMentFeatureInfo != null)
                    {
                        minmaxCollection.Collection.Add(new FeatureMinMax(availableMeasureMentFeatureInfo, true, 1e-50, true, 0));
                    }
                }
            }
        }

        public void AddConditionBlock()
        {
        }

        public void Subset()
        {
        }

        public void PythonCode2Clipboard()
        {
            // Only the current OR block is turned into Python code and put on the clipboard as
            // text, not the whole list of blocks.
            var minmaxCollection = minmaxCollectionView == null ? null : minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
            if (minmaxCollection == null)
            {
                return;
            }
            var output = minmaxCollection.GeneratePythonCode();
            Clipboard.SetText(output);
        }

        public void CSharpCode2Clipboard()
        {
        }
        
        #region OR related methods

        /// <summary>
        /// Adds the or block.
        /// </summary>
        public void AddOrBlock()
        {
            // The new block becomes current, so the next AddCondition adds to it. This relies on
            // the view still wrapping the same collection that FeatureMinMaxCollections returns.
            FeatureMinMaxCollections.Collection.Add(new FeatureMinMaxCollection());
            minmaxCollectionView.MoveCurrentToLast();
        }

        /// <summary>
        /// Empties the or block.
        /// </summary>
        public void EmptyOrBlock()
        {
            var minmaxCollection = minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
            if (minmaxCollection != null)
            {
                // Removes the block's conditions but keeps the block itself in the OR list.
                minmaxCollection.Collection.Clear();
            }
        }

        /// <summary>
        /// Removes the or block.
        /// </summary>
        public void RemoveOrBlock()
        {
            var minmaxCollection = minmaxCollectionView.CurrentItem as FeatureMinMaxCollection;
            // Removes the whole current block together with its conditions.
            FeatureMinMaxCollections.Collection.Remove(minmaxCollection);
        }

        /// <summary>
        /// Removes all or blocks.
        /// </summary>
        public void RemoveAllOrBlocks()
        {
            // Removes every OR block of the selected region class's min/max condition.
            FeatureMinMaxCollections.Collection.Clear();
        }
        #endregion
    }

}
