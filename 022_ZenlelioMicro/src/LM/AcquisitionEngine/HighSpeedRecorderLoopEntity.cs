/*
 * Records one camera channel as a continuous time series, storing frames through the processing
 * graph no more often than the configured interval. Perform may set up burst mode, then starts
 * continuous acquisition with this object as the event sink. It then blocks in a 100 ms polling
 * loop until acquisitionFinished is set or the experiment is stopped, paused or out of RAM.
 * NotifyImageAvailable runs once per camera frame under lockObject and shares timeSlice,
 * lastStoredImage and isPaused with the other methods. Plug-in strategies are collected in
 * InitializeCore and called at each lifecycle step: update, pause, resume, before and after the
 * loop, and uninitialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Implements ICameraComponentEventSink so the camera component calls back into this entity for
    /// each frame, progress step, finish or error.
    /// </summary>
    public class HighSpeedRecorderLoopEntity : TimeSeriesLoopEntity, ICameraComponentEventSink
    {
        #region Private members

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HighSpeedRecorderLoopEntity));
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(HighSpeedRecorderLoopEntity));

        /// <summary>
        /// Serializes NotifyImageAvailable with the finish signal raised from Error, so a frame
        /// callback and an error callback never interleave.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Holds only strategies whose IsRequired was true after Initialize; every lifecycle hook
        /// is forwarded to each of them in list order.
        /// </summary>
        private readonly List<ITimeSeriesLoopStrategy> strategies = new List<ITimeSeriesLoopStrategy>();

        private LiMiExperimentController controller;
        private FocusHelper focusHelper;
        private LiMiStorageHelper storageHelper;
        private LiMiProcessingGraphHelper processingGraphHelper;

        /// <summary>
        /// Added to the per-run slice counter to give TotalTimeSeriesCurrent, so numbering can
        /// continue from earlier series in the experiment.
        /// </summary>
        private int timeIndexOffset;
        
        private ChannelData channel;
        /// <summary>
        /// Time of the last frame sent to storage; MinValue makes the first frame always pass the
        /// interval check.
        /// </summary>
        private DateTime lastStoredImage = DateTime.MinValue;
        private DateTime seriesStart;
        /// <summary>
        /// Signalled by the frame callback, Finished or Error; Perform waits on it to leave its
        /// loop and resets it at the start of each run.
        /// </summary>
        private AutoResetEvent acquisitionFinished = new AutoResetEvent(false);
        /// <summary>
        /// Number of frames accepted in the current run, whether stored or discarded for lack of an
        /// open file; thinned or paused frames don't count.
        /// </summary>
        private int timeSlice;
        /// <summary>
        /// While true, incoming frames are discarded and Finished is ignored.
        /// </summary>
        private bool isPaused;
        private TimeSeriesData timeSeriesData;

        /// <summary>
        /// Set only for the duration of Perform and cleared at its end; Progress sends events only
        /// while it is set.
        /// </summary>
        ICameraComponent cameraComponent;

        #endregion

        #region Initialize and clear

        public HighSpeedRecorderLoopEntity()
        {
        }

        /// <summary>
        /// Picks the first activated track and, within it, the first activated channel. Returns
        /// false when there is no multi-track setup or the channel has no imaging device. PauseCore
        /// and ResumeCore call it again so they act on the current setup.
        /// </summary>
        bool SetChannelData()
        {
            MultiTrackData track = AcquisitionBlock.GetDimensionSetup<MultiTrackData>();
            if (track == null)
            {
                UserLog.ErrorFormat("No tracks specified!");
                return false;
            }

            int trackIndex = track.Tracks.FindIndex(entry => entry.IsActivated);
            if (trackIndex < 0)
                return false;
            int channelIndex = track.Tracks[trackIndex].Channels.FindIndex(entry => entry.IsActivated);
            if (channelIndex < 0)
                return false;

            channel = track.Tracks[trackIndex].Channels[channelIndex];

            if (channel.ImagingDevice == null)
            {
                UserLog.ErrorFormat("No camera specified!");
                return false;
            }

            return true;
        }

        protected override bool InitializeCore()
        {
            Log.Debug("InitializeCore()");

            controller = this.Context.Controller as LiMiExperimentController;
            focusHelper = this.Context.Get<FocusHelper>();
            storageHelper = this.Context.StorageHelper as LiMiStorageHelper;
            processingGraphHelper = this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;

            if (AcquisitionBlock == null)
                throw new ArgumentNullException("No acquisition block available!");

            if (focusHelper == null)
                throw new ArgumentNullException("RegionsLoopEntity needs FocusHelper for correct operation!");

            // initialize time series counter
            if (this.Experiment.RunMode.HasFlag(ExperimentRunMode.ResumeExperimentSeries))
                timeIndexOffset = 0;
            else
                timeIndexOffset = this.Context.ExperimentState.TotalTimeSeriesCurrent;

            // The per-series counter restarts at zero, while timeIndexOffset keeps the experiment
            // total when not resuming and zero when resuming.
            this.Context.ExperimentState.TimeSeriesCurrent = 0;

            // Cycles 50 gives a count of 50; Cycles 0 or long-as-possible gives -1, meaning no
            // fixed count.
            if (AcquisitionBlock.TimeSeriesData().Cycles > 0 && !AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
                this.Context.ExperimentState.TimeSeriesCount = AcquisitionBlock.TimeSeriesData().Cycles;
            else
                this.Context.ExperimentState.TimeSeriesCount = -1;

            // Initialization fails here, before any strategy is loaded, when no usable channel is
            // found.
            if (!SetChannelData())
                return false;

            // Each plug-in type for ITimeSeriesLoopStrategy that carries a PlugInAttribute is
            // instantiated and initialized. An exception stops discovery and is logged, and
            // initialization still succeeds with the strategies gathered so far.
            try
            {
                TypesCollection strategyTypes = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(ITimeSeriesLoopStrategy));
                if (strategyTypes != null)
                {
                    foreach (TypeInformation info in strategyTypes.Values)
                    {
                        PlugInAttribute pl = info.Attribute;
                        if (pl == null)
                            continue;

                        ITimeSeriesLoopStrategy strategy = info.CreateInstance() as ITimeSeriesLoopStrategy;
                        if (strategy != null)
                        {
                            strategy.Initialize(this.Context);
                            // IsRequired is read after Initialize, because strategies set it there
                            // from the acquisition block.
                            if (strategy.IsRequired)
                            {
                                strategies.Add(strategy);
                                Log.DebugFormat("Using time series strategy {0}", info.Type.FullName);
                            }
                        }
                        else
                        {
                            Log.WarnFormat("Can't instanciate time series strategy {0}", info.Type.FullName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ServiceManager.Instance.LogException(e);
            }

            // set placeholders to enable custom naming patterns using placeholders for current tracks and channels numbers
            this.Context.ExperimentState.ChannelsCount = 1;
            this.Context.ExperimentState.TracksCount = 1;
            // Track and channel indexes are fixed at one, since this entity records a single
            // channel.
            this.Context.ExperimentState.TracksCurrent = 1;
            this.Context.ExperimentState.ChannelsCurrent = 1;

            return true;
        }

        protected override bool UninitializeCore()
        {
            Log.Debug("UninitializeCore()");

            // Hooks run in discovery order.
            strategies.ForEach((strategy)
               =>
               {
                   strategy.Uninitialize();
               }
            );

            return true;
        }

        #endregion

        #region Processing Graph

        protected override void PrepareProcessingGraphCore(Zenlelio.Micro.Acquisition.Processing.IProcessingGraph graph)
        {
            strategies.ForEach((strategy)
               =>
               {
                   strategy.PrepareProcessingGraph(graph);
               }
            );
        }

        #endregion

        #region Update

        protected override void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            // update current time series
            Log.Debug("UpdateCore(): Updating the current time series.");

            // Same count rule as in InitializeCore, reapplied because the block may have changed.
            if (AcquisitionBlock.TimeSeriesData().Cycles > 0 && !AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
            {
                this.Context.ExperimentState.TimeSeriesCount = AcquisitionBlock.TimeSeriesData().Cycles;
            }
            else
            {
                this.Context.ExperimentState.TimeSeriesCount = -1;
            }

            // Interval is kept in milliseconds, so 0.5 s becomes 500 ms; a value of zero or less
            // turns off frame thinning in NotifyImageAvailable.
            Interval = AcquisitionBlock.TimeSeriesData().IntervalInSeconds * 1000;

            strategies.ForEach((strategy)
               =>
               {
                   strategy.Update(oldBlock, newBlock);
               }
            );
        }

        #endregion

        protected override void PauseCore()
        {
            Log.Debug("PauseCore()");

            // The flag is set before the camera is stopped, so a Finished callback raised by that
            // stop does not end the series.
            isPaused = true;
            strategies.ForEach((strategy)
               =>
               {
                   strategy.Pause();
               }
            );

            if (SetChannelData())
            {
                ICameraComponent component = channel.ImagingDevice as ICameraComponent;
                if (component == null)
                {
                    Log.ErrorFormat("PauseCore(): Channel has a non-camera imaging device");
                    return;
                }

                // Uses the same tag as the start calls in Perform and ResumeCore.
                component.Stop("RootLoopEntity.ContinuousAcquisition");
            }
        }

        protected override void ResumeCore()
        {
            Log.Debug("ResumeCore()");

            isPaused = false;
            strategies.ForEach((strategy)
               =>
               {
                   strategy.Resume();
               }
            );

            if (SetChannelData())
            {
                ICameraComponent component = channel.ImagingDevice as ICameraComponent;
                if (component == null)
                {
                    Log.ErrorFormat("ResumeCore(): Channel has a non-camera imaging device");
                    return;
                }

                // Restarts streaming with the channel's validated parameters and this entity as
                // sink, under the same tag.
                component.StartContinuousAcquisition(channel.ValidatedCameraParameters, this, null, "RootLoopEntity.ContinuousAcquisition");
            }
        }

        #region ICameraComponentEventSink implementation

        public void Reset(object userData)
        {
        }

        /// <summary>
        /// Decides whether the series continues, whether this frame is stored or dropped, and
        /// updates the counters. Sets acquisitionFinished when the cycle count, the duration or a
        /// strategy break ends the series. Always returns true.
        /// </summary>
        public bool NotifyImageAvailable(int imageId, object userData)
        {
            lock (lockObject)
            {
                // Get time series data (might have changed with the last strategy iteration)
                timeSeriesData = AcquisitionBlock.TimeSeriesData();

                // The series continues while fewer than Cycles frames are counted, or whenever a
                // duration or long-as-possible is set. For example, Cycles 100 with duration -1
                // finishes on the first frame after 100 were counted.
                if (timeSlice < timeSeriesData.Cycles || timeSeriesData.DurationInSeconds >= 0 || timeSeriesData.IsLongAsPossible)
                {
                    bool skipFrame = false;

                    // Thinning example: with Interval 100 ms, a frame arriving 40 ms after the
                    // last stored one is dropped, and the first one at 100 ms or later is kept.
                    if (Interval > 0)
                    {
                        DateTime now = DateTime.UtcNow;
                        TimeSpan difference = now.Subtract(lastStoredImage);

                        if (difference.TotalMilliseconds < Interval)
                            skipFrame = true;
                    }

                    if (!isPaused && !skipFrame)
                    {
                        // Both counters are 1-based: timeSlice 0 with offset 5 gives a total of 6
                        // and a current value of 1.
                        this.Context.ExperimentState.TotalTimeSeriesCurrent = timeSlice + timeIndexOffset + 1;
                        this.Context.ExperimentState.TimeSeriesCurrent = timeSlice + 1;

                        // Without an open storage file the frame is still counted, but it is only
                        // pulled and released.
                        if (storageHelper != null && storageHelper.File != null)
                        {
                            // The timestamp is taken when the frame is handed on, so the interval
                            // is measured between stored frames.
                            lastStoredImage = DateTime.UtcNow;
                            // Passes ExperimentState.Clone() together with the live state, so the
                            // frame is tagged with the counters set just above.
                            processingGraphHelper.AddFrame(imageId, this.Context.ExperimentState.Clone() as ExperimentStateData, this.Context.ExperimentState, null, null, null, null, channel.ImagingDevice, null);
                        }
                        else
                        {
                            // Pulls the frame from the pool and ends the pull at once without
                            // using it, so it is consumed without being stored.
                            CameraImageStreamPool.Instance.BeginPull(imageId, false);
                            CameraImageStreamPool.Instance.EndPull(imageId);
                        }

                        timeSlice++;

                        // Duration is checked only after an accepted frame: with 10 s, the first
                        // accepted frame after 10000 ms since seriesStart signals the end.
                        if (timeSeriesData.DurationInSeconds >= 0 && !timeSeriesData.IsLongAsPossible)
                        {
                            if (DateTime.UtcNow.Subtract(seriesStart).TotalMilliseconds > timeSeriesData.DurationInSeconds * 1000)
                                acquisitionFinished.Set();
                        }

                        // Any strategy can end the series at the next accepted frame.
                        if (strategies.Any(strategy => strategy.IsLoopBreakRequested))
                            acquisitionFinished.Set();
                    }
                    else
                    {
                        // Paused and thinned frames are pulled and dropped the same way as
                        // unstored ones.
                        CameraImageStreamPool.Instance.BeginPull(imageId, false);
                        CameraImageStreamPool.Instance.EndPull(imageId);
                    }
                }
                else
                {
                    // Once the cycle count is reached, the event is set again on every further
                    // frame until the camera is stopped.
                    acquisitionFinished.Set();
                }
            }

            return true;
        }

        /// <summary>
        /// Block delivery is not handled by this sink.
        /// </summary>
        public bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
        {
            return false;
        }

        /// <summary>
        /// Sends an ImageAcquisition response only when userData is a non-empty string and
        /// Perform's camera component is set. A negative progress reports the mode named by
        /// userData, or None if it doesn't parse; otherwise it reports AcquisitionProgress with the
        /// value as index.
        /// </summary>
        public void Progress(int progress, bool needsUpdate, object userData)
        {
            string modeName = userData as string;

            // fire an AcquisitionFinished event with the mode as value
            if (!string.IsNullOrEmpty(modeName) && cameraComponent != null)
            {
                ImageAcquisitionData data = new ImageAcquisitionData(cameraComponent.ComponentId);
                if (progress < 0)
                {
                    data.Mode = PropertyConverter.GetEnumFromString(modeName, ImageAcquisitionData.AcquisitionMode.None);
                }
                else
                {
                    data.Mode = ImageAcquisitionData.AcquisitionMode.AcquisitionProgress;
                }

                data.IndexValue = progress;
                data.AcquisitionTime = DateTime.UtcNow;

                ResponseTask task = new ResponseTask(null, "ImageAcquisition", data);
                ServiceManager.Instance.TakeResponseAsync(task);
            }
        }

        public void Finished(object userData)
        {
            // The null check covers calls arriving after Dispose has released the event.
            if (acquisitionFinished != null && !isPaused)
                acquisitionFinished.Set();
        }

        public void Error(string errorId, string message, object userData)
        {
            // The event is set under the lock so it cannot interleave with a frame being
            // processed.
            lock (lockObject)
            {
                if (acquisitionFinished != null)
                    acquisitionFinished.Set();
            }

            // Localized message, with built-in fallback text when no translation exists.
            UserLog.WarnFormat(Localizer.Instance.GetStringFormat("HighSpeedLoopEntity_Stopped", "Stopped acquisition because of an internal error: {0}", message));
        }

        public void Update(ParameterCollection parameters, object userData)
        {
        }

        public void CameraReady(string message, object userData)
        {
        }
        #endregion

        /// <summary>
        /// Runs the whole series on the calling thread and returns only after the camera is
        /// stopped. It checks the camera, resets counters, and optionally prepares burst mode. In
        /// protocol mode it returns a protocol; otherwise it runs markers and PreLoop hooks,
        /// streams until finished, stops, restores parameters and runs PostLoop hooks.
        /// </summary>
        public override AcquisitionEntityResult Perform()
        {
            Log.DebugFormat("Perform()");

            cameraComponent = channel.ImagingDevice as ICameraComponent;
            if (cameraComponent == null)
            {
                Log.ErrorFormat("Imaging device is not a camera component");
                return new AcquisitionEntityResult(false);
            }

            // Initialize some loop specific stuff
            timeSlice = 0;
            // Counters are reset per Perform, and Reset below clears a finish signal left over
            // from a previous run.
            isPaused = false;

            acquisitionFinished.Reset();

            bool burstMode = false;
            bool burstModeConfirmed = false;

            // original camera settings
            Parameter parameterAsyncMode = channel.ValidatedCameraParameters.Find("ContinuousAcquisitionMode");
            // The originals are saved so burst-mode changes to the channel's validated parameters
            // can be undone; a missing parameter is recorded as "0".
            string originalAcquisitionMode = (parameterAsyncMode == null) ? "0" : parameterAsyncMode.Value;
            Parameter parameterSequenceCount = channel.ValidatedCameraParameters.Find("SequenceCount");
            string originalSequenceCount = (parameterSequenceCount == null) ? "0" : parameterSequenceCount.Value;

            // Check the burst mode preconditions
            TimeSeriesData timeSeriesData = AcquisitionBlock.TimeSeriesData();
            if (timeSeriesData != null && timeSeriesData.IsBurstMode)
            {
                burstMode = true;

                // try to enable "Async" mode for all cameras ...
                Camera camera = cameraComponent.Camera as Camera;
                if (camera == null)
                {
                    UserLog.WarnFormat("Component {0} is not a normal camera, burst mode request ignored", cameraComponent.ComponentId);
                }
                else
                {
                    // Wraps the validated parameters so the mode items can be listed and the
                    // camera can size sequence memory.
                    CameraParameterCollection paramCollection = new CameraParameterCollection(channel.ValidatedCameraParameters);

                    if (paramCollection.HasParameter("ContinuousAcquisitionMode"))
                    {
                        CameraItemCollection items = paramCollection.ListItems("ContinuousAcquisitionMode");
                        foreach (CameraItem item in items)
                        {
                            // Only the item at index 1 is used; its index becomes the new mode
                            // value once the memory check passes.
                            if (item.Index == 1) // Async
                            {
                                // Check the available memory
                                double maxMemoryFactor = InitializationSettings.Instance.GetValue("Internal", "BurstModeMemoryLimit", 0.5);
                                // The limit factor is clamped to [0.1, 0.9]: the default 0.5
                                // stays, 1.2 becomes 0.9 and 0.05 becomes 0.1.
                                maxMemoryFactor = Math.Min(0.9, Math.Max(0.1, maxMemoryFactor));
                                // With 8 GB available and a factor of 0.5, the budget is 4 GB.
                                long availablePhysicalMemory = (long)(MemoryInfo.CurrentAvailablePhysicalMemory * maxMemoryFactor);

                                long maxSequenceCount = camera.GetMaximumSequenceCount(paramCollection, availablePhysicalMemory);

                                if (timeSeriesData.IsLongAsPossible && parameterSequenceCount != null)
                                {
                                    maxSequenceCount -= maxSequenceCount / 10; // Allows for some room for temporary expantion of required memory
                                    // With a maximum of 1000, 900 is written as SequenceCount,
                                    // replacing the user's value for this run.
                                    parameterSequenceCount.Value = PropertyConverter.GetInvariantStringFromInt64(maxSequenceCount);
                                    UserLog.InfoFormat("Duration is as long as possible, burst mode count set to {0}", maxSequenceCount);
                                }
                                else
                                {
                                    // How much memory is required for the requested settings?
                                    long requiredMemory = camera.GetSequenceMemorySize(paramCollection);

                                    // If the requested sequence doesn't fit, Perform returns false
                                    // before the camera is started or the mode parameter is
                                    // changed.
                                    if (availablePhysicalMemory < requiredMemory)
                                    {
                                        UserLog.ErrorFormat("Burst mode requires {0} free memory, {1} available, maximum duration cycles is {2}", MemorySize(requiredMemory), MemorySize(availablePhysicalMemory), maxSequenceCount);
                                        return new AcquisitionEntityResult(false);
                                    }
                                }

                                burstModeConfirmed = true;
                                parameterAsyncMode.Value = PropertyConverter.GetInvariantStringFromInt32(item.Index);
                                break;
                            }
                        }
                    }
                }

                // Logged when the camera lacks the mode parameter or an index-1 item.
                if (!burstModeConfirmed && camera != null)
                    UserLog.InfoFormat("{0} does not support burst mode acquisition", camera.UniqueName);
            }

            // Protocol mode
            if (AcquisitionBlock.IsProtocolMode())
            {
                // In protocol mode nothing is acquired: a serial protocol with an info entry is
                // returned, and the mode parameter is put back first.
                HighLevelProtocolList protocol = new HighLevelProtocolSerial(this.Context);

                string info = string.Format("Time series is requested to run in camera {0} mode.", burstMode ? "burst" : "streaming");
                protocol.Entries.Add(new HighLevelProtocolError(this.Context, info));

                if (burstModeConfirmed)
                {
                    parameterAsyncMode.Value = originalAcquisitionMode; // restore original settings
                    if (parameterSequenceCount != null)
                        parameterSequenceCount.Value = originalSequenceCount;
                }

                return new AcquisitionEntityResult(true, protocol);
            }
            
            // Perform set markers
            var markers = controller.GetChannelMarkers(channel);
            // Interaction markers attached to this channel run before the loop; entries without a
            // marker or behavior are skipped.
            if (markers != null)
            {
                foreach (var item in markers)
                {
                    if (item.Item1 != null && item.Item1.InteractionBehavior != null)
                        item.Item1.InteractionBehavior.PerformInteractionMarker(item.Item2);
                }
            }

            // Perform preloop actions
            strategies.ForEach((strategy)
               =>
               {
                   // The PreLoop hooks get null, so typed overrides in strategies receive a null
                   // protocol; their results are discarded.
                   strategy.PreLoopAction(null);
               }
            );

            // Perform acquisition
            cameraComponent.StartContinuousAcquisition(channel.ValidatedCameraParameters, this, null, "RootLoopEntity.ContinuousAcquisition");

            // Start time for both the duration check in the frame callback and the timing log.
            seriesStart = DateTime.UtcNow;

            while (true)
            {
                // Waits in 100 ms steps so stop, pause and RAM are polled even when no frames
                // arrive.
                if (acquisitionFinished.WaitOne(100))
                    break;

                bool stopChanged;
                bool pauseChanged;
                if (IsStateChanged(Context.ExperimentState, out stopChanged, out pauseChanged))
                {
                    break;
                }

                // The RAM check is skipped in burst mode, where the sequence was sized against the
                // memory budget before starting.
                if (!burstModeConfirmed && storageHelper != null && storageHelper.CheckRAMFull(200, 1d))
                {
                    break;
                }
            }

            DateTime seriesEnd = DateTime.UtcNow;

            // The camera is stopped before parameters are restored and before the PostLoop hooks
            // run.
            cameraComponent.Stop("RootLoopEntity.ContinuousAcquisition");

            // Perform postloop actions
            if (burstModeConfirmed)
            {
                // restore original settings
                parameterAsyncMode.Value = originalAcquisitionMode;
                parameterSequenceCount.Value = originalSequenceCount;
            }

            strategies.ForEach((strategy)
               =>
               {
                   strategy.PostLoopAction(null);
               }
            );

            if (Log.IsDebugEnabled)
            {
                double totalMsec = seriesEnd.Subtract(seriesStart).TotalMilliseconds;
                // Divides by frames plus one: 9 frames over 1000 ms give 100 ms and 10 Hz.
                double intervalMsec = totalMsec / (timeSlice + 1);

                Log.InfoFormat("Perform(): Acquired frames   : {0}", timeSlice);
                Log.InfoFormat("Perform(): Total time        : {0:F2} msec", totalMsec);
                Log.InfoFormat("Perform(): Measured interval : {0:F2} msec", intervalMsec);
                Log.InfoFormat("Perform(): Measured frequency: {0:F2} Hz", (1000d / intervalMsec));
            }

            // Cleared so Progress stops sending events after the run.
            cameraComponent = null;

            return new AcquisitionEntityResult(true);
        }

        #region IDisposable

        /// <summary>
        /// Only the finish event is released; later Finished or Error calls see null and skip
        /// signalling.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    if (acquisitionFinished != null)
                    {
                        acquisitionFinished.Dispose();
                        acquisitionFinished = null;
                    }
                }

                this.Disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Formats a byte count in binary units for the burst-mode error: 500 gives "500 bytes",
        /// 1536 gives "1.50 Kb", and 3221225472 gives "3.00 Gb".
        /// </summary>
        private string MemorySize(long byteSize)
        {
            long kilobyte = 1024;
            long megabyte = 1048576;
            long gigabyte = 1073741824;

            string result;

            if (byteSize < kilobyte)
                result = string.Format("{0} bytes", byteSize);
            else if (byteSize < megabyte)
                result = string.Format("{0:F2} Kb", byteSize / (double)kilobyte);
            else if (byteSize < gigabyte)
                result = string.Format("{0:F2} Mb", byteSize / (double)megabyte);
            else
                result = string.Format("{0:F2} Gb", byteSize / (double)gigabyte);

            return result;
        }
    }
}
