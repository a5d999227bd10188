/*
 * Base view model for choosing which measurement features are computed for a marked image element.
 * Subclasses supply the element, the selected features and the valid-feature lists through the
 * protected virtual Get/Set methods. The base caches these and rebuilds all of them in
 * UpdateCurrentElementWith whenever the current element changes. Bound views read ValidFeatures
 * and SelectedFeatures and push their list selections back through ValidFeaturesSelection and
 * SelectedFeaturesSelection. The add, delete, move, toggle, copy and paste commands act on those
 * selections, and the matching Can* properties gate them. The hierarchy choice and the search text
 * both filter the default collection view of ValidFeatures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public class FeatureSelectionViewModelBase : ViewModelBase, IGetName
    {
        #region fields

        private GraphicElementInfoCollection availableGraphicElements;
        private MetadataListItemCollection featureHierarchies;
        private GraphicElementInfo currentElement;
        private AvailableMeasurementFeatureInfoCollection validFeatures;
        private SelectedFeatures selectedFeatures;
        private AvailableMeasurementFeatureInfoCollection allValidFeatures;
        private System.Collections.IList validFeaturesSelection;
        private System.Collections.IList selectedFeaturesSelection;
        /// <summary>
        /// Mirrors selectedFeatures.Features.Count after add, delete and paste, so views can bind
        /// to a count that raises change notifications.
        /// </summary>
        private int selectedFeaturesCount;

        /// <summary>
        /// cachedSelectedElement and cachedSelectedFeatureInfos form the copy buffer: the element
        /// copied from, and clones of the features copied. Both stay null until the first copy, and
        /// only the paste checks read them.
        /// </summary>
        private GraphicElementInfo cachedSelectedElement;
        private MeasurementFeatureInfo[] cachedSelectedFeatureInfos;
        private GraphicElementInfoCollection cachedAvailableGraphicElements;

        private FeatureHierarchy selectedFeatureHierarchy = FeatureHierarchy.All;
        private string featureSearchText = string.Empty;
        private bool isFeatureRenameEnabled;
        /// <summary>
        /// While false, RemoveInvalidFeatures leaves the selected list untouched. Becoming true
        /// prunes the list against the current valid features.
        /// </summary>
        private bool isActivated;

        #endregion

        #region constructors

        protected FeatureSelectionViewModelBase()
        {
            // Features added from the valid list start with display enabled unless a caller
            // changes this flag.
            IsFeatureDisplayEnabled = true;
        }

        #endregion

        #region properties

        public GraphicElementInfoCollection AvailableGraphicElements
        {
            get
            {
                // Every read asks the virtual GetAvailableGraphicElementsInfos and stores the
                // result, so an override always wins over a value set through the setter. The base
                // version returns the stored field, so there the setter's value is kept.
                availableGraphicElements = GetAvailableGraphicElementsInfos();
                return availableGraphicElements;
            }

            set
            {
                if (availableGraphicElements != value)
                {
                    availableGraphicElements = value;
                    OnPropertyChanged("AvailableGraphicElements");
                }
            }
        }

        public string FeatureSelectionHint
        {
            get
            {
                return Localizer.Instance.GetString("GraphicElementFeatureSelectionControl_FeatureSelectionHint",
                    "FeatureSelectionHint");
            }
        }

        public GraphicElementInfoCollection CachedAvailableGraphicElements
        {
            get { return cachedAvailableGraphicElements; }
            set { cachedAvailableGraphicElements = value; }
        }

        public GraphicElementInfo CurrentElement
        {
            get
            {
                // Every read re-syncs with the subclass. Whatever GetCurrentGraphicElementInfo
                // returns is pushed through UpdateCurrentElementWith, which rebuilds the dependent
                // lists only if the reference differs from the stored one.
                GraphicElementInfo graphicElementInfo = GetCurrentGraphicElementInfo();
                UpdateCurrentElementWith(graphicElementInfo);
                return currentElement;
            }

            set
            {
                if (currentElement != value)
                {
                    UpdateCurrentElementWith(value);
                    // SelectedFeatures is announced as changed because UpdateCurrentElementWith
                    // has just replaced the selected list for the new element.
                    OnPropertyChanged("SelectedFeatures");
                    OnPropertyChanged("CurrentElement");
                }
            }
        }

        public SelectedFeatures SelectedFeatures
        {
            get
            {
                // Loaded lazily on first read. After that it is replaced only when the element
                // changes or the view is activated.
                if (selectedFeatures == null)
                {
                    SetSelectedFeatures();
                }

                return selectedFeatures;
            }
        }

        public AvailableMeasurementFeatureInfoCollection ValidFeatures
        {
            get
            {
                // A null or empty list is fetched again on every read, so a subclass that has no
                // features at first is asked again later.
                if (validFeatures == null || validFeatures.Count < 1)
                {
                    validFeatures = GetValidFeatures();
                }

                // Sorting by NameLocalized is applied to the collection's default view, which is
                // what bound lists show; the collection's own order is untouched. Clearing first
                // keeps repeated reads from stacking duplicate sort descriptions. With zero or one
                // item there is nothing to sort.
                if (validFeatures != null && validFeatures.Count > 1)
                {
                    var collectionView =
                       CollectionViewSource.GetDefaultView(validFeatures) as CollectionView;
                    collectionView.SortDescriptions.Clear();
                    collectionView.SortDescriptions.Add(new SortDescription("NameLocalized",
                        ListSortDirection.Ascending));
                }

                return validFeatures;
            }

            set
            {
                if (validFeatures != value)
                {
                    validFeatures = value;
                    OnPropertyChanged("ValidFeatures");
                }
            }
        }

        public bool IsFeatureDisplayEnabled { get; set; }

        public MetadataListItemCollection FeatureHierarchies
        {
            get
            {
                // Built on first read through the virtual SetFeatureHierarchies. Reset nulls the
                // field to force a rebuild.
                if (featureHierarchies == null)
                {
                    SetFeatureHierarchies();
                }

                return featureHierarchies;
            }
        }

        public FeatureHierarchy SelectedFeatureHierarchy
        {
            get
            {
                return selectedFeatureHierarchy;
            }

            set
            {
                if (selectedFeatureHierarchy != value)
                {
                    selectedFeatureHierarchy = value;
                    ValidFeatures = GetValidFeatures();
                    // A new ValidFeatures collection has a new default view without a filter, so
                    // the search filter is reinstalled right after the collection is replaced.
                    OnFeatureSearchTextChanged();
                    OnPropertyChanged("SelectedFeatureHierarchy");                    
                }
            }
        }

        public System.Collections.IList ValidFeaturesSelection
        {
            get
            {
                return validFeaturesSelection;
            }

            set
            {
                if (validFeaturesSelection != value)
                {
                    // The setter notifies only when the reference changes. This is why the move
                    // and select-all commands publish new list objects.
                    validFeaturesSelection = value;
                    OnPropertyChanged("ValidFeaturesSelection");
                }
            }
        }

        public System.Collections.IList SelectedFeaturesSelection
        {
            get
            {
                return selectedFeaturesSelection;
            }

            set
            {
                if (selectedFeaturesSelection != value)
                {
                    selectedFeaturesSelection = value;
                    OnPropertyChanged("SelectedFeaturesSelection");
                }
            }
        }

        public int SelectedFeaturesCount
        {
            get
            {
                return selectedFeaturesCount;
            }

            set
            {
                if (selectedFeaturesCount != value)
                {
                    selectedFeaturesCount = value;
                    OnPropertyChanged("SelectedFeaturesCount");
                }
            }
        }

        public string FeatureSearchText
        {
            get
            {
                return featureSearchText;
            }

            set
            {
                if (featureSearchText != value)
                {
                    featureSearchText = value;
                    // The filter closure captures the text when it is installed, so it must be
                    // rebuilt on every change.
                    OnFeatureSearchTextChanged();
                    OnPropertyChanged("FeatureSearchText");
                }
            }
        }

        public bool IsFeatureRenameEnabled
        {
            get
            {
                return isFeatureRenameEnabled;
            }

            set
            {
                if (isFeatureRenameEnabled != value)
                {
                    isFeatureRenameEnabled = value;
                    OnPropertyChanged("IsFeatureRenameEnabled");
                }
            }
        }

        public bool IsActivated
        {
            get
            {
                return isActivated;
            }

            set
            {
                if (isActivated != value)
                {
                    isActivated = value;
                    // The activation work runs before the notification, so listeners already see
                    // the pruned selected list.
                    OnIsActivatedChanged();
                    OnPropertyChanged("IsActivated");
                }
            }
        }

        public bool CanDelete
        {
            get
            {
                // Delegates to the virtual CanDeleteCore, so a subclass that overrides DeleteCore
                // can also change when Delete is allowed.
                return CanDeleteCore();
            }
        }

        public bool CanCopy
        {
            get
            {
                return CanCopySelectedFeatures;
            }
        }

        public bool CanPaste
        {
            get
            {
                return CanPasteSelectedFeatures;
            }
        }

        public bool CanDeleteSelectedFeatures
        {
            get
            {
                if (SelectedFeaturesSelection != null && SelectedFeaturesSelection.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanCopySelectedFeatures
        {
            get
            {
                if (SelectedFeaturesSelection != null && SelectedFeaturesSelection.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanPasteSelectedFeatures
        {
            get
            {
                // Paste is allowed only into a different element of the same FeatureGroup as the
                // copy source, and only after a copy has filled the buffer. Example: copying from
                // A and then staying on A gives false; moving to B, which has A's FeatureGroup,
                // gives true.
                if (CurrentElement != null && CurrentElement != cachedSelectedElement &&
                    cachedSelectedElement != null && CurrentElement.FeatureGroup == cachedSelectedElement.FeatureGroup &&
                    cachedSelectedFeatureInfos != null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanRemoveAllSelectedFeatures
        {
            get
            {
                var selectedFeatures = SelectedFeatures;
                if (selectedFeatures != null && selectedFeatures.Features.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanMoveDownSelectedFeatures
        {
            get
            {
                return CanMoveDown();
            }
        }

        public bool CanMoveUpSelectedFeatures
        {
            get
            {
                return CanMoveUp();
            }
        }

        public bool CanRenameSelectedFeature
        {
            get
            {
                // Rename works on exactly one feature; zero or several highlighted features give
                // false.
                if (SelectedFeaturesSelection != null && SelectedFeaturesSelection.Count == 1)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanSelectAllSelectedFeatures
        {
            get
            {
                var selectedFeatures = SelectedFeatures;
                if (selectedFeatures != null && selectedFeatures.Features.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region IGetName implementation
        /// <summary>
        /// Explicit interface implementation, so the name is visible only through IGetName, not on
        /// the view model itself.
        /// </summary>
        string IGetName.Name
        {
            get
            {
                return "FeatureSelectionVieModel";
            }
        }
        #endregion


        #region methodes

        public virtual void SetFeatureHierarchies()
        {
            // The default source is every feature group known to FeatureManager.
            // UpdateCurrentElementWith instead passes only the groups that are valid for the
            // current element.
            SetFeatureHierarchies(FeatureManager.Instance.AvailableFeaturesGroups);
        }

        /// <summary>
        /// Rebuilds the hierarchy list: an All entry first, then one entry per group that has at
        /// least one valid feature. The inner loop stops at the first valid feature, so each group
        /// appears once. If no added group's hierarchy equals SelectedFeatureHierarchy,
        /// SetCurrentFeatureHierarchy picks a new one. Example: G1 has no valid features and G2 has
        /// one. With G2 selected the list is [All, G2] and G2 stays; with G1 selected the list is
        /// the same, but the selection is re-picked.
        /// </summary>
        public void SetFeatureHierarchies(FeatureGroupItemCollection featureGroups)
        {
            if (featureHierarchies == null)
            {
                featureHierarchies = new MetadataListItemCollection();
            }

            // Clearing the existing collection, rather than creating a new one, keeps the instance
            // that views are already bound to.
            featureHierarchies.Clear();
            featureHierarchies.Add(new MetadataListItem(FeatureHierarchy.All, FeatureHierarchy.All.ToString(), "S_All"));

            bool allowSelectionHierarchy = true;
            MetadataListItem newItem;
            foreach (var featureGroup in featureGroups)
            {
                foreach (var feature in featureGroup.Features)
                {
                    if (feature.Valid)
                    {
                        newItem = new MetadataListItem(
                            featureGroup.Hierarchy, featureGroup.Name, featureGroup.NameLocalizeID);
                        featureHierarchies.Add(newItem);

                        if (SelectedFeatureHierarchy != featureGroup.Hierarchy)
                        {
                            break;
                        }

                        allowSelectionHierarchy = false;
                        break;
                    }
                }
            }

            if (allowSelectionHierarchy && featureHierarchies.Count > 0)
            {
                SetCurrentFeatureHierarchy(CurrentElement);
            }
        }       

        public void Reset()
        {
            // Drops only the hierarchy list, which the next FeatureHierarchies read rebuilds.
            // Features and caches are left alone.
            featureHierarchies = null;
        }

        /// <summary>
        /// Appends each feature highlighted in the valid list that is not already selected,
        /// comparing by GetKey. New entries are MeasurementFeatureInfo objects built from the
        /// available item and take IsFeatureDisplayEnabled as their display state. Does nothing
        /// when nothing is highlighted or no selected list exists.
        /// </summary>
        public virtual void AddSelectedFeatures()
        {
            if (ValidFeaturesSelection != null)
            {
                var selectedFeatures = SelectedFeatures;
                if (selectedFeatures == null)
                {
                    return;
                }

                var selectedMetrics = selectedFeatures.Features;
                bool isExisting;
                MeasurementFeatureInfo newFeature;
                foreach (AvailableMeasurementFeatureInfo item in ValidFeaturesSelection)
                {
                    isExisting = false;
                    // The check runs against the whole selected list, including entries added
                    // earlier in this loop, so duplicates within one selection are skipped as
                    // well.
                    foreach (var metric in selectedMetrics)
                    {
                        if (metric.GetKey() == item.GetKey())
                        {
                            isExisting = true;
                            break;
                        }
                    }

                    if (!isExisting)
                    {
                        newFeature = new MeasurementFeatureInfo(item);
                        newFeature.IsDisplayEnabled = IsFeatureDisplayEnabled;
                        selectedMetrics.Add(newFeature);
                    }              
                }

                // The count is refreshed after the loop, so one notification covers the whole
                // batch.
                SelectedFeaturesCount = selectedMetrics.Count;
            }
        }

        public void Delete()
        {
            // Delete goes through the virtual DeleteCore, while Copy and Paste call their workers
            // directly.
            DeleteCore();
        }

        public void Copy()
        {
             CopySelectedFeatures();
        }

        public void Paste()
        {            
           PasteSelectedFeatures();
        }

        /// <summary>
        /// Removes each highlighted feature that is in the selected list and not protected;
        /// protected features stay even when highlighted. Highlighted items not found in the list
        /// are ignored.
        /// </summary>
        public void DeleteSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (SelectedFeaturesSelection != null && selectedFeatures != null)
            {
                var features = selectedFeatures.Features;
                foreach (MeasurementFeatureInfo item in SelectedFeaturesSelection)
                {
                    if (features.Contains(item) && !item.IsProtected)
                    {
                        features.Remove(item);
                    }
                }

                SelectedFeaturesCount = features.Count;
            }
        }

        /// <summary>
        /// Fills the copy buffer with clones of the highlighted features and remembers the source
        /// element, so later edits to the source list do not change what is pasted. A later copy
        /// replaces the buffer entirely.
        /// </summary>
        public void CopySelectedFeatures()
        {
            if (CurrentElement != null && SelectedFeaturesSelection != null)
            {
                cachedSelectedElement = CurrentElement;
                cachedSelectedFeatureInfos =
                    new MeasurementFeatureInfo[SelectedFeaturesSelection.Count];
                for (int i = 0; i < SelectedFeaturesSelection.Count; i++)
                {
                    var item = SelectedFeaturesSelection[i] as MeasurementFeatureInfo;
                    if (item != null)
                    {
                        cachedSelectedFeatureInfos[i] = item.Clone() as MeasurementFeatureInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the buffered features into the current element's list under the same conditions
        /// that CanPasteSelectedFeatures checks. For each buffered feature, the first selected
        /// feature with the same Name is removed and the buffered one is appended. A paste
        /// therefore replaces features by name and puts them at the end. Example: current [Area,
        /// Perimeter] with buffer [Area'] gives [Perimeter, Area'].
        /// </summary>
        public void PasteSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null && cachedSelectedElement != null &&
                cachedSelectedElement != CurrentElement &&
                cachedSelectedFeatureInfos != null &&
                CurrentElement.FeatureGroup == cachedSelectedElement.FeatureGroup)
            {
                var features = selectedFeatures.Features;
                bool isExisting;
                foreach (MeasurementFeatureInfo item in cachedSelectedFeatureInfos)
                {
                    isExisting = false;
                    foreach (var feature in features)
                    {
                        if (item.Name == feature.Name)
                        {
                            // The removal inside the foreach is followed at once by break, so the
                            // enumerator is never advanced after the list has changed.
                            features.Remove(feature);
                            break;
                        }
                    }

                    if (!isExisting)
                    {
                        features.Add(item.Clone() as MeasurementFeatureInfo);
                    }
                }

                SelectedFeaturesCount = features.Count;
            }
        }

        public void RemoveAllSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null)
            {
                // Clears every selected feature, protected ones included, unlike
                // DeleteSelectedFeatures.
                selectedFeatures.Features.Clear();
                SelectedFeaturesCount = selectedFeatures.Features.Count;
            }
        }

        /// <summary>
        /// Moves each highlighted feature one place down, walking the sorted indexes from the
        /// highest, so a block of adjacent highlighted items moves as a unit. A feature moves only
        /// when the slot below exists and is not highlighted itself. Example: [A,B,C,D] with B and
        /// C highlighted. C swaps with D to give [A,B,D,C], then B swaps with D to give [A,D,B,C].
        /// Walking upward instead would skip B and split the block. With C and D highlighted
        /// nothing moves, because D is already last.
        /// </summary>
        public void MoveDownSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null && SelectedFeaturesSelection != null)
            {
                var features = selectedFeatures.Features;
                List<int> selectionIndexes = GetSelectionIndexes();
                if (selectionIndexes.Count > 0)
                {
                    // The highlighted items are copied before any swap. If anything moved, they
                    // are republished as a new list, so the setter sees a new reference and raises
                    // a change while the same features stay highlighted.
                    MeasurementFeatureInfo[] validSelection =
                        new MeasurementFeatureInfo[SelectedFeaturesSelection.Count];
                    SelectedFeaturesSelection.CopyTo(validSelection, 0);

                    bool isSelectionChanged = false;
                    selectionIndexes.Sort();
                    for (int i = selectionIndexes.Count - 1; i >= 0; i--)
                    {
                        int index = selectionIndexes[i];
                        int nextIndex = index + 1;
                        if (nextIndex < features.Count &&
                            !SelectedFeaturesSelection.Contains(features[nextIndex]))
                        {
                            var metricInfo = features[index];
                            features[index] = features[nextIndex];
                            features[nextIndex] = metricInfo;
                            isSelectionChanged = true;
                        }
                    }

                    if (isSelectionChanged)
                    {
                        SelectedFeaturesSelection =
                            new List<MeasurementFeatureInfo>(validSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MoveDownSelectedFeatures: it walks from the lowest index and swaps with the
        /// slot above. [A,B,C,D] with B and C highlighted becomes [B,C,A,D]; with A and B
        /// highlighted nothing moves.
        /// </summary>
        public void MoveUpSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null && SelectedFeaturesSelection != null)
            {
                var features = selectedFeatures.Features;
                List<int> selectionIndexes = GetSelectionIndexes();
                if (selectionIndexes.Count > 0)
                {
                    MeasurementFeatureInfo[] validSelection =
                        new MeasurementFeatureInfo[SelectedFeaturesSelection.Count];
                    SelectedFeaturesSelection.CopyTo(validSelection, 0);

                    bool isSelectionChanged = false;
                    selectionIndexes.Sort();
                    for (int i = 0; i < selectionIndexes.Count; i++)
                    {
                        int index = selectionIndexes[i];
                        int nextIndex = index - 1;
                        if (nextIndex >= 0 &&
                            !SelectedFeaturesSelection.Contains(features[nextIndex]))
                        {
                            var metricInfo = features[index];
                            features[index] = features[nextIndex];
                            features[nextIndex] = metricInfo;
                            isSelectionChanged = true;
                        }
                    }

                    if (isSelectionChanged)
                    {
                        SelectedFeaturesSelection =
                            new List<MeasurementFeatureInfo>(validSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the display flag. With nothing highlighted it acts on every selected feature,
        /// otherwise only on the highlighted ones. The new value is the inverse of the first item's
        /// flag and is applied to all of them, so mixed states become uniform: if the first is on,
        /// all end up off. An empty target list changes nothing.
        /// </summary>
        public void DisplaySelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null)
            {
                var metrics = selectedFeatures.Features;
                bool isDisplayEnabled = false;
                if (SelectedFeaturesSelection == null || SelectedFeaturesSelection.Count == 0)
                {
                    foreach (var item in metrics)
                    {
                        isDisplayEnabled = !item.IsDisplayEnabled;
                        break;
                    }

                    foreach (MeasurementFeatureInfo item in metrics)
                    {
                        item.IsDisplayEnabled = isDisplayEnabled;
                    }
                }
                else
                {
                    foreach (MeasurementFeatureInfo item in SelectedFeaturesSelection)
                    {
                        isDisplayEnabled = !item.IsDisplayEnabled;
                        break;
                    }

                    foreach (MeasurementFeatureInfo item in SelectedFeaturesSelection)
                    {
                        item.IsDisplayEnabled = isDisplayEnabled;
                    }
                }
            }
        }

        public void RenameSelectedFeature()
        {
            // Only raises IsFeatureRenameEnabled; no name is changed here.
            IsFeatureRenameEnabled = true;
        }

        /// <summary>
        /// Highlights every selected feature by publishing a new collection, so the setter's
        /// reference check passes even when the same items were already highlighted.
        /// </summary>
        public void SelectAllSelectedFeatures()
        {
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null && selectedFeatures.Features.Count > 0)
            {
                var selectedMetrics = new MeasurementFeatureInfoCollection();
                foreach (var item in selectedFeatures.Features)
                {
                    selectedMetrics.Add(item);
                }

                SelectedFeaturesSelection = selectedMetrics;
            }
        }

        #endregion

        #region protected methodes

        protected virtual bool CanDeleteCore()
        {
            return this.CanDeleteSelectedFeatures;
        }

        protected virtual void DeleteCore()
        {
            this.DeleteSelectedFeatures();
        }

        protected virtual GraphicElementInfoCollection GetAvailableGraphicElementsInfos()
        {
            return availableGraphicElements;
        }

        /// <summary>
        /// The base returns null, so without an override every CurrentElement read leaves the
        /// element null.
        /// </summary>
        protected virtual GraphicElementInfo GetCurrentGraphicElementInfo()
        {
            return null;
        }

        protected virtual void SetCurrentGraphicElementInfo(GraphicElementInfo graphicElementInfo)
        {
        }

        /// <summary>
        /// The base returns null, which makes SelectedFeatures null and turns the commands that
        /// need the selected list into no-ops.
        /// </summary>
        protected virtual SelectedFeatures GetSelectedFeatures()
        {
            return null;
        }

        protected virtual AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            return null;
        }

        protected virtual AvailableMeasurementFeatureInfoCollection GetAllValidFeatures()
        {
            return null;
        }

        /// <summary>
        /// Called after the element changes and when the selected hierarchy is missing from the
        /// rebuilt list; the base resets to All. The setter already notifies on a real change, so
        /// the extra notification here matters only when the value was already All.
        /// </summary>
        protected virtual void SetCurrentFeatureHierarchy(GraphicElementInfo graphicElementInfo)
        {
            SelectedFeatureHierarchy = FeatureHierarchy.All;
            OnPropertyChanged("SelectedFeatureHierarchy");
        }

        /// <summary>
        /// Replaces any grouping on the list's default view with a single grouping by propertyName.
        /// A null list, an empty name or a view that is not a CollectionView leaves the grouping
        /// unchanged.
        /// </summary>
        protected void SetGroupDescription(System.Collections.IList elements, string propertyName)
        {
            if (elements != null && !string.IsNullOrEmpty(propertyName))
            {
                var collectionView =
                    CollectionViewSource.GetDefaultView(elements) as CollectionView;
                if (collectionView != null)
                {
                    collectionView.GroupDescriptions.Clear();
                    collectionView.GroupDescriptions.Add(
                        new PropertyGroupDescription(propertyName));
                }
            }
        }

        #endregion

        #region private methodes

        private IList<FeatureHierarchy> GetValidFeatureHierarchies()
        {
            List<FeatureHierarchy> metricHierarchies =
                new List<FeatureHierarchy>();
            FeatureGroupItemCollection metricGroups =
                FeatureManager.Instance.AvailableFeaturesGroups;
            bool isValid;
            foreach (var metricGroup in metricGroups)
            {
                isValid = false;
                foreach (var metric in metricGroup.Features)
                {
                    if (metric.Valid)
                    { isValid = true; break; }
                }

                if (isValid)
                { metricHierarchies.Add(metricGroup.Hierarchy); }
            }

            return metricHierarchies;
        }

        /// <summary>
        /// Keeps only the feature groups for which FeatureSelectionManager finds at least one valid
        /// feature for this element, then rebuilds the hierarchy list from them. A null element
        /// leaves the list as it was.
        /// </summary>
        private void SetFeatureHierarchiesFrom(GraphicElementInfo graphicElementInfo)
        {
            if (graphicElementInfo != null)
            {
                // check all feature groups to fetch valid features from it 
                FeatureGroupItemCollection validGroups = new FeatureGroupItemCollection();
                FeatureGroupItemCollection fullFeatureGroupItems = FeatureManager.Instance.AvailableFeaturesGroups;
                foreach (var featureGroup in fullFeatureGroupItems)
                {
                    if (FeatureSelectionManager.GetValidFeatures(graphicElementInfo, featureGroup.Hierarchy).Count <= 0) continue;

                    validGroups.Add(featureGroup);
                }

                // set valid feature groups
                SetFeatureHierarchies(validGroups);
            }
        }

        private void OnValidFeaturesSelectionChanged()
        {            
            AddSelectedFeatures();           
        }

        /// <summary>
        /// Installs a case-insensitive substring filter on the default view of ValidFeatures: both
        /// the text and NameLocalized are upper-cased with the invariant culture before Contains.
        /// Empty search text shows everything. Once text is entered, items that are not
        /// AvailableMeasurementFeatureInfo or have no localized name are hidden. Example: "rea"
        /// matches "Area", since "AREA" contains "REA".
        /// </summary>
        private void OnFeatureSearchTextChanged()
        {
            var searchText = FeatureSearchText;
            if (!string.IsNullOrEmpty(FeatureSearchText))
            {
                searchText = FeatureSearchText.ToUpperInvariant();
            }

            var collectionView = CollectionViewSource.GetDefaultView(ValidFeatures) as CollectionView;
            if (collectionView != null)
            {
                collectionView.Filter = obj =>
                {
                    if (string.IsNullOrEmpty(searchText))
                    {
                        return true;                        
                    }

                    var metricInfo = obj as AvailableMeasurementFeatureInfo;
                    string metricNameLocalized = metricInfo != null ? metricInfo.NameLocalized : null;
                    if (!string.IsNullOrEmpty(metricNameLocalized))
                    {
                        metricNameLocalized = metricNameLocalized.ToUpperInvariant();
                    }

                    if (metricInfo != null && metricNameLocalized != null && metricNameLocalized.Contains(searchText))
                    {
                        return true;
                    }

                    return false;
                };
            }
        }

        /// <summary>
        /// Same walk as MoveDownSelectedFeatures without the swaps. It returns true as soon as one
        /// highlighted feature has a free, non-highlighted slot below it, so the enabled state
        /// matches what the move would do.
        /// </summary>
        private bool CanMoveDown()
        {
            var selectedFeatures = SelectedFeatures;
            if (SelectedFeaturesSelection != null && selectedFeatures != null)
            {
                var features = selectedFeatures.Features;
                List<int> selectionIndexes = GetSelectionIndexes();
                if (selectionIndexes.Count > 0)
                {
                    selectionIndexes.Sort();
                    for (int i = selectionIndexes.Count - 1; i >= 0; i--)
                    {
                        int index = selectionIndexes[i];
                        int nextIndex = index + 1;
                        if (nextIndex < features.Count &&
                            !SelectedFeaturesSelection.Contains(features[nextIndex]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Upward counterpart of CanMoveDown, matching MoveUpSelectedFeatures.
        /// </summary>
        private bool CanMoveUp()
        {
            var selectedFeatures = SelectedFeatures;
            if (SelectedFeaturesSelection != null && selectedFeatures != null)
            {
                var features = selectedFeatures.Features;
                List<int> selectionIndexes = GetSelectionIndexes();
                if (selectionIndexes.Count > 0)
                {
                    selectionIndexes.Sort();
                    for (int i = 0; i < selectionIndexes.Count; i++)
                    {
                        int index = selectionIndexes[i];
                        int nextIndex = index - 1;
                        if (nextIndex >= 0 &&
                            !SelectedFeaturesSelection.Contains(features[nextIndex]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps highlighted items to their positions in the selected list, in selection order,
        /// skipping items not in the list. Callers sort the result themselves. IndexOf gives the
        /// first occurrence, so an item held twice reports one position.
        /// </summary>
        private List<int> GetSelectionIndexes()
        {
            List<int> indexes = new List<int>();
            var selectedFeatures = SelectedFeatures;
            if (selectedFeatures != null && SelectedFeaturesSelection != null)
            {
                var features = selectedFeatures.Features;
                foreach (MeasurementFeatureInfo item in SelectedFeaturesSelection)
                {
                    if (features.Contains(item))
                    {
                        indexes.Add(features.IndexOf(item));
                    }
                }
            }

            return indexes;
        }

        /// <summary>
        /// Runs only when the reference changes. The field is set first, so the nested
        /// CurrentElement read made by SetFeatureHierarchies finds it unchanged and does not
        /// rebuild again, as long as the subclass reports the same element. allValidFeatures is
        /// refreshed before SetSelectedFeatures because the pruning compares against it. The search
        /// filter is reinstalled last because ValidFeatures is a new collection with an unfiltered
        /// view.
        /// </summary>
        private void UpdateCurrentElementWith(GraphicElementInfo newElement)
        {
            if (currentElement != newElement)
            {
                currentElement = newElement;
                SetCurrentGraphicElementInfo(newElement);
                SetFeatureHierarchiesFrom(newElement);
                SetCurrentFeatureHierarchy(newElement);
                ValidFeatures = GetValidFeatures();
                allValidFeatures = GetAllValidFeatures();
                SetSelectedFeatures();
                OnFeatureSearchTextChanged();
            }
        }

        /// <summary>
        /// Reloads the selected list from the subclass, fetching allValidFeatures first if it has
        /// not been loaded. While activated, it then drops entries whose Name is not in that list.
        /// </summary>
        private void SetSelectedFeatures()
        {
            selectedFeatures = GetSelectedFeatures();
            if (allValidFeatures == null)
            {
                allValidFeatures = GetAllValidFeatures();
            }

            RemoveInvalidFeatures(selectedFeatures);
        }

        private void RemoveInvalidFeatures(SelectedFeatures selectedFeatures)
        {
            if (!isActivated || selectedFeatures == null ||
                selectedFeatures.Features.Count == 0 || allValidFeatures == null)
            {
                return;
            }

            // Iterates a copy because removing from Features while enumerating it would invalidate
            // the enumerator. Matching is by Name: a selected feature named X survives only if
            // allValidFeatures contains X.
            var currentSelection = new MeasurementFeatureInfo[selectedFeatures.Features.Count];
            selectedFeatures.Features.CopyTo(currentSelection, 0);
            foreach (var feature in currentSelection)
            {
                if (!allValidFeatures.Contains(feature.Name))
                {
                    selectedFeatures.Features.Remove(feature);
                }
            }
        }

        private void RemoveInvalidFeatures(AvailableMeasurementFeatureInfoCollection currentValidFeatures)
        {
            if (currentValidFeatures == null)
            {
                return;
            }

            int featureCount = currentValidFeatures.Count;
            for (int i = featureCount - 1; i >= 0; i--)
            {
                if (!(currentValidFeatures[i]).Valid)
                {
                    currentValidFeatures.Remove(currentValidFeatures[i]);
                }
            }
        }

        /// <summary>
        /// Only activation does work: the valid list is dropped and reloaded so the selected list
        /// is pruned against current data. Deactivation keeps everything.
        /// </summary>
        private void OnIsActivatedChanged()
        {
            if (isActivated)
            {
                // re-collect valid features
                allValidFeatures = null;
                SetSelectedFeatures();
            }
        }

        #endregion
    }
}
