/*
 * Chooses and opens the working experiment, keeps panel availability and the shown image in step
 * with the hardware and with capture progress, and stops running hardware jobs before
 * re-initialising. LoadExperiment tries four sources in order: the stored active file, any
 * design-time data file, a copy of the default template, and a freshly built experiment. It
 * accepts only an experiment whose standard mode matches the channel-support option, then makes it
 * current in the shared experiments category. InitializeHardwareAndDependencies stops every active
 * job first, then refreshes focus, tiling and dependent state before marking the model
 * initialised. During capture, ExperimentImageDocumentReopenedHandler redraws the part being
 * written, and on the final call saves display settings, hands the image to the panorama or
 * preview panel and unsubscribes itself.
 */
using System;
using System.IO;
using System.Xml;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Path = System.IO.Path;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Provides the data context to execute experiments.
    /// </summary>
    public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
    {
        /// <summary>
        /// Static logger shared by every instance of the view model.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TransactedExperimentViewModel));
        private static bool isHardwareUsageAllowed = true;

        # region File Loading Saving
        /// <summary>
        /// Loads the initiales experiment.
        /// </summary>
        private void LoadExperiment()
        {
            // Measures the whole load and is stopped just before the method returns.
            TimingSection timingSection = new TimingSection(this, 2, "Load Experiment", DocumentLockOwnerId);
            // The search runs only when no experiment is current; otherwise the method only raises
            // the IsExperimentAvailable notification.
            if (ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem == null)
            {
                // Check, whether experiment is available
                string filePath = InitializationSettings.Instance.GetValue("DocumentManager", "ActiveExperiment", string.Empty);
                // Every candidate must have IsStandardMode equal to this flag. With channel
                // support deactivated, only non-standard experiments qualify, and new file names
                // use the prefix Acquisition instead of Experiment.
                bool isStandardMode = !AcquisitionOptions.IsChannelSupportDeactivated;
                HardwareExperiment foundExperiment = null;

                // A missing or empty setting makes File.Exists false, so the stored-file step is
                // skipped.
                if (File.Exists(filePath))
                {
                    HardwareExperiment experiment = new HardwareExperiment();
                    try
                    {
                        experiment.Open(filePath);
                    }
                    catch (XmlException xmlException)
                    {
                        // Malformed XML is reported to the user and the search falls through to
                        // the collection scan; exceptions of other types are not caught here and
                        // leave the method.
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "The experiment " + filePath + " is invalid and contains structural errors.\nThe experiment could not be reloaded.\n\nError Message:\n" + xmlException.Message));
                        experiment = null;
                    }

                    // A readable file whose mode does not match is dropped without a message.
                    if (experiment != null && experiment.IsStandardMode == isStandardMode)
                    {
                        foundExperiment = experiment;
                    }
                }

                if (foundExperiment == null)
                {
                    // Check, whether there is a matching document that exists
                    DocumentInfoCollection documentInfoCollection = new HardwareExperimentCollection().FindDataFiles(FindFileModes.DesignTime);
                    // Data files are tried in the order the collection returns them, and the first
                    // one with a matching mode wins; files with malformed XML are skipped
                    // silently.
                    foreach (DocumentInfo documentInfo in documentInfoCollection)
                    {
                        HardwareExperiment experiment = new HardwareExperiment();
                        try
                        {
                            experiment.Open(documentInfo.FileInfo.FullName);
                        }
                        catch (XmlException)
                        {
                            experiment = null;
                            continue;
                        }

                        if (experiment != null && experiment.IsStandardMode == isStandardMode)
                        {
                            foundExperiment = experiment;
                            break;
                        }
                    }
                }

                // Third fallback: copy the default template from the application data folder to a
                // new unique name in the user's local application data folder.
                if (foundExperiment == null)
                {
                    // Create a new experiment from the default template
                    string newFileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), HardwareExperimentCollection.SubFolder, GetUniqueExperimentName(1, isStandardMode ? "Experiment" : "Acquisition"));
                    string templateFileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData), HardwareExperimentCollection.SubFolder, "Default");

                    // Both names take the category's first save extension; when the category has
                    // no save extensions, this whole step yields nothing.
                    string[] saveFileExtensions = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].GetSaveFileExtensions();
                    if (saveFileExtensions != null && saveFileExtensions.Length > 0)
                    {
                        newFileName = Path.ChangeExtension(newFileName, saveFileExtensions[0]);
                        templateFileName = Path.ChangeExtension(templateFileName, saveFileExtensions[0]);
                        HardwareExperiment templateExperiment = new HardwareExperiment();
                        // CanSaveAs is checked on the still-empty template object before loading;
                        // if the template file is missing or the target cannot be saved, this step
                        // yields nothing.
                        if (File.Exists(templateFileName) && templateExperiment.CanSaveAs(newFileName))
                        {
                            try
                            {
                                // Loading and saving sit inside the try, so a malformed template
                                // is reported and the last fallback still runs.
                                templateExperiment.LoadFromXmlFile(templateFileName);
                                templateExperiment.SaveAs(newFileName);
                                foundExperiment = templateExperiment;
                            }
                            catch (XmlException xmlException)
                            {
                                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "The experiment template " + templateFileName + " is invalid and contains structural errors.\nThe template could not be loaded.\n\nError Message:\n" + xmlException.Message));
                            }
                        }
                    }
                }

                // Last fallback builds an experiment from the collection with one acquisition
                // block holding the default dimension tree, in the required mode.
                if (foundExperiment == null)
                {
                    // Create a new default experiment
                    HardwareExperiment experiment = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CreateNewItem();
                    experiment.IsStandardMode = isStandardMode;

                    AcquisitionBlock acquisitionBlock = new AcquisitionBlock();
                    AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(acquisitionBlock);
                    experiment.CurrentExperimentBlock = acquisitionBlock;
                    if (experiment != null)
                    {
                        string[] saveFileExtensions = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].GetSaveFileExtensions();
                        if (saveFileExtensions != null && saveFileExtensions.Length > 0)
                        {
                            string newFileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), HardwareExperimentCollection.SubFolder, GetUniqueExperimentName(1, experiment.IsStandardMode ? "Experiment" : "Acquisition"));
                            newFileName = Path.ChangeExtension(newFileName, saveFileExtensions[0]);
                            // If the new name cannot be saved, foundExperiment stays null and no
                            // experiment becomes current, though IsExperimentAvailable is still
                            // raised.
                            if (experiment.CanSaveAs(newFileName))
                            {
                                experiment.SaveAs(newFileName);
                                foundExperiment = experiment;
                            }
                        }
                    }
                }

                // Removing the handler before adding it keeps a single subscription when this
                // method runs more than once. The handler is attached before Add and CurrentItem,
                // so it sees the found experiment become current.
                if (foundExperiment != null)
                {
                    ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentChanged -= Experiments_CurrentChanged;
                    ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentChanged += Experiments_CurrentChanged;
                    ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).Add(foundExperiment);
                    ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem = foundExperiment;
                }
            }
            // Raised on every path, including when an experiment was already current.
            OnPropertyChanged(nameof(IsExperimentAvailable));
            timingSection.Stop();
        }

        /// <summary>
        /// Updates the tiles availabilitys of the Mosaic and Panorama panel.
        /// </summary>
        private void UpdateTilesAvailability()
        {
            // Tiles need a live stage whose configuration reports MTB motorisation; without a
            // microscope or a live stage, tiles stay unavailable.
            bool isTilesAvailable = false;
            bool isPanoramaAvailable = true;

            Stage stage = null;
            if (Microscope.Instance != null)
            {
                stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
            }
            if (stage != null && stage.IsAlive)
            {
                isTilesAvailable = stage.Configuration.Motorization == DeviceConfiguration.MotorizationMode.MTBMotorized;
            }

            if (isPanoramaAvailable)
            {
                // The stage reference is passed on even when it is null or not alive.
                PanoramaViewModel.DetermineStagePositioning(stage);
            }

            // Both flags are assigned only at the end, so their setters see the final values once.
            IsTilesAvailable = isTilesAvailable;
            IsPanoramaAvailable = isPanoramaAvailable;
        }

        /// <summary>
        /// Updates the tile dimension if the scene dimension is available.
        /// </summary>
        private void UpdateTileDimension()
        {
            // Each panel is updated only if its availability flag is set, so
            // UpdateTilesAvailability must run before this for the panels to be updated.
            if (IsTilesAvailable)
            {
                TilesViewModel.UpdateTileDimension();
            }
            if (IsPanoramaAvailable)
            {
                PanoramaViewModel.UpdateTileDimension();
            }
        }

        /// <summary>
        /// Keeps the live setup updated.
        /// </summary>
        private void UpdateSelectedChannelCamera()
        {
            // As in UpdateTileDimension, only panels marked available receive the new live imaging
            // device.
            if (IsTilesAvailable)
            {
                TilesViewModel.UpdateCurrentLiveImagingDevice();
            }

            if (IsPanoramaAvailable)
            {
                PanoramaViewModel.UpdateCurrentLiveImagingDevice();
            }
        }

        #endregion

        /// <summary>
        /// Every running hardware job is stopped before focus, ApoTome and tiling are set up again,
        /// so no job keeps using the devices during re-initialisation.
        /// </summary>
        private void InitializeHardwareAndDependencies()
        {
            IsAcquisitionSettingsAreaEnabled = true;

            // Stop existing usage of hardware
            if (IsExperimentRunning)
            {
                StopExperiment();
            }
            if (IsAutofocusRunning)
            {
                StopAutoFocus();
            }
            if (IsAutoExposureRunning)
            {
                StopAutoExposure();
            }
            if (IsLiveRunning)
            {
                StopLive();
            }
            if (IsContinuousRunning)
            {
                StopContinuous();
            }
            if (IsSnapRunning)
            {
                StopSnap();
            }

            // Focus availability is refreshed before the focus devices are initialised, and tile
            // availability before CallDependentMethods.
            UpdateFocusAvailability();
            InitializeApoTome();
            InitializeAutoFocus();
            InitializeDefiniteFocus();
            UpdateTilesAvailability();
            CallDependentMethods();

            // Set last, only after all stops and initialisations have returned.
            IsInitialized = true;
        }

        /// <summary>
        /// Listens for changes in the licensor object.
        /// </summary>
        private void Licensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Maps each licence flag to the view model properties derived from it so bindings
            // re-read them; other licensor properties are ignored.
            switch (e.PropertyName)
            {
                case "IsEnabledMultiChannel":
                    OnPropertyChanged(nameof(IsMultiTrackActivated));
                    OnPropertyChanged(nameof(IsMultiTrackLicenseAvailable));
                    break;
                case "IsEnabledAutofocus":
                    OnPropertyChanged(nameof(IsSoftwareAutofocusLicenseAvailable));
                    OnPropertyChanged(nameof(IsAnyFocusDeviceAvailable));
                    OnPropertyChanged(nameof(IsSoftwareAutofocusVisible));
                    OnPropertyChanged(nameof(IsAutofocusVisible));
                    break;
                case "IsEnabledShuttleFind":
                    OnPropertyChanged(nameof(IsShuttleAndFindVisible));
                    break;
                case "IsEnabledExperimentDesigner":
                    OnPropertyChanged(nameof(IsExperimentSegmented));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the image data for display, when the image document has been reopened.
        /// </summary>
        private void ExperimentImageDocumentReopenedHandler(Object sender, ExperimentImageDocumentReopenedEventArgs e)
        {
            // With no current image document nothing is refreshed, and the handler stays
            // subscribed because the unsubscribe at the end is never reached.
            if (currentImageDocument == null)
            {
                return;
            }
            // Standard and preview-scan runs redraw only the part being written while capture
            // runs, and the whole document with size changes once it finishes.
            if (experimentType == ExperimentType.Standard || experimentType == ExperimentType.PreviewScan)
            {
                SubsetBounds subsetBounds = null;
                if (!e.IsFinished)
                {
                    // Manager counters are treated as one-based, so each is reduced by one and
                    // clamped at zero: a scene counter of 3 gives StartS 2, and 0 gives 0. The
                    // block index is used as is but capped at the document's last block: with
                    // SizeB 2 and a counter of 5, StartB is 1.
                    subsetBounds = new SubsetBounds()
                    {
                        StartT = Math.Max(0, ExperimentManager.Instance.TimeSeriesCurrent - 1),
                        StartZ = Math.Max(0, ExperimentManager.Instance.ZStackCurrent - 1),
                        StartS = Math.Max(0, ExperimentManager.Instance.SceneCurrent - 1),
                        StartB = Math.Max(0, Math.Min(ExperimentManager.Instance.AcquisitionBlockCurrent, currentImageDocument.Bounds.SizeB - 1)),
                        StartC = Math.Max(0, ExperimentManager.Instance.ChannelCurrent - 1),
                        StartM = Math.Max(0, ExperimentManager.Instance.TilesCurrent - 1)
                    };

                    currentImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.VisualDataChanged, subsetBounds));
                }
                else
                {
                    // On finish, rendering restarts at the origin of T, Z, S and B, and the size
                    // hints make views pick up the final dimensions.
                    subsetBounds = new SubsetBounds()
                    {
                        StartT = 0,
                        StartZ = 0,
                        StartS = 0,
                        StartB = 0
                    };
                    currentImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.VisualDataChanged | DataChangeHints.Bounds, subsetBounds));
                }
            }
            else if (experimentType == ExperimentType.Movie)
            {
                // Movie runs redraw from the current overall time point only, whether or not
                // capture has finished.
                SubsetBounds subsetBounds = new SubsetBounds()
                {
                    StartT = Math.Max(0, ExperimentManager.Instance.TotalTimeSeriesCurrent - 1),
                };
                currentImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.VisualDataChanged, subsetBounds));
            }

            // Display settings are initialised when needed on every call, but the document is
            // saved, in place and metadata only, only after the final call.
            bool needsToSaveDocument = displaySettingsHelper.InitializeDisplayDisplaySettingsIfNeeded(currentImageDocument, hardwareExperiment);

            if (needsToSaveDocument && e.IsFinished)
            {
                currentImageDocument.Save(null, new ImageSavingOptions { TrySaveInplace = true, UpdateMetadataOnly = true });
            }

            if (e.IsFinished)
            {
                // The helper's cache is cleared only once the run is complete.
                displaySettingsHelper.ClearCache();
            }

            // Listeners are notified before the panels receive the image and before it may be
            // closed.
            OnExperimentImageDocumentReopened();
            if (experimentType == ExperimentType.Standard)
            {
                // In a standard run the panorama panel gets the image only while a panorama is
                // running, and the document is closed once the panel has the final image.
                if (IsPanoramaRunning)
                {
                    PanoramaViewModel.UpdateTileImage(currentImageDocument, e.IsFinished);
                    if (e.IsFinished)
                    {
                        currentImageDocument.Close();
                    }
                }
            }
            else if (experimentType == ExperimentType.PreviewScan)
            {
                // Preview scans pass the zero-based current scene; when no preview handler exists,
                // the document is left open.
                if (TilesViewModel.PreviewImagesHandler != null)
                {
                    TilesViewModel.PreviewImagesHandler.UpdatePreviewScanImages(currentImageDocument, e.IsFinished, Math.Max(0, ExperimentManager.Instance.SceneCurrent - 1));
                    if (e.IsFinished)
                    {
                        currentImageDocument.Close();
                    }
                }
            }

            if (e.IsFinished)
            {
                // Unsubscribing on finish ends updates for this run.
                imageDocumentHelper.ExperimentImageDocumentReopened -= ExperimentImageDocumentReopenedHandler;
            }
        }

        /// <summary>
        /// Closing the experiment image stops the experiment, then detaches this handler from the
        /// closed document so it is not called again.
        /// </summary>
        private void ExperimentImageDocument_Closed(Object sender, DocumentCloseEventArgs e)
        {
            StopExperiment();
            ImageDocument document = sender as ImageDocument;
            if (document != null)
            {
                document.Closed -= ExperimentImageDocument_Closed;
            }
        }

        /// <summary>
        /// Outcome reported when an experiment start is requested.
        /// </summary>
        public enum StartExperimentResult
        {
            /// <summary>
            /// Started the experiment.
            /// </summary>
            Started,
            /// <summary>
            /// Starting experiment failed.
            /// </summary>
            Failed,
            /// <summary>
            /// The experiment was already running.
            /// </summary>
            ExperimentAlreadyRunning
        }

        /// <summary>
        /// Selects how ExperimentImageDocumentReopenedHandler redraws: Standard and PreviewScan
        /// redraw the current subset, Movie redraws by time point, and the other kinds get no
        /// subset redraw.
        /// </summary>
        internal enum ExperimentType
        {
            /// <summary>
            /// Normal experiment.
            /// </summary>
            Standard,
            /// <summary>
            /// Normal experiment that will not be stopped.
            /// </summary>
            Continuous,
            /// <summary>
            /// Snap Experiment.
            /// </summary>
            Snap,
            /// <summary>
            /// Preview scan experiment.
            /// </summary>
            PreviewScan,
            /// <summary>
            /// Interval Validation experiment.
            /// </summary>
            IntervalValidation,
            /// <summary>
            /// Movie experiment.
            /// </summary>
            Movie,
            /// <summary>
            /// Live experiment.
            /// </summary>
            Live
        }

        private void OnExperimentImageDocumentReopened()
        {
            ExperimentImageDocumentReopened?.Invoke(this, new System.EventArgs());
        }

        private void OnAutofocusFinished(AutofocusFinishedEventArgs e)
        {
            AutofocusFinished?.Invoke(this, e);
        }
    }
}
