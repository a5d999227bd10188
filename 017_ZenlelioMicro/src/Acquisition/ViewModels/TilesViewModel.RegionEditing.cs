/*
 * Presents the tile regions, single tile regions, position arrays and support points of the
 * current SampleHolder for editing, and turns user commands into changes on those models. Bulk
 * edits such as category, activation and deletion act on the selection lists (selectedTileRegions,
 * selectedSingleTileRegions, selectedSingleTileRegionArrays, SelectedSupportPoints), and each
 * deletion clears its selection afterwards. Position capture reads Stage.ActualPositionX/Y and
 * Focus.ActualPosition once, checks the point against the owning contour and asks before it
 * overwrites anything. Overlay graphics are added, removed or updated only while
 * IsTilesDefinitionOpen is true, so ShowTilesDefinition must run first for the drawing to match
 * the model.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.ViewModels;

#pragma warning disable 1591

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// View model for the definition of tile regions, single tile regions, arrays and support points.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        #region Properties

        #region Categories

        /// <summary>
        /// Gets the available tile region categories, including the default category.
        /// </summary>
        public ObservableCollection<TileRegionCategory> TileRegionCategories
        {
            // Built once on first read. NoneCategory goes first, so the default entry always sits
            // at index 0, and the categories of the shared TileRegionCategorySet follow in their
            // stored order.
            get
            {
                if (tileRegionCategories == null)
                {
                    tileRegionCategories = new ObservableCollection<TileRegionCategory>();
                    tileRegionCategories.Add(NoneCategory);

                    foreach (TileRegionCategory category in TileRegionCategorySet.Instance.Categories)
                    {
                        tileRegionCategories.Add(category);
                    }
                }

                return tileRegionCategories;
            }
        }

        /// <summary>
        /// Gets or sets the category shared by all selected tile regions.
        /// </summary>
        public TileRegionCategory CurrentTileRegionCategory
        {
            // Returns a category only when every selected tile region holds the same one. An empty
            // or null selection and a mixed selection both give null, and a shared null category
            // is reported as NoneCategory. Example: categories A, A, B give null; A, A give A;
            // null, null give NoneCategory.
            get
            {
                if (selectedTileRegions != null && selectedTileRegions.Count > 0)
                {
                    bool isSameCategory = true;
                    TileRegionCategory firstCategory = selectedTileRegions[0].Category;

                    foreach (TileRegion tileRegion in selectedTileRegions)
                    {
                        // Stops at the first mismatch, because one differing region is enough to
                        // make the selection mixed.
                        if (tileRegion.Category != firstCategory)
                        {
                            isSameCategory = false;
                            break;
                        }
                    }

                    if (isSameCategory)
                    {
                        return firstCategory ?? NoneCategory;
                    }

                    return null;
                }

                return null;
            }
            set
            {
                // A null value, which is what the getter returns for a mixed selection, leaves
                // every region unchanged. An empty selection also changes nothing.
                if (value != null && selectedTileRegions != null && selectedTileRegions.Count > 0)
                {
                    TileRegionCategory category = null;
                    // NoneCategory only stands in for "no category" in the list. Choosing it
                    // stores null on the regions, so this placeholder instance never ends up as a
                    // region's Category.
                    if (value != NoneCategory)
                    {
                        category = value;
                    }

                    foreach (TileRegion tileRegion in selectedTileRegions)
                    {
                        tileRegion.Category = category;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the category shared by all selected single tile regions.
        /// </summary>
        public TileRegionCategory CurrentSingleTileRegionCategory
        {
            // Same rules as CurrentTileRegionCategory, applied to the selected single tile
            // regions: one shared category, NoneCategory for a shared null, otherwise null.
            get
            {
                if (selectedSingleTileRegions != null && selectedSingleTileRegions.Count > 0)
                {
                    bool isSameCategory = true;
                    TileRegionCategory firstCategory = selectedSingleTileRegions[0].Category;

                    foreach (SingleTileRegion singleTileRegion in selectedSingleTileRegions)
                    {
                        if (singleTileRegion.Category != firstCategory)
                        {
                            isSameCategory = false;
                            break;
                        }
                    }

                    if (isSameCategory)
                    {
                        return firstCategory ?? NoneCategory;
                    }

                    return null;
                }

                return null;
            }
            set
            {
                // Same write rules as for tile regions: a null value or an empty selection changes
                // nothing, and NoneCategory is stored as null.
                if (value != null && selectedSingleTileRegions != null && selectedSingleTileRegions.Count > 0)
                {
                    TileRegionCategory category = null;
                    if (value != NoneCategory)
                    {
                        category = value;
                    }

                    foreach (SingleTileRegion singleTileRegion in selectedSingleTileRegions)
                    {
                        singleTileRegion.Category = category;
                    }
                }
            }
        }

        #endregion

        #region Single Tile Region Arrays

        /// <summary>
        /// Gets the distribution info for single tile region arrays.
        /// </summary>
        public SingleTileRegionArrayDistributionInfo ArrayDistributionInfo
        {
            get
            {
                // Created on first access and reused for the rest of this view model's life.
                if (arrayDistributionInfo == null)
                {
                    arrayDistributionInfo = new SingleTileRegionArrayDistributionInfo();
                }

                return arrayDistributionInfo;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether single tile region arrays are displayed.
        /// </summary>
        public bool AreSingleTileRegionArraysDisplayed
        {
            get { return areSingleTileRegionArraysDisplayed; }
            set
            {
                // DisplayedSingleTileRegions is notified as well, because that getter picks its
                // source by this flag; without the notification, a bound list would keep showing
                // the previous set.
                if (areSingleTileRegionArraysDisplayed != value)
                {
                    areSingleTileRegionArraysDisplayed = value;
                    OnPropertyChanged("AreSingleTileRegionArraysDisplayed");
                    OnPropertyChanged("DisplayedSingleTileRegions");
                }
            }
        }

        /// <summary>
        /// Gets the single tile regions that are currently displayed.
        /// </summary>
        public SingleTileRegionCollection DisplayedSingleTileRegions
        {
            get
            {
                // In array mode the list comes from exactly one selected array, and selecting no
                // array or several arrays gives null. Outside array mode the result is the sample
                // holder's own SingleTileRegions list.
                if (AreSingleTileRegionArraysDisplayed)
                {
                    if (SelectedSingleTileRegionArrays != null && SelectedSingleTileRegionArrays.Count == 1)
                    {
                        return SelectedSingleTileRegionArrays[0].SingleTileRegions;
                    }
                }
                else
                {
                    return SampleHolder.SingleTileRegions;
                }

                return null;
            }
        }

        #endregion

        #region Availability

        /// <summary>
        /// Gets a value indicating whether the tiles feature is available.
        /// </summary>
        public bool IsFeatureAvailable
        {
            // Read through from the transacted experiment view model on every get; this class
            // raises no change notification for it.
            get { return transactedExperimentViewModel.IsTilesAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether the tool window is available.
        /// </summary>
        public bool IsToolWindowAvailable
        {
            // True only when this view model is activated and the tiles feature is available.
            get { return IsActivated && IsFeatureAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether the tiles module is licensed.
        /// </summary>
        public bool IsTilesModuleEnabled
        {
            // Taken from the license singleton on each read, with no caching.
            get { return ZENLicensor.Instance.IsEnabledTiles; }
        }

        #endregion

        #region Templates

        /// <summary>
        /// Gets the template view model used for the selection.
        /// </summary>
        public TilesSampleHolderTemplateViewModel SelectionTemplateViewModel
        {
            get { return selectionTemplateViewModel; }
            private set
            {
                // Notifies only when a different instance is assigned.
                if (selectionTemplateViewModel != value)
                {
                    selectionTemplateViewModel = value;
                    OnPropertyChanged("SelectionTemplateViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the template view model used for the support points.
        /// </summary>
        public TilesSampleHolderTemplateViewModel TemplateSupportPointsViewModel
        {
            get
            {
                // Whenever the visualizer's template view model exists it is returned; the
                // standalone instance is only a fallback.
                if (visualizerTemplateViewModel != null)
                {
                    return visualizerTemplateViewModel;
                }

                // The fallback is created once, with support point editing disabled and Z supplied
                // by ProvideCurrentZPosition. While SampleHolder has no template nothing is
                // created, and the getter returns null.
                if (standaloneTemplateViewModel == null && SampleHolder.Template != null)
                {
                    standaloneTemplateViewModel = new TilesSampleHolderTemplateViewModel();
                    standaloneTemplateViewModel.IsSupportPointsModificationEnabled = false;
                    standaloneTemplateViewModel.ProvideCurrentZPosition = new TilesSampleHolderTemplateViewModel.ProvideCurrentZPositionDelegate(ProvideCurrentZPosition);
                    standaloneTemplateViewModel.Template = SampleHolder.Template;
                }

                return standaloneTemplateViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the minimum width of the template control.
        /// </summary>
        public double MinTemplateControlWidth
        {
            get { return minTemplateControlWidth; }
            set
            {
                // Values are compared exactly as doubles, so any different value raises the
                // notification.
                if (minTemplateControlWidth != value)
                {
                    minTemplateControlWidth = value;
                    OnPropertyChanged("MinTemplateControlWidth");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum height of the template control.
        /// </summary>
        public double MinTemplateControlHeight
        {
            get { return minTemplateControlHeight; }
            set
            {
                if (minTemplateControlHeight != value)
                {
                    minTemplateControlHeight = value;
                    OnPropertyChanged("MinTemplateControlHeight");
                }
            }
        }

        #endregion

        #region Support Points

        /// <summary>
        /// Gets the view model for verifying support points.
        /// </summary>
        public VerifySupportPointsViewModel VerifySupportPointsViewModel
        {
            get
            {
                // Created on first access with this view model passed in, then reused.
                if (verifySupportPointsViewModel == null)
                {
                    verifySupportPointsViewModel = new VerifySupportPointsViewModel(this);
                }

                return verifySupportPointsViewModel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether support points outside the contour are allowed.
        /// </summary>
        public bool AreSupportPointsOutsideContourAllowed
        {
            get
            {
                // The first tile region stands for all of them: only its flag is read, and the
                // getter returns false when there are no tile regions.
                if (SampleHolder.TileRegions.Count <= 0)
                {
                    return false;
                }

                return SampleHolder.TileRegions[0].AreSupportPointsOutsideContourAllowed;
            }
            set
            {
                // Writes the flag to every tile region and always raises the notification, even
                // when there are no regions. Example: with zero regions, setting true and reading
                // it back gives false.
                foreach (TileRegion tileRegion in SampleHolder.TileRegions)
                {
                    tileRegion.AreSupportPointsOutsideContourAllowed = value;
                }

                OnPropertyChanged("AreSupportPointsOutsideContourAllowed");
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// Gets or sets a value indicating whether the graphics info is visible.
        /// </summary>
        public bool IsGraphicsInfoVisible
        {
            get { return isGraphicsInfoVisible; }
            set
            {
                if (isGraphicsInfoVisible != value)
                {
                    isGraphicsInfoVisible = value;

                    // Graphics are changed only while the definition document is open; otherwise
                    // only the stored flag changes.
                    if (isTilesDefinitionOpen)
                    {
                        foreach (GraphicElement element in Overlay.TileRegionsLayer.Elements)
                        {
                            // Every element of the tile regions layer must implement
                            // ITileRegionGraphics; any other element makes this cast throw
                            // InvalidCastException.
                            ITileRegionGraphics tileRegionGraphics = (ITileRegionGraphics)element;
                            tileRegionGraphics.IsTileRegionInfoVisible = isGraphicsInfoVisible;
                            // Marks the element as modified once its info visibility has changed.
                            element.SetModified();
                        }
                    }

                    OnPropertyChanged("IsGraphicsInfoVisible");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether internals are visible in the tiles setup.
        /// </summary>
        public bool AreInternalsVisible
        {
            // Read from the options store on every get, with false passed as the default.
            get { return Options.Instance.GetValue("AreInternalsVisibleInTilesSetup", false); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether live is shown in a separate container.
        /// </summary>
        public bool ShowLiveInSeparateContainer
        {
            get { return showLiveInSeparateContainer; }
            set
            {
                if (showLiveInSeparateContainer != value)
                {
                    showLiveInSeparateContainer = value;
                    OnPropertyChanged("ShowLiveInSeparateContainer");
                }
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Internal read-only access to state held by this view model, for classes in the same
        /// assembly that work with it.
        /// </summary>
        internal NavigatorImageGraphics LiveNavigator
        {
            get { return liveNavigator; }
        }

        internal bool IsSelectedElementsSynchronizationEnabled
        {
            get { return isSelectedElementsSynchronizationEnabled; }
        }

        internal TilesSampleHolderTemplateViewModel VisualizerTemplateViewModel
        {
            get { return visualizerTemplateViewModel; }
        }

        internal SampleHolderTemplateGraphics TemplateGraphics
        {
            get { return templateGraphics; }
        }

        internal TilesPreviewImagesHandler PreviewImagesHandler
        {
            get { return previewImagesHandler; }
        }

        #endregion

        #region Private

        private TileRegionCategory NoneCategory
        {
            get
            {
                // Created lazily as a read-only placeholder. It is never added to
                // TileRegionCategorySet, only to TileRegionCategories, and the category setters
                // compare against this instance to decide when to store null.
                if (noneCategory == null)
                {
                    noneCategory = new TileRegionCategory();
                    // The name is localized under the given key, with "Default" as the fallback
                    // text.
                    noneCategory.Name = Localizer.Instance.GetString("TilesViewModel_DefaultCategoryName", "Default");
                    noneCategory.IsReadOnly = true;
                }

                return noneCategory;
            }
        }

        private TileImageAnimation SnapAnimation
        {
            get
            {
                // Created on first use; when its animation finishes it calls
                // OnImageGraphicsRenderingRequested.
                if (snapAnimation == null)
                {
                    snapAnimation = new TileImageAnimation(new TileImageAnimation.AnimationFinishedHandler(OnImageGraphicsRenderingRequested));
                }

                return snapAnimation;
            }
        }

        #endregion

        #endregion

        #region Public Methods

        #region Definition

        /// <summary>
        /// Starts the sample holder calibration wizard.
        /// </summary>
        public void Calibrate()
        {
            // Opens the wizard registered as SampleHolderCalibration; nothing on this view model
            // changes.
            ApplicationContext.Current.ShowWizard("SampleHolderCalibration");
        }

        /// <summary>
        /// Opens the tiles definition or brings it to the front.
        /// </summary>
        public void ShowTilesDefinition()
        {
            // On the first open, the document is created and then selection, template shapes, the
            // replicate view model, the template view models and the drawing mode are rebuilt for
            // it. Later calls only bring the existing container to the front, so selection and
            // overlay state survive a second call.
            if (!IsTilesDefinitionOpen)
            {
                OpenNewTilesDefinitionDocument();
                ResetAllSelectedElements();
                SynchronizeTemplateShapesWithTileRegions();
                SynchronizeTemplateShapesWithSingleTileRegionArrays();
                replicateRegionsViewModel = new ReplicateRegionsViewModel(this);
                ReinitializeTemplateViewModels();
                InvalidateTemplateSupportPointsViewModel();
                // Finishes in selection mode, so a new definition starts with no contour tool
                // active.
                ResetOverlayContour();
                return;
            }

            DocumentContainerArea.Instance.CurrentDocumentContainer = tilesDefinitionDocumentContainer;
        }

        #endregion

        #region Overlay Contour

        /// <summary>
        /// Clears the active drawing element and puts the overlay back into plain selection mode.
        /// </summary>
        public void ResetOverlayContour()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.None);
            Overlay.Command.SetModeDrawOverlaySelect();
        }

        /// <summary>
        /// Each of these methods stores a drawing element in the view model and switches the
        /// overlay to the matching draw mode. The two calls must stay paired, or the stored element
        /// and the overlay mode disagree.
        /// </summary>
        public void SetOverlayContourTileRegionRectangle()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.TileRegionRectangle);
            Overlay.Command.SetModeDrawOverlayTileRegionRectangle();
        }

        public void SetOverlayContourTileRegionEllipse()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.TileRegionEllipse);
            Overlay.Command.SetModeDrawOverlayTileRegionEllipse();
        }

        public void SetOverlayContourTileRegionPolygon()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.TileRegionPolygon);
            Overlay.Command.SetModeDrawOverlayTileRegionPolygon();
        }

        public void SetOverlayContourPredefinedTileRegion()
        {
            // The overlay mode is not fixed here: a helper picks it from
            // PredefinedTileRegionContourType.
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.PredefinedTileRegion);
            SetOverlayCommandForPredefinedTileRegionContourType();
        }

        public void SetOverlayContourSingleTileRegion()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.SingleTileRegion);
            Overlay.Command.SetModeDrawOverlaySingleTileRegion();
        }

        public void SetOverlayContourSingleTileRegionArrayRectangle()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.SingleTileRegionArrayRectangle);
            Overlay.Command.SetModeDrawOverlaySingleTileRegionArrayRectangle();
        }

        public void SetOverlayContourSingleTileRegionArrayEllipse()
        {
            SetAndRefreshCurrentDrawingElement(TilesDrawingElement.SingleTileRegionArrayEllipse);
            Overlay.Command.SetModeDrawOverlaySingleTileRegionArrayEllipse();
        }

        public void SetPredefinedTileRegionContourTypeRectangle()
        {
            // Changes only the contour type; this method leaves the drawing element and the
            // overlay mode as they are.
            PredefinedTileRegionContourType = TilesContourType.Rectangle;
        }

        public void SetPredefinedTileRegionContourTypeEllipse()
        {
            PredefinedTileRegionContourType = TilesContourType.Ellipse;
        }

        #endregion

        #region Tile Regions

        public void DeleteSelectedTileRegions()
        {
            // Each selected region goes through RemoveTileRegionAndGraphics, which removes the
            // model and its overlay together. The foreach requires that helper to leave
            // SelectedTileRegions unchanged, and the selection is cleared only after the loop.
            if (SelectedTileRegions != null && SelectedTileRegions.Count > 0)
            {
                foreach (TileRegion tileRegion in SelectedTileRegions)
                {
                    RemoveTileRegionAndGraphics(tileRegion);
                }

                SelectedTileRegions = null;
            }
        }

        public void DeleteAllTileRegions()
        {
            // The model list is always cleared. Overlay graphics exist only while the definition
            // is open, so they are first uninitialized and then removed from the layer.
            TileRegions.Clear();

            if (IsTilesDefinitionOpen)
            {
                Overlay.UninitializeTileRegionGraphics();
                Overlay.TileRegionsLayer.Elements.Clear();
            }

            SelectedTileRegions = null;
        }

        public void UnprotectSelectedTileRegions()
        {
            // Nothing is unprotected in sample carrier tile region setup mode, even when regions
            // are selected.
            if (SelectedTileRegions != null && SelectedTileRegions.Count > 0 && !IsSampleCarrierTileRegionSetupMode)
            {
                foreach (TileRegion tileRegion in SelectedTileRegions)
                {
                    UnprotectTileRegion(tileRegion);
                }
            }
        }

        public void UnprotectAllTileRegions()
        {
            // Same guard as for the selection: sample carrier setup mode blocks unprotecting all
            // tile regions.
            if (!IsSampleCarrierTileRegionSetupMode)
            {
                foreach (TileRegion tileRegion in SampleHolder.TileRegions)
                {
                    UnprotectTileRegion(tileRegion);
                }
            }
        }

        public void ActivateSelectedTileRegions()
        {
            // Only the acquisition flag changes; the regions stay selected and remain in the
            // sample holder.
            if (selectedTileRegions != null && selectedTileRegions.Count > 0)
            {
                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.IsUsedForAcquisition = true;
                }
            }
        }

        public void DeactivateSelectedTileRegions()
        {
            if (selectedTileRegions != null && selectedTileRegions.Count > 0)
            {
                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.IsUsedForAcquisition = false;
                }
            }
        }

        #endregion

        #region Single Tile Regions

        public void DeleteSelectedSingleTileRegions()
        {
            if (SelectedSingleTileRegions != null && SelectedSingleTileRegions.Count > 0)
            {
                // Walks the selection from its end, so the indices still to be visited stay valid
                // if the list shrinks while regions are removed.
                for (int index = SelectedSingleTileRegions.Count - 1; index >= 0; index--)
                {
                    SingleTileRegion singleTileRegion = SelectedSingleTileRegions[index];

                    // A position that belongs to an array is removed from that array's list; a
                    // free position is removed from the sample holder's list.
                    if (singleTileRegion.ParentArray != null)
                    {
                        singleTileRegion.ParentArray.SingleTileRegions.Remove(singleTileRegion);
                    }
                    else
                    {
                        SampleHolder.SingleTileRegions.Remove(singleTileRegion);
                    }

                    if (IsTilesDefinitionOpen)
                    {
                        // Graphics are removed per position only while the definition is open;
                        // when it is closed, only the models change.
                        Overlay.RemoveGraphicsForSingleTileRegion(singleTileRegion);
                    }
                }

                SelectedSingleTileRegions = null;
            }
        }

        public void DeleteAllSingleTileRegions()
        {
            // Graphics are removed before Clear because the loop needs the list's contents. Only
            // the sample holder's free positions are deleted; positions owned by arrays stay in
            // their arrays.
            if (IsTilesDefinitionOpen)
            {
                foreach (SingleTileRegion singleTileRegion in SampleHolder.SingleTileRegions)
                {
                    Overlay.RemoveGraphicsForSingleTileRegion(singleTileRegion);
                }
            }

            SampleHolder.SingleTileRegions.Clear();
            SelectedSingleTileRegions = null;
        }

        public void ActivateSelectedSingleTileRegions()
        {
            if (selectedSingleTileRegions != null && selectedSingleTileRegions.Count > 0)
            {
                foreach (SingleTileRegion singleTileRegion in selectedSingleTileRegions)
                {
                    singleTileRegion.IsUsedForAcquisition = true;
                }
            }
        }

        public void DeactivateSelectedSingleTileRegions()
        {
            if (selectedSingleTileRegions != null && selectedSingleTileRegions.Count > 0)
            {
                foreach (SingleTileRegion singleTileRegion in selectedSingleTileRegions)
                {
                    singleTileRegion.IsUsedForAcquisition = false;
                }
            }
        }

        #endregion

        #region Single Tile Region Arrays

        public void DeleteSelectedSingleTileRegionArrays()
        {
            // Each array goes through RemoveSingleTileRegionArrayAndGraphics, and the selection is
            // cleared after the loop.
            if (SelectedSingleTileRegionArrays != null && SelectedSingleTileRegionArrays.Count > 0)
            {
                foreach (SingleTileRegionArray singleTileRegionArray in SelectedSingleTileRegionArrays)
                {
                    RemoveSingleTileRegionArrayAndGraphics(singleTileRegionArray);
                }

                SelectedSingleTileRegionArrays = null;
            }
        }

        public void DeleteAllSingleTileRegionArrays()
        {
            // Works like DeleteAllTileRegions: the models are always cleared, and array graphics
            // are uninitialized and removed from their layer only when the definition is open.
            SampleHolder.SingleTileRegionArrays.Clear();

            if (IsTilesDefinitionOpen)
            {
                Overlay.UninitializeSingleTileRegionArrayGraphics();
                Overlay.SingleTileRegionArraysLayer.Elements.Clear();
            }

            SelectedSingleTileRegionArrays = null;
        }

        public void UnprotectSelectedSingleTileRegionArrays()
        {
            // Blocked in sample carrier single tile region setup mode.
            if (SelectedSingleTileRegionArrays != null && SelectedSingleTileRegionArrays.Count > 0 && !IsSampleCarrierSingleTileRegionSetupMode)
            {
                foreach (SingleTileRegionArray singleTileRegionArray in SelectedSingleTileRegionArrays)
                {
                    UnprotectSingleTileRegionArray(singleTileRegionArray);
                }
            }
        }

        public void UnprotectAllSingleTileRegionArrays()
        {
            if (!IsSampleCarrierSingleTileRegionSetupMode)
            {
                foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
                {
                    UnprotectSingleTileRegionArray(singleTileRegionArray);
                }
            }
        }

        public void ActivateSelectedSingleTileRegionArrays()
        {
            // Sets only the acquisition flag of each selected array; the positions inside the
            // arrays are not visited.
            if (selectedSingleTileRegionArrays != null && selectedSingleTileRegionArrays.Count > 0)
            {
                foreach (SingleTileRegionArray singleTileRegionArray in selectedSingleTileRegionArrays)
                {
                    singleTileRegionArray.IsUsedForAcquisition = true;
                }
            }
        }

        public void DeactivateSelectedSingleTileRegionArrays()
        {
            if (selectedSingleTileRegionArrays != null && selectedSingleTileRegionArrays.Count > 0)
            {
                foreach (SingleTileRegionArray singleTileRegionArray in selectedSingleTileRegionArrays)
                {
                    singleTileRegionArray.IsUsedForAcquisition = false;
                }
            }
        }

        #endregion

        #region Support Points

        public void DeleteSelectedSupportPoints()
        {
            if (SelectedSupportPoints != null && SelectedSupportPoints.Count > 0)
            {
                // Walks backwards, as for single tile regions. A point without a ParentTileRegion
                // has no list to leave, so it only loses its graphics.
                for (int index = SelectedSupportPoints.Count - 1; index >= 0; index--)
                {
                    SupportPoint supportPoint = SelectedSupportPoints[index];

                    if (supportPoint.ParentTileRegion != null)
                    {
                        supportPoint.ParentTileRegion.SupportPoints.Remove(supportPoint);
                    }

                    if (IsTilesDefinitionOpen)
                    {
                        Overlay.RemoveGraphicsForSupportPoint(supportPoint);
                    }
                }

                SelectedSupportPoints = null;
            }
        }

        public void DeleteAllSupportPointsFromSingleSelectedTileRegion()
        {
            // Acts only when SingleSelectedTileRegion is set. The support point selection is then
            // cleared as well, since the selected points may have just been deleted.
            if (SingleSelectedTileRegion != null)
            {
                DeleteAllSupportPointsFromTileRegion(SingleSelectedTileRegion);
                SelectedSupportPoints = null;
            }
        }

        public void DeleteAllSupportPointsFromSelectedTileRegions()
        {
            if (SelectedTileRegions != null && SelectedTileRegions.Count > 0)
            {
                foreach (TileRegion tileRegion in SelectedTileRegions)
                {
                    DeleteAllSupportPointsFromTileRegion(tileRegion);
                }

                SelectedSupportPoints = null;
            }
        }

        public void DeleteAllSupportPointsFromAllTileRegions()
        {
            // Does nothing when there are no tile regions; otherwise every region loses its
            // support points and the support point selection is cleared.
            if (SampleHolder.TileRegions.Count > 0)
            {
                foreach (TileRegion tileRegion in SampleHolder.TileRegions)
                {
                    DeleteAllSupportPointsFromTileRegion(tileRegion);
                }

                SelectedSupportPoints = null;
            }
        }

        /// <summary>
        /// Adds a support point at the current stage and focus position to the selected tile region.
        /// </summary>
        public void AddSupportPoint()
        {
            // Requires SingleSelectedTileRegion, Stage and Focus; if any of them is missing, the
            // call does nothing.
            if (SingleSelectedTileRegion != null && Stage != null && Focus != null)
            {
                // X, Y and Z are read once, so the contour check and the new point use the same
                // position.
                double x = Stage.ActualPositionX;
                double y = Stage.ActualPositionY;
                double z = Focus.ActualPosition;

                // A position outside the region's contour is rejected with a message, and no point
                // is added.
                if (!SingleSelectedTileRegion.IntersectsContour(x, y))
                {
                    ExtendedMessageBox.Show(
                        Localizer.Instance.GetStringFormat("TilesViewModel_StagePositionOutsideContourMessage", "The current stage position is outside the contour of the selected tile region '{0}'. Please move the stage to the desired position inside the tile region.", SingleSelectedTileRegion.Name),
                        Localizer.Instance.GetString("TilesViewModel_StagePositionOutsideContourTitle", "Stage Position Outside Tile Region"));
                    return;
                }

                SupportPoint supportPoint = new SupportPoint(x, y, z);
                SingleSelectedTileRegion.SupportPoints.Add(supportPoint);

                // The model is updated first; graphics are added only if the definition document
                // is open.
                if (IsTilesDefinitionOpen)
                {
                    Overlay.CreateAndAddSupportPointGraphics(supportPoint);
                }
            }
        }

        public void DistributeSupportPoints()
        {
            // Uses the configured grid of SupportPointColumns columns by SupportPointRows rows.
            DistributeSupportPoints(SupportPointColumns, SupportPointRows);
        }

        public void DistributeSupportPointsIntoCenter()
        {
            // A grid of one column by one row.
            DistributeSupportPoints(1, 1);
        }

        #endregion

        #region Current Position

        /// <summary>
        /// Sets the current focus position as z-position of the selected tile regions.
        /// </summary>
        public void SetCurrentZForSelectedTileRegions()
        {
            // SelectedTileRegionsZ receives the focus position first. The later copy reads
            // tileRegion.Z, so it relies on that setter having written the new Z to every selected
            // region. Example: with focus at 1250 the region Z becomes 1250, and on Yes, support
            // points at 1240 and 1260 both become 1250.
            if (SelectedTileRegions != null && Focus != null)
            {
                SelectedTileRegionsZ = Focus.ActualPosition;

                // When this option is set (its default is false), no question is asked and the
                // support points keep their Z values.
                bool useCurrentZInsteadRegionsZ = Options.Instance.GetValue("UseCurrentZInsteadRegionsZForSupportPoints", false);
                if (!useCurrentZInsteadRegionsZ)
                {
                    bool hasSupportPoints = false;
                    foreach (TileRegion tileRegion in SelectedTileRegions)
                    {
                        if (tileRegion.SupportPoints.Count > 0)
                        {
                            hasSupportPoints = true;
                            break;
                        }
                    }

                    // The dialog appears only if at least one selected region has support points;
                    // answering No keeps their Z values.
                    if (hasSupportPoints)
                    {
                        MessageBoxResult result = ExtendedMessageBox.Show(
                            Localizer.Instance.GetString("TilesViewModel_OverwriteSupportPointsZMessage", "Should the z-position of the existing support points be overwritten by the new z-position of the tile region?"),
                            Localizer.Instance.GetString("TilesViewModel_OverwriteSupportPointsZTitle", "Overwrite Z-Position of Support Points"),
                            MessageBoxButton.YesNo);

                        if (result == MessageBoxResult.Yes)
                        {
                            foreach (TileRegion tileRegion in SelectedTileRegions)
                            {
                                foreach (SupportPoint supportPoint in tileRegion.SupportPoints)
                                {
                                    supportPoint.Z = tileRegion.Z;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void SetCurrentZForSelectedSupportPoints()
        {
            // Only Focus is checked here; the selection itself is left to the
            // SelectedSupportPointsZ setter.
            if (Focus != null)
            {
                SelectedSupportPointsZ = Focus.ActualPosition;
            }
        }

        /// <summary>
        /// Sets the current stage and focus position for the selected support point.
        /// </summary>
        public void SetCurrentXYZForSelectedSupportPoint()
        {
            // Requires exactly one selected point, plus Stage and Focus. The user confirms before
            // the stage position is read.
            if (SelectedSupportPoints != null && SelectedSupportPoints.Count == 1 && Stage != null && Focus != null)
            {
                MessageBoxResult result = ExtendedMessageBox.Show(
                    Localizer.Instance.GetString("TilesViewModel_AskToSetXYZOfSelectedSupportPointMessage", "Are you sure that you want to set the X/Y/Z value for the selected support point?"),
                    Localizer.Instance.GetString("TilesViewModel_AskToSetXYZOfSelectedSupportPointTitle", "Set X/Y/Z for Selected Support Point"),
                    MessageBoxButton.YesNo);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                SupportPoint supportPoint = SelectedSupportPoints[0];
                // A point without a ParentTileRegion has no contour to test against, so it is left
                // unchanged and no message is shown.
                if (supportPoint.ParentTileRegion != null)
                {
                    double x = Stage.ActualPositionX;
                    double y = Stage.ActualPositionY;
                    double z = Focus.ActualPosition;

                    if (!supportPoint.ParentTileRegion.IntersectsContour(x, y))
                    {
                        ExtendedMessageBox.Show(
                            Localizer.Instance.GetStringFormat("TilesViewModel_StagePositionOutsideContourMessage", "The current stage position is outside the contour of the selected tile region '{0}'. Please move the stage to the desired position inside the tile region.", supportPoint.ParentTileRegion.Name),
                            Localizer.Instance.GetString("TilesViewModel_StagePositionOutsideContourTitle", "Stage Position Outside Tile Region"));
                        return;
                    }

                    // The new position is written through the SelectedSupportPoints setters, one
                    // coordinate at a time.
                    SelectedSupportPointsX = x;
                    SelectedSupportPointsY = y;
                    SelectedSupportPointsZ = z;
                }
            }
        }

        public void SetCurrentZForSelectedSingleTileRegions()
        {
            if (SelectedSingleTileRegions != null && Focus != null)
            {
                SelectedSingleTileRegionsZ = Focus.ActualPosition;
            }
        }

        /// <summary>
        /// Sets the current stage and focus position for the selected single tile region.
        /// </summary>
        public void SetCurrentXYZForSelectedSingleTileRegion()
        {
            // Requires exactly one selected position, plus Stage and Focus. The user confirms
            // before the stage position is read.
            if (SelectedSingleTileRegions != null && SelectedSingleTileRegions.Count == 1 && Stage != null && Focus != null)
            {
                MessageBoxResult result = ExtendedMessageBox.Show(
                    Localizer.Instance.GetString("TilesViewModel_AskToSetXYZOfSelectedPositionMessage", "Are you sure that you want to set the X/Y/Z value for the selected position?"),
                    Localizer.Instance.GetString("TilesViewModel_AskToSetXYZOfSelectedPositionTitle", "Set X/Y/Z for Selected Position"),
                    MessageBoxButton.YesNo);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                SingleTileRegion singleTileRegion = SelectedSingleTileRegions[0];
                double x = Stage.ActualPositionX;
                double y = Stage.ActualPositionY;
                double z = Focus.ActualPosition;

                // Only positions that belong to an array are checked against a contour; a free
                // position accepts any stage position.
                if (singleTileRegion.ParentArray != null && !singleTileRegion.ParentArray.IntersectsContour(x, y))
                {
                    ExtendedMessageBox.Show(
                        Localizer.Instance.GetStringFormat("TilesViewModel_StagePositionOutsideArrayContourMessage", "The current stage position is outside the contour of the selected position array '{0}'. Please move the stage to the desired position inside the array.", singleTileRegion.ParentArray.Name),
                        Localizer.Instance.GetString("TilesViewModel_StagePositionOutsideArrayContourTitle", "Stage Position Outside Position Array"));
                    return;
                }

                SelectedSingleTileRegionsX = x;
                SelectedSingleTileRegionsY = y;
                SelectedSingleTileRegionsZ = z;
            }
        }

        public void CenterToStagePosition()
        {
            // Forwards to the overload with false.
            CenterToStagePosition(false);
        }

        #endregion

        #region Imaging Device

        /// <summary>
        /// Updates the tile dimension of the sample holder from the hardware experiment.
        /// </summary>
        public void UpdateTileDimension()
        {
            // Needs both HardwareExperiment and Setup; without them, the tile dimension and the
            // warnings stay as they were.
            if (HardwareExperiment != null && Setup != null)
            {
                Log.Debug("UpdateTileDimension()");
                // The helper's return value is stored in hasInvalidImagingDevice, and the warnings
                // are refreshed only after it has been stored.
                hasInvalidImagingDevice = LmTilesHelper.UpdateSampleHolderTileDimension(HardwareExperiment);
                Log.DebugFormat("UpdateTileDimension(): hasInvalidImagingDevice = {0}", hasInvalidImagingDevice);
                UpdateInvalidSettingsWarnings();
            }
        }

        public void UpdateCurrentLiveImagingDevice()
        {
            // Skipped while the definition is closed and while live or continuous acquisition is
            // running. The device is reinitialized before the navigator bounds are updated.
            if (IsTilesDefinitionOpen && !transactedExperimentViewModel.IsLiveRunning && !transactedExperimentViewModel.IsContinuousRunning)
            {
                ReinitializeCurrentLiveImagingDevice();
                UpdateLiveNavigatorBounds();
            }
        }

        public void ShowSampleCarrierSelectionTab()
        {
            // Changes no state; it only raises a change notification named SelectSampleCarrierTab.
            OnPropertyChanged("SelectSampleCarrierTab");
        }

        #endregion

        #endregion
    }
}

#pragma warning restore 1591
