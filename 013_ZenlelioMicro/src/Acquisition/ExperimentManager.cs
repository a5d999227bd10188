/*
 * Sends experiment commands to the acquisition service through the device manager and mirrors its
 * answers as bindable state and progress counters on one shared instance. StartExperiment
 * validates an experiment, records it under a new sender id and subscribes to responses. A Started
 * state then makes that experiment active, Progression states feed the counters, and a finalized
 * state unsubscribes, resets the counters and drops the record. Pause, continue, stop and update
 * address the active experiment by that sender id, so they act only between Started and
 * finalization. Confirmed updates swap in the pending copy, and TriggerProgressCalculation
 * notifications ask listeners to recompute progress.
 */
namespace Zenlelio.Micro.Acquisition
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// This class represents the experiment manager (client).
    /// </summary>
    public sealed class ExperimentManager : BindableObject
    {
        /// <summary>
        /// A concrete logger implementation based on log4net with an internal global context.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExperimentManager));

        /// <summary>
        /// Backing field holding the singleton lazily.
        /// </summary>
        private static readonly Lazy<ExperimentManager> LazyInstance =
            new Lazy<ExperimentManager>(() => new ExperimentManager());

        /// <summary>
        /// The identifier prefix to map a specific experiment to a sent service request.
        /// </summary>
        private const string SenderIdPrefix = "Experiment_#";

        /// <summary>
        /// Holds the name delivered by the last Information state. Finalization clears it to an
        /// empty string, so it stays empty until the next run reports a name.
        /// </summary>
        private string fullImageName;
        /// <summary>
        /// Assigned only from service responses (a Started state or a confirmed update) and cleared
        /// when its own run is finalized. Every assignment recomputes TotalAcquisitionBlockCount
        /// from this experiment's blocks.
        /// </summary>
        private HardwareExperiment activeExperiment;
        private bool isExperimentRunning;
        /// <summary>
        /// Both the Started and the Preparing states set this flag to true. The first Progression
        /// state or a finalization clears it.
        /// </summary>
        private bool isExperimentPreparing;
        private bool isExperimentPaused;
        /// <summary>
        /// This value is not copied from the service. The Progression handler counts how often the
        /// service's acquisition block index changes, and the reset sets it back to 0.
        /// </summary>
        private int acquisitionBlockCurrent;
        private int totalAcquisitionBlockCurrent;
        private int blockIndexCurrent;
        private int channelCurrent;
        private int totalTimeSeriesCurrent;
        private int timeSeriesCurrent;
        private int zstackCurrent;
        private int tilesCurrent;
        private int phaseCurrent;
        private int sceneCurrent;
        /// <summary>
        /// Elapsed and remaining times are copied from the response payloads without conversion.
        /// ResetExperimentCountValues clears only the remaining time, so both elapsed values
        /// survive a reset.
        /// </summary>
        private long totalElapsedTime;
        private long elapsedTime;
        private long remainingTime;
        /// <summary>
        /// Written from two sources. Image acquisition responses store a rounded share of
        /// ImagesCount, and Progression states store the service's raw count, so the latest
        /// response of either kind decides the value.
        /// </summary>
        private int imagesAcquired;
        private int imagesCount;
        private int totalImagesAcquired;
        private int totalImagesCount;
        /// <summary>
        /// Filled only from positioned-region responses whose update hint is AutoFocusProgress.
        /// </summary>
        private int updatedPositionedRegionCurrent;
        private string lastErrorMessage;

        /// <summary>
        /// Maps the sender id of each start request to the experiment sent with it. An entry is
        /// added on start, replaced when an update is confirmed and removed on finalization. The
        /// state and update handlers ignore responses whose sender id is not a key here.
        /// </summary>
        private Dictionary<string, HardwareExperiment> senderIdExperimentMap = new Dictionary<string, HardwareExperiment>();
        /// <summary>
        /// Holds at most one pending update per sender id until the service answers with
        /// ExperimentUpdated. A second update sent before that answer overwrites the first one
        /// here.
        /// </summary>
        private Dictionary<string, HardwareExperiment> senderIdUpdatedExperimentMap = new Dictionary<string, HardwareExperiment>();
        /// <summary>
        /// Counts start at -1 and current indices start at 0. ResetExperimentCountValues restores
        /// these values except CumulatedTilesCount, and SetImagesCount treats any count below 1
        /// as a factor of 1.
        /// </summary>
        private int totalAcquisitionBlockCount = -1;
        private int channelCount = -1;
        private int totalTimeSeriesCount = -1;
        private int timeSeriesCount = -1;
        private int zstackCount = -1;
        private int tilesCount = -1;
        private int cumulatedTilesCount = -1;
        private int phaseCount = -1;
        private int sceneCount = -1;
        private int updatedPositionedRegionCount = -1;

        /// <summary>
        /// Prevents a default instance of the <see cref="ExperimentManager"/> class from being created.
        /// </summary>
        private ExperimentManager()
        {
            // The field initialisers already hold the reset values, so no setter sees a change
            // here and no notification is raised. Construction and finalization therefore share
            // one reset path.
            this.ResetExperimentCountValues();
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ExperimentManager Instance
        {
            get
            {
                // Lazy<T> built with only a factory uses thread-safe execution-and-publication
                // mode, so concurrent first reads still create exactly one instance.
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// Gets the controller id for ILiMiExperimentController, currently hard coded here to support old UI, will be removed as soon as new experiment UI is fully implemented
        /// </summary>
        public static string ControllerId
        {
            get
            {
                // This value is passed as the controller id to every ExperimentCommand built in
                // this class, whether it starts, updates, pauses, resumes or aborts a run.
                return "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController";
            }
        }

        /// <summary>
        /// Gets the active experiment.
        /// </summary>
        public HardwareExperiment ActiveExperiment
        {
            get
            {
                return this.activeExperiment;
            }

            private set
            {
                // The notification fires only for a different reference, but the block count below
                // is recomputed on every assignment. Assigning null therefore yields a block count
                // of 0 rather than the -1 reset value.
                if (this.activeExperiment != value)
                {
                    this.activeExperiment = value;
                    this.OnPropertyChanged("ActiveExperiment");
                }

                //if the actually active experiment is changed, we need to recalculate the TotalAcquisitionBlockCount first
                this.SetTotalAcquisitionBlockCount();
            }
        }

        /// <summary>
        /// Gets the full image name.
        /// </summary>
        public string FullImageName
        {
            get
            {
                return this.fullImageName;
            }

            private set
            {
                // Like every setter in this class, this one raises PropertyChanged only when the
                // value really changes, so repeated identical responses cause no further
                // notifications.
                if (this.fullImageName != value)
                {
                    this.fullImageName = value;
                    this.OnPropertyChanged("FullImageName");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an experiment is currently running or not.
        /// </summary>
        public bool IsExperimentRunning
        {
            get
            {
                return this.isExperimentRunning;
            }

            private set
            {
                // Only the Started state sets this flag to true, and only finalization sets it to
                // false. Pausing and preparing are tracked in their own flags.
                if (this.isExperimentRunning != value)
                {
                    this.isExperimentRunning = value;
                    this.OnPropertyChanged("IsExperimentRunning");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an experiment is currently preparing or not.
        /// </summary>
        public bool IsExperimentPreparing
        {
            get
            {
                return this.isExperimentPreparing;
            }

            private set
            {
                if (this.isExperimentPreparing != value)
                {
                    this.isExperimentPreparing = value;
                    this.OnPropertyChanged("IsExperimentPreparing");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an experiment is currently paused or not.
        /// </summary>
        public bool IsExperimentPaused
        {
            get
            {
                return this.isExperimentPaused;
            }

            private set
            {
                // Only the Paused, Resumed, Started and finalized states change this flag.
                // PauseExperiment and ContinueExperiment never set it themselves.
                if (this.isExperimentPaused != value)
                {
                    this.isExperimentPaused = value;
                    this.OnPropertyChanged("IsExperimentPaused");
                }
            }
        }

        /// <summary>
        /// Gets the current index of executed experiment block.
        /// </summary>        
        public int BlockIndexCurrent
        {
            get
            {
                return this.blockIndexCurrent;
            }

            private set
            {
                if (this.blockIndexCurrent != value)
                {
                    this.blockIndexCurrent = value;
                    this.OnPropertyChanged("BlockIndexCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the current position of total acquisition blocks.
        /// </summary>        
        public int AcquisitionBlockCurrent
        {
            get
            {
                return this.acquisitionBlockCurrent;
            }

            private set
            {
                // The Progression handler increments this value rather than assigning it from the
                // payload. See the worked example there.
                if (this.acquisitionBlockCurrent != value)
                {
                    this.acquisitionBlockCurrent = value;
                    this.OnPropertyChanged("AcquisitionBlockCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the currently count of total acquisition blocks.
        /// </summary>        
        public int TotalAcquisitionBlockCount
        {
            get
            {
                return this.totalAcquisitionBlockCount;
            }

            private set
            {
                if (this.totalAcquisitionBlockCount != value)
                {
                    this.totalAcquisitionBlockCount = value;
                    this.OnPropertyChanged("TotalAcquisitionBlockCount");
                }
            }
        }

        /// <summary>
        /// Gets the current index of total acquisition blocks.
        /// </summary>        
        public int TotalAcquisitionBlockCurrent
        {
            get
            {
                return this.totalAcquisitionBlockCurrent;
            }

            private set
            {
                if (this.totalAcquisitionBlockCurrent != value)
                {
                    this.totalAcquisitionBlockCurrent = value;
                    this.OnPropertyChanged("TotalAcquisitionBlockCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired channels.
        /// </summary>
        public int ChannelCurrent
        {
            get
            {
                return this.channelCurrent;
            }

            private set
            {
                if (this.channelCurrent != value)
                {
                    this.channelCurrent = value;
                    this.OnPropertyChanged("ChannelCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired channels.
        /// </summary>  
        public int ChannelCount
        {
            get
            {
                return this.channelCount;
            }

            private set
            {
                if (this.channelCount != value)
                {
                    this.channelCount = value;
                    this.OnPropertyChanged("ChannelCount");

                    // Each count is one factor of ImagesCount, so a change recomputes it at once.
                    // One Progression payload can therefore recompute ImagesCount once for each
                    // count that differs.
                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the current index of total time series (inclusive nested in blocks).
        /// </summary>
        public int TotalTimeSeriesCurrent
        {
            get
            {
                return this.totalTimeSeriesCurrent;
            }

            private set
            {
                if (this.totalTimeSeriesCurrent != value)
                {
                    this.totalTimeSeriesCurrent = value;
                    this.OnPropertyChanged("TotalTimeSeriesCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the total count of time series (inclusive nested in blocks).
        /// </summary>
        public int TotalTimeSeriesCount
        {
            get
            {
                return this.totalTimeSeriesCount;
            }

            private set
            {
                if (this.totalTimeSeriesCount != value)
                {
                    this.totalTimeSeriesCount = value;
                    this.OnPropertyChanged("TotalTimeSeriesCount");
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired time series.
        /// </summary>
        public int TimeSeriesCurrent
        {
            get
            {
                return this.timeSeriesCurrent;
            }

            private set
            {
                if (this.timeSeriesCurrent != value)
                {
                    this.timeSeriesCurrent = value;
                    this.OnPropertyChanged("TimeSeriesCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired time series.
        /// </summary>
        public int TimeSeriesCount
        {
            get
            {
                return this.timeSeriesCount;
            }

            private set
            {
                if (this.timeSeriesCount != value)
                {
                    this.timeSeriesCount = value;
                    this.OnPropertyChanged("TimeSeriesCount");

                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired zstacks.
        /// </summary>
        public int ZStackCurrent
        {
            get
            {
                return this.zstackCurrent;
            }

            private set
            {
                if (this.zstackCurrent != value)
                {
                    this.zstackCurrent = value;
                    this.OnPropertyChanged("ZStackCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired zstacks.
        /// </summary>
        public int ZStackCount
        {
            get
            {
                return this.zstackCount;
            }

            private set
            {
                if (this.zstackCount != value)
                {
                    this.zstackCount = value;
                    this.OnPropertyChanged("ZStackCount");

                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired tiles.
        /// </summary>
        public int TilesCurrent
        {
            get
            {
                return this.tilesCurrent;
            }

            private set
            {
                if (this.tilesCurrent != value)
                {
                    this.tilesCurrent = value;
                    this.OnPropertyChanged("TilesCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired tiles (of a single tiled region).
        /// </summary>
        public int TilesCount
        {
            get
            {
                return this.tilesCount;
            }

            private set
            {
                if (this.tilesCount != value)
                {
                    this.tilesCount = value;
                    this.OnPropertyChanged("TilesCount");

                    // SetImagesCount multiplies by CumulatedTilesCount, not by this per-region
                    // count. A change here leaves ImagesCount as it was, but it still raises
                    // TriggerProgressCalculation.
                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the cumulated count of acquired tiles (of all tiled regions).
        /// </summary>
        public int CumulatedTilesCount
        {
            get
            {
                return this.cumulatedTilesCount;
            }

            private set
            {
                if (this.cumulatedTilesCount != value)
                {
                    this.cumulatedTilesCount = value;
                    this.OnPropertyChanged("CumulatedTilesCount");

                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired phases.
        /// </summary>
        public int PhaseCurrent
        {
            get
            {
                return this.phaseCurrent;
            }

            private set
            {
                if (this.phaseCurrent != value)
                {
                    this.phaseCurrent = value;
                    this.OnPropertyChanged("PhaseCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired phases.
        /// </summary>
        public int PhaseCount
        {
            get
            {
                return this.phaseCount;
            }

            private set
            {
                if (this.phaseCount != value)
                {
                    this.phaseCount = value;
                    this.OnPropertyChanged("PhaseCount");

                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the current index of acquired scenes.
        /// </summary>
        public int SceneCurrent
        {
            get
            {
                return this.sceneCurrent;
            }

            private set
            {
                if (this.sceneCurrent != value)
                {
                    this.sceneCurrent = value;
                    this.OnPropertyChanged("SceneCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the count of acquired scenes.
        /// </summary>
        public int SceneCount
        {
            get
            {
                return this.sceneCount;
            }

            private set
            {
                if (this.sceneCount != value)
                {
                    this.sceneCount = value;
                    this.OnPropertyChanged("SceneCount");

                    // SceneCount is not a factor in SetImagesCount either. The call here computes
                    // the same product again and re-raises TriggerProgressCalculation.
                    this.SetImagesCount();
                }
            }
        }

        /// <summary>
        /// Gets the passed time of the experiment.
        /// </summary>
        public long TotalElapsedTime
        {
            get
            {
                return this.totalElapsedTime;
            }

            private set
            {
                if (this.totalElapsedTime != value)
                {
                    this.totalElapsedTime = value;
                    // Finalization also writes this from the final payload's ElapsedTime.
                    // ResetExperimentCountValues does not clear it, so it keeps the last run's
                    // value afterwards.
                    this.OnPropertyChanged("TotalElapsedTime");
                }
            }
        }

        /// <summary>
        /// Gets the passed time of the experiment.
        /// </summary>
        public long ElapsedTime
        {
            get
            {
                return this.elapsedTime;
            }

            private set
            {
                if (this.elapsedTime != value)
                {
                    this.elapsedTime = value;
                    this.OnPropertyChanged("ElapsedTime");
                }
            }
        }

        /// <summary>
        /// Gets the remaining time of the current experiment.
        /// </summary>
        public long RemainingTime
        {
            get
            {
                return this.remainingTime;
            }

            private set
            {
                if (this.remainingTime != value)
                {
                    this.remainingTime = value;
                    this.OnPropertyChanged("RemainingTime");
                }
            }
        }

        /// <summary>
        /// Gets the count of already acquired images.
        /// </summary>
        public int ImagesAcquired
        {
            get
            {
                return this.imagesAcquired;
            }

            private set
            {
                if (this.imagesAcquired != value)
                {
                    this.imagesAcquired = value;
                    this.OnPropertyChanged("ImagesAcquired");
                }
            }
        }

        /// <summary>
        /// Gets the count of images to be acquired.
        /// </summary>
        public int ImagesCount
        {
            get
            {
                return this.imagesCount;
            }

            private set
            {
                if (this.imagesCount != value)
                {
                    this.imagesCount = value;
                    this.OnPropertyChanged("ImagesCount");
                }
            }
        }

        /// <summary>
        /// Gets the count of already acquired images.
        /// </summary>
        public int TotalImagesAcquired
        {
            get
            {
                return this.totalImagesAcquired;
            }

            private set
            {
                if (this.totalImagesAcquired != value)
                {
                    this.totalImagesAcquired = value;
                    this.OnPropertyChanged("TotalImagesAcquired");
                }
            }
        }

        /// <summary>
        /// Gets the total count of images to be acquired.
        /// </summary>
        public int TotalImagesCount
        {
            get
            {
                return this.totalImagesCount;
            }

            private set
            {
                if (this.totalImagesCount != value)
                {
                    this.totalImagesCount = value;
                    this.OnPropertyChanged("TotalImagesCount");
                }
            }
        }

        /// <summary>
        /// Gets the count of positions to be updated.
        /// </summary>  
        public int UpdatedPositionedRegionCount
        {
            get
            {
                return this.updatedPositionedRegionCount;
            }

            private set
            {
                if (this.updatedPositionedRegionCount != value)
                {
                    this.updatedPositionedRegionCount = value;
                    this.OnPropertyChanged("UpdatedPositionedRegionCount");
                }
            }
        }

        /// <summary>
        /// Gets the current index of position which were updated.
        /// </summary>
        public int UpdatedPositionedRegionCurrent
        {
            get
            {
                return this.updatedPositionedRegionCurrent;
            }

            private set
            {
                if (this.updatedPositionedRegionCurrent != value)
                {
                    this.updatedPositionedRegionCurrent = value;
                    this.OnPropertyChanged("UpdatedPositionedRegionCurrent");
                }
            }
        }

        /// <summary>
        /// Gets the last occured error message.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                return this.lastErrorMessage;
            }

            private set
            {
                if (this.lastErrorMessage != value)
                {
                    this.lastErrorMessage = value;
                    // Set from the error text of a FinalizedWithError state. The next Started
                    // state clears it to an empty string, so it outlives the run that produced it.
                    this.OnPropertyChanged("LastErrorMessage");
                }
            }
        }

        /// <summary>
        /// Gets or sets a user defined callback that should be called before experiment is starting.
        /// </summary>
        public Action<HardwareExperiment> StartExperimentDelegate { get; set; }

        /// <summary>
        /// Starts the given hardware experiment.
        /// This method does no global pre-checks (i.e. no user dialog).
        /// </summary>
        /// <param name="experiment">
        /// Is the experiment to be started.
        /// </param>
        /// <returns>
        /// Returns whether the experiment could be started or not.
        /// </returns>
        public bool StartExperiment(HardwareExperiment experiment)
        {
            Log.Debug("StartExperiment()");

            // A null experiment is rejected before the callback runs, so the callback never
            // receives null and nothing is sent.
            if (experiment == null)
            {
                Log.Debug("StartExperiment(): No experiment available");
                return false;
            }

            // The callback runs before license adaptation and validation. It therefore sees the
            // experiment as it was passed in, and it has already run when validation later blocks
            // the start.
            if (this.StartExperimentDelegate != null)
            {
                this.StartExperimentDelegate(experiment);
            }

            // Check for license issues and adapt experiment if needed
            string violationDescription = HardwareExperimentFactory.AdaptExperimentToMatchLicense(experiment);
            // License violations never stop the start. The factory adapts the experiment in place
            // and returns a description of the violations, which is only logged as a warning.
            if (!string.IsNullOrEmpty(violationDescription))
            {
                string trace = string.Format(
                                    CultureInfo.InvariantCulture,
                                    "The experiment '{0}' has been adapted because of following license violations:\n{1}",
                                    experiment.Name,
                                    violationDescription);
                Log.WarnFormat("StartExperiment(): {0}", trace);
            }

            // check explicitly because we don't want to start experiment even with warnings
            string validationMessage = experiment.Validate();
            // Any non-empty validation text blocks the start. Nothing is recorded and no request
            // is sent, so no sender id exists for this experiment.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                this.ShowValidationMessage(validationMessage);
                return false;
            }

            Log.Debug("StartExperiment(): Sending ServiceRequest 'StartExperiment'");
            ExperimentCommand ec = new ExperimentCommand(ControllerId, experiment);
            var request = new ServiceRequest("ExecuteExperiment", ec);
            // The sender id is the prefix followed by this request's RequestId. The handlers look
            // up the response's SenderId in the map, so only responses that carry this id reach
            // the state and update logic for this run.
            request.SenderId = SenderIdPrefix + request.RequestId;

            //ExperimentManager can handle more than one started experiment 
            ec.ExperimentId = request.SenderId;
            // Dictionary.Add throws ArgumentException if the same sender id is already recorded.
            // The entry is made before the request is sent, so even the earliest responses find
            // the experiment.
            this.senderIdExperimentMap.Add(request.SenderId, experiment);

            // Register to device manager
            DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ServiceResponseAvailable;
            // Removing the handler before adding it keeps a single subscription when several
            // experiments are started, so each response is handled once.
            DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ServiceResponseAvailable;

            // Note: We don't set the ActiveExperiment yet since it can (and must) already
            // be set once we got the response to start it without error. This is ALWAYS necessary
            // since multiple clients can already know about this currently running experiment.

            // And send the service request
            DeviceManager.Instance.SendServiceRequest(request);
            // True only means the request was sent. Whether the run actually started shows up
            // later as a Started or a FinalizedWithError state.
            return true;
        }

        /// <summary>
        /// Updates the given hardware experiment.
        /// </summary>
        public void UpdateExperiment(HardwareExperiment updatedExperiment)
        {
            Log.Debug("UpdateExperiment()");

            // check explicitly because we don't want to update experiment even with warnings
            string validationMessage = updatedExperiment.Validate();
            // As in StartExperiment, any validation text blocks the update. Nothing is sent, and
            // the pending map is left untouched.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                this.ShowValidationMessage(validationMessage);
                return;
            }

            Log.Debug("UpdateExperiment(): Sending ServiceRequest 'UpdateExperiment'");
            // This is the sender id under which the active experiment was started. It is placed in
            // both the command and the request, so the service applies the update to that run.
            string senderId = this.GetSenderIdFromActiveExperiment();
            if (string.IsNullOrEmpty(senderId))
            {
                return;
            }

            ExperimentCommand ec = new ExperimentCommand(ControllerId, senderId, updatedExperiment);
            var request = new ServiceRequest("ExecuteExperiment", ec);
            request.SenderId = senderId;

            // The replacement waits here instead of going straight into senderIdExperimentMap. The
            // running entry must keep matching ActiveExperiment until the service confirms,
            // because GetSenderIdFromActiveExperiment depends on that match.
            if (this.senderIdUpdatedExperimentMap.ContainsKey(senderId))
            {
                this.senderIdUpdatedExperimentMap[senderId] = updatedExperiment;
            }
            else
            {
                this.senderIdUpdatedExperimentMap.Add(senderId, updatedExperiment);
            }

            // NOTE: the updated experiment is transfered to a XML file, the
            // devices read and delete these XML files asynchronously which means
            // that we cannot guarantee if the device has already deleted the XML file or not
            // when we create a copy of the original experiment on update.

            // send the command as Service request
            DeviceManager.Instance.SendServiceRequest(request);
        }

        /// <summary>
        /// Gets the sender id for the active experiment.
        /// </summary>
        public string GetSenderIdFromActiveExperiment()
        {
            // Performs a reverse lookup over all entries, comparing each stored experiment with
            // the active one, and the first match wins. It returns an empty string when nothing is
            // active or the active experiment has no entry, for example before its Started state
            // arrives.
            foreach (KeyValuePair<string, HardwareExperiment> keyValuePair in this.senderIdExperimentMap)
            {
                if (keyValuePair.Value == this.activeExperiment)
                {
                    return keyValuePair.Key;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Pauses the given hardware experiment (i.e. ensure that the experiment is paused after current image acquisition).
        /// </summary>
        public void PauseExperiment()
        {
            Log.Debug("PauseExperiment()");

            string senderId = this.GetSenderIdFromActiveExperiment();

            // With no active experiment nothing is sent. IsExperimentPaused changes only when the
            // service answers with a Paused state.
            if (!string.IsNullOrEmpty(senderId))
            {
                Log.Debug("PauseExperiment(): Sending ServiceRequest 'PauseExperiment'");
                // Only the command carries the sender id. Unlike start and update, this request's
                // own SenderId is not assigned.
                ExperimentCommand ec = new ExperimentCommand(ControllerId, senderId, ExperimentCommand.InterruptionModeType.Pause);
                var request = new ServiceRequest("ExecuteExperiment", ec);

                DeviceManager.Instance.SendServiceRequest(request);
            }
        }

        /// <summary>
        /// Continues the given hardware experiment (i.e. ensure that the experiment is continued at once).
        /// </summary>
        public void ContinueExperiment()
        {
            Log.Debug("ContinueExperiment()");

            string senderId = this.GetSenderIdFromActiveExperiment();

            // Resume is sent only for an active experiment. The Resumed state, not this call,
            // clears IsExperimentPaused.
            if (!string.IsNullOrEmpty(senderId))
            {
                Log.Debug("ContinueExperiment(): Sending ServiceRequest 'ResumeExperiment'");
                ExperimentCommand ec = new ExperimentCommand(ControllerId, senderId, ExperimentCommand.InterruptionModeType.Resume);
                var request = new ServiceRequest("ExecuteExperiment", ec);

                DeviceManager.Instance.SendServiceRequest(request);
            }            
        }

        /// <summary>
        /// Stops the given hardware experiment (i.e. ensure that the experiment is stopped at once).
        /// </summary>
        public void StopExperiment()
        {
            Log.Debug("StopExperiment()");

            string senderId = this.GetSenderIdFromActiveExperiment();

            if (!string.IsNullOrEmpty(senderId))
            {
                Log.Debug("StopExperiment(): Sending ServiceRequest 'StopExperiment'");
                // Abort is the interruption mode used for stopping. The client-side cleanup for
                // the run happens when its Finalized or FinalizedWithError state arrives.
                ExperimentCommand ec = new ExperimentCommand(ControllerId, senderId, ExperimentCommand.InterruptionModeType.Abort);
                var request = new ServiceRequest("ExecuteExperiment", ec);

                DeviceManager.Instance.SendServiceRequest(request);
            }
        }

        /// <summary>
        /// Loads the settings of a reused experiment into the current experiment document.
        /// </summary>
        /// <param name="reusedExperimentStorage">
        /// The storage holding the reused experiment.
        /// </param>
        public void ReuseExperiment(IXStorage reusedExperimentStorage)
        {
            // With no storage, the current experiment document stays unchanged.
            if (reusedExperimentStorage == null)
            {
                return;
            }

            // The target is the current item of the Experiment document category, not
            // ActiveExperiment. If that item is missing or is not a HardwareExperiment, the method
            // does nothing.
            var experiment = ApplicationDocumentManager.Instance.Categories["Experiment"].CurrentItem as HardwareExperiment;
            if (experiment != null)
            {
                // The stored settings are loaded into the existing document object, so other
                // holders of that object see the reused settings.
                experiment.LoadFromXml<HardwareExperiment>(reusedExperimentStorage);

                // A value other than None in OriginalRunMode marks a run mode to restore. It is
                // copied back into RunMode and then cleared, so calling this again does not apply
                // it twice.
                if (experiment.OriginalRunMode != ExperimentRunMode.None)
                {
                    // When the current run mode carries the Continuous flag, the current
                    // acquisition block's time series loses its as-long-as-possible setting before
                    // the original mode returns. A current block that is not an acquisition block,
                    // or has no time series setup, is left alone.
                    if (experiment.RunMode.HasFlag(ExperimentRunMode.Continuous))
                    {
                        var acquisitionBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
                        if (acquisitionBlock != null)
                        {
                            var timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                            if (timeSeriesSetup != null)
                            {
                                timeSeriesSetup.IsLongAsPossible = false;
                            }
                        }
                    }

                    experiment.RunMode = experiment.OriginalRunMode;
                    experiment.OriginalRunMode = ExperimentRunMode.None;
                }

                // Marks the document as modified after loading and run-mode restoration, and
                // before the final factory check.
                experiment.SetModified();

                string channelMismatchWarning = Localizer.Instance.GetGroupedString(
                    "ImageGeneralDimensionsOptionsControl",
                    "ReuseChannelMismatchWarning",
                    "The reused experiment has multi channel support!");
                // The factory check runs last, on settings that are already loaded and restored,
                // and it receives the localized channel mismatch text along with the experiment.
                HardwareExperimentFactory.CheckAndAdaptExperiment(experiment, channelMismatchWarning);
            }
        }

        private void ShowValidationMessage(string validationMessage)
        {
            var message = new StringBuilder(Localizer.Instance.GetString(
                "ExperimentValidationWarnings_ExperimentManagerValidationMessage",
                "The experiment to execute is not valid. Please check your settings. The following invalidities were found:"));
            // The message consists of the localized header, a blank line, then the validation
            // text. For example, header H and validation text V give H, a newline, another
            // newline, then V.
            message.AppendLine();
            message.AppendLine();
            message.Append(validationMessage);

            Log.DebugFormat("ShowValidationMessage(): Invalid experiment settings: {0}", message.ToString());

            // The message is added to the local event log as a Warning entry with a localized
            // title, and it is also logged at debug level.
            LocalEventLog.Instance.Add(new UserInformation(
                UserInformationType.Warning,
                Localizer.Instance.GetString("ExperimentValidationWarnings_ExperimentManagerValidationMessageTitle", "Invalid Experiment Settings"),
                message.ToString()));
        }

        private void DeviceManager_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Responses are dispatched by their id, and unknown ids are ignored. Only the state
            // and update handlers check the sender id; image acquisition and positioned-region
            // responses update the counters whichever run sent them.
            switch (e.Response.Id)
            {
                case "ExperimentState":
                    this.OnExperimentStateChangedServiceResponse(e);
                    break;
                case "ImageAcquisition":
                    this.OnExperimentImageAcquisitionResponse(e); 
                    break;
                case "ExperimentUpdated":
                    this.OnExperimentUpdatedServiceResponse(e);
                    break;
                case "UpdatedPositionedRegions":
                    this.OnPositionedRegionsUpdatedServiceResponse(e);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the image acquisition response.
        /// </summary>
        /// <param name="e">
        /// the event framework arguments
        /// </param>
        private void OnExperimentImageAcquisitionResponse(ServiceResponseAvailableEventArgs e)
        {
            var payload = e.Response.GetPayload<ImageAcquisitionData>();

            // The log text is built only at full logging level, which avoids formatting the
            // payload for every image.
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                Log.DebugFormat(
                    "OnExperimentImageAcquisitionResponse: ImageAcquisitionData mode {0} index {1} time {2}", 
                            payload.Mode.ToString(),
                            payload.IndexValue,
                            payload.AcquisitionTime.ToString("o", CultureInfo.InvariantCulture));
            }

            // IndexValue is read as a share of 100 of ImagesCount and rounded half up by adding
            // 0.5 before truncating. IndexValue 25 with 40 images gives 10.5, so 10; IndexValue 33
            // with 10 images gives 3.8, so 3.
            if (payload.IndexValue > 0)
            {
                this.ImagesAcquired = (int)((double)payload.IndexValue / 100 * this.imagesCount + 0.5) ;
            }
            else
            {
                // A zero or negative index sets the acquired count to 0.
                this.ImagesAcquired = 0;
            }

            // This is raised after every image acquisition response, even when ImagesAcquired did
            // not change.
            this.OnPropertyChanged("TriggerProgressCalculation");
        }

        private void OnExperimentUpdatedServiceResponse(ServiceResponseAvailableEventArgs e)
        {
            // Responses for experiments that were not started through this instance are ignored.
            if (!this.senderIdExperimentMap.ContainsKey(e.Response.SenderId))
            {
                Log.Debug("SetActiveExperiment(): Active experiment within client differs from the one within the service!");
                return;
            }

            Log.Debug("OnExperimentUpdatedServiceResponse(): Set active experiment");

            //Only the experiment of this instance of the ExperimentManager was updated
            if (this.senderIdUpdatedExperimentMap.ContainsKey(e.Response.SenderId))
            {
                // A confirmed update replaces the running entry under the same sender id, and the
                // pending copy is removed. A later ExperimentUpdated for this id with nothing
                // pending changes nothing.
                this.senderIdExperimentMap[e.Response.SenderId] = this.senderIdUpdatedExperimentMap[e.Response.SenderId];
                this.senderIdUpdatedExperimentMap.Remove(e.Response.SenderId);

                // Assigning the replacement keeps GetSenderIdFromActiveExperiment matching, since
                // the map now holds the new object. It also recomputes TotalAcquisitionBlockCount
                // for the new blocks, even when this run was not the active one before.
                this.ActiveExperiment = this.senderIdExperimentMap[e.Response.SenderId];
            }          
        }

        /// <summary>
        /// Insert experiment state changed event.
        /// </summary>
        /// <param name="e">
        /// the event framework arguments
        /// </param>
        private void OnExperimentStateChangedServiceResponse(ServiceResponseAvailableEventArgs e)
        {
            // State responses for runs that are not recorded here are ignored, including a
            // finalization sent for another client's run.
            if (!this.senderIdExperimentMap.ContainsKey(e.Response.SenderId))
            {
                return;
            }

            var payload = e.Response.GetPayload<ExperimentStateData>();

            if ((payload.ExperimentState == ExperimentStateData.State.Finalized) ||
                (payload.ExperimentState == ExperimentStateData.State.FinalizedWithError))
            {
                if (payload.ExperimentState == ExperimentStateData.State.FinalizedWithError)
                {
                    // The error text is kept for display and is cleared only by the next Started
                    // state.
                    this.LastErrorMessage = payload.Error;
                    Log.DebugFormat("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'FinalizedWithError' ({0})", payload.Error);
                }
                else
                {
                    Log.Debug("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Finalized'");
                }

                // Unregister from global device manager event with response
                if (this.senderIdExperimentMap.Count == 1)
                {
                    DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ServiceResponseAvailable;
                }

                // Update GUI
                this.TotalElapsedTime = payload.ElapsedTime;
                // All three state flags are cleared together. The total elapsed time is taken from
                // the final payload's ElapsedTime, just before this step.
                this.IsExperimentPreparing = false;
                this.IsExperimentRunning = false;
                this.IsExperimentPaused = false;
                this.FullImageName = string.Empty;
                // The reset sets TotalAcquisitionBlockCount to -1. If this run is the active one,
                // clearing ActiveExperiment below recomputes the count to 0; otherwise it stays at
                // -1.
                this.ResetExperimentCountValues();

                // check if the finalized experiment is the actually active one
                // only in this case reset the active experiment
                if (this.senderIdExperimentMap[e.Response.SenderId] == this.ActiveExperiment)
                {
                    // With no active experiment, later pause, continue, stop and update calls send
                    // nothing until another Started state arrives.
                    this.ActiveExperiment = null;
                }

                // finally erase the experiment from the list
                this.senderIdExperimentMap.Remove(e.Response.SenderId);

                // Raised only after the map entry is gone, so listeners see the finished run fully
                // removed.
                this.OnPropertyChanged("TriggerCleanup");
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Paused)
            {
                Log.Debug("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Paused'");

                this.IsExperimentPaused = true;
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Resumed)
            {
                Log.Debug("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Resumed'");

                this.IsExperimentPaused = false;
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Started)
            {
                Log.Debug("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Started'");

                // Clears any error left over from an earlier run.
                this.LastErrorMessage = string.Empty;

                // Update GUI
                this.ResetExperimentCountValues();

                if (this.senderIdExperimentMap.ContainsKey(e.Response.SenderId))
                {
                    // Only here does a started experiment become active. Its setter recomputes the
                    // block count, which replaces the -1 set by the reset above.
                    this.ActiveExperiment = this.senderIdExperimentMap[e.Response.SenderId];
                }
                else
                {
                    Log.Debug("SetActiveExperiment(): Active experiment within client differs from the one within the service!");
                }

                // Running and preparing both become true here. The first Progression state clears
                // preparing.
                this.IsExperimentRunning = true;
                this.IsExperimentPreparing = true;
                this.IsExperimentPaused = false;
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Preparing)
            {
                Log.Debug("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Preparing'");

                this.IsExperimentPreparing = true;
                // The block index is taken over while preparing, before any Progression state
                // reports it.
                this.BlockIndexCurrent = payload.BlockIndexCurrent;                
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Information)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("OnExperimentStateChangedServiceResponse(): Received ExperimentState = 'Information', Name = {0}", payload.Name);
                }

                // FullImageName changes only on Information states and on finalization.
                this.FullImageName = payload.Name;
            }
            else if (payload.ExperimentState == ExperimentStateData.State.Progression)
            {
                this.IsExperimentPreparing = false;

                // The update flag records whether any current index, the block index, the
                // acquisition block index or the acquired image count changed. Each comparison
                // runs before the assignment that would erase the difference, and count changes
                // are left out because their setters raise the trigger through SetImagesCount.
                bool update = false;

                // Each count is assigned before its current index, so ImagesCount already reflects
                // the new counts when the indices change.
                this.ChannelCount = payload.ChannelsCount;
                update |= this.ChannelCurrent != payload.ChannelsCurrent;
                this.ChannelCurrent = payload.ChannelsCurrent;
                
                this.TimeSeriesCount = payload.TimeSeriesCount;
                update |= this.TimeSeriesCurrent != payload.TimeSeriesCurrent;
                this.TimeSeriesCurrent = payload.TimeSeriesCurrent;

                this.ZStackCount = payload.ZStackCount;
                update |= this.ZStackCurrent != payload.ZStackCurrent;
                this.ZStackCurrent = payload.ZStackCurrent;

                this.TilesCount = payload.TilesCount;
                this.CumulatedTilesCount = payload.CumulatedTilesCount;
                update |= this.TilesCurrent != payload.TilesCurrent;
                this.TilesCurrent = payload.TilesCurrent;

                this.PhaseCount = payload.PhaseCount;
                update |= this.PhaseCurrent != payload.PhaseCurrent;
                this.PhaseCurrent = payload.PhaseCurrent;

                this.SceneCount = payload.ScenesCount;
                update |= this.SceneCurrent != payload.ScenesCurrent;
                this.SceneCurrent = payload.ScenesCurrent;

                update |= this.BlockIndexCurrent != payload.BlockIndexCurrent;
                this.BlockIndexCurrent = payload.BlockIndexCurrent;

                // Example with the payload index going 1, 1, 2, 1: the step from 0 to 1 is skipped
                // by the guard; the repeated 1 is equal and adds nothing; 2 increments to 1; the
                // return to 1 increments to 2. The field counts changes after the first non-zero
                // index.
                if ((this.TotalAcquisitionBlockCurrent != 0) && (this.TotalAcquisitionBlockCurrent != payload.AcquisitionBlockCurrent))
                {
                    //This guard is here so that AcquisitionBlockCurrent property does not wrongly overflow when a series containing multiple loops is started.
                    //It has to be started with current 1 and not 0. As a result of that in the transition from 0 to 1 this guard checks against the initial default
                    //configuartion for loop count (which is 1) which leads to an overflow. That's why this guard is needed.

                    this.AcquisitionBlockCurrent++;
                }
                // This comparison must run before the assignment below, and it uses the same old
                // value that the guard above checked.
                update |= this.TotalAcquisitionBlockCurrent != payload.AcquisitionBlockCurrent;
                this.TotalAcquisitionBlockCurrent = payload.AcquisitionBlockCurrent;                

                update |= this.ImagesAcquired != payload.ImagesAcquired;
                this.ImagesAcquired = payload.ImagesAcquired;

                // Time-series totals, elapsed times and the total image count are copied without
                // affecting the update flag.
                this.TotalTimeSeriesCount = payload.TotalTimeSeriesCount;
                this.TotalTimeSeriesCurrent = payload.TotalTimeSeriesCurrent;

                this.ElapsedTime = payload.ElapsedTime;
                this.TotalElapsedTime = payload.TotalElapsedTime;                
                // RemainingTime is taken from the payload's TimeToNextSnap.
                this.RemainingTime = payload.TimeToNextSnap;
                this.TotalImagesAcquired = payload.TotalImagesAcquired;

                // This raises at most one notification per payload, in addition to any that the
                // count setters already raised.
                if (update)
                {
                    this.OnPropertyChanged("TriggerProgressCalculation");
                }
            }
        }

        private void OnPositionedRegionsUpdatedServiceResponse(ServiceResponseAvailableEventArgs e)
        {
            var payload = e.Response.GetPayload<UpdatedPositionedRegions>();
            // A null payload, or any update hint other than AutoFocusProgress, leaves the region
            // counters untouched.
            if (payload != null)
            {
                // NOTE: If the position update is not initiated by the GUI this would break things -> so better also check against the our own experiment;
                //       Store the experimentId together with HardwareExperiment instead of PositionedRegionCollection?
                if (payload.UpdateHint == PositionedRegionsUpdateHint.AutoFocusProgress)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat(
                            "OnPositionedRegionsUpdatedServiceResponse(): Count= {0}, UpdateHint = {1}, BlockReference = {2}, PositionedRegionCurrent = {3}, PositionedRegionCount = {4}",
                                payload.PositionedRegionInfos.Count,
                                payload.UpdateHint,
                                payload.BlockReference,
                                payload.ProgressCurrent,
                                payload.ProgressCount);
                    }

                    // Both values are compared before they are assigned. For example, current
                    // changing from 2 to 3 with the count unchanged at 5 raises the trigger once.
                    bool update = this.UpdatedPositionedRegionCurrent != payload.ProgressCurrent
                        || this.UpdatedPositionedRegionCount != payload.ProgressCount;

                    this.UpdatedPositionedRegionCurrent = payload.ProgressCurrent;
                    this.UpdatedPositionedRegionCount = payload.ProgressCount;

                    if (update)
                    {
                        this.OnPropertyChanged("TriggerProgressCalculation");
                    }
                }
            }
        }

        private void SetImagesCount()
        {
            // Each factor is at least 1, so -1 reset values count as 1. Example: 3 channels, time
            // series -1, 10 z-slices, 4 cumulated tiles and phases -1 give 3*1*10*4*1 = 120
            // images.
            this.ImagesCount =
                Math.Max(1, this.ChannelCount) *
                Math.Max(1, this.TimeSeriesCount) *
                Math.Max(1, this.ZStackCount) *
                Math.Max(1, this.CumulatedTilesCount) *
                Math.Max(1, this.PhaseCount);

            // calc progress since images count is changed                
            this.OnPropertyChanged("TriggerProgressCalculation");
        }

        private void SetTotalAcquisitionBlockCount()
        {
            int activeAcquisitionBlocks = 0;

            if (this.ActiveExperiment != null)
            {
                // Example: blocks [acquisition active, other, acquisition inactive] with execution
                // order [1, 2, 1, 3, 5]. Entry 1 counts twice, 2 is not an acquisition block, 3 is
                // inactive and 5 exceeds the block count, so the result is 2.
                for (int i = 0; i < this.ActiveExperiment.BlockExecutionOrder.Count; i++)
                {
                    //BlockExecutionOrder is 1-based (natural numbers), but ExperimentBlocks list is 0-based (list index).
                    if (this.ActiveExperiment.ExperimentBlocks.Count >= this.ActiveExperiment.BlockExecutionOrder[i] &&
                        this.ActiveExperiment.ExperimentBlocks[this.ActiveExperiment.BlockExecutionOrder[i] - 1] is AcquisitionBlock && 
                        this.ActiveExperiment.ExperimentBlocks[this.ActiveExperiment.BlockExecutionOrder[i] - 1].IsActivated)
                    {
                        activeAcquisitionBlocks++;
                    }
                }
            }

            // Assigned even without an active experiment, which gives 0.
            this.TotalAcquisitionBlockCount = activeAcquisitionBlocks;

            // calc progress since block count is changed
            this.OnPropertyChanged("TriggerProgressCalculation");
        }

        /// <summary>
        /// Current indices go to 0 and counts to -1. Elapsed times, FullImageName, LastErrorMessage
        /// and the state flags are not touched here. CumulatedTilesCount keeps the finished run's
        /// value, which SlideItem.GetScanArea reads after an offline-stitched scan.
        /// </summary>
        private void ResetExperimentCountValues()
        {
            this.TotalImagesAcquired = 0;
            this.TotalImagesCount = 0;

            this.TotalAcquisitionBlockCurrent = 0;
            // The setter of ActiveExperiment replaces this -1 as soon as an experiment becomes
            // active or is cleared.
            this.TotalAcquisitionBlockCount = -1;

            this.BlockIndexCurrent = 0;

            this.ChannelCurrent = 0;            
            this.ChannelCount = -1;

            this.TimeSeriesCurrent = 0;
            this.TimeSeriesCount = -1;
            
            this.TotalTimeSeriesCurrent = 0;
            this.TotalTimeSeriesCount = -1;

            this.ZStackCurrent = 0;
            this.ZStackCount = -1;

            this.TilesCurrent = 0;
            this.TilesCount = -1;

            this.PhaseCurrent = 0;
            this.PhaseCount = -1;

            this.SceneCurrent = 0;
            this.SceneCount = -1;

            this.RemainingTime = 0;

            this.ImagesAcquired = 0;
            // ImagesCount is set only after the counts. Each count reset that changed a value ran
            // SetImagesCount, which leaves at least 1, so this last assignment is what brings it
            // to 0.
            this.ImagesCount = 0;

            // With this at 0 and TotalAcquisitionBlockCurrent also at 0, the Progression guard
            // skips the first block of the next run, and counting starts over.
            this.AcquisitionBlockCurrent = 0;

            this.UpdatedPositionedRegionCurrent = 0;
            this.UpdatedPositionedRegionCount = -1;
        }
    }
}
