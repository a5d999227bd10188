/*
 * Streams live images from every activated camera channel of an acquisition block into the
 * processing graph until the experiment state reports a change. InitializeCore must run first: it
 * loads the camera live setup and the processing graph helper that Perform relies on, counts
 * activated channels into the experiment state, and rejects setups with duplicate, missing or
 * unavailable cameras. Perform applies each channel's validated parameters, attaches a private
 * event sink per camera and starts live acquisition. It then polls for a state change every 100 ms
 * and stops every camera. Each sink forwards frames to the graph with the shared experiment state
 * and counts images, which Perform uses to log frame rates.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using static Zenlelio.Micro.Hardware.ActionManager;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Live synchron pixel source entity.
    /// </summary>
    [PlugInAttribute(typeof(PixelSourceEntity), "Zenlelio.Micro.Acquisition.LiveSetup")]
    public class CameraLivePixelSource : PixelSourceEntity
    {
        /// <summary>
        /// A log2 instance to log events and exceptions for the current class out
        /// to a log2 data target (appender).
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CameraPixelSource));

        /// <summary>
        /// A log2 instance to log user events and exceptions for the current class out
        /// to a log2 data target (appender).
        /// </summary>
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(CameraPixelSource));

        /// <summary>
        /// Dimension setup object
        /// </summary>
        private CameraLiveData cameraLiveData;

        /// <summary>
        /// A processing graph helper object
        /// </summary>
        private LiMiProcessingGraphHelper processingGraphHelper;

        /// <summary>
        /// Initializes a new instance of the CameraLivePixelSource class.
        /// </summary>
        public CameraLivePixelSource()
        {
        }

        /// <summary> 
        /// Gets the accuisition block data of the entity 
        /// </summary> 
        protected AcquisitionBlockData AcquisitionBlock
        {
            get
            {
                // Returns null when the experiment block is of another type, because the as-cast
                // does not throw.
                return this.ExperimentBlock as AcquisitionBlockData;
            }
        }

        /// <summary>
        /// Performs the task. This method is called by the owner.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public override AcquisitionEntityResult Perform()
        {
            Log.Debug("Perform()");

            // If the live setup is missing or has no channels, the step reports failure without
            // touching any camera.
            if (this.cameraLiveData == null || this.cameraLiveData.Channels == null || this.cameraLiveData.Channels.Count == 0)
            {
                return new AcquisitionEntityResult(false);
            }
            
            // One sink is kept per started camera so that its frame counter can be reported after
            // acquisition ends; the start time opens the span used for those rates.
            var sinks = new List<CameraLiveEventSink>();
            var startTime = DateTime.UtcNow;

            foreach (ChannelData channel in this.cameraLiveData.Channels)
            {
                // The same filter is applied again in the stop loop below, so both loops visit the
                // same set of devices.
                if (!channel.IsActivated || channel.ImagingDevice == null)
                {
                    continue;
                }

                // Counts every activated channel that has a device, including channels skipped
                // just below because their device is not a camera.
                Context.ExperimentState.ChannelsCurrent++;

                // Parameters are pushed before the sink is attached and live mode starts, so the
                // first streamed frames already use the channel's validated settings.
                if (channel.ImagingDevice is CameraComponent)
                {
                    ((CameraComponent)channel.ImagingDevice).SetParameters(channel.ValidatedCameraParameters, null, null, "CameraLivePixelSource_SetParameters");
                }

                var dataGrabber = channel.ImagingDevice as ICameraComponent;
                if (dataGrabber == null)
                {
                    Log.DebugFormat("Channel has a IDataGrabberComponent that is not a camera, skip it");
                    continue;
                }
                
                // Constructing the sink registers it as a listener on the camera. It receives the
                // same experiment state object that Perform polls below.
                var sink = new CameraLiveEventSink(dataGrabber, this.processingGraphHelper, this.Context.ExperimentState);
                sinks.Add(sink);

                string errorMsg;
                // A failed start ends the step at once, with the camera's message stored in Error.
                if (!dataGrabber.StartLiveSync(new ParameterCollection(), sink, null, out errorMsg))
                {
                    this.Error = errorMsg;
                    return new AcquisitionEntityResult(false);
                }
            }

            // ActiveWaitForStateChanged
            bool changed;
            // Waits on the calling thread and checks every 100 ms, so the step stays in live mode
            // for an open-ended time until this returns true; the changed value is not used
            // afterwards.
            while (!IsStateChangedAsync(this.Context.ExperimentState, out changed))
            {
                System.Threading.Thread.Sleep(100);
            }

            // The end time is taken before the cameras are stopped, so the measured span covers
            // only the live period.
            var endTime = DateTime.UtcNow;

            foreach (ChannelData channel in this.cameraLiveData.Channels)
            {
                if (!channel.IsActivated || channel.ImagingDevice == null)
                {
                    continue;
                }

                var dataGrabber = channel.ImagingDevice as ICameraComponent;
                if (dataGrabber == null)
                {
                    Log.DebugFormat("Channel has a IDataGrabberComponent that is not a camera, skip it");
                    continue;
                }

                string errorMsg;
                // The stop message is not inspected, so the step's result depends only on the
                // start phase.
                dataGrabber.StopLiveSync(out errorMsg);
            }

            // The statistics are written at info level but only when debug logging is enabled.
            if (Log.IsDebugEnabled)
            {
                var totalMilliseconds = endTime.Subtract(startTime).TotalMilliseconds;
                Log.InfoFormat("Perform(): Total time        : {0:F2} msec", totalMilliseconds);
                for (int i=0; i < sinks.Count; ++i)
                {
                    // Adding one to the frame count keeps the divisor above zero for a sink with
                    // no frames. For example, 10000 ms with 99 frames gives 10000 / 100 = 100 ms
                    // per frame, which is 1000 / 100 = 10 Hz.
                    var averageInterval = totalMilliseconds / (sinks[i].Counter + 1);
                    Log.InfoFormat("Perform(): Sink {0}: Acquired frames   : {1}", i, sinks[i].Counter);
                    Log.InfoFormat("Perform(): Sink {0}: Measured interval : {1:F2} msec", i, averageInterval);
                    Log.InfoFormat("Perform(): Sink {0}: Measured frequency: {1:F2} Hz", i, 1000.0 / averageInterval);
                }
            }

            return new AcquisitionEntityResult(true);
        }

        /// <summary>
        /// Performs the Initialize operation of the current entity.
        /// </summary>
        /// <returns>true if the operation was successful; otherwise, false.</returns>
        protected override bool InitializeCore()
        {
            Log.Debug("InitializeCore()");

            // contains camera setups for new cameras?
            this.cameraLiveData = this.AcquisitionBlock.GetDimensionSetup<CameraLiveData>();
            // Only a LiMiProcessingGraphHelper is accepted; any other helper type counts as
            // missing and aborts initialization below.
            this.processingGraphHelper = this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;

            // These checks throw instead of returning false, so a missing setup or helper reaches
            // the caller of the initialize operation as an exception.
            if (this.cameraLiveData == null)
            {
                throw new ArgumentNullException("CameraLivePixelSource needs CameraLiveData for correct operation!");
            }

            if (this.processingGraphHelper == null)
            {
                throw new ArgumentNullException("CameraLivePixelSource needs ProcessingGraphHelper for correct operation!");
            }

            // workaround currently multiple cameras are not supported by the live setup engine
            // to get this runned we select the last activated camera as device
            var cameraDeviceName = string.Empty;
            ChannelData cameraDeviceChannelData = null;
            // After this loop the chosen channel is the last activated channel that names a
            // device. ChannelsCount grows by the number of such channels, on top of whatever the
            // state already held.
            foreach (ChannelData channelData in this.cameraLiveData.Channels)
            {
                if (channelData.IsActivated && !string.IsNullOrEmpty(channelData.ImagingDeviceName))
                {
                    cameraDeviceName = channelData.ImagingDeviceName;
                    cameraDeviceChannelData = channelData;
                    this.Context.ExperimentState.ChannelsCount++;
                }
            }
            // end of workaround

            var cameraNames = new HashSet<string>();
            foreach (ChannelData channelData in this.cameraLiveData.Channels)
            {
                // Only activated channels are validated; a deactivated channel may name any device
                // or none.
                if (channelData.IsActivated)
                {
                    // only one camera should be selected
                    if ((channelData != cameraDeviceChannelData && channelData.ImagingDeviceName == cameraDeviceName) || !cameraNames.Add(channelData.ImagingDeviceName ?? string.Empty))
                    {
                        // Fails the whole setup when any other activated channel uses the chosen
                        // channel's device name, or when any two activated channels name the
                        // same camera.
                        UserLog.ErrorFormat("Two equal cameras in one track configured. Can't run this experiment.");
                        return false;
                    }

                    // channel has to be configured
                    if (string.IsNullOrEmpty(channelData.ImagingDeviceName))
                    {
                        UserLog.ErrorFormat("Channel without a camera configured. Can't run this experiment.");
                        return false;
                    }

                    // camera has to be available
                    if (!HardwareManager.Instance.ContainsHardwareComponent(channelData.ImagingDeviceName))
                    {
                        // Each activated channel's device must be registered with the hardware
                        // manager under its name.
                        UserLog.ErrorFormat("No camera '{0}' available. Can't run this experiment.", channelData.ImagingDeviceName);
                        return false;
                    }
                }
            }

            // Reached only when no activated channel failed one of the checks above.
            return true;
        }

        /// <summary>
        /// Interface implementation for ICameraEventListener
        /// </summary>
        private class CameraLiveEventSink : BasicCameraEventSink, ICameraEventListener
        {
            /// <summary>
            /// A log2 instance to log events and exceptions for the current class out
            /// to a log2 data target (appender).
            /// </summary>
            private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CameraLiveEventSink));

            /// <summary>
            /// The camera whose frames and blocks this sink forwards, and whose wait handle it
            /// signals at the end.
            /// </summary>
            private readonly ICameraComponent cameraComponent;
            private readonly LiMiProcessingGraphHelper processingGraphHelper;
            /// <summary>
            /// The same experiment state object that Perform polls, passed along with every frame.
            /// </summary>
            private ExperimentStateData state;
            /// <summary>
            /// Counts only whole images; block notifications do not add to it.
            /// </summary>
            private int counter;

            /// <summary>
            /// Initializes a new instance of the CameraEventSink class.
            /// </summary>
            /// <param name="cameraComponent">The camera component.</param>
            /// <param name="helper">A camera processing graph helper</param>
            /// <param name="state">The experiment state</param>
            public CameraLiveEventSink(ICameraComponent cameraComponent, LiMiProcessingGraphHelper helper, ExperimentStateData state)
            {
                this.cameraComponent = cameraComponent;
                this.processingGraphHelper = helper;
                this.state = state;

                // The camera object must be of type Camera, because the direct cast throws
                // otherwise; this happens during Perform, when the sink is built.
                var camera = (Camera)cameraComponent.Camera;
                camera.AddEventListener(null, this);
            }

            public int Counter
            {
                get
                {
                    return this.counter;
                }
            }

            /// <summary>
            /// Ignores camera events.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="args">Any arguments.</param>
            public void OnCameraEvent(object sender, CameraEventArgs args)
            {
                // empty by intend
            }

            /// <summary>
            /// Called when the new image is available.
            /// </summary>
            /// <param name="imageId">Id of the Image.</param>
            /// <param name="userData">User data which could associate this event with you calling sequence.</param>
            /// <returns>True if this image should be kept inside the camera, False otherwise.</returns>
            public override bool NotifyImageAvailable(int imageId, object userData)
            {
                if (this.processingGraphHelper != null)
                {
                    // Each image goes to the processing graph with the experiment state in two
                    // argument positions and the owning camera. Returning true asks the camera to
                    // keep the image.
                    this.processingGraphHelper.AddFrame(imageId, this.state, this.state, null, null, null, null, this.cameraComponent, null);
                }

                this.counter++;
                return true;
            }

            /// <summary>
            /// Called just before a data request is fulfilled internally. If event processing is finished a unblocking call must be made to the provided MataData object.
            /// </summary>
            /// <param name="imageId">Id of the Image.</param>
            /// <param name="userData">User data which could associate this event with you calling sequence.</param>
            /// <param name="eventData">Some data which was registered by a previous data request.</param>
            /// <param name="bounds">Valid channels of the block</param>
            /// <returns>true if this block should be kept inside the camera, false otherwise.</returns>
            public override bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
            {
                if (this.processingGraphHelper != null)
                {
                    // Blocks take the same route as images but carry their subset bounds, and they
                    // are not counted.
                    this.processingGraphHelper.AddFrame(imageId, this.state, this.state, null, null, null, null, this.cameraComponent, bounds);
                }

                return true;
            }

            /// <summary>
            /// Called when the data collection is finished.
            /// </summary>
            /// <param name="userData">User data which could associate this event with you calling sequence.</param>
            public override void Finished(object userData)
            {
                base.Finished(userData);
                // After the base handling, the camera component's wait handle is signalled; Error
                // below does the same, so both outcomes signal it.
                this.cameraComponent.SetWaitHandle();
            }

            /// <summary>
            /// Some asynchronuous errors were detected.
            /// </summary>
            /// <param name="errorId">A system wide unique identfier for a specific type of error.</param>
            /// <param name="message">A human readable error message.</param>
            /// <param name="userData">User data which could associate this event with you calling sequence.</param>
            public override void Error(string errorId, string message, object userData)
            {
                base.Error(errorId, message, userData);
                this.cameraComponent.SetWaitHandle();
            }
        }
    }
}
