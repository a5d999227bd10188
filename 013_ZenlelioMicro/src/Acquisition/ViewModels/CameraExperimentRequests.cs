/*
 * Builds the hardware experiments and service requests that drive a camera in snap, live and
 * continuous modes. For each mode, a private factory creates a HardwareExperiment with one
 * brightfield channel and an image path. A public method then copies the active camera's settings
 * into it through SetCameraParameters and SetChannelProperties. A start method wraps that
 * experiment in an ExperimentCommand inside an ExecuteExperiment ServiceRequest. A stop method
 * builds an interrupt command from that start request. A stop request can only be built from the
 * request returned by the matching start method, because it reuses the controller and experiment
 * ids held in that request's payload.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.LM;
using System.IO;

using Point = System.Windows.Point;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    #region CameraExperimentRequests
    public static class CameraExperimentRequests
    {
        #region Snap
        /// <summary>
        /// Gets the experiment configured to snap an image.
        /// </summary>
        public static HardwareExperiment GetStartSnapExperiment(Camera activeCamera)
        {
            HardwareExperiment startSnapExperiment = CreateSnapExperiment();
            // Snap stores its channels in the multi-track setup rather than a live setup, so the
            // flag is false.
            SetCameraParameters(startSnapExperiment, activeCamera, useLiveInsteadOfMultiTrack: false);
            return startSnapExperiment;
        }

        /// <summary>
        /// Gets the request configured to snap an image.
        /// </summary>
        public static ServiceRequest GetStartSnapRequest(Camera activeCamera)
        {
            HardwareExperiment startLiveExperiment = GetStartSnapExperiment(activeCamera);
            ExperimentCommand startSnap = new ExperimentCommand(ExperimentManager.ControllerId, startLiveExperiment);
            // The request is created before its SenderId is set, so that its RequestId can be
            // read. The resulting id, "Snap_#" followed by the RequestId, is copied to the
            // command's ExperimentId, which the stop request reuses later.
            ServiceRequest req = new ServiceRequest("ExecuteExperiment", startSnap);
            req.SenderId = "Snap_#" + req.RequestId;
            startSnap.ExperimentId = req.SenderId;

            return req;
        }

        /// <summary>
        /// Gets the request to stop the snapping an image.
        /// </summary>
        /// <param name="startSnapRequest">The start snap request.</param>
        public static ServiceRequest GetStopSnapRequest(ServiceRequest startSnapRequest)
        {
            // Reads the ExperimentCommand back out of the start request, so the argument must be a
            // request built by GetStartSnapRequest or one carrying such a payload.
            ExperimentCommand startSnapExperimentCommand = startSnapRequest.GetPayload<ExperimentCommand>();
            // Uses the same ControllerId and ExperimentId as the start command, with
            // InterruptionModeType.Stop, so the stop addresses the experiment this snap started.
            ExperimentCommand stopSnapExperimentCommand = new ExperimentCommand(startSnapExperimentCommand.ControllerId, startSnapExperimentCommand.ExperimentId
                                                                                  , ExperimentCommand.InterruptionModeType.Stop);
            // Unlike the start request, this one uses the three-argument constructor with "Snap"
            // as its first argument, and no SenderId is set here.
            ServiceRequest stopSnapRequest = new ServiceRequest("Snap", "ExecuteExperiment", stopSnapExperimentCommand);

            return stopSnapRequest;
        }
        #endregion

        #region Live
        /// <summary>
        /// Gets the experiment configured to start live.
        /// </summary>
        public static HardwareExperiment GetStartLiveExperiment(Camera activeCamera)
        {
            HardwareExperiment startLiveExperiment = CreateLiveExperiment();
            // Live passes true, so camera settings go into the channels of the LiveSetup added by
            // CreateLiveExperiment instead of a multi-track setup.
            SetCameraParameters(startLiveExperiment, activeCamera, useLiveInsteadOfMultiTrack: true);
            return startLiveExperiment;
        }

        /// <summary>
        /// Gets the request configured to start live.
        /// </summary>
        public static ServiceRequest GetStartLiveRequest(Camera activeCamera)
        {
            HardwareExperiment startLiveExperiment = GetStartLiveExperiment(activeCamera);
            ExperimentCommand startLive = new ExperimentCommand(ExperimentManager.ControllerId, startLiveExperiment);
            ServiceRequest req = new ServiceRequest("ExecuteExperiment", startLive);
            // Same order as for snap: the RequestId is read after construction. With a RequestId
            // of 7, both the SenderId and the ExperimentId become "Live_#7".
            req.SenderId = "Live_#" + req.RequestId;
            startLive.ExperimentId = req.SenderId;

            return req;
        }

        /// <summary>
        /// Gets the request to stop the live.
        /// </summary>
        /// <param name="startLiveRequest">The start live request.</param>
        public static ServiceRequest GetStopLiveRequest(ServiceRequest startLiveRequest)
        {
            ExperimentCommand startLiveExperimentCommand = startLiveRequest.GetPayload<ExperimentCommand>();
            // Targets the running live experiment by the id copied from the start command, and no
            // new experiment is built for the stop.
            ExperimentCommand stopLiveExperimentCommand = new ExperimentCommand(startLiveExperimentCommand.ControllerId,
                                                                                  startLiveExperimentCommand.ExperimentId,
                                                                                  ExperimentCommand.InterruptionModeType.Stop);
            ServiceRequest stopLiveRequest = new ServiceRequest("Live", "ExecuteExperiment", stopLiveExperimentCommand);

            return stopLiveRequest;
        }
        #endregion

        #region Continuous
        /// <summary>
        /// Gets the experiment configured to start continuous.
        /// </summary>
        public static HardwareExperiment GetStartContinuousExperiment(Camera activeCamera)
        {
            HardwareExperiment startContinuousExperiment = CreateContinuousExperiment();
            // Continuous, like snap, writes camera settings into the channels of the multi-track
            // setup.
            SetCameraParameters(startContinuousExperiment, activeCamera, useLiveInsteadOfMultiTrack: false);
            return startContinuousExperiment;
        }

        /// <summary>
        /// Gets the request configured to start continuous.
        /// </summary>
        public static ServiceRequest GetStartContinuousRequest(Camera activeCamera)
        {
            HardwareExperiment startContinuousExperiment = GetStartContinuousExperiment(activeCamera);
            ExperimentCommand startContinuous = new ExperimentCommand(ExperimentManager.ControllerId, startContinuousExperiment);
            ServiceRequest req = new ServiceRequest("ExecuteExperiment", startContinuous);
            // The "Continuous_#" prefix keeps these ids apart from snap and live ids built from
            // the same RequestId scheme.
            req.SenderId = "Continuous_#" + req.RequestId;
            startContinuous.ExperimentId = req.SenderId;

            return req;
        }

        /// <summary>
        /// Gets the request to stop the continuous acquisition.
        /// </summary>
        /// <param name="startContinuousRequest">The start continuous request.</param>
        public static ServiceRequest GetStopContinuousRequest(ServiceRequest startContinuousRequest)
        {
            // Expects the payload of a request from GetStartContinuousRequest. Its ids are copied
            // unchanged into the stop command.
            ExperimentCommand startContinuousExperimentCommand = startContinuousRequest.GetPayload<ExperimentCommand>();
            ExperimentCommand stopContinuousExperimentCommand = new ExperimentCommand(startContinuousExperimentCommand.ControllerId,
                                                                                        startContinuousExperimentCommand.ExperimentId,
                                                                                        ExperimentCommand.InterruptionModeType.Stop);
            ServiceRequest stopContinuousRequest = new ServiceRequest("Continuous", "ExecuteExperiment",
                                                                        stopContinuousExperimentCommand);

            return stopContinuousRequest;
        }
        #endregion

        #region Private Members
        private static HardwareExperiment CreateSnapExperiment()
        {
            Log.DebugFormat("CreateSnapExperiment()");
            HardwareExperiment hardwareExperiment = new HardwareExperiment();
            // The image path is resolved when the experiment is created, so changes to the
            // save-folder options affect only experiments built afterwards.
            hardwareExperiment.ImageName = GetImageName("Snap");

            AcquisitionBlock experimentBlock = new AcquisitionBlock();
            // Builds the default dimension tree with order C, which must contain a MultiTrackSetup
            // for the direct cast below to succeed.
            AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(experimentBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);
            // The default processing graph is set up with the experiment's AutoSaveData before the
            // block is attached to the experiment.
            HardwareExperimentFactory.EnsureDefaultProcessingGraph(experimentBlock, hardwareExperiment.AutoSaveData, false, null, false);
            hardwareExperiment.CurrentExperimentBlock = experimentBlock;

            // disable ZStack
            MultiTrackSetup multiTrackSetup = (MultiTrackSetup)experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            multiTrackSetup.Tracks.Clear();                                 // Remove all tracks !!!
            // After the clear, exactly one track with one channel is added, so a snap always
            // acquires a single brightfield channel with no Z-stack, whatever the default tree
            // held.
            TrackSetup trackSetup = new TrackSetup();
            trackSetup.IsActivated = true;
            trackSetup.IsSelected = true;
            trackSetup.SelectedZStackMode = ZStackMode.No;
            ChannelSetup channelSetup = new ChannelSetup();
            channelSetup.IsActivated = true;
            channelSetup.IsSelected = true;
            // The same localized string is passed as both of the first two arguments, and the
            // contrast object's Name then becomes the channel name.
            channelSetup.SelectedChannelContrastObject = new ChannelContrastObject(Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.NonFluorescence);
            channelSetup.Name = channelSetup.SelectedChannelContrastObject.Name;
            // A transparent pseudo color goes with the NonFluorescence contrast type set on the
            // channel.
            channelSetup.PseudoColor = System.Windows.Media.Colors.Transparent;
            trackSetup.Channels.Add(channelSetup);
            multiTrackSetup.Tracks.Add(trackSetup);

            return hardwareExperiment;
        }
   
        private static HardwareExperiment CreateLiveExperiment()
        {
            Log.DebugFormat("CreateLiveExperiment()");
            HardwareExperiment hardwareExperiment = new HardwareExperiment();
            hardwareExperiment.ImageName = GetImageName("Live");
            // XOR flips UseAllObjectives and FromUiAC relative to the RunMode a new
            // HardwareExperiment starts with: a flag that is set by default is cleared, and a
            // cleared one is set.
            hardwareExperiment.RunMode ^= ExperimentRunMode.UseAllObjectives;
            hardwareExperiment.RunMode ^= ExperimentRunMode.FromUiAC;

            AcquisitionBlock experimentBlock = new AcquisitionBlock();
            // Live builds its processing graph by hand instead of using the default graph that
            // snap gets. It is an active graph whose first filter, at index 0, is a CZI file sink
            // with updates enabled.
            experimentBlock.ProcessingGraph = new ProcessingGraph() { IsActive = true };
            ((ProcessingGraph)experimentBlock.ProcessingGraph).Add(new CziFileSinkFilter("fileSink") {IsActive = true, IsUpdateEnabled = true}, index: 0);
            hardwareExperiment.CurrentExperimentBlock = experimentBlock;
            // Live adds its own AcquisitionModeSetup as a helper setup, and SetCameraParameters
            // later looks it up to store the detector parameters.
            AcquisitionModeSetup acquisitionModeSetup = new AcquisitionModeSetup(); 
            experimentBlock.HelperSetups.Add(acquisitionModeSetup);
            // Live uses a LiveSetup with one activated channel in place of a multi-track setup.
            // The LiveSetup is added to SubDimensionSetups directly, not through the dimension
            // tree helper.
            LiveSetup liveSetup = new LiveSetup();
            liveSetup.IsActivated = true;
            ChannelSetup channelSetup = new ChannelSetup();
            channelSetup.IsActivated = true;
            channelSetup.IsSelected = true;
            channelSetup.SelectedChannelContrastObject = new ChannelContrastObject(Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.NonFluorescence);
            channelSetup.Name = channelSetup.SelectedChannelContrastObject.Name;
            channelSetup.PseudoColor = System.Windows.Media.Colors.Transparent;
            liveSetup.Channels.Add(channelSetup);
            experimentBlock.SubDimensionSetups.Add(liveSetup);

            return hardwareExperiment;   
        }

        private static HardwareExperiment CreateContinuousExperiment()
        {
            Log.DebugFormat("CreateContinuousExperiment()");
            HardwareExperiment hardwareExperiment = new HardwareExperiment();
            hardwareExperiment.ImageName = GetImageName("Continuous");
            hardwareExperiment.RunMode -= ExperimentRunMode.UseAllObjectives;
            // The |= operator sets AlignPhysioSites and leaves the other RunMode flags as they
            // are.
            hardwareExperiment.RunMode |= ExperimentRunMode.AlignPhysioSites;
            AcquisitionBlock experimentBlock = new AcquisitionBlock();
            // Order TC is used for the default tree, and the direct casts below expect it to hold
            // both a TimeSeriesSetup and a MultiTrackSetup.
            AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(experimentBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC);
            experimentBlock.ProcessingGraph = new ProcessingGraph() { IsActive = true };
            // As in live, the graph is built by hand with a CZI file sink as its first filter.
            ((ProcessingGraph)experimentBlock.ProcessingGraph).Add(new CziFileSinkFilter("fileSink") {IsActive = true, IsUpdateEnabled = true}, index: 0);
            hardwareExperiment.CurrentExperimentBlock = experimentBlock;

            TimeSeriesSetup timeSeriesSetup = (TimeSeriesSetup)experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
            // The series is set to zero interval, with IsLongAsPossible on and IsFastAsPossible
            // off. No count of time points is set here.
            timeSeriesSetup.IsActivated = true;
            timeSeriesSetup.Interval = 0;
            timeSeriesSetup.IsFastAsPossible = false;
            timeSeriesSetup.IsLongAsPossible = true;
            
            MultiTrackSetup multiTrackSetup = (MultiTrackSetup)experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            multiTrackSetup.Tracks.Clear();                                 // Remove all tracks !!!
            // As for snap, one track with one brightfield channel and no Z-stack replaces whatever
            // tracks the default tree created.
            TrackSetup trackSetup = new TrackSetup();
            trackSetup.IsActivated = true;
            trackSetup.IsSelected = true;
            trackSetup.SelectedZStackMode = ZStackMode.No;
            
            ChannelSetup channelSetup = new ChannelSetup();
            channelSetup.IsActivated = true;
            channelSetup.IsSelected = true;
            channelSetup.SelectedChannelContrastObject = new ChannelContrastObject(Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),
                IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.NonFluorescence);
            channelSetup.Name = channelSetup.SelectedChannelContrastObject.Name;
            channelSetup.PseudoColor = System.Windows.Media.Colors.Transparent;
            trackSetup.Channels.Add(channelSetup);
            multiTrackSetup.Tracks.Add(trackSetup);
            return hardwareExperiment;
        }

        private static string GetImageName(string experimentType)
        {
            string saveFilePath = null;

            // IsSavePathStandardWindowsFolder, which defaults to true, chooses between the
            // ImagePath and SavingPath options as the base folder.
            if (Options.Instance.GetValue<bool>("IsSavePathStandardWindowsFolder", true))
                saveFilePath = Options.Instance.GetValue<string>("ImagePath", string.Empty);
            else
                saveFilePath = Options.Instance.GetValue<string>("SavingPath", string.Empty);

            // An empty setting, or a folder that does not exist, falls back to the local
            // application data folder, so a base folder is always produced even if the configured
            // one was removed.
            if (string.IsNullOrEmpty(saveFilePath) || !System.IO.Directory.Exists(saveFilePath))
                saveFilePath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData);

            string path = string.Empty;

            switch (experimentType)
            {
                case "Snap":
                    // Snap and Continuous each ask their own IndexedNames entry for a new .czi
                    // file name in the base folder.
                    path = ApplicationInfo.Instance.IndexedNames["Snap"].CreateNewFileName(null, saveFilePath, "czi");
                    break;

                case "Continuous":
                    path = ApplicationInfo.Instance.IndexedNames["Continuous"].CreateNewFileName(null, saveFilePath, "czi");
                    break;

                case "Live":
                    // Live always uses the same fixed file name. For a base folder C:\Data, the
                    // path is C:\Data\temp\test.live.czi on every live run.
                    path = Path.Combine(saveFilePath, "temp", "test.live.czi");
                    break;

                default:
                    // The factories here pass only the three names above. Any other string yields
                    // Undefined.czi in the base folder.
                    path = Path.Combine(saveFilePath, "Undefined.czi");
                    break;
            }

            return path;
        }

        private static void SetCameraParameters(HardwareExperiment experiment, Camera activeCamera, bool useLiveInsteadOfMultiTrack)
        {
            // The experiment is left unchanged unless its block is an AcquisitionBlock and the
            // camera is non-null and alive, so a camera that is not alive yields an experiment
            // without camera settings.
            if (experiment.CurrentExperimentBlock is AcquisitionBlock && activeCamera != null && activeCamera.IsAlive)
            {
                AcquisitionBlock experimentBlock = (AcquisitionBlock)experiment.CurrentExperimentBlock;

                // If there is no AcquisitionModeSetup, the detector parameters are skipped, but
                // the channel settings below are still applied.
                AcquisitionModeSetup setup = experimentBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (setup != null)
                {
                    // Clearing first leaves exactly one detector parameter collection: a clone of
                    // the camera's first actual parameter collection, with its meta parameters
                    // removed.
                    setup.DetectorsParameterGroup.Clear();

                    ParameterCollection detectorsParameters = activeCamera.ActualParameterGroup[0].Clone();
                    AcquisitionModeSetup.RemoveAllMetaParameter(detectorsParameters, true);
                    setup.DetectorsParameterGroup.Add(detectorsParameters);
                }

                // The flag chooses where the channels live: the LiveSetup for live, or every
                // channel of every track in the MultiTrackSetup for snap and continuous. If the
                // setup is missing, the channels are left untouched.
                if (useLiveInsteadOfMultiTrack)
                {
                    LiveSetup liveSetup = experimentBlock.GetDimensionSetup(typeof(LiveSetup)) as LiveSetup;
                    if (liveSetup != null)
                    {
                        foreach (ChannelSetup channel in liveSetup.Channels)
                        {
                            SetChannelProperties(channel, activeCamera);
                        }
                    }
                }
                else
                {
                    MultiTrackSetup multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                    if (multiTrackSetup != null)
                    {
                        foreach (TrackSetup track in multiTrackSetup.Tracks)
                        {
                            foreach (ChannelSetup channel in track.Channels)
                            {
                                SetChannelProperties(channel, activeCamera);
                            }
                        }
                    }
                }
            }
        }

        private static void SetChannelProperties(ChannelSetup channel, Camera activeCamera)
        {
            if (activeCamera != null)
            {
                // An existing CameraFrameSetup on the channel is reused and overwritten. Any other
                // DataGrabberSetup, or none, is replaced by a new CameraFrameSetup.
                CameraFrameSetup cameraFrameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                if (cameraFrameSetup == null)
                {
                    cameraFrameSetup = new CameraFrameSetup();
                    channel.DataGrabberSetup = cameraFrameSetup;
                }

                // Copies the device id and the current exposure, adjust, auto-exposure, EM gain
                // and shading-reference state, so the experiment holds the camera settings as they
                // are when it is built.
                cameraFrameSetup.SelectedImagingDevice = activeCamera.ComponentId;
                cameraFrameSetup.ExposureTime = activeCamera.ExposureTime;
                cameraFrameSetup.ExposureAdjust = activeCamera.Adjust;
                cameraFrameSetup.IsAutoExposureChecked = activeCamera.IsAutoExposure;
                cameraFrameSetup.EMGain = activeCamera.EMGain;
                cameraFrameSetup.IsShadingReferenceUsed = activeCamera.IsShadingReference;

                // To activate of deactivate the EMGain meta parameter, we have to use the concrete parameter, because the action, which is used for
                // enabling or disabling the EMGain meta parameter, is part of a concrete parameter.
                Parameter deviceParameter = cameraFrameSetup.DeviceParameters.Find("EMGain");
                // When the device parameters have no EMGain entry, nothing is activated or
                // deactivated.
                if (deviceParameter != null)
                {
                    deviceParameter.IsActivated = activeCamera.IsEMGainEnabled;
                }
            }
        }

        /// <summary>
        /// Static field initializers run before any static method of the class executes, so Log is
        /// ready in the factory methods even though it is declared last.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CameraExperimentRequests));

        #endregion
    }
    #endregion
}
