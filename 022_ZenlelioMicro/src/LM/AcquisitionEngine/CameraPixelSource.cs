/*
 * Acquires one track's images. For every activated channel it applies the channel's hardware
 * interaction markers, then either starts an asynchronous camera capture or, in protocol mode,
 * records marker and acquire entries in a protocol list. InitializeCore must run first: it binds
 * the controller, tile helper, processing-graph helper and stage axes that Perform reads, and it
 * rejects tracks whose channels lack a camera, repeat one or name one that is not available. Each
 * capture gets its own event sink, which hands delivered frames and blocks to the processing-graph
 * helper together with a snapshot of the experiment state. The sink signals the camera's wait
 * handle on finish or error, and Perform blocks on the collected handles before it returns.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The string is the plug-in key that MultiTrackLoopEntity compares with the full type name of
    /// the DataGrabberSetup of a track's first activated channel, when it picks which pixel source
    /// to create for that track.
    /// </summary>
    [PlugIn(typeof(PixelSourceEntity), "Zenlelio.Micro.Acquisition.CameraFrameSetup")]
	public class CameraPixelSource : PixelSourceEntity
	{
        /// <summary>
        /// Set in InitializeCore. Perform asks it for each channel's markers, so Perform must not
        /// run before initialization.
        /// </summary>
        private LiMiExperimentController controller = null;
        /// <summary>
        /// Supplies the target tile position for the stage-position check in Perform.
        /// </summary>
        private TilesHelper tilesHelper = null;
        /// <summary>
        /// Passed to each capture's event sink, which forwards frames to it. When it is null, the
        /// sink drops the frames.
        /// </summary>
        private LiMiProcessingGraphHelper processingGraphHelper = null;
        /// <summary>
        /// Runs only when debug logging is on, to time the handling of each channel. It is reset
        /// after each channel's log line.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Read from the experiment run mode in InitializeCore and passed to each event sink.
        /// </summary>
        private bool isContinuous = false;

        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraPixelSource));
        private static ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(CameraPixelSource));

        /// <summary>
        /// Stage axes looked up by id in InitializeCore. Either may be null, and Perform then uses
        /// 0 as that axis position.
        /// </summary>
        MtbAxis xaxis = null;
        MtbAxis yaxis = null;

        public CameraPixelSource()
		{

        }
        /// <summary>
        /// Hides the base Track with a TrackData view. It is null when the base track is missing or
        /// of another type.
        /// </summary>
        public TrackData Track
        {
            get{ return base.Track as TrackData; }
        }

        /// <summary>
        /// Null when the experiment block is not AcquisitionBlockData.
        /// </summary>
        protected AcquisitionBlockData AcquisitionBlock
        {
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        /// <summary>
        /// Returns success with the protocol list when the track has at least one channel, and
        /// failure with no list otherwise. The list always starts with the general experiment
        /// action. In protocol mode it then holds BeginMultiChannel, the interaction markers of all
        /// activated channels in channel order, one parallel entry holding every channel's acquire
        /// entry, and EndMultiChannel. Outside protocol mode the cameras are triggered directly,
        /// and the call returns only after the collected wait handles are set.
        /// </summary>
        public override AcquisitionEntityResult Perform()
        {
            HighLevelProtocolList highLevelProtocolList = new HighLevelProtocolSerial(Context);

            bool isProtocolMode = AcquisitionBlock.IsProtocolMode();

            if (Track != null && Track.Channels != null && Track.Channels.Count != 0)
            {

                // number of activated channels
                int activatedChannels = 0;
                // The count sizes the wait-handle array, one slot per activated channel.
                foreach (ChannelData channel in Track.Channels)
                {
                    if (channel.IsActivated)
                    {
                        activatedChannels++;
                    }
                }

                // if we operate in imageacquisition mode lets perform the experiment 
                highLevelProtocolList.Add(ActionManager.Instance.PerformExperimentAction(null,isProtocolMode).Second);

                // The stage is checked only outside protocol mode and only when a tile is current.
                // The tolerance is 10 on each axis: with a target X of 500, a read position of 512
                // differs by 12 and logs a warning, while 508 passes. Only a warning is logged,
                // and acquisition goes on.
                if ((Context.ExperimentState.TilesCurrent > 0) && (!isProtocolMode))
                {
                    var positionX = xaxis == null ? 0d : xaxis.GetPosition();
                    var positionY = yaxis == null ? 0d : yaxis.GetPosition();

                    if (Math.Abs(positionX - tilesHelper.CurrentTilePosition.X) > 10 || Math.Abs(positionY - tilesHelper.CurrentTilePosition.Y) > 10)
                    {
                        userLog.WarnFormat("Stage couldn't reach target position ({0:F2}; {1:F2}) µm.\nCurrent position is ({2:F2}; {3:F2}) µm.",
                            tilesHelper.CurrentTilePosition.X,
                            tilesHelper.CurrentTilePosition.Y,
                            positionX,
                            positionY);
                    }
                }


                HighLevelProtocolParallel highLevelProtocolParallel = new HighLevelProtocolParallel(Context);
                ManualResetEvent[] waitHandle = new ManualResetEvent[activatedChannels];
                int channelIndex = 0;
                // Holds the largest ExposureTime among triggered channels, truncated to int, and
                // only feeds the error message below. Channels with 12.7 and 30.2 give 30.
                int exposureTimeMax = 0;

                if (isProtocolMode)
                {
                    highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginMultiChannel));
                }

                foreach (ChannelData channel in Track.Channels)
                {
                    if (channel.IsActivated)
                    {
                        if (log.IsDebugEnabled)
                        {
                            stopwatch.Start();
                        }

                        // Incremented before the state is cloned for the event sink, so each
                        // channel's snapshot carries its own channel number. MultiTrackLoopEntity
                        // resets this counter before each pass over the tracks.
                        Context.ExperimentState.ChannelsCurrent++;

                        var markers = controller.GetChannelMarkers(channel);
                        if (markers != null)
                        {
                            // A marker is used only when both its component and that component's
                            // interaction behavior are set. In protocol mode it is recorded, and
                            // otherwise it is executed at once, before this channel's capture
                            // starts.
                            foreach (Tuple<IHardwareComponent, string> marker in markers)
                            {
                                if (marker.Item1 != null && marker.Item1.InteractionBehavior != null)
                                {
                                    if (isProtocolMode)
                                    {
                                        highLevelProtocolList.Entries.Add(new HighLevelProtocolInteractionMarker(Context, marker.Item1, marker.Item2));
                                    }
                                    else
                                    {
                                        marker.Item1.InteractionBehavior.PerformInteractionMarker(marker.Item2);
                                    }
                                }
                            }
                        }

                        if (channel.ImagingDevice != null)
                        {
                            if (isProtocolMode)
                            {
                                // All channels' acquisitions go into the one parallel entry, which
                                // is appended only after every channel's markers.
                                highLevelProtocolParallel.Entries.Add(new HighLevelProtocolAcquireImage(Context, channel.ImagingDevice, channel.ValidatedCameraParameters));
                            }
                            else
                            {
                                // The slot is filled only after the camera check, so a non-camera
                                // device puts no handle into the wait below.

                                var exposureTimeParameter = channel.ValidatedCameraParameters.Find("ExposureTime");
                                if (exposureTimeParameter != null && exposureTimeParameter.ToDoubleValue(0) > exposureTimeMax)
                                {
                                    exposureTimeMax = (int)exposureTimeParameter.ToDoubleValue(0);
                                }

                                ICameraComponent camera = channel.ImagingDevice as ICameraComponent;
                                if (camera == null)
                                {
                                    log.DebugFormat("Channel has a non-camera imaging device, skip it");
                                    continue;
                                }

                                waitHandle[channelIndex] = channel.ImagingDevice.WaitHandle;

                                // The sink gets a clone of the experiment state taken now, along
                                // with the live state. Frames that arrive later are therefore
                                // tagged with the counters as they stood when this channel was
                                // triggered.
                                ICameraComponentEventSink eventSink = new ExperimentTaskEventSink(camera, processingGraphHelper, Context.ExperimentState.Clone() as ExperimentStateData, Context.ExperimentState, isContinuous);

                                // Returns without waiting. Completion comes back through the sink,
                                // whose Finished and Error both set the camera's wait handle.
                                camera.AcquireImageAsync(Context.ExperimentRequest.RequestId, channel.ValidatedCameraParameters, eventSink);
                            }
                        }

                        // Counts only the activated channels that reached this point, which keeps
                        // the wait-handle slots in step with the channel order.
                        channelIndex++;

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("TIMING Perform()-> {0}", stopwatch.ElapsedMilliseconds);
                            stopwatch.Reset();
                        }
                    }
                }

                if (isProtocolMode)
                {
                    highLevelProtocolList.Entries.Add(highLevelProtocolParallel);
                    highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndMultiChannel));
                }
                else
                {
                    Array.Resize(ref waitHandle, channelIndex);
                    if (waitHandle.Length > 0)
                    {
                        // WaitAll without a timeout blocks until every handle in the array is set.
                        if (!WaitHandle.WaitAll(waitHandle))
                        {
                            log.ErrorFormat("Perform(): Camera timeout after {0} ms", 2 * exposureTimeMax);
                        }
                    }
                }

                return new AcquisitionEntityResult(true, highLevelProtocolList);
            }
            return new AcquisitionEntityResult(false, null);
        }

        /// <summary>
        /// Binds the helpers from the context and checks the activated channels. Returning false
        /// stops the experiment with a user-facing error. The checks run in this order for each
        /// channel: a repeat of the reference camera, then an empty device name, then a device that
        /// HardwareManager does not contain.
        /// </summary>
        protected override bool InitializeCore()
        {
            log.Debug("InitializeCore()");

            if (Track == null)
            {
                throw new ArgumentNullException("CameraPixelSource needs valid track data!");
            }

            controller = Context.Controller as LiMiExperimentController;
            tilesHelper = Context.Get<TilesHelper>();
            processingGraphHelper = Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;

            // Camera uniqueness check:

            string tempCameraName = string.Empty;
            // The reference is the last activated channel that names a device, and the first duplicate
            // test below compares every other activated channel with that channel's name, while a
            // second compares every pair of activated channels that name a device.
            // When no channel is named, the reference name stays empty, so the first activated
            // channel with an empty name fails as a duplicate rather than as a channel without a
            // camera.
            ChannelData oldActivatedChannel = null;
            foreach (ChannelData channel in Track.Channels)
            {
                if (channel.IsActivated)
                {
                    // (1) Only the current camera within all tracks activated?
                    if (!string.IsNullOrEmpty(channel.ImagingDeviceName))
                    {
                        tempCameraName = channel.ImagingDeviceName;
                        oldActivatedChannel = channel;
                    }

                }
            }

            foreach (ChannelData channel in Track.Channels)
            {
                if (channel.IsActivated)
                {
                    // (1) Only the current camera within all tracks activated?
                    if (channel != oldActivatedChannel && channel.ImagingDeviceName == tempCameraName)
                    {
                        userLog.ErrorFormat("Two equal cameras in one track configured. Can't run this experiment.");
                        return false;
                    }
                    foreach (ChannelData otherChannel in Track.Channels)
                    {
                        if (otherChannel != channel && otherChannel.IsActivated && !string.IsNullOrEmpty(channel.ImagingDeviceName) && otherChannel.ImagingDeviceName == channel.ImagingDeviceName)
                        {
                            userLog.ErrorFormat("Two equal cameras in one track configured. Can't run this experiment.");
                            return false;
                        }
                    }
                    if (string.IsNullOrEmpty(channel.ImagingDeviceName))
                    {
                        userLog.ErrorFormat("Channel without a camera configured. Can't run this experiment.");
                        return false;
                    }
                    if (!HardwareManager.Instance.ContainsHardwareComponent(channel.ImagingDeviceName))
                    {
                        userLog.ErrorFormat("No camera '{0}' available. Can't run this experiment.", channel.ImagingDeviceName);
                        return false;
                    }

                }
            }

            // The lookups use fixed ids, and the as cast turns a missing or different component
            // into null rather than an exception.
            xaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            yaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;

            // True whenever the Continuous flag is among the run-mode flags, whatever other flags
            // are set.
            isContinuous = Context.Experiment.RunMode.HasFlag(ExperimentRunMode.Continuous);

            return true;
        }

        /// <summary>
        /// Callback target for one capture, built in Perform. It ties one camera's delivered data
        /// to the experiment state taken when that capture was triggered.
        /// </summary>
        private class ExperimentTaskEventSink : BasicCameraEventSink
        {
            private readonly ICameraComponent cameraComponent;
            private readonly LiMiProcessingGraphHelper helper;
            private readonly ExperimentStateData clonedExperimentState;
            private readonly ExperimentStateData experimentState;

            /// <summary>
            /// Only stores references. Nothing is done with the camera until it calls back.
            /// </summary>
            public ExperimentTaskEventSink(ICameraComponent cameraComponent, LiMiProcessingGraphHelper helper, ExperimentStateData clonedExperimentState, ExperimentStateData experimentState, bool isContinuous)
			{
                this.cameraComponent = cameraComponent;
                this.helper = helper;
                this.experimentState = experimentState;
                this.clonedExperimentState = clonedExperimentState;
            }

            /// <summary>
            /// Whole images need both the live state and the helper, and they are added without
            /// subset bounds. Always returns true, as does the block handler.
            /// </summary>
            public override bool NotifyImageAvailable(int imageId, object userData)
			{
                if (experimentState != null && helper != null)
                {
                    helper.AddFrame(imageId, clonedExperimentState, experimentState, null, null, null, null, cameraComponent, null);
                }
                return true;
            }

            /// <summary>
            /// Blocks need only the helper and pass their subset bounds on to AddFrame.
            /// </summary>
            public override bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
            {
                if (helper != null)
                {
                    helper.AddFrame(imageId, clonedExperimentState, experimentState, null, null, null, null, cameraComponent, bounds);
                }
                return true;
            }

            /// <summary>
            /// Setting the wait handle after the base handling releases the WaitAll in Perform.
            /// Error does the same, so a failed capture also lets Perform return.
            /// </summary>
            public override void Finished(object userData)
            {
                base.Finished(userData);
                cameraComponent.SetWaitHandle();
            }

            public override void Error(string errorId, string message, object userData)
            {
                base.Error(errorId, message, userData);
                cameraComponent.SetWaitHandle();
            }
        }
    }
}
