/*
 * Turns the user's choices on the tile setup screen into changes to the current sample holder,
 * meaning its tile regions, single positions, template, categories and overlay graphics. The four
 * batch methods copy the selected carrier shapes and run one loop over them. A progress job reads
 * a shared progress value, and a cancel flag is checked before each shape. Preview scan calls
 * check the tile count and then hand off to the transacted experiment view model. Import and
 * template changes reset calibration and rebuild the layer graphics and template view models only
 * while the tiles definition is open, because the overlay exists only then.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Windows;
using Microsoft.Win32;


namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public partial class TilesViewModel : SetupViewModelBase
    {
        /// <summary>
        /// For each selected carrier shape that has no matching tile region yet, creates one and
        /// marks the shape with the TileRegion experiment mode, while showing a cancellable
        /// progress job. Returns at once when nothing is selected or the setup mode is not sample
        /// carrier. Because the shapes are copied first, the loop is unaffected if the selection
        /// changes while it runs.
        /// </summary>
        public void CreateTileRegionsForSelectedTemplateShapes()
        {
            if (selectedTemplateShapes == null || selectedTemplateShapes.Count == 0 || !IsSampleCarrierTileRegionSetupMode)
                return;

            // Copy the selection because it is possible that it gets cleared 
            List<SampleHolderShape> sampleHolderShapes = new List<SampleHolderShape>(selectedTemplateShapes);

            // The loop and the progress job's lambdas share these locals. The job reads progress,
            // its cancel action writes cancelled, and the loop reads cancelled and writes
            // progress.
            ProgressJob job = null;
            int currentShapeIndex = 1;
            double shapeCount = sampleHolderShapes.Count;
            // shapeCount is a double, so this division is fractional rather than integer. With 4
            // shapes it starts at 0.25, so the job shows 25 percent before the first shape is
            // done.
            double progress = currentShapeIndex / shapeCount;
            bool cancelled = false;

            try
            {
                foreach (SampleHolderShape sampleHolderShape in sampleHolderShapes)
                {
                    // The job is created on the first pass, which always happens because the early
                    // return rules out an empty selection. Creating it here keeps it from being
                    // registered when there is nothing to do.
                    if (job == null)
                    {
                        Exception error = null;
                        Func<double> percentageCompletedFunc = null;
                        // The job polls this for a percentage, so 0.5 is reported as 50.
                        percentageCompletedFunc = () => 100 * progress;
                        Func<Exception> errorFunc = () => error;
                        // Cancelling only sets the flag. The current shape still finishes, and the
                        // loop stops at its next check.
                        Action cancelFunc = () => { cancelled = true; };
                        job = ProgressJob.Create(percentageCompletedFunc, errorFunc, cancelFunc);
                        job.Name = Localizer.Instance.GetString("TilesViewModel_CreateTileRegionsProgressName", "Create Regions");
                        job.Message = Localizer.Instance.GetString("TilesViewModel_CreateTileRegionsProgressMessage", "Creating Tile Regions...");
                        ApplicationJobManager.Instance.Add(job);
                    }

                    // A cancel from the UI can only land during DoEvents at the end of an
                    // iteration, so this check runs before any work on the next shape.
                    if (cancelled)
                        break;

                    // An existing matching region is left as it is, so running this again on the
                    // same shapes creates no duplicates.
                    if (GetMatchingTileRegion(sampleHolderShape) == null)
                        CreateTileRegionFromTemplateShape(sampleHolderShape);

                    // The flag is set even when the region already existed, which keeps the
                    // shape's mode in step with the region list.
                    sampleHolderShape.ExperimentModes |= SampleHolderShapeExperimentModes.TileRegion;

                    // progress is updated after the shape is done. With 4 shapes it reads 0.25,
                    // 0.5, 0.75 and 1.0 after each one, so the last shape reports 100 percent.
                    progress = currentShapeIndex / shapeCount;
                    currentShapeIndex++;
                    // Pumps the dispatcher so that the progress display refreshes and a cancel
                    // click can be handled while this method runs on the UI thread.
                    DispatcherHelper.DoEvents();
                }
            }
            finally
            {
                // The job is unregistered even when a region creation throws, so no stale entry
                // stays in the job manager.
                if (job != null)
                    ApplicationJobManager.Instance.Remove(job);
            }
                
            // A single visual refresh after the loop covers every changed shape, including when
            // the loop was cancelled partway.
            InvalidateTemplateVisual();
        }


        /// <summary>
        /// The reverse of the tile region creation loop. For each selected shape it removes the
        /// matching tile region and its graphics, and passes the shape and the TileRegion flag to
        /// the helper. Progress and cancellation work as in the create loop.
        /// </summary>
        public void RemoveTileRegionsForSelectedTemplateShapes()
        {
            if (selectedTemplateShapes == null || selectedTemplateShapes.Count == 0 || !IsSampleCarrierTileRegionSetupMode)
                return;

            // Copy the selection because it is possible that it gets cleared 
            List<SampleHolderShape> sampleHolderShapes = new List<SampleHolderShape>(selectedTemplateShapes);

            ProgressJob job = null;
            int currentShapeIndex = 1;
            double shapeCount = sampleHolderShapes.Count;
            double progress = currentShapeIndex / shapeCount;
            bool cancelled = false;

            // Selection syncing and template redraws are turned off for the whole batch, so that
            // removing each region and its graphics does not set off a sync or redraw per shape.
            isSelectedTemplateShapesSynchronizationEnabled = false;
            isTemplateVisualInvalidationEnabled = false;

            try
            {
                foreach (SampleHolderShape sampleHolderShape in sampleHolderShapes)
                {
                    if (job == null)
                    {
                        Exception error = null;
                        Func<double> percentageCompletedFunc = null;
                        percentageCompletedFunc = () => 100 * progress;
                        Func<Exception> errorFunc = () => error;
                        Action cancelFunc = () => { cancelled = true; };
                        job = ProgressJob.Create(percentageCompletedFunc, errorFunc, cancelFunc);
                        job.Name = Localizer.Instance.GetString("TilesViewModel_RemoveTileRegionsProgressName", "Remove Regions");
                        job.Message = Localizer.Instance.GetString("TilesViewModel_RemoveTileRegionsProgressMessage", "Removing Tile Regions...");
                        ApplicationJobManager.Instance.Add(job);
                    }

                    if (cancelled)
                        break;

                    // A shape with no matching region still goes on to the flag step, so removal
                    // works on shapes whose regions were already deleted.
                    TileRegion tileRegion = GetMatchingTileRegion(sampleHolderShape);
                    if (tileRegion != null)
                        RemoveTileRegionAndGraphics(tileRegion);

                    TilesViewModelHelper.ClearExperimentModeFlag(sampleHolderShape, SampleHolderShapeExperimentModes.TileRegion);

                    progress = currentShapeIndex / shapeCount;
                    currentShapeIndex++;
                    DispatcherHelper.DoEvents();
                }
            }
            finally
            {
                if (job != null)
                    ApplicationJobManager.Instance.Remove(job);
            }

            // These flags must be set back before the final invalidation. Otherwise that call, and
            // later selection changes, would be ignored.
            isSelectedTemplateShapesSynchronizationEnabled = true;
            isTemplateVisualInvalidationEnabled = true;
            InvalidateTemplateVisual();
        }

        
        /// <summary>
        /// The same create loop as for tile regions, applied to single-position arrays. It needs
        /// the single tile region sample carrier setup mode, skips shapes that already have an
        /// array, and sets the SingleTileRegion experiment mode on each shape it visits.
        /// </summary>
        public void CreateSingleTileRegionArraysForSelectedTemplateShapes()
        {
            if (selectedTemplateShapes == null || selectedTemplateShapes.Count == 0 || !IsSampleCarrierSingleTileRegionSetupMode)
                return;

            // Copy the selection because it is possible that it gets cleared 
            List<SampleHolderShape> sampleHolderShapes = new List<SampleHolderShape>(selectedTemplateShapes);

            ProgressJob job = null;
            int currentShapeIndex = 1;
            double shapeCount = sampleHolderShapes.Count;
            double progress = currentShapeIndex / shapeCount;
            bool cancelled = false;

            try
            {
                foreach (SampleHolderShape sampleHolderShape in sampleHolderShapes)
                {
                    if (job == null)
                    {
                        Exception error = null;
                        Func<double> percentageCompletedFunc = null;
                        percentageCompletedFunc = () => 100 * progress;
                        Func<Exception> errorFunc = () => error;
                        Action cancelFunc = () => { cancelled = true; };
                        job = ProgressJob.Create(percentageCompletedFunc, errorFunc, cancelFunc);
                        job.Name = Localizer.Instance.GetString("TilesViewModel_CreateArraysProgressName", "Create Arrays");
                        job.Message = Localizer.Instance.GetString("TilesViewModel_CreateArraysProgressMessage", "Creating Position Arrays...");
                        ApplicationJobManager.Instance.Add(job);
                    }
                
                    if (cancelled)
                        break;

                    // An existing matching array is kept, so running this again does not duplicate
                    // arrays.
                    if (GetMatchingSingleTileRegionArray(sampleHolderShape) == null)
                        CreateSingleTileRegionArrayFromTemplateShape(sampleHolderShape);

                    sampleHolderShape.ExperimentModes |= SampleHolderShapeExperimentModes.SingleTileRegion;

                    // Same progress trace as the tile region loop: with 2 shapes the values are
                    // 0.5 at the start, then 0.5, then 1.0.
                    progress = currentShapeIndex / shapeCount;
                    currentShapeIndex++;
                    DispatcherHelper.DoEvents();
                }
            }
            finally
            {
                if (job != null)
                    ApplicationJobManager.Instance.Remove(job);
            }
                        
            InvalidateTemplateVisual();
        }


        /// <summary>
        /// Removes the matching position array and its graphics for each selected shape, with
        /// syncing and redraws paused for the batch and one refresh at the end, as in the tile
        /// region removal.
        /// </summary>
        public void RemoveSingleTileRegionArraysForSelectedTemplateShapes()
        {
            if (selectedTemplateShapes == null || selectedTemplateShapes.Count == 0 || !IsSampleCarrierSingleTileRegionSetupMode)
                return;

            // Copy the selection because it is possible that it gets cleared 
            List<SampleHolderShape> sampleHolderShapes = new List<SampleHolderShape>(selectedTemplateShapes);

            ProgressJob job = null;
            int currentShapeIndex = 1;
            double shapeCount = sampleHolderShapes.Count;
            double progress = currentShapeIndex / shapeCount;
            bool cancelled = false;

            isSelectedTemplateShapesSynchronizationEnabled = false;
            isTemplateVisualInvalidationEnabled = false;

            try
            {
                foreach (SampleHolderShape sampleHolderShape in sampleHolderShapes)
                {
                    if (job == null)
                    {
                        Exception error = null;
                        Func<double> percentageCompletedFunc = null;
                        percentageCompletedFunc = () => 100 * progress;
                        Func<Exception> errorFunc = () => error;
                        Action cancelFunc = () => { cancelled = true; };
                        job = ProgressJob.Create(percentageCompletedFunc, errorFunc, cancelFunc);
                        job.Name = Localizer.Instance.GetString("TilesViewModel_RemoveArraysProgressName", "Remove Arrays");
                        job.Message = Localizer.Instance.GetString("TilesViewModel_RemoveArraysProgressMessage", "Removing Position Arrays...");
                        ApplicationJobManager.Instance.Add(job);
                    }

                    if (cancelled)
                        break;

                    // Shapes without an array are not skipped. They still get the SingleTileRegion
                    // flag passed to the helper.
                    SingleTileRegionArray singleTileRegionArray = GetMatchingSingleTileRegionArray(sampleHolderShape);
                    if (singleTileRegionArray != null)
                        RemoveSingleTileRegionArrayAndGraphics(singleTileRegionArray);

                    TilesViewModelHelper.ClearExperimentModeFlag(sampleHolderShape, SampleHolderShapeExperimentModes.SingleTileRegion);

                    progress = currentShapeIndex / shapeCount;
                    currentShapeIndex++;
                    DispatcherHelper.DoEvents();
                }
            }
            finally
            {
                if (job != null)
                    ApplicationJobManager.Instance.Remove(job);
            }

            // Turned back on before the closing invalidation, for the same reason as in the tile
            // region removal.
            isSelectedTemplateShapesSynchronizationEnabled = true;
            isTemplateVisualInvalidationEnabled = true;
            InvalidateTemplateVisual();
        }


        /// <summary>
        /// Starts a preview scan only when the current experiment block is an acquisition block and
        /// the tile count is between one and the configured maximum. Each refusal shows a message
        /// box instead of throwing.
        /// </summary>
        public void StartPreviewScan()
        {
            AcquisitionBlock currentAcquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (currentAcquisitionBlock == null)
                return;

            // With zero tiles there is nothing to scan, so the user is told to set up an active
            // region or position.
            if (SampleHolder.TilesCount == 0)
            {
                ExtendedMessageBox.Show(Localizer.Instance.GetString("TilesViewModel_PreviewScanNotPossibleMessage", "A preview scan is not possible because there is no tile region or position selected for acquistion. Ensure that you have setup at least one tile region or position and that it has activated the 'Use for Acqusition' option."),
                    Localizer.Instance.GetString("TilesViewModel_PreviewScanNotPossibleTitle", "Preview Scan not Possible"));

                return;
            }

            // The limit comes from the options and is 1000 if none is stored. With that default,
            // 1000 tiles are allowed and 1001 are refused.
            int maxPositionCount = Options.Instance.GetValue<int>("MaxTilesForPreviewScans", 1000);
            if (SampleHolder.TilesCount > maxPositionCount)
            {
                ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("TilesViewModel_PreviewScanTooManyTilesMessage", "A preview scan is not possible because with the current hardware more than {0} tiles would have to be acquired. To reduce the number of tiles, either adapt the hardware settings, e.g. the used objective, or decrease the size or number of the tile regions and positions.", maxPositionCount),
                    Localizer.Instance.GetString("TilesViewModel_PreviewScanNotPossibleTitle", "Preview Scan not Possible"));
                return;
            }

            // When the option is on, old preview images are removed before the handler is
            // prepared, so the new scan starts on an empty set of preview images.
            if (DeleteExistingPreviewImages)
                RemoveAllPreviewScanImages();
            
            // Prepared before the scan starts, so the handler is ready when the first images
            // arrive.
            previewImagesHandler.PreparePreviewImagesUpdate();

            Log.Debug(@"StartPreviewScan()");
            transactedExperimentViewModel.StartPreviewScan();
        }


        public void PausePreviewScan()
        {
            Log.Debug(@"PausePreviewScan()");
            transactedExperimentViewModel.PausePreviewScan();
        }


        public void ContinuePreviewScan()
        {
            Log.Debug(@"ContinuePreviewScan()");
            transactedExperimentViewModel.ContinuePreviewScan();
        }


        public void StopPreviewScan()
        {
            Log.Debug(@"StopPreviewScan()");
            transactedExperimentViewModel.StopPreviewScan();
        }

        
        /// <summary>
        /// Hands the current sample holder to the static generator of the preview images handler
        /// and returns whatever sample holder that builds for the scan.
        /// </summary>
        public SampleHolder GetSampleHolderForPreviewScan()
        {
            return TilesPreviewImagesHandler.GenerateSampleHolderForPreviewScan(SampleHolder);
        }


        /// <summary>
        /// True only when the tiles definition is open and its document container is the one
        /// currently shown in the document area. Checking IsTilesDefinitionOpen first means a
        /// closed definition never reaches the container comparison.
        /// </summary>
        public bool IsTilesDefinitionActive()
        {
            if (!IsTilesDefinitionOpen)
                return false;

            return DocumentContainerArea.Instance.CurrentDocumentContainer == tilesDefinitionDocumentContainer;
        }

        /// <summary>
        /// Adds a tile region at the current stage XY and focus Z, using the predefined contour
        /// type, anchor mode and size. It asks for confirmation when a region is already anchored
        /// close by.
        /// </summary>
        public void AddPredefinedTileRegion()
        {
            if (IsSampleCarrierTileRegionSetupMode)
            {
                // This case should be impossible if triggered by the UI.
                ExtendedMessageBox.Show(Localizer.Instance.GetString("TilesViewModel_CannotAddTileRegionMessage", "A tile region cannot be added manually because the setup mode is currently set to 'Sample Carrier'. In that mode, the tile regions can only be setup by using the selection tool in the Advaned Setup view options tab."), 
                    Localizer.Instance.GetString("TilesViewModel_CannotAddTileRegionTitle", "Cannot add Tile Region"));
                return;
            }

            // The live stage and focus readings are taken once, so the duplicate check and the new
            // region use the same coordinates.
            Point stagePosition = new Point(Stage.ActualPositionX, Stage.ActualPositionY);
            double focusPosition = Focus.ActualPosition;
            
            // The tolerance is a third of the smaller tile side. For a 300 by 200 tile that is 200
            // / 3, about 66.7, so an anchor within that distance counts as the same position.
            TileRegion existingTileRegion = GetTileRegionWithAnchorPosition(stagePosition, Math.Min(TileDimension.Width, TileDimension.Height) / 3.0f);
            if (existingTileRegion != null)
            {
                StringBuilder messageText = new StringBuilder(Localizer.Instance.GetStringFormat("TilesViewModel_ExistingTileRegionMessage", "There already exists one tile region at about the same stage position: {0}, {1} x {2} tiles", existingTileRegion.Name, existingTileRegion.Columns, existingTileRegion.Rows));
                messageText.AppendLine();
                messageText.AppendLine();
                messageText.AppendLine(Localizer.Instance.GetString("TilesViewModel_ExistingTileRegionQuestion", "Are you sure you want to add the new tile region additionally?"));

                MessageBoxResult result = ExtendedMessageBox.Show(messageText.ToString(), Localizer.Instance.GetString("TilesViewModel_ExistingTileRegionTitle", "Existing Tile Region"), MessageBoxButton.YesNo);
                // Anything other than Yes, including closing the box, cancels the add.
                if (result != MessageBoxResult.Yes)
                    return;                
            }
            
            TileRegion tileRegion = new TileRegion();
            tileRegion.Name = GenerateNewTileRegionName();
            // The order matters. Calculation is turned off before the anchor, contour and size are
            // set and turned back on afterwards, so the tiles are worked out once from the
            // complete settings.
            tileRegion.IsTilesCalculationEnabled = false; // Ensure that the Tiles are not calculated inside the property setters (a performance issue because it is not necessary at this stage)
            tileRegion.AnchorMode = TileRegionAnchorMode;
            tileRegion.ContourType = PredefinedTileRegionContourType;
            tileRegion.SetAnchorPosition(stagePosition);
            tileRegion.ContourSize = GetEffectivePredefinedSize();
            // Rows and Columns are already initialized accordingly 
            tileRegion.Z = focusPosition;
            tileRegion.IsTilesCalculationEnabled = true;
            // The region goes into the model first, and graphics are created only when the overlay
            // exists.
            SampleHolder.TileRegions.Add(tileRegion);

            if (IsTilesDefinitionOpen)
            {
                Overlay.CreateAndAddTileRegionGraphics(tileRegion);
            }

            // The new region becomes the selection only when nothing is selected yet, so an
            // existing selection is kept.
            if (SelectedTileRegions == null || SelectedTileRegions.Count == 0)
                SelectedTileRegions = new ObservableCollection<TileRegion>() { tileRegion };
        }


        /// <summary>
        /// Adds a single position at the current stage XY and focus Z, unless the setup mode is
        /// sample carrier. It warns when another position lies within a third of the smaller tile
        /// side, and graphics are added only when the tiles definition is open.
        /// </summary>
        public void AddSingleTileRegion()
        {
            if (IsSampleCarrierSingleTileRegionSetupMode)
            {
                // This case should be impossible if triggered by the UI.
                ExtendedMessageBox.Show(Localizer.Instance.GetString("TilesViewModel_CannotAddPositionMessage", "A position cannot be added manually because the setup mode is currently set to 'Sample Carrier'. In that mode, the positions can only be setup by using the selection tool in the Advaned Setup view options tab."), 
                    Localizer.Instance.GetString("TilesViewModel_CannotAddPositionTitle", "Cannot add Position"));
                return;
            }

            double x = Stage.ActualPositionX;
            double y = Stage.ActualPositionY;
            double z = Focus.ActualPosition;

            // Same tolerance as for tile regions. With 400 by 400 tiles, any position within about
            // 133.3 counts as a match.
            SingleTileRegion existingSingleTileRegion = GetSingleTileRegionWithPosition(x, y, Math.Min(TileDimension.Width, TileDimension.Height) / 3.0f);
            if (existingSingleTileRegion != null)
            {
                StringBuilder messageText = new StringBuilder(Localizer.Instance.GetStringFormat("TilesViewModel_ExistingPositionMessage", "There already exists one position at about the same stage position: {0}", existingSingleTileRegion.Name));
                messageText.AppendLine();
                messageText.AppendLine();
                messageText.AppendLine(Localizer.Instance.GetString("TilesViewModel_ExistingPositionQuestion", "Are you sure you want to add the new position additionally?"));

                MessageBoxResult result = ExtendedMessageBox.Show(messageText.ToString(), Localizer.Instance.GetString("TilesViewModel_ExistingPositionTitle", "Existing Position"), MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                    return;                
            }

            SingleTileRegion singleTileRegion = new SingleTileRegion();
            singleTileRegion.Name = GenerateNewSingleTileRegionName();
            singleTileRegion.X = x;
            singleTileRegion.Y = y;
            singleTileRegion.Z = z;
            SampleHolder.SingleTileRegions.Add(singleTileRegion);

            if (IsTilesDefinitionOpen)
                Overlay.CreateAndAddSingleTileRegionGraphics(singleTileRegion);

            // The new position is selected only when no position is selected yet.
            if (SelectedSingleTileRegions == null || SelectedSingleTileRegions.Count == 0)
                SelectedSingleTileRegions = new ObservableCollection<SingleTileRegion>() { singleTileRegion };

            // Ensure that the locations are displayed if the setting is active.
            AreSingleTileRegionArraysDisplayed = false;
        }


        /// <summary>
        /// Saves a copy of the current sample holder to a file chosen by the user. Failures become
        /// a warning in the local event log rather than an exception.
        /// </summary>
        public void ExportSampleHolder()
        {
            if (!CanExportSampleHolder)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = Localizer.Instance.GetString("TilesViewModel_ExportTilesExperimentTitle", "Export Tiles Experiment");

            // This options key stores the last folder. When it is empty it is seeded with the
            // documents folder of the sample holder collection, so the first dialog opens there.
            const string SampleHoldersPathKey = "SampleHoldersPath";
            string sampleHoldersPath = Options.Instance.GetValue<string>(SampleHoldersPathKey, null);
            if (string.IsNullOrEmpty(sampleHoldersPath))
                Options.Instance.SetValue(SampleHoldersPathKey, ((SampleHolderCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.SampleHolders]).DocumentsFolder);

            saveFileDialog.Filter = new CommonFileDialogFilterCollection(ExportImportSampleHolderFilter).ToString();

            // Only an explicit true means OK. Both false and null skip the save.
            bool? result = saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, SampleHoldersPathKey);
            if (result == true)
            {
                try
                {
                    // "Save As" does not work here because the file dialog was completed "OK". Then SaveAs would
                    // result in an internal exception due to a duplicate message loop recursion.
                    SampleHolder.SaveCopy(saveFileDialog.FileName);
                }
                catch (Exception exception)
                {
                    string errorDetails = TilesViewModelHelper.GenerateDetailsExceptionMessage(Localizer.Instance.GetString("TilesViewModel_ExportTilesExperimentErrorMessage", "The current tiles experiment could not be exported."), exception);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("TilesViewModel_ExportTilesExperimentErrorTitle", "Failed to Export Tiles Experiment"), errorDetails));
                }
            }
        }
        
        
        /// <summary>
        /// Loads a sample holder file chosen by the user into the current sample holder. Afterwards
        /// it resets calibration, clears carrier setup modes for CSV files, and rebuilds graphics
        /// when the tiles definition is open.
        /// </summary>
        public void ImportSampleHolder()
        {
            if (!CanImportSampleHolder)
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = Localizer.Instance.GetString("TilesViewModel_ImportTilesExperimentTitle", "Import Tiles Experiment");
            
            const string SampleHoldersPathKey = "SampleHoldersPath";
            string sampleHoldersPath = Options.Instance.GetValue<string>(SampleHoldersPathKey, null);
            if (string.IsNullOrEmpty(sampleHoldersPath))
                Options.Instance.SetValue(SampleHoldersPathKey, ((SampleHolderCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.SampleHolders]).DocumentsFolder);

            openFileDialog.Filter = new CommonFileDialogFilterCollection(ExportImportSampleHolderFilter).ToString();

            bool? result = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, SampleHoldersPathKey);
            if (result == true)
            {
                try
                {
                    // A failed open is reported as a warning. The steps after the catch still run,
                    // so calibration and graphics are reset either way.
                    SampleHolder.Open(openFileDialog.FileName);
                }
                catch (Exception exception)
                {
                    string errorDetails = TilesViewModelHelper.GenerateDetailsExceptionMessage(Localizer.Instance.GetStringFormat("TilesViewModel_ImportTilesExperimentErrorMessage", "The specified file '{0}' could not be imported. It seems to contain an invalid tiles experiment.", openFileDialog.FileName), exception);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("TilesViewModel_ImportTilesExperimentErrorTitle", "Failed to Import Tiles Experiment"), errorDetails));
                }

                ResetCalibration();

                // The extension is compared without regard to case, so a file ending in upper case
                // letters is treated the same way.
                string extension = Path.GetExtension(openFileDialog.FileName).ToLowerInvariant();
                if (string.Compare(extension, SampleHolder.CSVExtension, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Ensure that no invalid setup mode is set
                    if (TileRegionSetupMode == TileRegionSetupMode.SampleCarrier)
                        TileRegionSetupMode = TileRegionSetupMode.Contour;

                    // CSV files are treated as having no carrier template, so neither setup mode
                    // may stay on SampleCarrier. Regions fall back to Contour and positions to
                    // Location.
                    if (SingleTileRegionSetupMode == SingleTileRegionSetupMode.SampleCarrier)
                        SingleTileRegionSetupMode = SingleTileRegionSetupMode.Location;
                }

                // Graphics must be taken down before they are rebuilt, so that layers from the old
                // sample holder are not left in the overlay.
                if (IsTilesDefinitionOpen)
                {
                    UninitializeLayerGraphcis();
                    ReinitializeLayerGraphics(false);
                    ReinitializeTemplateViewModels();
                }

                InvalidateTemplateSupportPointsViewModel();
            }
        }
        
        
        /// <summary>
        /// Lets the user pick a carrier template in a modal window, asks whether existing regions
        /// and images should be cleared, then opens a new template instance, places it relative to
        /// the stage reference point and rebuilds the views.
        /// </summary>
        public void SelectSampleHolderTemplate()
        {
            SelectSampleHolderTemplateWindow window = WindowManager.GetWindow("SelectSampleHolderTemplate") as SelectSampleHolderTemplateWindow;
            if (window == null)
                return;

            // The window binds to this view model, and it receives the type name and the current
            // template name so that it opens filtered and preselected.
            window.DataContext = this;
            window.SetSampleHolderTypeName(SampleHolderTypeName);
            
            if (SampleHolder.Template != null)
                window.SetInitialSelectedTemplateName(SampleHolder.Template.DisplayName);

            // The main window is disabled while the dialog is shown and enabled again once
            // ShowDialog returns.
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            bool? result = window.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;
            
            if (result != true)
                return;

            DocumentInfo selectedTemplateDocumentInfo = window.GetSelectedTemplateDocumentInfo();
            if (selectedTemplateDocumentInfo != null)
            {
                // Yes forces clearing, No keeps whatever the window's own ClearExisitingPositions
                // already holds, and Cancel aborts before the template is opened.
                MessageBoxResult messageBoxResult = AskToClearRegionsAndImages();
                if (messageBoxResult == MessageBoxResult.Yes)
                    window.ClearExisitingPositions = true;
                else if (messageBoxResult == MessageBoxResult.Cancel)
                    return;

                SampleHolderTemplateCollection sampleHolderTemplates = (SampleHolderTemplateCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.SampleHolderTemplates];
                
                // A new instance is opened rather than a shared document, so setting the anchor
                // and name below changes only this sample holder's copy.
                SampleHolderTemplate sampleHolderTemplate = sampleHolderTemplates.OpenNewInstance(selectedTemplateDocumentInfo.FileInfo.FullName);
                if (sampleHolderTemplate != null)
                {
                    // Ensure that it starts from scratch again if this step was performed before and did not work or 
                    // was performed by using a template with a different scale than the new one
                    ResetCalibration();

                    SampleHolder sampleHolder = SampleHolder;
                    // The anchor is the stage reference point minus the template's reference
                    // point. With a stage reference of (5000, 3000) and a template reference of
                    // (200, 100), the anchor is (4800, 2900).
                    sampleHolderTemplate.AnchorPoint = new Point(sampleHolder.StageReferencePoint.X - sampleHolderTemplate.ReferencePoint.X, 
                                                                 sampleHolder.StageReferencePoint.Y - sampleHolderTemplate.ReferencePoint.Y);
                    sampleHolder.Template = sampleHolderTemplate;                
                    sampleHolder.Template.Name = sampleHolderTemplate.DisplayName;
                    
                    // The window's final flag drives both the position adjustment and the graphics
                    // rebuild, so the two agree.
                    bool templatesWereCleared = window.ClearExisitingPositions;
                    AdaptPositionsAfterTemplateAssignment(templatesWereCleared);

                    if (IsTilesDefinitionOpen)                    
                    {
                        UninitializeLayerGraphcis();
                        ReinitializeLayerGraphics(templatesWereCleared);
                        ReinitializeTemplateViewModels();    
                        // After a template is assigned, the carrier selection tab is shown so that
                        // shapes can be picked right away.
                        ShowSampleCarrierSelectionTab();
                    }

                    InvalidateTemplateSupportPointsViewModel();
                }
            }
        }


        /// <summary>
        /// Detaches the carrier template after confirmation. Cancel keeps everything, Yes clears
        /// regions and images, and No keeps the regions. Calibration is reset in both the Yes and
        /// No cases.
        /// </summary>
        public void RemoveSampleHolderTemplate()
        {
            if (SampleHolder.Template != null)
            {
                MessageBoxResult messageBoxResult = AskToClearRegionsAndImages();
                if (messageBoxResult == MessageBoxResult.Cancel)
                    return;

                SampleHolder.Template = null;
                ResetCalibration();

                bool templatesWereCleared = (messageBoxResult == MessageBoxResult.Yes);
                AdaptPositionsAfterTemplateAssignment(templatesWereCleared);
                
                // Ensure that no invalid setup mode is set
                if (TileRegionSetupMode == TileRegionSetupMode.SampleCarrier)
                    TileRegionSetupMode = TileRegionSetupMode.Contour;

                if (SingleTileRegionSetupMode == SingleTileRegionSetupMode.SampleCarrier)
                    SingleTileRegionSetupMode = SingleTileRegionSetupMode.Location;

                if (IsTilesDefinitionOpen)
                {
                    UninitializeLayerGraphcis();
                    ReinitializeLayerGraphics(templatesWereCleared);
                    ReinitializeTemplateViewModels();
                }
            
                InvalidateTemplateSupportPointsViewModel();
            }
        }


        /// <summary>
        /// Uses the three-flag overload with every flag set to true.
        /// </summary>
        public bool CloseTilesDefinition()
        {
            return CloseTilesDefinition(true, true, true);
        }
        
        /// <summary>
        /// The info title is hidden only when the helper's prompt returns true. Otherwise the
        /// setting is left as it is.
        /// </summary>
        public void HideTilesAdvancedSetupInfoTitle()
        {
            if (TilesViewModelHelper.AskToHideInfoTitle())
                ShowTilesAdvancedSetupInfoTitle = false;
        }


        /// <summary>
        /// Clears the whole images layer, snaps and preview scans alike. The next two methods
        /// remove only images with a given graphics name.
        /// </summary>
        public void RemoveAllImages()
        {
            Overlay.ImagesLayer.Elements.Clear();
        }


        public void RemoveAllSnapImages()
        {
            Overlay.RemoveAllImagesWithName(SnapImageGraphicsName);
        }


        public void RemoveAllPreviewScanImages()
        {
            Overlay.RemoveAllImagesWithName(PreviewImageGraphicsName);
        }

              
        /// <summary>
        /// Creates a category with a generated name and lets the user edit it in a modal window. It
        /// is added to the category list and saved only when the dialog returns true.
        /// </summary>
        public void NewTileRegionCategory()
        {
            EditTileRegionCategoryWindow window = WindowManager.GetWindow("EditTileRegionCategory") as EditTileRegionCategoryWindow;
            if (window == null)
                return;

            TileRegionCategory category = new TileRegionCategory();
            category.Name = GenerateNewTileRegionCategoryName();
            window.Title = Localizer.Instance.GetString("TilesViewModel_NewCategoryWindowTitle", "New Category");
            window.Category = category;
            
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            bool? result = window.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            if (result != true)
                return;

            // Saving right after adding keeps the stored categories the same as the list.
            TileRegionCategories.Add(category);
            SaveTileRegionCategories();
        }


        /// <summary>
        /// Edits a user category through a clone, so cancelling leaves the original unchanged. The
        /// None category, read-only categories and null are ignored.
        /// </summary>
        public void EditTileRegionCategory(TileRegionCategory category)
        {
            if (category == null || category == NoneCategory || category.IsReadOnly)
                return;

            EditTileRegionCategoryWindow window = WindowManager.GetWindow("EditTileRegionCategory") as EditTileRegionCategoryWindow;
            if (window == null)
                return;

            window.Title = Localizer.Instance.GetStringFormat("TilesViewModel_EditCategoryWindowTitle", "Edit {0}", category.Name);
            // The window edits the clone and also receives the original, which it can use for
            // comparison.
            window.Category = category.Clone() as TileRegionCategory;
            window.OriginalCategory = category;
            
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            bool? result = window.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            if (result != true)
                return;

            // Only a confirmed dialog copies the edited values back into the existing instance.
            // Because the object itself stays the same, references held by regions still point to
            // it. The categories are saved afterwards.
            category.UpdateFromCategory(window.Category);
            SaveTileRegionCategories();
        }
    }
}
