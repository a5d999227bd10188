/*
 * Keeps the tiles setup view model in step with its sample holder, its template of carrier shapes,
 * the stage and the objective changer. Property and collection change handlers pass model changes
 * on as view model notifications. When tile regions or position arrays are removed, those handlers
 * drop their overlay graphics and clear the matching template shapes' experiment mode flags.
 * Template shapes and regions are paired by TemplateShapeId: regions and arrays are created from
 * shapes, dropped when their shape is gone, and resized to the fill grade. Mode switches that
 * would delete regions first ask the user, and closing the definition asks about saving images
 * before tearing down acquisition, graphics and handlers in a fixed order, ending by clearing
 * IsTilesDefinitionOpen, which the handlers check before touching the overlay.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The main view model with command handler methods for the tile definition dialog.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Passes sample holder property changes on under the same name and adds the dependent
        /// notifications or work some of them need. Property names that are not listed are ignored.
        /// </summary>
        private void SampleHolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The tile count feeds the Information text, so both notifications are raised.
                case "TilesCount":
                    OnPropertyChanged("Information");
                    OnPropertyChanged(e.PropertyName);
                    break;

                case "TileDimension":
                    OnPropertyChanged(e.PropertyName);

                    // The live navigator bounds and the redraw are only refreshed while the
                    // definition is open, a navigator exists and continuous acquisition runs; in
                    // every other state only the notification goes out.
                    if (IsTilesDefinitionOpen && liveNavigator != null && transactedExperimentViewModel.IsContinuousRunning)
                    {
                        UpdateLiveNavigatorBounds();
                        OnImageGraphicsRenderingRequested(liveNavigator);
                    }
                    break;

                // These settings need no extra work beyond passing the notification on.
                case "Overlap":
                case "ScanMode":
                case "IsConstantTiles":
                case "IsCalibrated":
                case "TileRegionAnchorMode":
                case "UseBacklashCorrection":
                case "IsOptimizedTravelMovement":
                case "UseStageContinualSpeed":
                case "StageContinualSpeed":
                case "GlobalInterpolationExpansionDegrees":
                case "LocalInterpolationExpansionDegree":
                case "MoveToLoadPositionBetweenShapes":
                case "SplitScenesInSeparateFiles":
                case "IsOnlineStitchingEnabled":
                case "IsOnlinePyramidEnabled":
                case "Template":
                    OnPropertyChanged(e.PropertyName);
                    break;

                // AlignTilesToGlobalGrid is raised as well, so anything bound to it is refreshed
                // together with the covering mode.
                case "TileRegionCoveringMode":
                    OnPropertyChanged("AlignTilesToGlobalGrid");
                    OnPropertyChanged(e.PropertyName);
                    break;

                // Contour sizes of template-linked regions are recomputed before the grade
                // notification goes out, so listeners already see sizes that match the new grade.
                case "TemplateShapesFillGrade":
                    RecalculateTileRegionsContourSize();
                    OnPropertyChanged(e.PropertyName);
                    break;

                // This event name is not passed on as a notification; it only forces a redraw, and
                // only when the template graphics exist.
                case "Template_AnchorPointChanged":
                    if (IsTilesDefinitionOpen && templateGraphics != null)
                    {
                        // As we are directly operating on the (single) graphics object of the template graphics we have
                        // to set the modified flag in order to signal the drawing engine to redraw the graphics.
                        templateGraphics.SetModified();
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps overlay graphics and template shape flags consistent when tile regions leave the
        /// sample holder, whatever code removed them. Only Remove and Reset are handled; Add,
        /// Replace and Move pass through with no action.
        /// </summary>
        private void SampleHolderTileRegions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        // Records whether any shape changed, so the template visual is invalidated
                        // at most once per event rather than once per removed region.
                        bool shapesChanged = false;
                        foreach (TileRegion tileRegion in e.OldItems)
                        {
                            // Delete the graphics. This is done here to make sure that no graphics are left when tile regions
                            // are removed indirectly.
                            if (IsTilesDefinitionOpen && tileRegion.SupportPoints.Count > 0)
                            {
                                Overlay.RemoveAllSupportPointGraphicsForTileRegion(tileRegion);
                            }

                            // Remove ExperimentMode flag from corresponding template shape if existent
                            // and if in 'Sample Carrier' setup mode.
                            if (Template != null)
                            {
                                // Pairing is by TemplateShapeId, so a region with an empty id
                                // finds no shape and leaves every flag alone.
                                SampleHolderShape shape = GetMatchingTemplateShape(tileRegion);
                                if (shape != null)
                                {
                                    TilesViewModelHelper.ClearExperimentModeFlag(shape, SampleHolderShapeExperimentModes.TileRegion);
                                    shapesChanged = true;
                                }
                            }
                        }

                        if (shapesChanged)
                        {
                            InvalidateTemplateVisual();
                        }
                    }
                    break;

                // Reset carries no list of removed items, so the handler cannot tell which regions
                // went and clears the TileRegion flag on every template shape instead.
                case NotifyCollectionChangedAction.Reset:
                    // Remove all support point graphics when all tile regions are removed. This is done here to make sure that no graphics are left when tile regions
                    // are removed indirectly.
                    if (IsTilesDefinitionOpen)
                    {
                        Overlay.RemoveAllSupportPointGraphicsForAllTileRegions();
                    }

                    // Clear all ExperimentMode flags from all corresponding template shapes if existent.
                    if (Template != null)
                    {
                        foreach (SampleHolderShape shape in Template.Shapes)
                        {
                            TilesViewModelHelper.ClearExperimentModeFlag(shape, SampleHolderShapeExperimentModes.TileRegion);
                        }

                        InvalidateTemplateVisual();
                    }
                    break;
            }
        }

        /// <summary>
        /// Counterpart of the tile region handler for position arrays. On Remove it drops each
        /// array's position graphics and clears the SingleTileRegion flag of the linked shape; on
        /// Reset it clears graphics for all arrays and the flag on every shape.
        /// </summary>
        private void SampleHolderSingleTileRegionArrays_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        bool shapesChanged = false;
                        foreach (SingleTileRegionArray array in e.OldItems)
                        {
                            // An array with no positions has no position graphics, so the overlay
                            // call is skipped for it.
                            if (IsTilesDefinitionOpen && array.SingleTileRegions.Count > 0)
                            {
                                Overlay.RemoveAllSingleTileRegionGraphicsForArray(array);
                            }

                            // Remove ExperimentMode flag from corresponding template shape if existent
                            // and if in 'Sample Carrier' setup mode.
                            if (Template != null)
                            {
                                SampleHolderShape shape = GetMatchingTemplateShape(array);
                                if (shape != null)
                                {
                                    TilesViewModelHelper.ClearExperimentModeFlag(shape, SampleHolderShapeExperimentModes.SingleTileRegion);
                                    shapesChanged = true;
                                }
                            }
                        }

                        // As in the tile region handler, there is one invalidation per event.
                        if (shapesChanged)
                        {
                            InvalidateTemplateVisual();
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    if (IsTilesDefinitionOpen)
                    {
                        Overlay.RemoveAllSingleTileRegionGraphicsForAllArrays();
                    }

                    // Clear all ExperimentMode flags from all corresponding template shapes if existent.
                    if (Template != null)
                    {
                        foreach (SampleHolderShape shape in Template.Shapes)
                        {
                            TilesViewModelHelper.ClearExperimentModeFlag(shape, SampleHolderShapeExperimentModes.SingleTileRegion);
                        }

                        InvalidateTemplateVisual();
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps a change on a selected tile region to the matching aggregate SelectedTileRegions
        /// properties, so anything showing the selection refreshes. Property names that are not
        /// listed are ignored.
        /// </summary>
        private void SelectedTileRegion_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Moving the center or changing the anchor mode both shift the anchor coordinates
                // that are shown.
                case "CenterPosition":
                case "AnchorMode":
                    OnPropertyChanged("SelectedTileRegionsAnchorPositionX");
                    OnPropertyChanged("SelectedTileRegionsAnchorPositionY");
                    break;

                case "ContourSize":
                    OnPropertyChanged("SelectedTileRegionsSizeX");
                    OnPropertyChanged("SelectedTileRegionsSizeY");
                    // Size and anchor position are linked together, so update anchor position, too.
                    OnPropertyChanged("SelectedTileRegionsAnchorPositionX");
                    OnPropertyChanged("SelectedTileRegionsAnchorPositionY");
                    break;

                case "Columns":
                    OnPropertyChanged("SelectedTileRegionsColumns");
                    break;

                case "Rows":
                    OnPropertyChanged("SelectedTileRegionsRows");
                    break;

                case "Z":
                    OnPropertyChanged("SelectedTileRegionsZ");
                    break;

                case "IsUsedForAcquisition":
                    OnPropertyChanged("SelectedTileRegionsIsUsedForAcquisition");
                    break;

                case "IsProtected":
                    OnPropertyChanged("SelectedTileRegionsIsProtected");
                    break;
            }
        }

        /// <summary>
        /// Same mapping for a selected single position: X, Y, Z and the acquisition flag each map
        /// one to one onto a SelectedSingleTileRegions property.
        /// </summary>
        private void SelectedSingleTileRegion_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "X":
                    OnPropertyChanged("SelectedSingleTileRegionsX");
                    break;

                case "Y":
                    OnPropertyChanged("SelectedSingleTileRegionsY");
                    break;

                case "Z":
                    OnPropertyChanged("SelectedSingleTileRegionsZ");
                    break;

                case "IsUsedForAcquisition":
                    OnPropertyChanged("SelectedSingleTileRegionsIsUsedForAcquisition");
                    break;
            }
        }

        /// <summary>
        /// Same mapping for a selected support point's coordinates; other property names are
        /// dropped.
        /// </summary>
        private void SelectedSupportPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "X":
                    OnPropertyChanged("SelectedSupportPointsX");
                    break;

                case "Y":
                    OnPropertyChanged("SelectedSupportPointsY");
                    break;

                case "Z":
                    OnPropertyChanged("SelectedSupportPointsZ");
                    break;
            }
        }

        /// <summary>
        /// Guards a switch to constant tiles mode. Returns true when no region has a polygon
        /// contour, or after the user confirms and every polygon region has been deleted. Returns
        /// false, deleting nothing, if the user declines.
        /// </summary>
        private bool CheckConstantTilesMode()
        {
            bool containsPolygonTileRegions = false;
            // One polygon region is enough to need the prompt, so the scan stops at the first one.
            foreach (TileRegion tileRegion in TileRegions)
            {
                if (tileRegion.ContourType == TilesContourType.Polygon)
                {
                    containsPolygonTileRegions = true;
                    break;
                }
            }

            if (containsPolygonTileRegions)
            {
                StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("TilesViewModel_DeletePolygonTileRegionsMessage", "The tiles experiment contains tile regions with a polygon contour. Those regions will be deleted."));
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(Localizer.Instance.GetString("TilesViewModel_ConfirmContinueCommon", "Are you sure you want to continue?"));

                // Any answer other than Yes, including closing the box, counts as a refusal.
                MessageBoxResult result = ExtendedMessageBox.Show(sb.ToString(), Localizer.Instance.GetString("TilesViewModel_DeletePolygonTileRegionsTitle", "Delete Polygon Tile Regions"), MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    // Switch back to Rectangle in Constant Tiles mode.
                    return false;
                }

                // Walks backwards so that removing the region at index i leaves the indices still
                // to be visited unchanged if the removal shortens TileRegions. Example: with
                // polygons at indices 0 and 2 of three regions, index 2 is removed first, index 1
                // is kept and index 0 is removed last.
                for (int i = TileRegions.Count - 1; i >= 0; i--)
                {
                    TileRegion tileRegion = TileRegions[i];
                    if (tileRegion.ContourType == TilesContourType.Polygon)
                    {
                        RemoveTileRegionAndGraphics(tileRegion);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Asks before entering the Sample Carrier tile region setup mode when unlocked regions
        /// exist. It deletes nothing itself; RemoveUnprotectedTileRegions performs the matching
        /// removal. Returns true with no prompt when the list is empty or every region is
        /// protected.
        /// </summary>
        private bool AllowSampleCarrierTileRegionSetupMode()
        {
            if (TileRegions.Count > 0)
            {
                bool containsUnprotectedRegions = false;
                foreach (TileRegion tileRegion in TileRegions)
                {
                    if (!tileRegion.IsProtected)
                    {
                        containsUnprotectedRegions = true;
                        break;
                    }
                }

                if (containsUnprotectedRegions)
                {
                    StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("TilesViewModel_DeleteUnlockedTileRegionsMessage", "Switching to the 'Sample Carrier' setup mode will delete all unlocked tile regions."));
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine(Localizer.Instance.GetString("TilesViewModel_ConfirmContinueCommon", "Are you sure you want to continue?"));

                    MessageBoxResult result = ExtendedMessageBox.Show(sb.ToString(), Localizer.Instance.GetString("TilesViewModel_DeleteUnlockedTileRegionsTitle", "Delete Unlocked Tile Regions"), MessageBoxButton.YesNo);
                    if (result != MessageBoxResult.Yes)
                    {
                        // Don't switch to Sample Carrier setup mode.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same check for position arrays and single positions. An empty holder returns at once.
        /// Otherwise any single position counts as unprotected without looking at the arrays, and
        /// the arrays' IsProtected flags are scanned only when there are no single positions.
        /// </summary>
        private bool AllowSampleCarrierSingleTileRegionSetupMode()
        {
            if (SampleHolder.SingleTileRegionArrays.Count == 0 && SampleHolder.SingleTileRegions.Count == 0)
            {
                // Empty holder, always ok.
                return true;
            }

            bool containsUnprotected = false;

            if (SampleHolder.SingleTileRegions.Count > 0)
            {
                // Single positions are not protectable, so any singles is considered unprotected.
                containsUnprotected = true;
            }
            else
            {
                foreach (SingleTileRegionArray array in SampleHolder.SingleTileRegionArrays)
                {
                    if (!array.IsProtected)
                    {
                        containsUnprotected = true;
                        break;
                    }
                }
            }

            if (containsUnprotected)
            {
                StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("TilesViewModel_DeleteUnlockedPositionArraysMessage", "Switching to the 'Sample Carrier' setup mode will delete all single positions and unlocked position arrays."));
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(Localizer.Instance.GetString("TilesViewModel_ConfirmContinueCommon", "Are you sure you want to continue?"));

                // As above, any answer other than Yes keeps the current mode.
                MessageBoxResult result = ExtendedMessageBox.Show(sb.ToString(), Localizer.Instance.GetString("TilesViewModel_DeleteUnlockedPositionArraysTitle", "Delete Unlocked Position Arrays"), MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    // Don't switch to Sample Carrier setup mode.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tears down the tiles definition. Returns false, with everything still registered and
        /// running, only when the save prompt is cancelled. Otherwise it stops preview, live and
        /// continuous acquisition, removes layer graphics, images and the live navigator, releases
        /// the template, support point, replicate and preview helpers, and ends with
        /// IsTilesDefinitionOpen false. askToSaveSnapImages skips the prompt entirely,
        /// isCancelEnabled decides whether Cancel is offered, and closeDocumentContainer is false
        /// when the call comes from the document's own Closing event.
        /// </summary>
        private bool CloseTilesDefinition(bool askToSaveSnapImages, bool closeDocumentContainer, bool isCancelEnabled)
        {
            // Ask for the tile images to be saved.
            if (askToSaveSnapImages && !AskAndSaveImages(isCancelEnabled))
            {
                return false;
            }

            // Unregister from ObjectiveChanger
            ObjectiveChanger.PropertyChanged -= ObjectiveChanger_PropertyChanged;

            // The preview scan is stopped first, then live and continuous runs, each only if it is
            // running.
            StopPreviewScan();

            if (transactedExperimentViewModel.IsLiveRunning)
            {
                transactedExperimentViewModel.StopLive();
            }

            if (transactedExperimentViewModel.IsContinuousRunning)
            {
                transactedExperimentViewModel.StopContinuous();
            }

            UninitializeLayerGraphcis();

            // Unfortunately we have to remove the images explicitly to allow for uninitializing and freeing the device
            // resources. BTW, do it before clearing the overlay as otherwise graphics->view model consistency gets lost.
            RemoveAllImages();

            // Unregister live navigator, Overlay isn't used anymore
            if (liveNavigator != null)
            {
                // The navigator's handler is detached before its live image and layer elements are
                // removed. The field is then nulled, so the stage and tile dimension handlers,
                // which test liveNavigator for null, stop using it.
                liveNavigator.NavigationRequested -= LiveNavigator_NavigationRequested;
                UninitializeLiveImage();
                Overlay.LiveLayer.Elements.Clear();
                liveNavigator = null;
            }

            UninitializeTemplateViewModels(true);

            InvalidateTemplateSupportPointsViewModel();

            replicateRegionsViewModel = null;

            if (previewImagesHandler != null)
            {
                previewImagesHandler.Uninitialize();
                previewImagesHandler = null;
            }

            liveImageDisplaySetting = null;

            // Detached before the container is closed, so a Closing event raised during that close
            // cannot run this method a second time.
            tilesDefinitionDocument.Closing -= TilesDefinitionDocument_Closing;

            // Only close the DocumentContainer if requested.
            if (closeDocumentContainer)
            {
                if (tilesDefinitionDocumentContainer != null)
                {
                    DocumentContainerArea.Instance.CloseItem(tilesDefinitionDocumentContainer);
                }
            }
            // Set last; the collection and property handlers test this flag before touching the
            // overlay graphics.
            IsTilesDefinitionOpen = false;
            return true;
        }

        /// <summary>
        /// Releases the overlay and nulls the field; it does nothing when there is no overlay, so a
        /// second call has no effect.
        /// </summary>
        private void UninitializeOverlay()
        {
            if (overlay != null)
            {
                // Use Internal Uninitialize, because the graphic clear
                // method is called and the experiment that uses this
                // overlay still needs the graphic layer data.
                overlay.UninitializeInternal();
                overlay = null;
            }
        }

        /// <summary>
        /// Closing handler of the tiles definition document. It runs the full teardown with a
        /// cancellable save prompt, leaves the container to the close already under way, and
        /// cancels that close when the user picks Cancel.
        /// </summary>
        private void TilesDefinitionDocument_Closing(object sender, DocumentCloseEventArgs e)
        {
            if (!CloseTilesDefinition(askToSaveSnapImages: true, closeDocumentContainer: false, isCancelEnabled: true))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Final cleanup once the container has closed. The handler detaches itself, disposes the
        /// document before its container, nulls both fields and then releases the overlay, which
        /// CloseTilesDefinition leaves in place.
        /// </summary>
        private void TilesDefinitionDocumentContainer_Closed(object sender, EventArgs e)
        {
            tilesDefinitionDocumentContainer.Closed -= TilesDefinitionDocumentContainer_Closed;

            tilesDefinitionDocument.Dispose();
            tilesDefinitionDocumentContainer.Dispose();

            tilesDefinitionDocument = null;
            tilesDefinitionDocumentContainer = null;

            UninitializeOverlay();
        }

        /// <summary>
        /// Offers to save the images on the overlay's image layer. Returns true at once when the
        /// layer is empty, and true after Yes (images saved) or No (nothing saved). Returns false
        /// only for Cancel, which is offered only when isCancelEnabled is set.
        /// </summary>
        private bool AskAndSaveImages(bool isCancelEnabled)
        {
            if (Overlay.ImagesLayer.Elements.Count == 0)
            {
                // Nothing to save.
                return true;
            }

            // Ask if snap and preview images should be saved.
            MessageBoxButton buttons = isCancelEnabled ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
            MessageBoxResult result = ExtendedMessageBox.Show(
                Localizer.Instance.GetString("TilesViewModel_SaveSnapAndPreviewImagesMessage", "Do you want to save the snap and preview images within a new image document?"),
                Localizer.Instance.GetString("TilesViewModel_SaveSnapAndPreviewImagesTitle", "Save Snap and Preview Images"),
                buttons);

            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }

            if (result == MessageBoxResult.Yes)
            {
                // Save tiles and close tiles definition.
                TilesViewModelHelper.SaveAndOpenTileImages(Overlay.ImagesLayer.Elements, "T");
            }

            return true;
        }

        /// <summary>
        /// Tracks stage moves for the live navigator and passes stage notifications on. The
        /// navigator is moved only when the position differs by more than 5 from the last value
        /// used. Example: with lastStagePositionX at 100, a reading of 104 changes nothing, while a
        /// reading of 106 moves the navigator and stores 106. The ActualStagePosition notifications
        /// go out on every change, whether the definition is open or not.
        /// </summary>
        private void Stage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActualPositionX":
                    if (IsTilesDefinitionOpen && liveNavigator != null)
                    {
                        if (Math.Abs(Stage.ActualPositionX - lastStagePositionX) > 5)
                        {
                            lastStagePositionX = Stage.ActualPositionX;
                            // The old bounds are taken before the update, so
                            // OnLiveNavigatorPositionChanged receives the previous bounds while
                            // the navigator already holds the new ones.
                            Rect oldBounds = liveNavigator.Bounds;
                            UpdateLiveNavigatorBounds();
                            OnLiveNavigatorPositionChanged(oldBounds);
                        }
                    }
                    OnPropertyChanged("ActualStagePositionX");
                    break;

                case "ActualPositionY":
                    if (IsTilesDefinitionOpen && liveNavigator != null)
                    {
                        if (Math.Abs(Stage.ActualPositionY - lastStagePositionY) > 5)
                        {
                            lastStagePositionY = Stage.ActualPositionY;
                            Rect oldBounds = liveNavigator.Bounds;
                            UpdateLiveNavigatorBounds();
                            OnLiveNavigatorPositionChanged(oldBounds);
                        }
                    }
                    OnPropertyChanged("ActualStagePositionY");
                    break;

                // The speed limits are raised again whenever the stage configuration is replaced,
                // so bound controls read the current values.
                case "Configuration":
                    OnPropertyChanged("MinStageContinualSpeed");
                    OnPropertyChanged("MaxStageContinualSpeed");
                    break;
            }
        }

        /// <summary>
        /// Keeps the document's scaling in line with the objective in use. Only ActualPosition
        /// changes that arrive while the definition is open are acted on, and CloseTilesDefinition
        /// unregisters this handler.
        /// </summary>
        private void ObjectiveChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualPosition" && IsTilesDefinitionOpen)
            {
                TilesViewModelHelper.UpdateImageDocumentScalingFromObjective(tilesDefinitionDocument, ObjectiveChanger);
            }
        }

        /// <summary>
        /// Deletes every region whose IsProtected is false. It walks backwards for the same index
        /// reason as CheckConstantTilesMode, and regions created from template shapes are
        /// protected, so they stay.
        /// </summary>
        private void RemoveUnprotectedTileRegions()
        {
            for (int i = TileRegions.Count - 1; i >= 0; i--)
            {
                TileRegion tileRegion = TileRegions[i];
                if (!tileRegion.IsProtected)
                {
                    RemoveTileRegionAndGraphics(tileRegion);
                }
            }
        }

        /// <summary>
        /// Same backward removal, applied to unprotected position arrays.
        /// </summary>
        private void RemoveUnprotectedSingleTileRegionArrays()
        {
            for (int i = SampleHolder.SingleTileRegionArrays.Count - 1; i >= 0; i--)
            {
                SingleTileRegionArray array = SampleHolder.SingleTileRegionArrays[i];
                if (!array.IsProtected)
                {
                    RemoveSingleTileRegionArrayAndGraphics(array);
                }
            }
        }

        /// <summary>
        /// Removes the graphics while the positions are still in the list, then clears the list and
        /// the selection so that nothing still refers to a deleted position. Graphics are only
        /// touched while the definition is open.
        /// </summary>
        private void RemoveAllSingleTileRegionsAndGraphics()
        {
            if (IsTilesDefinitionOpen)
            {
                foreach (SingleTileRegion singleRegion in SampleHolder.SingleTileRegions)
                {
                    Overlay.RemoveGraphicsForSingleTileRegion(singleRegion);
                }
            }
            SampleHolder.SingleTileRegions.Clear();
            SelectedSingleTileRegions = null;
        }

        /// <summary>
        /// Enforces the template link in Sample Carrier tile region mode. A region whose
        /// TemplateShapeId matches no current shape is removed, and every matched shape gets the
        /// TileRegion flag. Outside that mode nothing changes.
        /// </summary>
        private void SynchronizeTemplateShapesWithTileRegions()
        {
            if (IsSampleCarrierTileRegionSetupMode)
            {
                for (int i = TileRegions.Count - 1; i >= 0; i--)
                {
                    TileRegion tileRegion = TileRegions[i];

                    SampleHolderShape shape = GetMatchingTemplateShape(tileRegion);

                    // A region with an empty id also ends up here, because
                    // GetMatchingTemplateShape returns null for it.
                    if (shape == null)
                    {
                        RemoveTileRegionAndGraphics(tileRegion);

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("SynchronizeTemplateShapesWithTileRegions(): Removed tile region '{0}' because it has not matching temmplate shape with id '{1}'.", tileRegion.Name, tileRegion.TemplateShapeId);
                        }
                    }
                    else
                    {
                        // Set ExperimentMode flag in corresponding template shape if existent.
                        if (!shape.ExperimentModes.HasFlag(SampleHolderShapeExperimentModes.TileRegion))
                        {
                            // The flag is only written when it is missing, so an already marked
                            // shape is left untouched; the OR keeps all other flag bits.
                            shape.ExperimentModes |= SampleHolderShapeExperimentModes.TileRegion;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Position array counterpart of the tile region sync, active only in Sample Carrier single
        /// tile region mode and using the SingleTileRegion flag.
        /// </summary>
        private void SynchronizeTemplateShapesWithSingleTileRegionArrays()
        {
            if (IsSampleCarrierSingleTileRegionSetupMode)
            {
                for (int i = SampleHolder.SingleTileRegionArrays.Count - 1; i >= 0; i--)
                {
                    SingleTileRegionArray array = SampleHolder.SingleTileRegionArrays[i];

                    SampleHolderShape shape = GetMatchingTemplateShape(array);

                    if (shape == null)
                    {
                        RemoveSingleTileRegionArrayAndGraphics(array);

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("SynchronizeTemplateShapesWithSingleTileRegionArrays(): Removed array '{0}' because it has not matching temmplate shape with id '{1}'.", array.Name, array.TemplateShapeId);
                        }
                    }
                    else
                    {
                        // Set ExperimentMode flag in corresponding template shape if existent.
                        if (!shape.ExperimentModes.HasFlag(SampleHolderShapeExperimentModes.SingleTileRegion))
                        {
                            shape.ExperimentModes |= SampleHolderShapeExperimentModes.SingleTileRegion;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first template shape whose Id equals the region's TemplateShapeId. Returns
        /// null when the id is null or empty, there is no template, or nothing matches.
        /// </summary>
        private SampleHolderShape GetMatchingTemplateShape(TileRegion tileRegion)
        {
            if (!String.IsNullOrEmpty(tileRegion.TemplateShapeId) && Template != null)
            {
                foreach (SampleHolderShape shape in Template.Shapes)
                {
                    if (shape.Id == tileRegion.TemplateShapeId)
                    {
                        return shape;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup, applied to a position array.
        /// </summary>
        private SampleHolderShape GetMatchingTemplateShape(SingleTileRegionArray array)
        {
            if (!String.IsNullOrEmpty(array.TemplateShapeId) && Template != null)
            {
                foreach (SampleHolderShape shape in Template.Shapes)
                {
                    if (shape.Id == array.TemplateShapeId)
                    {
                        return shape;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reverse lookup that returns the first region linked to the shape. Regions with an empty
        /// id never match, even when the shape's Id is empty as well.
        /// </summary>
        private TileRegion GetMatchingTileRegion(SampleHolderShape shape)
        {
            foreach (TileRegion tileRegion in TileRegions)
            {
                if (!String.IsNullOrEmpty(tileRegion.TemplateShapeId) && tileRegion.TemplateShapeId == shape.Id)
                {
                    return tileRegion;
                }
            }

            return null;
        }

        /// <summary>
        /// Same reverse lookup, applied to position arrays.
        /// </summary>
        private SingleTileRegionArray GetMatchingSingleTileRegionArray(SampleHolderShape shape)
        {
            foreach (SingleTileRegionArray array in SampleHolder.SingleTileRegionArrays)
            {
                if (!String.IsNullOrEmpty(array.TemplateShapeId) && array.TemplateShapeId == shape.Id)
                {
                    return array;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a protected tile region that copies the shape's contour type, polygon points,
        /// center and name, is sized by the fill grade and sits at the current focus position; it
        /// is linked to the shape by Id. Template and Focus must be non-null. Tile calculation
        /// stays off while the properties are set, so the tiles are computed once, by the explicit
        /// RecalculateTiles call after the region is added.
        /// </summary>
        private void CreateTileRegionFromTemplateShape(SampleHolderShape shape)
        {
            TileRegion tileRegion = new TileRegion();

            // Don't automatically recalc tiles as this is done in bulk operations like the setup of 'Filled With Tiles' regions
            // or in SynchronizeExperimentRegionsWithHolderTemplate().
            tileRegion.IsTilesCalculationEnabled = false;

            // copy contour type rect / ellipse / polygon of SampleHolderShape
            tileRegion.ContourType = shape.ContourType;

            // in case of polygon: copy of points
            if (tileRegion.ContourType == TilesContourType.Polygon)
            {
                // Initial IsTilesCalculationEnabled is false, since this polygon initialization happens
                // in the TileRegion constructor, nothing happens here. Only happens on PointsChanged event
                // from the ObservablePointCollection
                tileRegion.PolygonPoints = new ObservablePointCollection(shape.PolygonPoints);
            }

            tileRegion.CenterPosition = Template.GetRotatedShapeCenterPosition(shape);
            tileRegion.ContourSize = CalculateTemplateShapesFillSize(shape);
            tileRegion.Z = Focus.ActualPosition;
            tileRegion.Name = shape.Name;
            tileRegion.TemplateShapeId = shape.Id;
            // Protected, so mode switches and RemoveUnprotectedTileRegions leave template-created
            // regions in place.
            tileRegion.IsProtected = true;

            SampleHolder.TileRegions.Add(tileRegion);

            // Enable tiles calculation.
            tileRegion.IsTilesCalculationEnabled = true;
            tileRegion.RecalculateTiles();

            // Graphics exist only while the definition is open; otherwise the region is added to
            // the holder without them.
            if (IsTilesDefinitionOpen)
            {
                Overlay.CreateAndAddTileRegionGraphics(tileRegion);
            }
        }

        /// <summary>
        /// Creates a protected position array over a rectangle or ellipse shape; polygon shapes and
        /// any other contour type yield no array. Unlike tile regions, the array uses the full
        /// shape size rather than the fill grade, and it falls back to a z of 0.0 when there is no
        /// focus device.
        /// </summary>
        private void CreateSingleTileRegionArrayFromTemplateShape(SampleHolderShape shape)
        {
            if (shape.ContourType != TilesContourType.Rectangle && shape.ContourType != TilesContourType.Ellipse)
            {
                return;
            }

            SingleTileRegionArray array = new SingleTileRegionArray();

            array.ContourType = shape.ContourType;

            Point center = Template.GetRotatedShapeCenterPosition(shape);
            array.CenterX = center.X;
            array.CenterY = center.Y;
            array.Width = shape.Size.Width;
            array.Height = shape.Size.Height;

            array.Name = shape.Name;
            array.TemplateShapeId = shape.Id;
            array.IsProtected = true;

            double z = Focus != null ? Focus.ActualPosition : 0.0;
            // Positions are distributed before the array is added, so it enters the holder already
            // filled, laid out from ArrayDistributionInfo and the current tile dimension.
            array.DistributeSingleTileRegions(ArrayDistributionInfo, TileDimension, z);

            SampleHolder.SingleTileRegionArrays.Add(array);

            if (IsTilesDefinitionOpen)
            {
                Overlay.CreateAndAddSingleTileRegionArrayGraphics(array);
                // The array outline and each of its positions get separate graphics.
                foreach (SingleTileRegion region in array.SingleTileRegions)
                {
                    Overlay.CreateAndAddSingleTileRegionGraphics(region);
                }
            }
        }

        /// <summary>
        /// Applies the fill grade again to every template-linked region in Sample Carrier tile
        /// region mode; regions without a matching shape keep their size.
        /// </summary>
        private void RecalculateTileRegionsContourSize()
        {
            if (IsSampleCarrierTileRegionSetupMode)
            {
                foreach (TileRegion tileRegion in TileRegions)
                {
                    SampleHolderShape shape = GetMatchingTemplateShape(tileRegion);
                    if (shape != null)
                    {
                        tileRegion.ContourSize = CalculateTemplateShapesFillSize(shape);
                    }
                }
            }
        }

        /// <summary>
        /// Scales a shape's size to the fill grade while keeping its aspect ratio, so the covered
        /// area is the grade times the shape's area. A grade within 1e-06 of 1 returns the shape
        /// size unchanged. A zero width or height, or a grade below 1e-06, returns an empty size,
        /// which also avoids dividing by a zero height.
        /// </summary>
        private Size CalculateTemplateShapesFillSize(SampleHolderShape shape)
        {
            if (Math.Abs(1.0 - TemplateShapesFillGrade) < 1e-06)
            {
                // If the grade is 1.0 no tiles adjustment would take place at all, so we do the optimization and return the given shape size.
                return shape.Size;
            }

            // Calculate the adjusted (reduced) size depending on the shape outline type and based on a preserved shape aspect ratio.
            Size size = shape.Size;
            if (Math.Abs(size.Height) < 1e-06 || Math.Abs(size.Width) < 1e-06 || TemplateShapesFillGrade < 1e-06)
            {
                return new Size();
            }

            // For rectangles and polygons the new width is sqrt(w*h*g*w/h), which equals
            // w*sqrt(g). Example: 200 by 100 at grade 0.5 gives area 10000, width sqrt(20000) ≈
            // 141.42 and height 141.42 / 2 ≈ 70.71. Polygons are scaled by their Size alone; their
            // points are not read here.
            double arRatio = size.Width / size.Height;
            double newSize = 0.0;

            switch (shape.ContourType)
            {
                case TilesContourType.Rectangle:
                case TilesContourType.Polygon:
                    double newRectArea = size.Width * size.Height * TemplateShapesFillGrade;
                    newSize = Math.Sqrt(newRectArea * arRatio);
                    break;
                // The ellipse area is computed and then multiplied by 4/pi, which cancels pi
                // again, so the result matches the rectangle case: both sides scale by
                // sqrt(grade). Example: 200 by 100 at grade 0.25 gives 100 by 50.
                case TilesContourType.Ellipse:
                    double newEllipseArea = Math.PI * (size.Width * 0.5) * (size.Height * 0.5) * TemplateShapesFillGrade;
                    newSize = Math.Sqrt(newEllipseArea * arRatio * (4 / Math.PI));
                    break;
            }

            // A contour type that is not listed above leaves newSize at 0, which gives an empty
            // size.
            return new Size(newSize, newSize / arRatio);
        }
    }
}
