/*
 * Builds per-element feature-selection entries for a set of drawn graphic elements, and writes the
 * user's choices back onto those elements when the dialog is accepted. Assigning Elements rebuilds
 * AvailableGraphicElements from the elements whose measurement is visible, keying each entry by
 * category plus display id. It also subscribes to each entry's selected-feature collection and to
 * the items in it. Those handlers gather the graphic elements whose selections were touched into
 * changedElements, so HandleFeatureSelection rewrites metadata only for elements that were
 * actually edited. The current entry is tracked through the WPF default collection view of
 * AvailableGraphicElements, which the base-class overrides read and move.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("ElementFeatureSelectionViewModel")]
    public class ElementFeatureSelectionViewModel : FeatureSelectionViewModelBase
    {
        private GraphicElementCollection elements;
        /// <summary>
        /// Elements whose feature selection was edited in the dialog; cleared only when Elements is
        /// assigned, and read only by HandleFeatureSelection on accept.
        /// </summary>
        private GraphicElementCollection changedElements = new GraphicElementCollection();

        public GraphicElementCollection Elements
        {
            get
            {
                return this.elements;
            }
            set
            {
                // The field is set before the rebuild because GetElementInforsFrom enumerates
                // this.elements, not its argument.
                this.elements = value;

                // Drops edits tracked for the previous element set, so a later accept never
                // applies them to the new set.
                this.changedElements.Clear();

                this.GetElementInforsFrom(value);

                this.OnPropertyChanged("Elements");
            }
        }

        /// <summary>
        /// Applies edits only when accepted is true; false or null (dialog cancelled or closed)
        /// leaves every element's metadata untouched.
        /// </summary>
        public void HandleFeatureSelection(bool? accepted)
        {
            string elementCategory;
            if (accepted.GetValueOrDefault() && accepted.HasValue)
            {
                foreach (var element in this.changedElements)
                {
                    // Same key that GetElementInforsFrom stores as the entry Name; for example,
                    // category A with display id 2 gives A2, compared with Ordinal rules.
                    elementCategory = element.Category + element.DisplayId;

                    if (!string.IsNullOrEmpty(elementCategory))
                    {
                        foreach (var elementInfo in this.AvailableGraphicElements)
                        {
                            if (elementCategory.Equals(elementInfo.Name, StringComparison.Ordinal))
                            {
                                // Replaces any earlier ElementInfo with a fresh one, named by
                                // category alone without the id, so features removed in the dialog
                                // disappear instead of accumulating.
                                element.Metadata.ElementInfo = new ElementFeatureInfo() { Name = element.Category };
                                foreach (var feature in elementInfo.SelectedFeatures.Features)
                                {
                                    element.Metadata.ElementInfo.SelectedFeatures.Add(FeatureHelper.GetFeatureItem(feature));
                                }
                                // Stops at the first entry whose Name matches.
                                break;
                            }
                        }

                        // Raised for every changed element with a non-empty key, even when no
                        // entry matched, so listeners refresh all of them.
                        element.RaisePropertyChanged("SelectedFeaturesChanged");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current item of the default view shared with the bound list; null when that
        /// view is not a CollectionView or its current item is not a GraphicElementInfo.
        /// </summary>
        protected override GraphicElementInfo GetCurrentGraphicElementInfo()
        {
            CollectionView currentCollectionView = (CollectionViewSource.GetDefaultView(this.AvailableGraphicElements)) as CollectionView;
            return currentCollectionView != null ? currentCollectionView.CurrentItem as GraphicElementInfo : null;
        }

        protected override void SetCurrentGraphicElementInfo(GraphicElementInfo graphicElementInfo)
        {
            var currentGraphicElementInfo = this.CurrentElement;

            // Returns early when the target is already current (both null included), so the view
            // is moved only on a real change.
            if ((currentGraphicElementInfo == null && graphicElementInfo == null) || (currentGraphicElementInfo != null && currentGraphicElementInfo == graphicElementInfo))
            {
                return;
            }

            CollectionView currentCollectionView = (CollectionViewSource.GetDefaultView(this.AvailableGraphicElements)) as CollectionView;
            if (currentCollectionView != null)
            {
                currentCollectionView.MoveCurrentTo(graphicElementInfo);
            }
        }

        /// <summary>
        /// Hands out the entry's own SelectedFeatures, so edits made through the base class land in
        /// the collection the change handlers watch.
        /// </summary>
        protected override SelectedFeatures GetSelectedFeatures()
        {
            return CurrentElement != null ? CurrentElement.SelectedFeatures : null;
        }

        /// <summary>
        /// Valid features for the current entry, filtered by the chosen hierarchy;
        /// GetAllValidFeatures passes FeatureHierarchy.All instead.
        /// </summary>
        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            return FeatureSelectionManager.GetValidFeatures(this.CurrentElement, this.SelectedFeatureHierarchy);
        }

        protected override AvailableMeasurementFeatureInfoCollection GetAllValidFeatures()
        {
            return FeatureSelectionManager.GetValidFeatures(this.CurrentElement, FeatureHierarchy.All);
        }

        /// <summary>
        /// Only elements with IsMeasurementVisible and a non-null info from the manager get an
        /// entry; a null collection leaves AvailableGraphicElements unchanged.
        /// </summary>
        private void GetElementInforsFrom(GraphicElementCollection elements)
        {
            GraphicElementInfoCollection elementInfos;
            GraphicElementInfo elementInfo;
            MeasurementFeatureInfoCollection selectedFeatureInfos;
            if (elements != null)
            {
                elementInfos = new GraphicElementInfoCollection();
                foreach (var element in this.elements)
                {
                    if (element.IsMeasurementVisible)
                    {
                        elementInfo = FeatureSelectionManager.Instance.GetElementInfo(element);
                        if (elementInfo != null)
                        {
                            elementInfo.FeaturesGroups = FeatureManager.GetFeatureGroups(element.Category);
                            // Name is the internal key matched later with Ordinal comparison;
                            // LocalizedName keeps the same id suffix for display.
                            elementInfo.Name = element.Category + element.DisplayId;
                            elementInfo.LocalizedName = GraphicElementInfo.GetLocalizedName(element.Category) + element.DisplayId;
                            elementInfo.HelpID = HelpIDConverter.GetHelpID<GraphicElementsHelpID>(element.Category);
                            elementInfos.Add(elementInfo);
                            selectedFeatureInfos = elementInfo.SelectedFeatures.Features;
                            // Detaching before attaching means running this again on the same
                            // collection never adds a second handler.
                            selectedFeatureInfos.CollectionChanged -= this.OnSelectedFeaturesChanged;
                            selectedFeatureInfos.CollectionChanged += this.OnSelectedFeaturesChanged;
                            // Only items present now get property handlers; items added later are
                            // caught through the collection-changed handler instead.
                            foreach (var featureInfo in selectedFeatureInfos)
                            {
                                featureInfo.PropertyChanged -= this.OnSelectedFeatureInfoPropertyChanged;
                                featureInfo.PropertyChanged += this.OnSelectedFeatureInfoPropertyChanged;
                            }
                        }
                    }
                }

                // Passed by ref, so grouping and assignment use whatever collection the sort
                // leaves in elementInfos.
                FeatureSelectionManager.Instance.SortGraphicElementsInGroups(ref elementInfos);
                SetGroupDescription(elementInfos, "LocalizedFeatureGroup");
                this.AvailableGraphicElements = elementInfos;
                // Makes the first entry current so the dialog opens with a selection; an empty
                // list leaves no current entry.
                if (AvailableGraphicElements.Count > 0)
                {
                    CollectionView currentCollectionView = (CollectionViewSource.GetDefaultView(this.AvailableGraphicElements)) as CollectionView;
                    if (currentCollectionView != null)
                    {
                        currentCollectionView.MoveCurrentTo(this.AvailableGraphicElements[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every element whose saved metadata already holds a feature with the changed item's
        /// name. Matching is by feature name, not by entry, so a change in one entry also marks
        /// other elements that saved a feature of that name. Elements without ElementInfo are never
        /// marked here.
        /// </summary>
        private void OnSelectedFeatureInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MeasurementFeatureInfo featureInfo = sender as MeasurementFeatureInfo;
            if (featureInfo == null || this.AvailableGraphicElements == null)
            {
                return;
            }

            foreach (var element in this.elements)
            {
                if (!this.changedElements.Contains(element) && element.Metadata.ElementInfo != null)
                {
                    string featureName = featureInfo.Name;
                    if (element.Metadata.ElementInfo.SelectedFeatures.Any(featurItem => featurItem.Name.Equals(featureName, StringComparison.Ordinal)))
                    {
                        this.changedElements.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the entry that owns the changed collection by reference, then marks the elements
        /// whose category-plus-id key equals that entry's Name; elements already marked are
        /// skipped, so none is added twice.
        /// </summary>
        private void OnSelectedFeaturesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MeasurementFeatureInfoCollection featureInfos = sender as MeasurementFeatureInfoCollection; 
            if (featureInfos == null)
            {
                return;
            }

            foreach (var elementInfo in this.AvailableGraphicElements)
            {
                if (elementInfo.SelectedFeatures.Features == featureInfos)
                {
                    foreach (var element in this.elements)
                    {
                        if (!this.changedElements.Contains(element))
                        {
                            string ElementCategory = element.Category + element.DisplayId;                              
                            if (!string.IsNullOrEmpty(ElementCategory) && ElementCategory.Equals(elementInfo.Name, StringComparison.Ordinal))
                            {
                                this.changedElements.Add(element);
                            }
                        }
                    }
                }
            }
        }
    }
}
