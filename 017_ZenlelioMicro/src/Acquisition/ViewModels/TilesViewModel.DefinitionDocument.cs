/*
 * Sets up and maintains a tiling canvas for planning scans. OpenNewTilesDefinitionDocument sizes
 * the canvas to the stage travel plus a margin. It draws the sample holder's template, regions,
 * arrays and support points as overlay graphics, and places a live navigator frame on the live
 * layer. When acquisition adds a live or continuous image, ReinitializeLiveImage shows a copy of
 * it in the navigator, ties the canvas display settings to that image and can open it in a second
 * container. Navigator arrow requests move the stage by one tile. Region width and height are kept
 * in step with column and row counts, depending on the definition mode.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Acquisition;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public partial class TilesViewModel : SetupViewModelBase
    {
        private void OnMoveViewportRequested(Point position, MoveViewportEventArgs.ViewportPositionMode positionMode, bool delayRequest)
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null dereference.
            EventHandler<MoveViewportEventArgs> handler = this.MoveViewportRequested;
            if (handler != null)
                handler(this, new MoveViewportEventArgs(position, positionMode) { DelayRequest = delayRequest });
        }

        private void OnLiveNavigatorPositionChanged(Rect lastNavigatorBounds)
        {
            EventHandler<NavigatorPositionEventArgs> handler = this.LiveNavigatorPositionChanged;
            if (handler != null)
                handler(this, new NavigatorPositionEventArgs(lastNavigatorBounds));
        }

        /// <summary>
        /// Follows the same copy-then-invoke pattern as the raisers above; the event carries no
        /// data, so listeners must read what they need from this view model.
        /// </summary>
        private void OnLiveImageHistogramUpdateRequested()
        {
            EventHandler<EventArgs> handler = this.LiveImageHistogramUpdateRequested;
            if (handler != null)
                handler(this, new EventArgs());
        }

        private void OnUpdateTemplateVisualizerRequested()
        { 
            EventHandler<EventArgs> handler = this.UpdateTemplateVisualizerRequested;
            if (handler != null)
                handler(this, new EventArgs());
        }

        #region Tiles Definition

        /// <summary>
        /// Runs in order: detach from the previous document, build the new document, bounds,
        /// scaling, overlay, navigator and live state, then add it to the container area and create
        /// the preview handler last.
        /// </summary>
        private void OpenNewTilesDefinitionDocument()
        {
            // The old document and container may outlive this call, so their handlers are removed
            // to stop them calling back into this view model after they are replaced.
            if (tilesDefinitionDocument != null)
                tilesDefinitionDocument.Closing -= TilesDefinitionDocument_Closing;
            if (tilesDefinitionDocumentContainer != null)
                tilesDefinitionDocumentContainer.Closed -= TilesDefinitionDocumentContainer_Closed;

            tilesDefinitionDocument = new TilesDefinitionDocument();
            tilesDefinitionDocument.Name = Localizer.Instance.GetString("TilesViewModel_TilesDefinitionDocumentName", "Tiles - Advanced Setup");
            tilesDefinitionDocument.Closing += TilesDefinitionDocument_Closing;

            // The handler is removed before it is added, so reopening the document several times
            // still leaves exactly one subscription on the objective changer.
            ObjectiveChanger.PropertyChanged -= ObjectiveChanger_PropertyChanged;
            ObjectiveChanger.PropertyChanged += ObjectiveChanger_PropertyChanged;

            // Initialize image document bounds
            double stageMinX = Stage.Configuration.XAxis.MinPosition;
            double stageMinY = Stage.Configuration.YAxis.MinPosition;
            double stageMaxX = Stage.Configuration.XAxis.MaxPosition;
            double stageMaxY = Stage.Configuration.YAxis.MaxPosition;
            double stageRangeX = stageMaxX - stageMinX;
            double stageRangeY = stageMaxY - stageMinY;
            // The margin is 5% of each axis range, split between both sides. For an X axis from 0
            // to 100000, the offset is 5000 and the rectangle starts at -2500 with width 105000,
            // so the stage limits sit 2.5% inside each edge.
            double stageOffsetX = stageRangeX * 0.05;
            double stageOffsetY = stageRangeY * 0.05;
            TilesViewModelHelper.SetImageDocumentBounds(tilesDefinitionDocument, new Rect(stageMinX - stageOffsetX * 0.5, stageMinY - stageOffsetY * 0.5, stageRangeX + stageOffsetX, stageRangeY + stageOffsetY));

            // Initialize scaling factors
            TilesViewModelHelper.UpdateImageDocumentScalingFromObjective(tilesDefinitionDocument, ObjectiveChanger);

            // Initialize overlay            
            overlay = new TilesLayersViewModel(this);
            // The overlay is initialized before ReinitializeLayerGraphics adds elements to its
            // layers; passing true also clears the images layer, since the new document starts
            // with no images.
            overlay.InitializeInternal();
            ReinitializeLayerGraphics(true);

            // The navigator goes on the live layer only after the overlay exists, because
            // InitializeLiveNavigator clears and fills Overlay.LiveLayer.
            InitializeLiveNavigator();

            // Activate only the images layer by default during tiles definition
            Overlay.SetDefaultActiveLayer();

            // The open flag is set before live is started or stopped.
            // ExperimentImageDocuments_CollectionChanged and the navigator handler check it, so
            // images produced by StartLive are only picked up once it is true.
            IsTilesDefinitionOpen = true;
            if (AcquisitionOptions.IsTilesLiveInitiallyStarted)
                transactedExperimentViewModel.StartLive(); // will set currentLiveImagingDevice, duplicated online processing steps if already initialized
            else
            {
                transactedExperimentViewModel.StopLive(); // will reset duplicated online processing steps in transactedExperimentViewModel
                UpdateCurrentLiveImagingDevice(); // will ensure tile definition device is correctly set as currentLiveImagingDevice
            }

            // The canvas goes into container collection 0; ShowLiveImageInSeparateContainer puts
            // the live image into collection 1.
            tilesDefinitionDocumentContainer = DocumentContainerArea.Instance.Add(tilesDefinitionDocument, 0, false);
            tilesDefinitionDocumentContainer.Closed += TilesDefinitionDocumentContainer_Closed;

            previewImagesHandler = new TilesPreviewImagesHandler(this);
        }

        /// <summary>
        /// Rebuilds every overlay graphic from the sample holder. It adds graphics for all arrays,
        /// tile regions and loose single regions first, then the single regions inside each array,
        /// and finally every tile region's support points, so member graphics are added after all
        /// owner graphics.
        /// </summary>
        private void ReinitializeLayerGraphics(bool clearImagesLayer)
        {
            Overlay.ClearAllLayerGraphics(clearImagesLayer);

            if (SampleHolder.Template != null)
            {
                // A template graphic is created only when the sample holder has a template;
                // otherwise the field is set to null, which UninitializeLayerGraphcis relies on to
                // skip it.
                templateGraphics = new SampleHolderTemplateGraphics();
                Overlay.TemplateLayer.Elements.Add(templateGraphics);
            }
            else
            {
                templateGraphics = null;
            }

            foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
            {
                Overlay.CreateAndAddSingleTileRegionArrayGraphics(singleTileRegionArray);
            }
            foreach (TileRegion tileRegion in SampleHolder.TileRegions)
            {
                Overlay.CreateAndAddTileRegionGraphics(tileRegion);
            }
            foreach (SingleTileRegion singleTileRegion in SampleHolder.SingleTileRegions)
            {
                Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);
            }

            foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
            {
                foreach (SingleTileRegion singleTileRegion in singleTileRegionArray.SingleTileRegions)
                {
                    Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);
                }
            }
            foreach (TileRegion tileRegion in SampleHolder.TileRegions)
            {
                foreach (SupportPoint supportPoint in tileRegion.SupportPoints)
                {
                    Overlay.CreateAndAddSupportPointGraphics(supportPoint);
                }
            }
        }

        private void UninitializeLayerGraphcis()
        {
            Overlay.UninitializeTileRegionGraphics();
            Overlay.UninitializeSingleTileRegionGraphics();
            Overlay.UninitializeSingleTileRegionArrayGraphics();
            Overlay.UninitializeSupportPointGraphics();

            // templateGraphics is null when the sample holder had no template at the last rebuild,
            // so the check keeps the other uninitialize steps from failing.
            if (templateGraphics != null)
                templateGraphics.Uninitialize();
        }

        private void InitializeLiveNavigator()
        {
            // The previous navigator's handler is detached so a replaced navigator can no longer
            // move the stage.
            if (liveNavigator != null)
                liveNavigator.NavigationRequested -= LiveNavigator_NavigationRequested;
            
            liveNavigator = new NavigatorImageGraphics();
            TilesViewModelHelper.InitializeLiveNavigator(liveNavigator);
            liveNavigator.NavigationRequested += LiveNavigator_NavigationRequested;

            // The live layer is cleared first, so it holds only the new navigator and never a
            // stale one.
            Overlay.LiveLayer.Elements.Clear();
            Overlay.LiveLayer.Elements.Add(liveNavigator);
            // Starts as a 500 by 500 square in stage units, centred on the current stage position.
            // At stage (1000, 2000) the rectangle is (750, 1750, 500, 500) until
            // UpdateLiveNavigatorBounds resizes it.
            liveNavigator.SetRectangle(Stage.ActualPositionX - 250, Stage.ActualPositionY - 250, 500, 500);
        }

        /// <summary>
        /// Fires for every frame of the subscribed live document. The reference check skips the
        /// work once the canvas has switched to another display setting object.
        /// </summary>
        private void LiveImageDocument_DataChanged(object sender, EventArgs e)
        {
            // Process only if the currently used display settings are redefined by the live image document we are processing
            if (tilesDefinitionDocument.Metadata.DisplaySetting == liveImageDisplaySetting)
            {
                // Metadata is checked before the histogram request, so listeners see the canvas
                // metadata already matched to the live image.
                CheckMetadataInitialized();
                OnLiveImageHistogramUpdateRequested();
            }
        }

        /// <summary>
        /// Stays subscribed from ReinitializeLiveImage until UninitializeLiveImage, so it also
        /// checks that the canvas is open and continuous acquisition is still running before it
        /// acts.
        /// </summary>
        private void TransactedExperimentViewModel_ExperimentImageDocumentReopened(object sender, EventArgs e)
        {
            // Process only if the currently used display settings are redefined by the experiment image document we are processing
            if (IsTilesDefinitionOpen && tilesDefinitionDocument.Metadata.DisplaySetting == liveImageDisplaySetting && transactedExperimentViewModel.IsContinuousRunning)
            {
                CheckMetadataInitialized();
                OnLiveImageHistogramUpdateRequested();
            }
        }

        /// <summary>
        /// Places the navigator frame in one of three ways and returns after the first that
        /// applies. If continuous acquisition is running but the tile dimension is empty, the
        /// device branch is skipped and the frame is only recentred.
        /// </summary>
        private void UpdateLiveNavigatorBounds()
        {
            if (transactedExperimentViewModel.IsContinuousRunning)
            {
                if (!SampleHolder.TileDimension.IsEmpty())
                {
                    // A tile-sized frame centred on the stage position plus the tile's centre
                    // offset. At stage (1000, 500) with a 200 by 100 tile and offsets (10, 0), the
                    // frame is (910, 450, 200, 100).
                    liveNavigator.SetRectangle(Stage.ActualPositionX + TileDimension.CenterOffsetX - (TileDimension.Width * 0.5), Stage.ActualPositionY + TileDimension.CenterOffsetY - (TileDimension.Height * 0.5), TileDimension.Width, TileDimension.Height);
                    return;
                }
            }

            else if (currentLiveImagingDevice != null && !TilesViewModelHelper.IsEmptyCameraFrame(currentLiveImagingDevice))
            {
                // The device's image rectangle sits inside its maximum frame, which is centred on
                // the stage. With a maximum width of 400, a rectangle X of 100 and width 200, and
                // stage X 1000, the left edge is 1000 - 200 + 100 = 900.
                liveNavigator.SetRectangle(
                    Stage.ActualPositionX - currentLiveImagingDevice.ScaledMaxImageSize.Width * 0.5 + currentLiveImagingDevice.ScaledImageRectangle.X,
                    Stage.ActualPositionY - currentLiveImagingDevice.ScaledMaxImageSize.Height * 0.5 + currentLiveImagingDevice.ScaledImageRectangle.Y,
                    currentLiveImagingDevice.ScaledImageRectangle.Width,
                    currentLiveImagingDevice.ScaledImageRectangle.Height);
                return;
            }

            // just center the navigator at given stage position
            double navigatorWidth = liveNavigator.Width, navigatorHeight = liveNavigator.Height;
            // Keeps the navigator's current size and only recentres it on the stage.
            liveNavigator.SetRectangle(Stage.ActualPositionX - navigatorWidth * 0.5, Stage.ActualPositionY - navigatorHeight * 0.5, navigatorWidth, navigatorHeight);
        }

        private void LiveNavigator_NavigationRequested(object sender, MoveNavigatorImageGraphicsEventArgs e)
        {
            // Requests are ignored while the canvas is closed, when there is no direction, or
            // during a snap, so the stage never moves under a running snap.
            if (!IsTilesDefinitionOpen || e.NavigationDirection == NavigationDirection.None || transactedExperimentViewModel.IsSnapRunning)
                return;

            // The flag is cleared first, so a true left over from an earlier request does not
            // persist when auto snap is off.
            moveStageToNextImagingFrameAfterSnap = false;
            if (AcquisitionOptions.IsLiveNavigatorAutoSnap)
            {
                // With auto snap on, the stage is not moved here. Only the flag is set and a snap
                // is started.
                moveStageToNextImagingFrameAfterSnap = true;
                transactedExperimentViewModel.StartSnap();
            }
            else
            {
                MoveStageToNextImagingDeviceFrame(e.NavigationDirection);
            }
        }

        /// <summary>
        /// Steps exactly one tile from the actual position. At X 1000 with a tile width of 200,
        /// Left sets 800 and Right sets 1200; Up lowers Y and Down raises it. The unchanged axis is
        /// also set to its actual position, and nothing moves until Apply.
        /// </summary>
        private void MoveStageToNextImagingDeviceFrame(NavigationDirection navigationDirection)
        {
            switch (navigationDirection)
            {
                case NavigationDirection.Left:
                    Stage.PositionX = Stage.ActualPositionX - TileDimension.Width;
                    Stage.PositionY = Stage.ActualPositionY;
                    break;

                case NavigationDirection.Right:
                    Stage.PositionX = Stage.ActualPositionX + TileDimension.Width;
                    Stage.PositionY = Stage.ActualPositionY;
                    break;

                case NavigationDirection.Up:
                    Stage.PositionX = Stage.ActualPositionX;
                    Stage.PositionY = Stage.ActualPositionY - TileDimension.Height;
                    break;

                case NavigationDirection.Down:
                    Stage.PositionX = Stage.ActualPositionX;
                    Stage.PositionY = Stage.ActualPositionY + TileDimension.Height;
                    break;
            }
            Stage.Apply();
        }

        /// <summary>
        /// Applies the view model's interpolation flag to the navigator image and to every image on
        /// the images layer, so all drawn images use the same setting.
        /// </summary>
        private void UpdateInterpolationOfAllImageGraphics()
        {
            if (liveNavigator != null && liveNavigator.Data is ImageViewModel navigatorImageViewModel)
                navigatorImageViewModel.IsInterpolationEnabled = this.IsInterpolationEnabled;

            foreach (ImageGraphics imageGraphics in Overlay.ImagesLayer.Elements)
                (imageGraphics.Data as ImageViewModel).IsInterpolationEnabled = this.IsInterpolationEnabled;
        }

        /// <summary>
        /// Reads Setup.SampleHolder, so it detaches only if that is the same holder that
        /// RegisterSampleHolderEvents was called on.
        /// </summary>
        private void UnregisterSampleHolderEvents()
        {
            SampleHolder sampleHolder = Setup.SampleHolder;
            sampleHolder.PropertyChanged -= SampleHolder_PropertyChanged;
            sampleHolder.TileRegions.CollectionChanged -= SampleHolderTileRegions_CollectionChanged;
            sampleHolder.TileRegionSupportPointsRemoved -= SampleHolder_TileRegionSupportPointsRemoved;
            sampleHolder.SingleTileRegionArrays.CollectionChanged -= SampleHolderSingleTileRegionArrays_CollectionChanged;
            sampleHolder.SingleTileRegionArrayFilled -= SampleHolder_SingleTileRegionArrayFilled;
            sampleHolder.SingleTileRegionArrayItemsRemoved -= SampleHolder_SingleTileRegionArrayItemsRemoved;
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription per event and no handler runs twice.
        /// </summary>
        private void RegisterSampleHolderEvents()
        {
            SampleHolder sampleHolder = Setup.SampleHolder;
            sampleHolder.PropertyChanged -= SampleHolder_PropertyChanged;
            sampleHolder.PropertyChanged += SampleHolder_PropertyChanged;
            sampleHolder.TileRegions.CollectionChanged -= SampleHolderTileRegions_CollectionChanged;
            sampleHolder.TileRegions.CollectionChanged += SampleHolderTileRegions_CollectionChanged;
            sampleHolder.TileRegionSupportPointsRemoved -= SampleHolder_TileRegionSupportPointsRemoved;
            sampleHolder.TileRegionSupportPointsRemoved += SampleHolder_TileRegionSupportPointsRemoved;
            sampleHolder.SingleTileRegionArrays.CollectionChanged -= SampleHolderSingleTileRegionArrays_CollectionChanged;
            sampleHolder.SingleTileRegionArrays.CollectionChanged += SampleHolderSingleTileRegionArrays_CollectionChanged;
            sampleHolder.SingleTileRegionArrayFilled -= SampleHolder_SingleTileRegionArrayFilled;
            sampleHolder.SingleTileRegionArrayFilled += SampleHolder_SingleTileRegionArrayFilled;
            sampleHolder.SingleTileRegionArrayItemsRemoved -= SampleHolder_SingleTileRegionArrayItemsRemoved;
            sampleHolder.SingleTileRegionArrayItemsRemoved += SampleHolder_SingleTileRegionArrayItemsRemoved;
        }

        /// <summary>
        /// Only added documents matter, and only while the canvas is open with a navigator and no
        /// snap is running. A running live acquisition takes precedence over continuous acquisition
        /// when the mode is chosen.
        /// </summary>
        private void ExperimentImageDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && IsTilesDefinitionOpen && liveNavigator != null && !transactedExperimentViewModel.IsSnapRunning)
            {
                if (transactedExperimentViewModel.IsLiveRunning)
                    ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionLive);
                else if (transactedExperimentViewModel.IsContinuousRunning)
                    ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionContinuous);
            }
        }

        /// <summary>
        /// Order matters. The old image is uninitialized first, which detaches its handlers and
        /// disposes its view model, then the device is refreshed before the new document is
        /// fetched. If no document is found, the navigator stays empty, because
        /// UninitializeLiveImage already set its Data to null.
        /// </summary>
        private void ReinitializeLiveImage(TilesViewModelHelper.LiveMode liveMode)
        {
            // Uninitialize specifics from last live image creation
            UninitializeLiveImage();

            // Ensure liveImagingDevice is up to date
            ReinitializeCurrentLiveImagingDevice();

            // Create new navigator image by cloning last acquisition live image document
            ImageDocument newLiveOrContinousImageDocument = TilesViewModelHelper.GetLiveOrContinuousDocument(liveMode, transactedExperimentViewModel);
            if (newLiveOrContinousImageDocument == null)
                return;

            // Initialize liveNavigator
            Image2dViewModel newNavigatorImageViewModel = new Image2dViewModel();
            // Auto zoom is turned off because the navigator is drawn at a stage rectangle that
            // UpdateLiveNavigatorBounds sets.
            newNavigatorImageViewModel.IsAutoZoom = false;
            newNavigatorImageViewModel.Data = newLiveOrContinousImageDocument;
            newNavigatorImageViewModel.IsInterpolationEnabled = this.IsInterpolationEnabled;
            liveNavigator.Data = newNavigatorImageViewModel;
            switch (liveMode)
            {
                case TilesViewModelHelper.LiveMode.AcquisitionLive:
                    LiveImageDocument liveImageDocument = newLiveOrContinousImageDocument as LiveImageDocument;
                    if (liveImageDocument != null)
                    {
                        // The handler is removed before it is added, so a document that is reused
                        // across reinitializations is not subscribed twice.
                        liveImageDocument.DataChanged -= LiveImageDocument_DataChanged;
                        liveImageDocument.DataChanged += LiveImageDocument_DataChanged;
                    }
                    break;

                case TilesViewModelHelper.LiveMode.AcquisitionContinuous:
                    transactedExperimentViewModel.ExperimentImageDocumentReopened -= TransactedExperimentViewModel_ExperimentImageDocumentReopened;
                    transactedExperimentViewModel.ExperimentImageDocumentReopened += TransactedExperimentViewModel_ExperimentImageDocumentReopened;
                    break;
            }

            // Setup the tiles definition document to use the same display settings as the live image
            liveImageDisplaySetting = newNavigatorImageViewModel.DisplaySetting;
            tilesDefinitionDocument.Metadata.DisplaySetting = liveImageDisplaySetting;
            tilesDefinitionDocument.RaisePropertyChanged("DisplaySetting");
            TilesViewModelHelper.UpdateMetadata(tilesDefinitionDocument, newLiveOrContinousImageDocument);
            // The flag is reset so the metadata is treated as not yet initialized for the new
            // image.
            isMetadataInitialized = false;

            // The bounds are set after the new data is assigned, then rendering is requested for
            // the navigator with its final rectangle.
            UpdateLiveNavigatorBounds();
            OnImageGraphicsRenderingRequested(liveNavigator);
            ShowLiveImageInSeparateContainer(newLiveOrContinousImageDocument, liveMode);

            // Ensure tile regions view gets the focus
            if (tilesDefinitionDocumentContainer != null && !IsTilesDefinitionActive())
                DocumentContainerArea.Instance.CurrentDocumentContainer = tilesDefinitionDocumentContainer;
        }

        /// <summary>
        /// Undoes ReinitializeLiveImage. It restores the container layout, detaches both live
        /// handlers, then deactivates the navigator view model, clears its data and disposes it, in
        /// that order.
        /// </summary>
        private void UninitializeLiveImage()
        {
            ResetContainerLayout();

            // process of initialization of new image
            transactedExperimentViewModel.ExperimentImageDocumentReopened -= TransactedExperimentViewModel_ExperimentImageDocumentReopened;
            UninitializeCurrentLiveImagingDevice();

            // Data is null when there was no previous image or the last reinitialization found no
            // document; in that case only the layout and handler steps run.
            Image2dViewModel image2dViewModel = liveNavigator.Data as Image2dViewModel;

            if (image2dViewModel != null)
            {
                LiveImageDocument liveOrContinuousImage = image2dViewModel.Data as LiveImageDocument;
                if (liveOrContinuousImage != null)
                {
                    liveOrContinuousImage.DataChanged -= LiveImageDocument_DataChanged;
                }
                image2dViewModel.Deactivate();
                image2dViewModel.Data = null;
                image2dViewModel.Dispose();
                liveNavigator.Data = null;
            }
        }

        private void ShowLiveImageInSeparateContainer(ImageDocument liveOrContinousImage, TilesViewModelHelper.LiveMode liveMode)
        {
            // Opens the image in container collection 1. The area is raised to two collections
            // only if it had fewer, and wasContainerCollectionCreated records that this code did
            // it.
            if (showLiveInSeparateContainer)
            {
                wasContainerCollectionCreated = false;
                DocumentContainer container = new DocumentContainer(liveOrContinousImage);
                // The container type marks the image as a continuous or a live helper image,
                // following the mode passed in.
                container.ContainedImageType = (liveMode == TilesViewModelHelper.LiveMode.AcquisitionContinuous ? ImageDocumentType.HelperContinuous : ImageDocumentType.HelperLive);
                DocumentContainerArea documentContainerArea = DocumentContainerArea.Instance;
                if (documentContainerArea.DocumentContainerCollectionCount < 2)
                {
                    documentContainerArea.DocumentContainerCollectionCount = 2;
                    wasContainerCollectionCreated = true;
                }
                documentContainerArea.Add(container, 1, false);
                CenterToStagePosition(true);
            }
        }

        /// <summary>
        /// Shrinks the area back to one collection only when ShowLiveImageInSeparateContainer
        /// created the second one, so a layout the user had already split is kept. The flag is
        /// always cleared afterwards.
        /// </summary>
        private void ResetContainerLayout()
        {
            DocumentContainerArea documentContainerArea = DocumentContainerArea.Instance;
            if (documentContainerArea.DocumentContainerCollectionCount > 1 && wasContainerCollectionCreated)
            {
                documentContainerArea.DocumentContainerCollectionCount = 1;
            }
            wasContainerCollectionCreated = false;
        }

        /// <summary>
        /// Each of these setters raises a property change only when the value actually differs, so
        /// the adapt methods can call them repeatedly without redundant notifications. Doubles are
        /// compared exactly.
        /// </summary>
        private void SetPredefinedTileRegionColumns(int newValue)
        {
            if (this.predefinedTileRegionColumns != newValue)
            {
                predefinedTileRegionColumns = newValue;
                OnPropertyChanged("PredefinedTileRegionColumns");
            }
        }

        private void SetPredefinedTileRegionRows(int newValue)
        {
            if (this.predefinedTileRegionRows != newValue)
            {
                predefinedTileRegionRows = newValue;
                OnPropertyChanged("PredefinedTileRegionRows");
            }
        }

        private void SetPredefinedTileRegionWidth(double newValue)
        {
            if (this.predefinedTileRegionWidth != newValue)
            {
                predefinedTileRegionWidth = newValue;
                OnPropertyChanged("PredefinedTileRegionWidth");
            }
        }

        private void SetPredefinedTileRegionHeight(double newValue)
        {
            if (this.predefinedTileRegionHeight != newValue)
            {
                predefinedTileRegionHeight = newValue;
                OnPropertyChanged("PredefinedTileRegionHeight");
            }
        }

        /// <summary>
        /// In Size mode the width is the input and the column count is derived from it with the
        /// tile width and overlap. In Tiles mode the column count is the input and the width is
        /// derived. Any other mode changes nothing.
        /// </summary>
        private void AdaptPredefinedTileRegionWidthOrColumns()
        {
            switch (PredefinedTileRegionDefinitionMode)
            {
                case PredefinedTileRegionDefinitionMode.Size:
                    SetPredefinedTileRegionColumns(TilesHelper.GetTileCountFromSize(PredefinedTileRegionWidth, TileDimension.Width, Overlap));
                    break;

                case PredefinedTileRegionDefinitionMode.Tiles:
                    SetPredefinedTileRegionWidth(TilesHelper.GetSizeFromTileCount(PredefinedTileRegionColumns, TileDimension.Width, Overlap));
                    break;
            }
        }

        /// <summary>
        /// The same rule for the vertical axis, using the tile height, rows and region height.
        /// </summary>
        private void AdaptPredefinedTileRegionHeightOrRows()
        {
            switch (PredefinedTileRegionDefinitionMode)
            {
                case PredefinedTileRegionDefinitionMode.Size:
                    SetPredefinedTileRegionRows(TilesHelper.GetTileCountFromSize(PredefinedTileRegionHeight, TileDimension.Height, Overlap));
                    break;

                case PredefinedTileRegionDefinitionMode.Tiles:
                    SetPredefinedTileRegionHeight(TilesHelper.GetSizeFromTileCount(PredefinedTileRegionRows, TileDimension.Height, Overlap));
                    break;
            }
        }

        /// <summary>
        /// These lookups scan in collection order and return the first name match, so with
        /// duplicate names only the first item is found. They return null when nothing matches.
        /// </summary>
        private TileRegion GetTileRegionWithName(String name)
        {
            foreach (TileRegion tileRegion in SampleHolder.TileRegions)
            {
                if (tileRegion.Name == name)
                    return tileRegion;
            }
            return null;
        }

        private SingleTileRegion GetSingleTileRegionWithName(String name)
        {
            foreach (SingleTileRegion singleTileRegion in SampleHolder.SingleTileRegions)
            {
                if (singleTileRegion.Name == name)
                    return singleTileRegion;
            }
            return null;
        }

        /// <summary>
        /// Searches TileRegionCategories rather than the sample holder.
        /// </summary>
        private TileRegionCategory GetTileRegionCategoryWithName(String name)
        {
            foreach (TileRegionCategory tileRegionCategory in TileRegionCategories)
            {
                if (tileRegionCategory.Name == name)
                    return tileRegionCategory;
            }
            return null;
        }

        private SingleTileRegionArray GetSingleTileRegionArrayWithName(String name)
        {
            foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
            {
                if (singleTileRegionArray.Name == name)
                    return singleTileRegionArray;
            }
            return null;
        }

        /// <summary>
        /// Each axis is tested on its own, so the match area is a square of side twice the
        /// tolerance. With an anchor at (100, 100) and tolerance 5, a query at (104, 96) matches.
        /// The first match in TileRegions wins.
        /// </summary>
        private TileRegion GetTileRegionWithAnchorPosition(Point anchorPosition, double tolerance)
        {
            foreach (TileRegion tileRegion in TileRegions)
            {
                Point tileRegionAnchor = tileRegion.GetAnchorPosition();
                if (Math.Abs(tileRegionAnchor.X - anchorPosition.X) <= tolerance && Math.Abs(tileRegionAnchor.Y - anchorPosition.Y) <= tolerance)
                    return tileRegion;
            }
            return null;
        }

        /// <summary>
        /// Loose single regions are searched before those inside arrays, and arrays in collection
        /// order, so a loose region wins over an array member at the same spot.
        /// </summary>
        private SingleTileRegion GetSingleTileRegionWithPosition(double positionX, double positionY, double tolerance)
        {
            SingleTileRegion singleTileRegion = GetSingleTileRegionWithPositionFromCollection(positionX, positionY, tolerance, SampleHolder.SingleTileRegions);
            if (singleTileRegion != null)
                return singleTileRegion;
            foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
            {
                singleTileRegion = GetSingleTileRegionWithPositionFromCollection(positionX, positionY, tolerance, singleTileRegionArray.SingleTileRegions);
                if (singleTileRegion != null)
                    return singleTileRegion;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Initialization settings are saved when the application begins to exit.
        /// </summary>
        void Application_BeginExit(object sender, EventArgs e)
        {
            SaveInitializationSettings();
        }
    }
}
