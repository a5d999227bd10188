/*
 * Records one camera channel as a fast time series: frames stream from the camera and each one is
 * either stored or dropped. InitializeCore looks up the helpers, the first activated track and
 * channel, and the time-series counters. Perform then starts continuous acquisition with this
 * object as the event sink and waits on acquisitionFinished. Camera callbacks come in through
 * NotifyImageAvailable, Finished and Error, and all of them can set that event. Meanwhile Perform
 * polls every 100 ms for pause, abort and full memory. timeSlice counts the frames that were taken
 * and feeds both the experiment counters and the final rate log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Cameras;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighSpeedRecorderLoopEntityOld : TimeSeriesLoopEntity, ICameraComponentEventSink
    {
        #region Private data

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(HighSpeedRecorderLoopEntity));
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(HighSpeedRecorderLoopEntity));

        /// <summary>
        /// Serialises frame handling in NotifyImageAvailable with the signalling in Error.
        /// </summary>
        private readonly Object lockObject = new Object();
        /// <summary>
        /// Set by callbacks or by the limit checks to end the wait loop in Perform; Perform resets
        /// it before each run.
        /// </summary>
        private AutoResetEvent acquisitionFinished = new AutoResetEvent(false);

        private LiMiExperimentController controller = null;
        private FocusHelper focusHelper = null;
        private LiMiStorageHelper storageHelper = null;
        private LiMiProcessingGraphHelper processingGraphHelper = null;
        /// <summary>
        /// Added to timeSlice so total time-point numbering continues from earlier blocks of the
        /// experiment.
        /// </summary>
        private int timeIndexOffset = 0;
        private ChannelData channel = null;
        private DateTime seriesStart;
        /// <summary>
        /// Number of frames accepted in the current run; dropped frames do not count.
        /// </summary>
        private int timeSlice = 0;
        private bool isPaused = false;
        /// <summary>
        /// Starts at MinValue, so the first frame always passes the interval check.
        /// </summary>
        private DateTime lastStoredImage = DateTime.MinValue;

        #endregion

        #region Constructors

        public HighSpeedRecorderLoopEntityOld()
            : base()
        {
        }

        #endregion

        #region public methods

        protected override bool InitializeCore()
        {
            log.Debug("InitializeCore()");

            // The casts yield null instead of throwing if the context holds other types; only
            // focusHelper and the acquisition block are checked here.
            controller = Context.Controller as LiMiExperimentController;

            focusHelper = Context.Get<FocusHelper>();
            storageHelper = Context.StorageHelper as LiMiStorageHelper;

            processingGraphHelper = Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;

            if (AcquisitionBlock == null)
                throw new ArgumentNullException("No acquisition block available!");

            if (focusHelper == null)
                throw new ArgumentNullException("RegionsLoopEntity needs FocusHelper for correct operation!");

            // Only the first activated track and its first activated channel are recorded.
            var trackIndex = AcquisitionBlock.MultiTrackData().Tracks.FindIndex(entry => entry.IsActivated);
            if (trackIndex < 0)
                return false;
            var channelIndex = AcquisitionBlock.MultiTrackData().Tracks[trackIndex].Channels.FindIndex(entry => entry.IsActivated);
            if (channelIndex < 0)
                return false;

            // A dry run numbers from zero; otherwise numbering follows on, e.g. after 120 earlier
            // time points the first frame here gets total index 121 and local index 1.
            if (Experiment.RunMode.HasFlag(ExperimentRunMode.DryRun))
                timeIndexOffset = 0;
            else
                timeIndexOffset = Context.ExperimentState.TotalTimeSeriesCurrent;

            Context.ExperimentState.TimeSeriesCurrent = 0;

            // -1 marks an open-ended count, used when no cycles are set or the series runs as long
            // as possible.
            if (AcquisitionBlock.TimeSeriesData().Cycles > 0 && !AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
                Context.ExperimentState.TimeSeriesCount = AcquisitionBlock.TimeSeriesData().Cycles;
            else
                Context.ExperimentState.TimeSeriesCount = -1;

            channel = AcquisitionBlock.MultiTrackData().Tracks[trackIndex].Channels[channelIndex];
            if (channel.ImagingDevice == null)
            {
                userLog.ErrorFormat("No camera specified!");
                return false;
            }

            // A single channel is recorded, so the track and channel positions are fixed at 1.
            Context.ExperimentState.ChannelsCount = 1;
            Context.ExperimentState.TracksCount = 1;
            Context.ExperimentState.TracksCurrent = 1;
            Context.ExperimentState.ChannelsCurrent = 1;

            return true;
        }

        public void Reset(object userData)
        {
        }

        /// <summary>
        /// The NotifyImageAvailable.
        /// </summary>
        /// <param name="imageId">Image id.</param>
        /// <param name="userData">User data.</param>
        public bool NotifyImageAvailable(int imageId, object userData)
        {
            lock (lockObject)
            {
                // The cycle limit applies only when there is no duration and no
                // run-as-long-as-possible setting. With Cycles 500, frames 0 to 499 are taken, and
                // the frame that arrives with timeSlice at 500 only sets the event.
                if (timeSlice >= AcquisitionBlock.TimeSeriesData().Cycles &&
                    AcquisitionBlock.TimeSeriesData().DurationInSeconds < 0 &&
                    !AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
                {
                    acquisitionFinished.Set();
                }
                else
                {
                    #region Check interval

                    var tooShortInterval = false;
                    // Minimum spacing in milliseconds between stored frames. With 50 ms, a frame
                    // arriving 30 ms after the last stored one is dropped.
                    double interval = this.Interval;
                    if (interval > 0)
                    {
                        var now = DateTime.UtcNow;
                        TimeSpan span = now.Subtract(lastStoredImage);
                        if (span.TotalMilliseconds < interval)
                        {
                            tooShortInterval = true;
                        }
                    }

                    #endregion

                    // Dropped frames are still pulled and released, but they do not advance
                    // timeSlice or the state counters.
                    if ((isPaused == true) || (tooShortInterval == true))
                    {
                        CameraImageStreamPool.Instance.BeginPull(imageId, false);
                        CameraImageStreamPool.Instance.EndPull(imageId);
                    }
                    else
                    {
                        // Both counters are 1-based: timeSlice 0 becomes local index 1.
                        Context.ExperimentState.TotalTimeSeriesCurrent = (this.timeSlice + this.timeIndexOffset) + 1;
                        Context.ExperimentState.TimeSeriesCurrent = (this.timeSlice) + 1;

                        if ((storageHelper != null) && (storageHelper.File != null))
                        {
                            lastStoredImage = DateTime.UtcNow;

                            // Passes a Clone() of the state together with the live state object,
                            // and the channel's camera.
                            processingGraphHelper.AddFrame(imageId, Context.ExperimentState.Clone() as ExperimentStateData, Context.ExperimentState, null, null, null, null, channel.ImagingDevice, null);
                        }
                        else
                        {
                            // Simply acquire this image if there is nobody else to grab: just to keep the camera moving
                            CameraImageStreamPool.Instance.BeginPull(imageId, false);
                            CameraImageStreamPool.Instance.EndPull(imageId);
                        }

                        timeSlice++;

                        // The duration limit is checked only after a frame has been taken. With
                        // DurationInSeconds 10, the first frame taken more than 10000 ms after
                        // seriesStart ends the run. A negative duration means no time limit.
                        if ((AcquisitionBlock.TimeSeriesData().DurationInSeconds >= 0) && !AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
                        {
                            if (DateTime.UtcNow.Subtract(this.seriesStart).TotalMilliseconds > (AcquisitionBlock.TimeSeriesData().DurationInSeconds * 1000.0))
                                acquisitionFinished.Set();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Block-wise delivery is not supported by this loop.
        /// </summary>
        public bool NotifyBlockAvailable(int imageId, Object userData, Object eventData, CyriTix.SubsetBounds bounds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empty: progress, parameter updates, camera-ready and reset notifications need no action
        /// in this loop.
        /// </summary>
        public void Progress(int progress, bool needsUpdate, object userData)
        {
        }

        /// <summary>
        /// The Finished.
        /// </summary>
        /// <param name="userData">User data.</param>
        public void Finished(object userData)
        {
            if (this.acquisitionFinished != null)
            {
                this.acquisitionFinished.Set();
            }
        }

        /// <summary>
        /// The Error.
        /// </summary>
        /// <param name="errorId">Error id.</param>
        /// <param name="message">Message.</param>
        /// <param name="userData">User data.</param>
        public void Error(string errorId, string message, object userData)
        {
            lock (lockObject)
            {
                // signal observer to stop observing
                if (this.acquisitionFinished != null)
                {
                    this.acquisitionFinished.Set();
                }
            }

            userLog.WarnFormat(Localizer.Instance.GetStringFormat("HighSpeedLoopEntity_Stopped", "Stopped acquisition because of an internal error: {0}", message));
        }

        public void Update(ParameterCollection parameters, object userData)
        {
        }

        public void CameraReady(string message, object userData)
        {
        }

        public override AcquisitionEntityResult Perform()
        {
            log.DebugFormat("Perform()");

            // A non-camera imaging device yields an unsuccessful result without touching the run
            // state.
            var cam = channel.ImagingDevice as ICameraComponent;
            if (cam == null)
            {
                log.DebugFormat("Channel has a non-camera imaging device, skip it");
                return new AcquisitionEntityResult(false, null);
            }

            // Clears the counters, the pause flag and the signal from any earlier run before the
            // camera starts.
            timeSlice = 0;
            isPaused = false;
            acquisitionFinished.Reset();

            HighLevelProtocolList protocolsSerial;
            DateTime seriesEnd;

            // Protocol mode returns only an error protocol, and the camera is never started.
            if (AcquisitionBlock.IsProtocolMode())
            {
                // Create the output protocol 
                protocolsSerial = new HighLevelProtocolSerial(Context);
                protocolsSerial.Entries.Add(new HighLevelProtocolError(Context, "Time series is requested to run in camera streaming mode."));

                return new AcquisitionEntityResult(true, protocolsSerial);
            }

            try
            {

                // Runs any interaction markers the controller attaches to this channel before
                // focusing and streaming.
                List<Tuple<IHardwareComponent, String>> markers = controller.GetChannelMarkers(channel);
                if (markers != null)
                {
                    foreach (var markerEntry in markers)
                    {
                        if ((markerEntry.Item1 != null) && (markerEntry.Item1.InteractionBehavior != null))
                        {
                            markerEntry.Item1.InteractionBehavior.PerformInteractionMarker(markerEntry.Item2);
                        }
                    }
                }

                focusHelper.CheckAndExecuteRequestForHighSpeedRecorderLoop(Experiment.ExecutionMode);

                cam.StartContinuousAcquisition(channel.ValidatedCameraParameters,
                                               this,
                                               null,
                                               "RootLoopEntity.ContinuousAcquisition");

                // Taken after the camera starts, so start-up time is not counted against the
                // duration limit.
                seriesStart = DateTime.UtcNow;

                // Wakes every 100 ms. Besides the event it checks for a state change, which also
                // refreshes isPaused by reference, and for full RAM; either ends the loop.
                while (!acquisitionFinished.WaitOne(100))
                {
                    if (this.IsStateChangedAsync(Context.ExperimentState, out isPaused))
                        break;

                    if ((storageHelper != null) && storageHelper.CheckRAMFull(200, 1.0))
                        break;
                }
            }
            finally
            {
                // The end time is taken before the camera stops, and the finally block stops the
                // camera even if setup or polling throws.
                seriesEnd = DateTime.UtcNow;
                cam.Stop("RootLoopEntity.ContinuousAcquisition");
            }

            if (log.IsDebugEnabled)
            {
                var totalTime = seriesEnd.Subtract(seriesStart).TotalMilliseconds;
                // The total time is divided by frames plus one. For example, 100 frames in 2000 ms
                // give 19.80 ms and about 50.5 Hz.
                var intervalTime = totalTime / (this.timeSlice + 1);

                log.InfoFormat("Perform(): Acquired frames   : {0}", this.timeSlice);
                log.InfoFormat("Perform(): Total time        : {0:F2} msec", totalTime);
                log.InfoFormat("Perform(): Measured interval : {0:F2} msec", intervalTime);
                log.InfoFormat("Perform(): Measured frequency: {0:F2} Hz", (1000.0 / intervalTime));
            }

            return new AcquisitionEntityResult(true, null);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the event only on explicit disposal and nulls it, which the null checks in
            // Finished and Error depend on.
            if (!this.Disposed)
            {
                if (disposing)
                {
                    if (this.acquisitionFinished != null)
                    {
                        this.acquisitionFinished.Dispose();
                        this.acquisitionFinished = null;
                    }
                }
                this.Disposed = true;
            }
        }

        #endregion
    }
}
