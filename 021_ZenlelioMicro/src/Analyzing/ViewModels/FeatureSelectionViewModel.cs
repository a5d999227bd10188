/*
 * Drives the feature-selection and feature-subset windows against the documents held by the shared
 * FeatureSelectionManager instance. On opening, GetAvailableGraphicElementsInfos caches clones of
 * the active document's entries. When the selection window closes, a false result restores the
 * saved selections from those clones, a true result marks the document modified, and the cache
 * reference is dropped so the next opening takes a fresh snapshot. The subset window works the
 * same way through a valid-features string: true stores FeatureManager's current string into the
 * active subset document, and anything else reloads the document's saved string. Changes to the
 * document collections re-raise the CanDelete properties, and Uninitialize detaches those
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("FeatureSelectionViewModel")]
    public class FeatureSelectionViewModel : FeatureSelectionViewModelBase
    {
        private GraphicElementInfoCollection activeGraphicElementInfos;

        public FeatureSelectionViewModel()
        {
            // These handlers sit on collections owned by the shared manager; Uninitialize detaches
            // them.
            this.FeatureSelectionDocuments.CollectionChanged += this.OnFeatureSelectionDocumentsCollectionChanged;
            this.FeatureSubsetDocuments.CollectionChanged += this.OnFeatureSubsetDocumentsCollectionChanged;
        }

        public FeatureSelectionDocumentCollection FeatureSelectionDocuments
        {
            get { return FeatureSelectionManager.Instance.FeatureSelectionDocuments; }
        }

        public FeatureSelectionDocument ActiveFeatureSelectionDocument
        {
            get { return FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument; }
            set { FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument = value; }
        }

        public FeatureSubsetDocumentCollection FeatureSubsetDocuments
        {
            get { return FeatureSelectionManager.Instance.FeatureSubsetDocuments; }
        }

        public FeatureSubsetDocument ActiveFeatureSubsetDocument
        {
            get { return FeatureSelectionManager.Instance.ActiveFeatureSubsetDocument; }

            set
            {
                // Only a real change reloads valid features; assigning null clears the active
                // subset without touching FeatureManager.
                if (this.ActiveFeatureSubsetDocument != value)
                {
                    FeatureSelectionManager.Instance.ActiveFeatureSubsetDocument = value;

                    if (value != null)
                    {
                        // Loads the subset's valid-feature string into the shared FeatureManager,
                        // then rebuilds the hierarchy list.
                        FeatureManager.Instance.UpdateValidFeaturesFromString(value.ValidFeaturesString);
                        this.SetFeatureHierarchies();
                    }
                }
            }
        }

        /// <summary>
        /// True only when more than one data file is found, so the last remaining selection
        /// document can't be deleted; one file, none, or a null collection gives false.
        /// </summary>
        public bool CanDeleteFeatureSelectionDocument
        {
            get
            {
                if (this.FeatureSelectionDocuments != null)
                {
                    DocumentInfoCollection dataFiles = this.FeatureSelectionDocuments.FindDataFiles(default(FindFileModes));
                    if (dataFiles != null && dataFiles.Count > 1)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same rule as for selection documents: more than one subset data file is required.
        /// </summary>
        public bool CanDeleteFeatureSubsetDocument
        {
            get
            {
                if (this.FeatureSubsetDocuments != null)
                {
                    DocumentInfoCollection dataFiles = this.FeatureSubsetDocuments.FindDataFiles(default(FindFileModes));
                    if (dataFiles != null && dataFiles.Count > 1)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void Uninitialize()
        {
            this.FeatureSelectionDocuments.CollectionChanged -= this.OnFeatureSelectionDocumentsCollectionChanged;
            this.FeatureSubsetDocuments.CollectionChanged -= this.OnFeatureSubsetDocumentsCollectionChanged;
        }

        /// <summary>
        /// Returns silently when the licensor reports measurement disabled, and throws when the
        /// registered window can't be found.
        /// </summary>
        public void ShowFeaturesSelectionWindow()
        {
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                return;
            }

            var featureSelectionWindow = WindowManager.GetWindow("FeatureSelector") as FeatureSelectorWindow;
            if (featureSelectionWindow == null)
            {
                throw new InvalidOperationException("Can not find feature selection window");
            }

            // The window is bound to the view model registered under FeatureSelectionViewModel,
            // which need not be this instance; IsActivated is set on it here and cleared in the
            // close handler.
            var dop = ObjectNamespaceDictionary.Instance["FeatureSelectionViewModel"] as ObjectDataProvider;
            if (dop != null)
            {
                var viewModel = dop.Data as FeatureSelectionViewModel;
                if (viewModel != null)
                {
                    viewModel.IsActivated = true;
                    featureSelectionWindow.DataContext = viewModel;
                    featureSelectionWindow.Closed += new EventHandler(this.OnFeatureSelectorWindowClosed);
                    WindowManager.ShowWindow("FeatureSelector");
                }
            }
        }

        public void ShowFeatureSubsetWindow()
        {
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                return;
            }

            var window = WindowManager.GetWindow("FeatureSubset") as FeatureSubsetWindow;
            if (window == null)
            {
                throw new InvalidOperationException("no window");
            }

            // The close handler decides whether the edited valid features are kept or reverted.
            window.Closed += new EventHandler(this.OnFeatureSubsetWindowClosed);
            WindowManager.ShowWindow("FeatureSubset");
        }

        /// <summary>
        /// Takes a snapshot once per window session. The live collection is returned for editing,
        /// while Clone copies go into CachedAvailableGraphicElements for a later cancel. With no
        /// active document it returns null and tries again on the next call; the window-close
        /// handler resets the field so the next opening takes a new snapshot.
        /// </summary>
        protected override GraphicElementInfoCollection GetAvailableGraphicElementsInfos()
        {
            if (this.activeGraphicElementInfos == null)
            {
                this.activeGraphicElementInfos = this.ActiveFeatureSelectionDocument != null ? this.ActiveFeatureSelectionDocument.AvailableGraphicElements : null;
                if (activeGraphicElementInfos != null)
                {
                    this.CachedAvailableGraphicElements = new GraphicElementInfoCollection();
                    foreach (GraphicElementInfo graphicElementInfo in activeGraphicElementInfos)
                    {
                        this.CachedAvailableGraphicElements.Add(graphicElementInfo.Clone() as GraphicElementInfo);
                    }

                    SetGroupDescription(activeGraphicElementInfos, "LocalizedFeatureGroup");
                }                
            }

            return this.activeGraphicElementInfos;
        }

        protected override GraphicElementInfo GetCurrentGraphicElementInfo()
        {
            return this.ActiveFeatureSelectionDocument != null ? this.ActiveFeatureSelectionDocument.CurrentElement : null;
        }

        /// <summary>
        /// Assigns only when the entry differs from the document's current one.
        /// </summary>
        protected override void SetCurrentGraphicElementInfo(GraphicElementInfo graphicElementInfo)
        {
            if (this.ActiveFeatureSelectionDocument != null && this.ActiveFeatureSelectionDocument.CurrentElement != graphicElementInfo)
            {
                this.ActiveFeatureSelectionDocument.CurrentElement = graphicElementInfo;
            }
        }

        protected override SelectedFeatures GetSelectedFeatures()
        {
            return this.ActiveFeatureSelectionDocument != null && this.ActiveFeatureSelectionDocument.CurrentElement != null ? this.ActiveFeatureSelectionDocument.CurrentElement.SelectedFeatures : null;
        }

        protected override AvailableMeasurementFeatureInfoCollection GetValidFeatures()
        {
            GraphicElementInfo currentSelection = this.ActiveFeatureSelectionDocument != null ? this.ActiveFeatureSelectionDocument.CurrentElement : null;
            return FeatureSelectionManager.GetValidFeatures(currentSelection, this.SelectedFeatureHierarchy);
        }

        protected override AvailableMeasurementFeatureInfoCollection GetAllValidFeatures()
        {
            GraphicElementInfo currentSelection = this.ActiveFeatureSelectionDocument != null ? this.ActiveFeatureSelectionDocument.CurrentElement : null;
            return FeatureSelectionManager.GetValidFeatures(currentSelection, FeatureHierarchy.All);
        }

        /// <summary>
        /// Gives each live entry the SelectedFeatures object of the cached entry with the same
        /// Name; live entries with no cached match keep their edited selections.
        /// </summary>
        private void RestoreSelectedFeaturesFrom(GraphicElementInfoCollection cachedElementInfos)
        {
            if (this.ActiveFeatureSelectionDocument != null && this.ActiveFeatureSelectionDocument.AvailableGraphicElements != null && cachedElementInfos != null)
            {
                foreach (GraphicElementInfo elementInfo in this.ActiveFeatureSelectionDocument.AvailableGraphicElements)
                {
                    foreach (var cachedElementInfo in cachedElementInfos)
                    {
                        if (elementInfo.Name == cachedElementInfo.Name)
                        {
                            elementInfo.SelectedFeatures = cachedElementInfo.SelectedFeatures;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null DialogResult (window closed without a result) neither restores nor marks the
        /// document modified; IsActivated is still cleared.
        /// </summary>
        private void OnFeatureSelectorWindowClosed(object sender, EventArgs e)
        {
            FeatureSelectorWindow selectionWindow = sender as FeatureSelectorWindow;
            if(selectionWindow != null && this.ActiveFeatureSelectionDocument != null)
            {
                if(selectionWindow.DialogResult == false)
                {
                    this.RestoreSelectedFeaturesFrom(this.CachedAvailableGraphicElements);
                }
                else if(selectionWindow.DialogResult == true)
                {
                    this.ActiveFeatureSelectionDocument.IsModified = true;
                }

                FeatureSelectionViewModel viewModel = selectionWindow.DataContext as FeatureSelectionViewModel;
                if(viewModel != null)
                {
                    viewModel.IsActivated = false;
                }
            }

            // Runs even without an active document, so the next GetAvailableGraphicElementsInfos
            // call always takes a fresh snapshot.
            this.activeGraphicElementInfos = null;
        }

        /// <summary>
        /// True writes FeatureManager's edited string into the document and flags it modified;
        /// false or null reloads the document's saved string, discarding the edits.
        /// </summary>
        private void OnFeatureSubsetWindowClosed(object sender, EventArgs e)
        {
            if (this.ActiveFeatureSubsetDocument != null)
            {
                if ((sender as FeatureSubsetWindow).DialogResult == true)
                {
                    this.ActiveFeatureSubsetDocument.IsModified = true;
                    this.ActiveFeatureSubsetDocument.ValidFeaturesString = FeatureManager.Instance.ValidFeaturesString;
                }
                else
                {
                    FeatureManager.Instance.UpdateValidFeaturesFromString(this.ActiveFeatureSubsetDocument.ValidFeaturesString);
                }

                // Afterwards the hierarchies are rebuilt, ValidFeatures is cleared and
                // FeatureHierarchies is announced so bindings refresh.
                this.SetFeatureHierarchies();
                this.ValidFeatures = null;
                this.OnPropertyChanged("FeatureHierarchies");
            }
        }

        private void OnFeatureSubsetDocumentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("CanDeleteFeatureSubsetDocument");
        }

        private void OnFeatureSelectionDocumentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("CanDeleteFeatureSelectionDocument");
        }
    }
}
