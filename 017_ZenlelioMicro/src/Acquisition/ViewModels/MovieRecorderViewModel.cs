/*
 * Records the active camera's live image as a time-series experiment run by ExperimentManager.
 * StartMovie builds a template HardwareExperiment once, refreshes its detector and channel
 * settings from the camera, starts a clone with a new indexed file name and subscribes to
 * ExperimentManager property changes. From then on ExperimentManager_PropertyChanged drives the
 * recording. It mirrors the running and paused state, opens or reuses an ImageDocument for each
 * new FullImageName and asks the helper to reopen it as the series grows. On stop it releases the
 * documents, adds them to recent files and unsubscribes. Closing a recorded document stops the
 * recording.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Media;

    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.LM;
    using RecentFile = Zenlelio.Micro.App.RecentFile;

    /// <summary>
    /// MovieRecorderViewModel.
    /// </summary>
    public class MovieRecorderViewModel : ExtendedViewModelBase
    {
        /// <summary>
        /// Fixed string for the lock provider owner id.
        /// </summary>
        private const string DocumentLockOwnerId = "MovieRecorderViewModel";

        /// <summary>
        /// ImmediateViewModel.
        /// </summary>
        private ImmediateExperimentViewModel immediateViewModel;

        /// <summary>
        /// Value whether start movie button was clicked.
        /// </summary>
        private bool isStartMovieClicked;

        /// <summary>
        /// Value whether movie is running.
        /// </summary>
        private bool isMovieRunning;

        /// <summary>
        /// Value whether movie is paused.
        /// </summary>
        private bool isMoviePaused;

        /// <summary>
        /// HarwareExperiment containing the setting of the movie recording.
        /// </summary>
        private HardwareExperiment movieExperiment;

        /// <summary>
        /// Collection of image documents opened from an experimant.
        /// </summary>
        private ObservableCollection<ImageDocument> experimentImageDocuments;

        /// <summary>
        /// Current image document for the movie recording.
        /// </summary>
        private ImageDocument currentImageDocument;

        /// <summary>
        /// Camera for immediate experiments.
        /// </summary>
        private ImagingDevice activeImmediateCamera;

        /// <summary>
        /// Helper to ensure an immediate experiment image document is reopened and locked.
        /// </summary>
        private ExperimentImageDocumentHelper imageDocumentHelper = new ExperimentImageDocumentHelper();

        /// <summary>
        /// Initializes a new instance of the <see cref="MovieRecorderViewModel" /> class.
        /// </summary>
        /// <param name="immediateViewModel">The immediate view model.</param>
        public MovieRecorderViewModel(ImmediateExperimentViewModel immediateViewModel)
        {
            // The immediate view model is used after a recording ends to check LE mode and adjust
            // each document's metadata.
            this.immediateViewModel = immediateViewModel;

            // Track the active imaging device for immediate experiments.
            if (Microscope.Instance != null && ApplicationContext.Current.IsDeviceManagerAvailable)
            {
                // The camera is tracked only when a microscope and the device manager exist.
                // Otherwise ActiveImmediateCamera stays null and StartMovie shows the camera
                // warning instead of recording. The event keeps the property in step with later
                // device switches.
                this.ActiveImmediateCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += this.Microscope_ActiveImmediateCameraChanged;
            }
        }

        /// <summary>
        /// Gets a value indicating whether start movie was clicked..
        /// </summary>
        public bool IsStartMovieClicked
        {
            get
            {
                return this.isStartMovieClicked;
            }

            private set
            {
                // Notifies only on a real change. The flag is true from a successful StartMovie
                // until ExperimentManager reports the experiment running or stopped, or until the
                // start is refused.
                if (this.isStartMovieClicked != value)
                {
                    this.isStartMovieClicked = value;
                    this.OnPropertyChanged("IsStartMovieClicked");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether movie is running.
        /// </summary>
        public bool IsMovieRunning
        {
            get
            {
                return this.isMovieRunning;
            }

            private set
            {
                this.isMovieRunning = value;
                this.OnPropertyChanged("IsMovieRunning");
            }
        }

        /// <summary>
        /// Gets a value indicating whether movie is paused.
        /// </summary>
        public bool IsMoviePaused
        {
            get
            {
                return this.isMoviePaused;
            }

            private set
            {
                // Set from ExperimentManager's IsExperimentPaused and reset to false when the
                // recording ends. PauseMovie and ContinueMovie only ask the manager and wait for
                // this mirror to change.
                this.isMoviePaused = value;
                this.OnPropertyChanged("IsMoviePaused");
            }
        }

        /// <summary>
        /// Gets the Experiment image document that will be reopend durung the movie recording.
        /// </summary>
        internal ObservableCollection<ImageDocument> ExperimentImageDocuments
        {
            get
            {
                // Created on first access and cleared at each start and stop, so it holds only the
                // documents of the current recording.
                if (this.experimentImageDocuments == null)
                {
                    this.experimentImageDocuments = new ObservableCollection<ImageDocument>();
                }

                return this.experimentImageDocuments;
            }
        }

        /// <summary>
        /// Gets or sets the active camera for immediate mode.
        /// </summary>
        private ImagingDevice ActiveImmediateCamera
        {
            get
            {
                return this.activeImmediateCamera;
            }

            set
            {
                // Listening is stopped on the previous device before it starts on the new one; a
                // null value only stops it.
                if (this.activeImmediateCamera != null)
                {
                    this.StopListening(this.activeImmediateCamera);
                }

                this.activeImmediateCamera = value;
                if (this.activeImmediateCamera != null)
                {
                    this.StartListening(this.activeImmediateCamera);
                }
            }
        }

        /// <summary>
        /// Starts movie.
        /// </summary>
        public void StartMovie()
        {
            // Update camera settings in experiment
            if (!this.UpdateMovieExperimentCamera())
            {
                // If the camera is missing or not alive, a warning goes to the event log and
                // nothing else changes: no subscription, no flag and no experiment.
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableTitle", "Camera not Available"), Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableMessage", "The selected camera is not available or not alive. Please choose a valid camera.")));
                return;
            }

            // The manager handler is removed before it is added, so repeated starts never
            // subscribe it twice.
            this.IsStartMovieClicked = true;

            // Unregister for experimentManager changes
            ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;

            // register for experimentManager changes
            ExperimentManager.Instance.PropertyChanged += this.ExperimentManager_PropertyChanged;

            // Create a experiment copy because the FullImageName is altered several times during a movie recording
            HardwareExperiment experiment = this.movieExperiment.Clone() as HardwareExperiment;
            // The clone keeps the template unchanged while the running copy's image name is
            // altered during recording. Each run gets the next indexed file name from
            // GetImageName.
            experiment.ImageName = GetImageName();

            // Clear experiment image document list from previos movie recording run
            this.ExperimentImageDocuments.Clear();

            // Start the movie
            if (!ExperimentManager.Instance.StartExperiment(experiment))
            {
                // A refused start calls StopMovie, which stops only a running experiment, and
                // clears the clicked flag.
                this.StopMovie();
                this.IsStartMovieClicked = false;
            }
        }

        /// <summary>
        /// Stops movie.
        /// </summary>
        public void StopMovie()
        {
            // Only requests the stop. Document clean-up happens in the handler when the manager
            // reports IsExperimentRunning as false, and the call does nothing when no experiment
            // runs.
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                ExperimentManager.Instance.StopExperiment();
            }
        }

        /// <summary>
        /// Pause movie recording.
        /// </summary>
        public void PauseMovie()
        {
            // The guards use the mirrored flags, so a pause is requested only while running and
            // not paused. The flags themselves change only when the manager reports back.
            if (!this.isMoviePaused && this.isMovieRunning)
            {
                ExperimentManager.Instance.PauseExperiment();
            }
        }

        /// <summary>
        /// Continue movie recording.
        /// </summary>
        public void ContinueMovie()
        {
            if (this.isMoviePaused && this.isMovieRunning)
            {
                ExperimentManager.Instance.ContinueExperiment();
            }
        }

        /// <summary>
        /// See <see cref="ExtendedViewModelBase.OnObservedObjectPropertyChanged"/>.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Generates a new movie name.
        /// </summary>
        /// <returns>Full path of new name.</returns>
        private static string GetImageName()
        {
            // Get image data path : global or lm related
            string imageDataPath = null;
            // The option chooses which stored folder is used.
            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", true))
            {
                imageDataPath = Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                imageDataPath = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            // An empty folder option, or one naming a folder that no longer exists, falls back to
            // the user's Documents folder.
            if (string.IsNullOrEmpty(imageDataPath) || !Directory.Exists(imageDataPath))
            {
                // Fallback to user documents
                imageDataPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.MyDocuments);
            }

            // Get the next name. Create it if neccessary in the image data path    
            string imageName = ApplicationInfo.Instance.IndexedNames["Movie"].CreateNewFileName(null, null, imageDataPath, "czi", true);
            // Returns the next name from the Movie indexed-name series, with the czi extension,
            // inside the chosen folder.
            return imageName;
        }

        /// <summary>
        /// Create the MovieExperiment if not existing.
        /// </summary>
        /// <returns>True  when the movie expriment was created.</returns>
        private bool CreateMovieExperiment()
        {
            // Builds the template used by every recording. It always returns true, so the lazy
            // creation in UpdateMovieExperimentCamera never fails here.
            this.movieExperiment = new HardwareExperiment();

            // Create daq setup acquisition mode
            this.movieExperiment.RunMode |= ExperimentRunMode.Acquisition;

            // Create acquisition block
            var acquisitionBlock = new AcquisitionBlock();
            // The default C dimension tree and processing graph are set up first. The casts
            // below expect the block to contain time-series and multi-track setups.
            AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(acquisitionBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);
            HardwareExperimentFactory.EnsureDefaultProcessingGraph(acquisitionBlock, null, false, null, true);

            this.movieExperiment.CurrentExperimentBlock = acquisitionBlock;

            // Setup the DimensionSetups
            // Setup TimeSeries setup with some default values
            TimeSeriesSetup timeSeriesSetup = (TimeSeriesSetup)acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
            // These settings make a continuous recording: no interval, as fast and as long as
            // possible and no burst, so it runs until stopped.
            timeSeriesSetup.IsActivated = true;
            timeSeriesSetup.IsLongAsPossible = true;
            timeSeriesSetup.Interval = 0.0;
            timeSeriesSetup.IsFastAsPossible = true;
            timeSeriesSetup.IsBurstMode = false;

            // Get the MultiTrackSetup and adapt the channel settings
            MultiTrackSetup multiTrackSetup = (MultiTrackSetup)acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));

            // Remove all existing tracks
            multiTrackSetup.Tracks.Clear();

            // Create track
            TrackSetup track = new TrackSetup();
            // Any existing tracks were cleared, so the block records exactly one active, selected
            // track with one channel. Its camera settings are filled in later by
            // SetChannelFromActiveCamera.
            track.IsActivated = true;
            track.IsSelected = true;
            track.SelectedZStackMode = ZStackMode.Wide;

            // Create channel and add it to track
            ChannelSetup channel = new ChannelSetup();
            channel.IsActivated = true;
            channel.IsSelected = true;
            // The channel uses the localized default channel name for both name arguments, with a
            // fluorescence contrast method and a transparent pseudo-color.
            channel.SelectedChannelContrastObject = new ChannelContrastObject(Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"), Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"), IlluminationType.None, ContrastManagerContrastMethods.ReflectedLightFluorescence, ContrastTypes.Unknown);
            channel.Name = channel.SelectedChannelContrastObject.Name;
            channel.PseudoColor = Colors.Transparent;
            track.Channels.Add(channel);

            multiTrackSetup.Tracks.Add(track);

            return true;
        }

        /// <summary>
        /// Updates the current exeriment with camera settings from the camera intance.
        /// </summary>
        /// <returns>True, when the experiment was updated.</returns>
        private bool UpdateMovieExperimentCamera()
        {
            // The template is created on first use and then reused, so each start only replaces
            // its camera-dependent settings.
            if (this.movieExperiment == null && !this.CreateMovieExperiment())
            {
                return false;
            }

            AcquisitionBlock acquisitionBlock = this.movieExperiment.CurrentExperimentBlock as AcquisitionBlock;
            // Returns false, and StartMovie shows the camera warning, when there is no acquisition
            // block or the camera is null or not alive.
            if (acquisitionBlock != null && this.ActiveImmediateCamera != null && this.ActiveImmediateCamera.IsAlive)
            {
                AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (modeSetup != null)
                {
                    // The detector group is replaced, not merged, with a copy of the camera's
                    // first actual parameter collection. Event routing is enabled on the copy and
                    // its meta parameters are removed.
                    modeSetup.DetectorsParameterGroup.Clear();
                    ParameterCollection detectorParameters = this.ActiveImmediateCamera.ActualParameterGroup[0].Clone();
                    detectorParameters.IsEventRoutingEnabled = true;
                    AcquisitionModeSetup.RemoveAllMetaParameter(detectorParameters, true);
                    modeSetup.DetectorsParameterGroup.Add(detectorParameters);
                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null)
                {
                    foreach (TrackSetup track in multiTrackSetup.Tracks)
                    {
                        foreach (ChannelSetup channel in track.Channels)
                        {
                            // Every channel of every track gets the current camera settings; with
                            // the template this is the single channel created in
                            // CreateMovieExperiment.
                            this.SetChannelFromActiveCamera(channel);
                        }
                    }
                }
                else
                {
                    // A missing multi-track setup fails the update, even though the detector
                    // parameters were already replaced.
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Configures the given channel with the actual camera settings.
        /// </summary>
        /// <param name="channel">Channel to configurate.</param>
        private void SetChannelFromActiveCamera(ChannelSetup channel)
        {
            // An alive imaging device that is not a Camera throws here, and the exception
            // propagates out of StartMovie rather than taking the warning path.
            if (!(this.ActiveImmediateCamera is Camera))
            {
                throw new InvalidOperationException("Device must be a Camera");
            }

            Camera device = this.ActiveImmediateCamera as Camera;
            if (this.ActiveImmediateCamera != null)
            {
                CameraFrameSetup cameraSettings = channel.DataGrabberSetup as CameraFrameSetup;
                if (cameraSettings == null)
                {
                    // A channel without a camera frame setup gets a new one, so the values below
                    // always have a target.
                    cameraSettings = new CameraFrameSetup();
                    channel.DataGrabberSetup = cameraSettings;
                }

                // Exposure, adjust, auto exposure, EM gain and shading reference are copied from
                // the device's current state. The EMGain parameter is switched on only when the
                // device has EM gain enabled.
                cameraSettings.SelectedImagingDevice = device.ComponentId;
                cameraSettings.ExposureTime = device.ExposureTime;
                cameraSettings.ExposureAdjust = device.Adjust;
                cameraSettings.IsAutoExposureChecked = device.IsAutoExposure;
                cameraSettings.EMGain = device.EMGain;
                cameraSettings.IsShadingReferenceUsed = device.IsShadingReference;

                Parameter emGain = cameraSettings.DeviceParameters.Find("EMGain");
                if (emGain != null)
                {
                    emGain.IsActivated = device.IsEMGainEnabled;
                }

                // Display settings come from the first display channel of the camera's live image.
                // They are skipped when there is no live image, no display setting or no display
                // channel.
                ImageDocument image = CameraInstance.GetCameraInstance(this.ActiveImmediateCamera.ComponentId).LiveImageDocument;
                if (image != null && image.Metadata.DisplaySetting != null && image.Metadata.DisplaySetting.Channels.Count > 0)
                {
                    channel.DisplayComponentBitCount = image.Metadata.DisplaySetting.Channels[0].AcquisitionBitDepth;
                    channel.DisplayGamma = image.Metadata.DisplaySetting.Channels[0].Gamma;
                    channel.DisplayHigh = image.Metadata.DisplaySetting.Channels[0].High;
                    channel.DisplayLow = image.Metadata.DisplaySetting.Channels[0].Low;
                    channel.DisplayLowerBestFit = image.Metadata.DisplaySetting.Channels[0].LowerBestFitThreshold;
                    channel.DisplayUpperBestFit = image.Metadata.DisplaySetting.Channels[0].UpperBestFitThreshold;
                    channel.DisplayIsAutoApplyEnabled = image.Metadata.DisplaySetting.Channels[0].IsAutoApplyEnabled;
                    channel.DisplayAutoApplyMode = image.Metadata.DisplaySetting.Channels[0].AutoApplyMode;
                }
            }
        }

        /// <summary>
        /// Called when current imaging device active is changed.
        /// </summary>
        /// <param name="sender">Sender of the active changed event.</param>
        /// <param name="e">Event arguments.</param>
        private void Microscope_ActiveImmediateCameraChanged(object sender, EventArgs e)
        {
            // Reassigning through the property moves listening to the newly active device.
            this.ActiveImmediateCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice;
        }

        /// <summary>
        /// Called when an experiment manager property has changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">PropertyChangedEventArgs.</param>
        private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The pause state is mirrored only when it differs from the manager's value, so
            // repeated notifications raise nothing.
            if (e.PropertyName.Equals("IsExperimentPaused", StringComparison.Ordinal) && this.isMoviePaused != ExperimentManager.Instance.IsExperimentPaused)
            {
                this.IsMoviePaused = ExperimentManager.Instance.IsExperimentPaused;
            }
            else if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal) && this.isMovieRunning != ExperimentManager.Instance.IsExperimentRunning)
            {
                // The field is written directly, and IsMovieRunning is raised once after the
                // branch below has run, so listeners are notified only after the documents are
                // handled.
                this.isMovieRunning = ExperimentManager.Instance.IsExperimentRunning;
                if (this.isMovieRunning)
                {
                    this.IsStartMovieClicked = false;
                }
                else
                {
                    // Both outcomes clear IsStartMovieClicked, since the pending start is resolved
                    // either way. On stop, each Closed handler is removed next, so closing a
                    // finished movie no longer calls StopMovie.
                    this.IsStartMovieClicked = false;

                    // The movie recording has stopped
                    // Migrate all movies to recent files
                    foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
                    {
                        // Unregister for document Closed
                        imageDocument.Closed -= this.ExperimentImageDocument_Closed;
                    }

                    // The reopen handler is detached before currentImageDocument is cleared,
                    // because that handler raises data changes on that field. The helper finalizes
                    // the document first.
                    this.imageDocumentHelper.ExperimentImageDocumentReopened -= this.ExperimentImageDocumentReopenedHandler;
                    this.imageDocumentHelper.OpenFinally();
                    this.currentImageDocument = null;

                    foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
                    {
                        // Add to recent files
                        ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(imageDocument.FileInfo));

                        // Each document is added to recent files. In LE mode its metadata is then
                        // adjusted by the immediate view model, and it gets a copy of the active
                        // scaling.
                        if (this.immediateViewModel.IsLEMode)
                        {
                            this.immediateViewModel.ModifyMetadataForLE(imageDocument);

                            imageDocument.Metadata.Scaling = LiMiScalingManager.Instance.ActiveScaling.Clone();
                        }
                    }

                    // Clearing the list and the pause flag and unsubscribing leave the model ready
                    // for the next StartMovie, which subscribes again.
                    this.ExperimentImageDocuments.Clear();
                    this.IsMoviePaused = false;
                    ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
                }

                this.OnPropertyChanged("IsMovieRunning");
            }
            else if (e.PropertyName.Equals("TimeSeriesCurrent"))
            {
                // Each new time point asks the helper to reopen the current document.
                this.imageDocumentHelper.TriggerReOpen();
            }

            // This check sits outside the else-if chain above. Nothing happens for an empty name
            // or one equal to the current document's file name.
            if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal) && !string.IsNullOrEmpty(ExperimentManager.Instance.FullImageName))
            {
                if (this.currentImageDocument == null || this.currentImageDocument.FileName != ExperimentManager.Instance.FullImageName)
                {
                    ImageDocument imageDocument = null;
                    // A name seen before in this recording reuses its document. Otherwise a new
                    // document named after the file is added, so names A, B, A give two documents
                    // and the second A reuses the first.
                    foreach (ImageDocument tempImageDocument in this.ExperimentImageDocuments)
                    {
                        if (tempImageDocument.FileName == ExperimentManager.Instance.FullImageName)
                        {
                            imageDocument = tempImageDocument;
                            break;
                        }
                    }

                    // Just open a new document if none is found
                    if (imageDocument == null)
                    {
                        // Must open a ImageDocument. (Ohterwise the viewer wall crash assuming a image document)
                        imageDocument = new ImageDocument();
                        imageDocument.Name = ExperimentManager.Instance.FullImageName;
                        this.ExperimentImageDocuments.Add(imageDocument);
                    }

                    // Removing the handler before adding it keeps one Closed handler per document,
                    // however often the document becomes current.
                    imageDocument.Closed -= this.ExperimentImageDocument_Closed;
                    imageDocument.Closed += this.ExperimentImageDocument_Closed;

                    // The helper first finalizes the previous document. The new one then becomes
                    // current, is marked modified and is shown in the document area before the
                    // helper opens it under DocumentLockOwnerId.
                    this.imageDocumentHelper.OpenFinally();
                    this.currentImageDocument = imageDocument;
                    imageDocument.SetModified();
                    DocumentContainerArea.Instance.Add(imageDocument);
                    // The reopen handler is removed and added again, so it stays attached once and
                    // fires a single time per reopen.
                    this.imageDocumentHelper.ExperimentImageDocumentReopened -= this.ExperimentImageDocumentReopenedHandler;
                    this.imageDocumentHelper.ExperimentImageDocumentReopened += this.ExperimentImageDocumentReopenedHandler;
                    this.imageDocumentHelper.OpenExperimentImageDocumentInitially(imageDocument, this, DocumentLockOwnerId, false, true, true);
                }
            }
        }

        /// <summary>
        /// Called when the imagedocument is reopened and a new channel is found.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">ExperimentImageDocumentReopenedEventArgs.</param>
        private void ExperimentImageDocumentReopenedHandler(object sender, ExperimentImageDocumentReopenedEventArgs e)
        {
            // Trigger a viewer data changed
            SubsetBounds subsetBounds = new SubsetBounds()
            {
                StartT = Math.Max(0, ExperimentManager.Instance.TotalTimeSeriesCurrent - 1)
            };
            // StartT marks the newest time point as changed. TotalTimeSeriesCurrent 5 gives StartT
            // 4, and 0 is clamped to 0 so the index never goes negative.
            this.currentImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.NewData, subsetBounds));
        }

        /// <summary>
        /// Called when an imagedocument has been closed.
        /// </summary>
        /// <param name="sender">Sender of the closed event.</param>
        /// <param name="e">Event arguments.</param>
        private void ExperimentImageDocument_Closed(object sender, DocumentCloseEventArgs e)
        {
            // A movie is no longer available
            this.StopMovie();
            // Closing any recorded document stops the whole recording if it runs. The document
            // stays in ExperimentImageDocuments and is still added to recent files when the stop
            // is reported.
            ImageDocument imageDocument = sender as ImageDocument;
            if (imageDocument != null)
            {
                imageDocument.Closed -= this.ExperimentImageDocument_Closed;
            }
        }
    }
}
