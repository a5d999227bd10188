/*
 * Carries out the commands a feedback script issues against the running experiment and the
 * microscope hardware. Run control (stop, pause, resume, jump to block) and time-series changes
 * (markers, intervals) go to ServiceManager as ServiceRequests. Stage, focus, hardware settings
 * and single device parameters are applied as ApplyParameterCollectionsAsyncRequest through
 * ActionManager.PerformImmediateAction. Exposure time is written directly into the camera
 * parameters of a channel in the running acquisition block. Failed preconditions either return
 * quietly or throw ArgumentException, so a script sees most invalid calls as exceptions.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using System;
    using System.IO;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.LM.AcquisitionEngine;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Diagnostics;

    public class FeedbackActions
    {
        private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(FeedbackActions));
        /// <summary>
        /// The experiment this instance acts on. The run-control and marker actions read its
        /// controller name, experiment ID, state and start times from it.
        /// </summary>
        private readonly ExperimentContext context;

        public FeedbackActions(ExperimentContext context)
        {
            this.context = context;
        }

        public void StopExperiment()
        {
            // Returns silently when there is no context or no current request, so a script can
            // call it outside a run without getting an error.
            if (this.context == null || this.context.ExperimentRequest == null)
            {
                return;
            }

            Logger.Info("FeedbackAction executed: StopExperiment");

            // The controller name and experiment ID identify the run. The Abort mode is the only
            // thing that sets this request apart from the pause and resume requests, which are
            // built the same way.
            ExperimentCommand command = new ExperimentCommand(this.context.Controller.Name, this.context.ExperimentRequest.Command.ExperimentId, ExperimentCommand.InterruptionModeType.Abort);
            ServiceRequest srvRStop = new ServiceRequest("ExecuteExperiment", command);
            ServiceManager.Instance.TakeServiceRequest(srvRStop);
        }
        
        public void PauseExperiment()
        {
            if (this.context == null || this.context.ExperimentRequest == null)
            {
                return;
            }

            Logger.Info("FeedbackAction executed: PauseExperiment");

            ExperimentCommand command = new ExperimentCommand(this.context.Controller.Name, this.context.ExperimentRequest.Command.ExperimentId, ExperimentCommand.InterruptionModeType.Pause);
            ServiceRequest srvRStop = new ServiceRequest("ExecuteExperiment", command);
            ServiceManager.Instance.TakeServiceRequest(srvRStop);
        }

        public void ContinueExperiment()
        {
            if (this.context == null || this.context.ExperimentRequest == null)
            {
                return;
            }

            // Resume is requested only when the current command's mode is Pause; otherwise the
            // call does nothing.
            if (this.context.ExperimentRequest.Command.CommandMode != ExperimentCommand.CommandModeType.Pause)
            {
                return;
            }

            Logger.Info("FeedbackAction executed: ContinueExperiment");

            ExperimentCommand command = new ExperimentCommand(this.context.Controller.Name, this.context.ExperimentRequest.Command.ExperimentId, ExperimentCommand.InterruptionModeType.Resume);
            ServiceRequest srvRStop = new ServiceRequest("ExecuteExperiment", command);
            ServiceManager.Instance.TakeServiceRequest(srvRStop);
        }

        public void SetMarker(string markerText)
        {
            // Sends the marker in a TimeSeriesSwitch request in Marker mode. Without a
            // context it stops after that request and publishes no state.
            TimeSeriesSwitchData switchData = new TimeSeriesSwitchData();
            switchData.SwitchMode = TimeSeriesSwitchData.Mode.Marker;
            switchData.Marker = markerText;

            Logger.InfoFormat("FeedbackAction executed: SetMarker {0}", markerText);

            ServiceRequest tsSwitchRequest = new ServiceRequest("TimeSeriesSwitch", switchData);
            ServiceManager.Instance.TakeServiceRequest(tsSwitchRequest);

            if (this.context != null)
            {
                // Force to reflect current marker value at experiment's state data. Cannot wait until data storage's callback method set value.
                ExperimentStateData experimentState = this.context.ExperimentState.Clone() as ExperimentStateData;
                // The pushed state is the Clone result with the marker and fresh timings set. The
                // times are milliseconds since the block start and since the experiment start; for
                // example, a block begun 2.5 s ago gives ElapsedTime 2500.
                experimentState.CustomMarker = markerText;
                experimentState.ElapsedTime = (int)DateTime.UtcNow.Subtract(this.context.AcquistionBlockStart).TotalMilliseconds; // add elapsed time
                experimentState.TotalElapsedTime = (int)DateTime.UtcNow.Subtract(this.context.ExperimentStart).TotalMilliseconds;

                ServiceManager.Instance.TakeResponseAsync(new ResponseTask(null, "ExperimentState", experimentState));
            }
        }

        /// <summary>
        /// The non-string overloads use ToString() with the current culture, so SetMarker(1.5)
        /// gives "1.5" or "1,5" depending on the system's number format.
        /// </summary>
        public void SetMarker(int markerText)
        {
            this.SetMarker(markerText.ToString());
        }

        public void SetMarker(bool markerText)
        {
            this.SetMarker(markerText.ToString());
        }

        public void SetMarker(double markerText)
        {
            this.SetMarker(markerText.ToString());
        }

        public void SetMarker(DateTime markerText)
        {
            this.SetMarker(markerText.ToString());
        }

        public void SetTimeSeriesInterval(double interval)
        {
            // This form treats the value as milliseconds, so SetTimeSeriesInterval(500) asks for a
            // 500 ms interval.
            this.SetTimeSeriesInterval(interval, TimeUnit.ms);
        }

        public void SetTimeSeriesInterval(double interval, TimeUnit unit)
        {
            TimeSeriesSwitchData switchData = new TimeSeriesSwitchData();
            switchData.SwitchMode = TimeSeriesSwitchData.Mode.IntervalSetting;

            // The request carries the TotalMilliseconds of the converted item, and the log shows
            // that item's ToString().
            TimeSpanUnitItem timeSpanUnit = TimeSeriesSetup.GetTimeSpanUnitItem(interval, unit);
            switchData.Interval = timeSpanUnit.TotalMilliseconds;

            Logger.InfoFormat("FeedbackAction executed: Set time series interval to {0}.", timeSpanUnit);

            // Unlike SetMarker, this request uses the three-argument constructor with an empty
            // first argument.
            ServiceRequest tsSwitchRequest = new ServiceRequest(string.Empty, "TimeSeriesSwitch", switchData);
            ServiceManager.Instance.TakeServiceRequest(tsSwitchRequest);
        }

        public void RunRepetitionScript()
        {
            ExperimentFeedbackManager.Instance.RunScript(true);
        }

        public void RunRepetitionScript(int milliSeconds)
        {
            // Blocks the calling thread for the given time before the script run is requested.
            // Thread.Sleep waits forever for -1 and throws ArgumentOutOfRangeException for other
            // negative values.
            System.Threading.Thread.Sleep(milliSeconds);
            ExperimentFeedbackManager.Instance.RunScript(true);
        }

        public void SetStagePosition(double positionX, double positionY)
        {
            // Both axes are looked up by string ID and must exist, be available and not be broken.
            // If either fails, nothing is sent and ArgumentException is thrown.
            IHardwareComponent xAxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX");
            IHardwareComponent yAxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY");

            if (xAxis == null || !xAxis.Configuration.IsAvailable || xAxis.Configuration.IsBroken || yAxis == null || !yAxis.Configuration.IsAvailable || yAxis.Configuration.IsBroken)
            {
                throw new ArgumentException("Stage device is not available or not alive!");
            }

            // Throws InvalidCastException if an axis configuration is not an Mtb
            // AxisConfiguration.
            Zenlelio.Micro.Devices.Mtb.AxisConfiguration xConfig = (Zenlelio.Micro.Devices.Mtb.AxisConfiguration)xAxis.Configuration;
            Zenlelio.Micro.Devices.Mtb.AxisConfiguration yConfig = (Zenlelio.Micro.Devices.Mtb.AxisConfiguration)yAxis.Configuration;

            // Positions are passed on with no unit conversion, so any stage that does not report
            // "µm" is refused before it can move.
            if (xConfig.PositionUnit != "µm" || yConfig.PositionUnit != "µm")
            {
                throw new ArgumentException("CAUTION: Position unit of current stage device is not µm!");
            }

            Logger.InfoFormat("FeedbackAction executed: SetStagePosition to x = {0}, y = {1}.", positionX, positionY);

            ParameterCollection parametersX = new ParameterCollection(ComponentIds.StageAxisX);
            // The value is written with ToString() in the current culture, unlike SetHardware's
            // overloads, which go through PropertyConverter.
            parametersX.Add(new Parameter("Position") { Value = positionX.ToString() });

            ParameterCollection parametersY = new ParameterCollection(ComponentIds.StageAxisY);
            parametersY.Add(new Parameter("Position") { Value = positionY.ToString() });

            // Both axes go into one group, so X and Y are applied by a single immediate action.
            ParameterCollectionGroup parameters = new ParameterCollectionGroup();
            parameters.Add(parametersX);
            parameters.Add(parametersY);

            ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(parameters));
        }

        public void SetFocusPosition(double position)
        {
            // Uses the same rules as the stage: the focus must exist, be available, not be broken
            // and use "µm". Otherwise ArgumentException is thrown and nothing moves.
            IHardwareComponent focus = HardwareManager.Instance.HardwareComponentById("MTBFocus");
            if (focus == null || !focus.Configuration.IsAvailable || focus.Configuration.IsBroken)
            {
                throw new ArgumentException("Focus device is not available or not alive!");
            }

            Zenlelio.Micro.Devices.Mtb.AxisConfiguration config = (Zenlelio.Micro.Devices.Mtb.AxisConfiguration)focus.Configuration;

            if (config.PositionUnit != "µm")
            {
                throw new ArgumentException("CAUTION: Position unit of current focus device is not µm!");
            }

            ParameterCollection focusParameters = new ParameterCollection(ComponentIds.Focus);
            focusParameters.Add(new Parameter("Position") { Value = position.ToString() });

            ParameterCollectionGroup parameters = new ParameterCollectionGroup();
            parameters.Add(focusParameters);

            Logger.InfoFormat("FeedbackAction executed: SetFocusPosition to z = {0} mu.", position);

            ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(parameters));
        }

        public void ExecuteHardwareSetting(string hardwareSettingName)
        {
            // The name is looked up in the settings pool of the experiment held by
            // ExperimentFeedbackManager, not in this instance's context.
            HardwareSetting hardwareSetting = ExperimentFeedbackManager.Instance.Experiment.HardwareSettingsPool.TryFindItemByName(hardwareSettingName);
            if (hardwareSetting == null)
            {
                throw new ArgumentException("No hardware setting with the specified name " + hardwareSettingName + " is available at the Settings pool of currently running experiment.");
            }

            Logger.InfoFormat("FeedbackAction executed: ExecuteHardwareSetting {0}.", hardwareSettingName);

            // All parameter collections of the setting are applied in one immediate action.
            ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(hardwareSetting.ParameterCollections));
        }

        public void ExecuteHardwareSettingFromFile(string hardwareSettingFilePath)
        {
            // A missing file raises ArgumentException. That error, and any error from Open or from
            // the apply request, reaches the caller through the catch, which rethrows the same
            // exception object.
            try
            {
                if (File.Exists(hardwareSettingFilePath))
                {
                    HardwareSetting hardwareSetting = new HardwareSetting();
                    hardwareSetting.Open(hardwareSettingFilePath);
                    Logger.InfoFormat("FeedbackAction executed: ExecuteHardwareSettingFromFile {0}.", hardwareSettingFilePath);
                    ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(hardwareSetting.ParameterCollections));
                }
                else
                {
                    throw new ArgumentException("No hardware setting available at the specified file path " + hardwareSettingFilePath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetHardware(string deviceName, string parameterName, string newValue)
        {
            // Four checks run in order, each throwing ArgumentException with its own message: the
            // device must be known, be controllable, be available and not broken, and have the
            // named parameter.
            IHardwareComponent device = HardwareManager.Instance.HardwareComponentById(deviceName);
            if (device == null)
            {
                throw new ArgumentException("The device " + deviceName + " is unknown to the current microscope configuration!");
            }
            
            if (!device.IsControllable)
            {
                throw new ArgumentException("The device " + deviceName + " is not controllable!");
            }

            if (!device.Configuration.IsAvailable || device.Configuration.IsBroken)
            {
                throw new ArgumentException("The device " + deviceName + " is not available or not alive!");
            }

            Parameter parameter = device.GetParameter(parameterName);
            if (parameter == null)
            {
                throw new ArgumentException("The device " + deviceName + " does not contain a controllable parameter named " + parameterName + "!");
            }

            // The fetched parameter only proves that the name exists. A new Parameter with that
            // name is built and newValue is sent unchanged.
            ParameterCollection parameters = new ParameterCollection(new ComponentId(device.ComponentId));
            parameters.Add(new Parameter(parameterName) { Value = newValue });

            ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();
            parameterGroup.Add(parameters);

            Logger.InfoFormat("FeedbackAction executed: Set parameter {0} = {1} of device {2}", parameterName, newValue, deviceName);

            ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(parameterGroup));
        }

        public void SetHardware(string deviceName, string parameterName, int newValue)
        {
            // The typed overloads turn the value into a string through PropertyConverter and then
            // go through the same checks.
            this.SetHardware(deviceName, parameterName, PropertyConverter.GetInvariantStringFromInt32(newValue));
        }

        public void SetHardware(string deviceName, string parameterName, double newValue)
        {
            this.SetHardware(deviceName, parameterName, PropertyConverter.GetInvariantStringFromDouble(newValue));
        }

        public void SetHardware(string deviceName, string parameterName, bool newValue)
        {
            this.SetHardware(deviceName, parameterName, PropertyConverter.GetInvariantStringFromBoolean(newValue));
        }

        public void SetExposureTime(int channelIndex, double exposureTimeInMs)
        {
            // This form always targets track 1.
            this.SetExposureTime(1, channelIndex, exposureTimeInMs);
        }

        public void SetExposureTime(int trackIndex, int channelIndex, double exposureTimeInMs)
        {
            // Track and channel indices are one-based: trackIndex 2 with channelIndex 1 reads
            // Tracks[1].Channels[0]. If the block is not AcquisitionBlockData the method returns
            // quietly, while missing multi-track data or an out-of-range index throws.
            AcquisitionBlockData block = context.ExperimentBlock as AcquisitionBlockData;
            if (block == null)
            {
                return;
            }

            MultiTrackData mtd = block.GetDimensionSetup(typeof(MultiTrackData)) as MultiTrackData;
            if (mtd == null)
            {
                throw new ArgumentException("No multi track data available!");
            }
            
            if (trackIndex < 1 || trackIndex > mtd.Tracks.Count)
            {
                throw new ArgumentOutOfRangeException("TrackIndex", "The provided track/channel index is not available in multi tracks collection of running acquisition block!");
            }
            
            TrackData track = mtd.Tracks[trackIndex - 1];
            if (channelIndex < 1 || channelIndex > track.Channels.Count)
            {
                throw new ArgumentOutOfRangeException("Channelndex", "The provided channel index is not available in channels collection of specified track!");
            }

            ChannelData channel = track.Channels[channelIndex - 1];
            // If the channel has no ExposureTime parameter, nothing is changed or logged.
            // Otherwise the value is written into the block's parameter object, and no hardware
            // request is sent from here.
            Parameter p = channel.ValidatedCameraParameters.Find("ExposureTime");
            if (p != null)
            {
                Logger.InfoFormat("FeedbackAction executed: Set expoure time {0} of channel {1} of track {2}", exposureTimeInMs, channelIndex, trackIndex);

                p.Value = PropertyConverter.GetInvariantStringFromDouble(exposureTimeInMs);
            }
        }

        public void JumpToBlock(int newBlockIndex)
        {
            // Zero and negative indices are ignored without error. Otherwise an ExecuteExperiment
            // request is built with the block index in place of an interruption mode.
            if (newBlockIndex > 0)
            {
                ExperimentCommand jumpCommand = new ExperimentCommand(this.context.Controller.Name, this.context.ExperimentRequest.Command.ExperimentId, newBlockIndex);
                ServiceRequest serviceJumpToBlockRequest = new ServiceRequest(string.Empty, "ExecuteExperiment", jumpCommand);

                Logger.InfoFormat("FeedbackAction executed: Jump to Block {0}", newBlockIndex);

                ServiceManager.Instance.TakeServiceRequest(serviceJumpToBlockRequest);
            }
        }

        public void JumpToNextBlock()
        {
            // Adds one to the experiment state's current block index, so block 3 leads to a
            // request for block 4.
            int currentBlockIndex = this.context.ExperimentState.BlockIndexCurrent;
            this.JumpToBlock(currentBlockIndex + 1);
        }

        public void JumpToPreviousBlock()
        {
            // Subtracts one, so from index 1 the target 0 is dropped by JumpToBlock's guard and no
            // jump happens.
            int currentBlockIndex = this.context.ExperimentState.BlockIndexCurrent;
            this.JumpToBlock(currentBlockIndex - 1);
        }
    }
}
