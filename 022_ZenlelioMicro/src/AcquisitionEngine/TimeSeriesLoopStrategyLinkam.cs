/*
 * Drives a simulated heating stage from the time-series loop and decides when the loop may take
 * each image. Initialize picks one of three modes from the setup, starts a shared simulation at 20
 * °C and starts a 500 ms poll timer. PreLoopAction sends the ramp target. Each poll reads the
 * temperature, records changes as event markers and sets the snap event when a temperature step or
 * the limit is reached. PreBeforeSettingAction blocks the loop until the snap event or the
 * experiment-changed event fires. A manual snap request from the service manager sets both events
 * and is acknowledged in PreAfterSettingAction. Once the limit has been held for the hold time,
 * less paused minutes, the poll requests a loop break.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Timers;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Timer = System.Timers.Timer;

namespace Zenlelio.Micro.AcquisitionEngine
{
    [PlugIn(typeof(ITimeSeriesLoopStrategy))]
    public class TimeSeriesLoopStrategyLinkam : TimeSeriesLoopStrategyBase
    {
        /// <summary>
        /// TempLaps snaps on temperature steps and at the limit, and Manual waits for a snap
        /// request. TimeLaps has no case in PreBeforeSettingAction, so in that mode the loop never
        /// waits on the snap event.
        /// </summary>
        private enum Mode
        {
            TempLaps,
            TimeLaps,
            Manual
        }

        /// <summary>
        /// Moves a temperature toward a target by a fixed step on every timer tick and raises
        /// events on each change and when the target is reached.
        /// </summary>
        private class Simulation
        {
            /// <summary>
            /// Tick length in milliseconds; also used to convert the rate per minute into a step
            /// per tick.
            /// </summary>
            private const int TimeStep = 250;
            /// <summary>
            /// Tolerance in °C; a temperature closer than this to the target is treated as reached.
            /// </summary>
            private const double Eps = 0.01;

            private Timer timer = new Timer();
            private double targetTemperature;
            private double changeRate;

            public event PropertyChangedEventHandler CurrentValueChanged;

            public event PropertyChangedEventHandler TargetValueReached;

            public double Temperature { get; private set; }

            public bool IsTargetTemperatureReached { get; private set; }

            /// <summary>
            /// Only sets the temperature and wires the timer; ticks begin with the first
            /// SetTemperatureAsync call.
            /// </summary>
            public void Start(double startTemperature)
            {
                this.Temperature = startTemperature;

                this.timer.Interval = TimeStep;
                this.timer.Elapsed += SimulationTimer_Elapsed;
                this.timer.AutoReset = true;
            }

            public void Stop()
            {
                this.timer.Stop();
            }

            /// <summary>
            /// Example: a rate of 10 °C/min gives 10 × 250 / 60000 ≈ 0.0417 °C per tick. With rate
            /// 0 and the current temperature as target, the next tick snaps to the target and
            /// reports it reached; Pause relies on this.
            /// </summary>
            public void SetTemperatureAsync(double temperature, double rate)
            {
                // Convert rate from °C/min to °C/250ms and take abs
                // (sign doe not matter in this method)
                this.changeRate = Math.Abs(rate * TimeStep / 60000);
                
                this.targetTemperature = temperature;

                this.IsTargetTemperatureReached = false;
                // Starting an already running timer has no further effect, so repeated calls only
                // change the target and the step.
                this.timer.Start();
            }

            private void SimulationTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                // Once the target is reached, ticks do nothing until the next SetTemperatureAsync
                // clears the flag; the timer keeps running.
                if (this.IsTargetTemperatureReached)
                {
                    return;
                }

                // Example: from 20 °C toward 21 °C at 0.0417 °C per tick takes about 24 ticks,
                // roughly 6 s, before the difference drops below Eps.
                if (Math.Abs(this.Temperature - this.targetTemperature) >= Eps)
                {
                    this.Temperature += Math.Min(this.changeRate, Math.Abs(this.targetTemperature -
                        this.Temperature)) * Math.Sign(this.targetTemperature - this.Temperature);
                    OnCurrentValueChanged("Temperature");
                }
                else
                {
                    // Snapping to the exact target removes any rounding left over from the steps.
                    this.Temperature = this.targetTemperature;
                    this.IsTargetTemperatureReached = true;
                    Log.DebugFormat("SimulationTimer_Elapsed() Reached traget temperature -> {0} °C",
                        this.targetTemperature);
                    OnCurrentValueChanged("Temperature");
                    OnTargetValueReached("Temperature");
                }
            }

            private void OnCurrentValueChanged(string parameterName)
            {
                // Copying the delegate to a local keeps the null check and the call on the same
                // handler list, since this runs on a timer thread.
                var handler = this.CurrentValueChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(parameterName));
                }
            }

            private void OnTargetValueReached(string parameterName)
            {
                var handler = this.TargetValueReached;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(parameterName));
                }
            }
        }

        /// <summary>
        /// Poll period in milliseconds for Timer_Elapsed.
        /// </summary>
        private const int PollTime = 500;
        private static readonly ILog2 Log =
            Log4NetWrapper.GetLogger(typeof(TimeSeriesLoopStrategyLinkam));
        /// <summary>
        /// Set by the poll at temperature steps and at the limit, and by manual snap requests.
        /// Cleared in PreBeforeSettingAction after each wait.
        /// </summary>
        private readonly ManualResetEvent snap = new ManualResetEvent(false);
        /// <summary>
        /// Holds snap first and ExperimentChanged second, so WaitAny returns 0 for a snap and 1 for
        /// an experiment change.
        /// </summary>
        private readonly List<ManualResetEvent> snapAndExperimentChanged = new List<ManualResetEvent>();
        private MetadataHelper metaDataHelper;
        private Timer timer;
        /// <summary>
        /// Set on the service-request thread and cleared in PreAfterSettingAction once the done
        /// response has been sent.
        /// </summary>
        private volatile bool manualSnapRequested;
        private LinkamRampData ramp;
        private TimeSeriesData timeSeries;
        private TempSeriesData tempSeries;
        private Mode mode;
        private bool isHeating;
        private bool isLimitReached;
        private volatile bool isRampStarted;
        private bool isPaused;
        /// <summary>
        /// Increased on each Resume after the limit is reached and subtracted from the time held at the limit.
        /// </summary>
        private double totalPausedTimeInMinutes;
        private DateTime pauseStart;
        /// <summary>
        /// Number of the next temperature step to snap; it starts at 1 after the first image.
        /// </summary>
        private int tempLapseIndex;
        /// <summary>
        /// Stays null until the limit is first seen; once set, the limit snap does not fire again.
        /// </summary>
        private DateTime? limitReachedDate;
        /// <summary>
        /// The base temperature from which every step is measured; while it is null, the step test
        /// in Timer_Elapsed is false.
        /// </summary>
        private double? firstTempLapseTemperature;
        /// <summary>
        /// Last values written as metadata; only changes larger than 0.01 are written again.
        /// </summary>
        private double? lastStoredTemperature;
        private double? lastStoredPressure;
        /// <summary>
        /// Static, so all instances drive the same simulated stage and its temperature carries over
        /// between experiments.
        /// </summary>
        private static Simulation simulation;

        public override void Initialize(ExperimentContext context)
        {
            base.Initialize(context);
            var abd = context.ExperimentBlock as AcquisitionBlockData;
            if (abd != null)
            {
                this.ramp = abd.GetHelperSetup<LinkamRampData>();
                // Without an activated ramp, nothing below runs and the strategy does no work.
                IsRequired = this.ramp != null && this.ramp.IsActivated;
                if (IsRequired)
                {
                    this.tempSeries = abd.GetHelperSetup<TempSeriesData>();
                    this.timeSeries = abd.GetDimensionSetup<TimeSeriesData>();

                    this.metaDataHelper = Context.Get<MetadataHelper>();

                    this.snapAndExperimentChanged.Add(this.snap);
                    this.snapAndExperimentChanged.Add(Context.ExperimentChanged);

                    // Decide which operation mode should be used: Temperature Laps (where temperature -> image),
                    // Time Laps (where time loop) or Manual (user clicks a button to take an image)
                    if (this.tempSeries != null && this.tempSeries.IsActivated)
                    {
                        this.mode = Mode.TempLaps;
                        // As the Resume() function below may already trigger archive recording, we need the interval time to be 0 to avoid the
                        // acquisition engine waiting in that mode. Both values should normally be 0 because they are computed from the DateTime settings
                        this.timeSeries.Interval = 0;
                        this.timeSeries.IntervalInSeconds = 0;
                    }
                    else if (double.IsNaN(this.timeSeries.Interval))
                    {
                        this.mode = Mode.Manual;
                    }
                    else
                    {
                        // Any interval that is not NaN, including 0, selects TimeLaps.
                        this.mode = Mode.TimeLaps;
                    }

                    // Forced true in every mode; this strategy ends the loop with the loop-break
                    // request set in Timer_Elapsed after the hold time.
                    this.timeSeries.IsLongAsPossible = true;

                    if (simulation == null)
                    {
                        simulation = new Simulation();
                        // 20 °C is used only when the simulation is first created; later
                        // experiments start from the last simulated temperature.
                        simulation.Start(20);
                    }

                    // Poll temperature and other settings in regular intervals
                    this.timer = new Timer();
                    this.timer.Interval = PollTime;
                    this.timer.Enabled = true;
                    this.timer.AutoReset = true;
                    this.timer.Elapsed += Timer_Elapsed;
                    // Polling starts in Initialize, before the loop, so metadata is written from
                    // the start, on timer threads.
                    this.timer.Start();

                    Log.DebugFormat("Initialize(): Mode is '{0}'", this.mode);

                    ServiceManager.Instance.ServiceRequestAvailable +=
                        this.ServiceManager_ServiceRequestAvailable;
                }
            }
        }

        /// <summary>
        /// Detaches the service handler and stops both the poll timer and the shared simulation
        /// timer.
        /// </summary>
        public override void Uninitialize()
        {
            ServiceManager.Instance.ServiceRequestAvailable -=
                this.ServiceManager_ServiceRequestAvailable;
            this.timer.Stop();
            this.timer = null;
            simulation.Stop();
        }

        /// <summary>
        /// The poll keeps writing metadata during a pause but skips the step, limit and hold checks
        /// while isPaused is set.
        /// </summary>
        public override void Pause()
        {
            this.isPaused = true;
            this.pauseStart = DateTime.Now;
            Log.DebugFormat("Pause(): Set current temperature as target (with a zero rate)");
            simulation.SetTemperatureAsync(simulation.Temperature, 0);
        }

        public override void Resume()
        {
            this.isPaused = false;
            // Example: a 3-minute pause adds 3.0 to the total, which delays the end of the hold by
            // 3 minutes.
            if (this.limitReachedDate.HasValue)
            {
                this.totalPausedTimeInMinutes += DateTime.Now.Subtract(this.pauseStart).TotalMinutes;
            }
            Log.DebugFormat("Resume(): total pause time: {0} minutes", this.totalPausedTimeInMinutes);
            Log.DebugFormat("Resume(): Set ramp limit as temperature target (with ramp rate)");
            // Always retargets the ramp limit at the ramp rate, whatever the mode.
            simulation.SetTemperatureAsync(this.ramp.Limit, this.ramp.Rate);
        }

        public override AcquisitionEntityResult PreLoopAction(HighLevelProtocolList protocol)
        {
            if (IsProtocolMode)
            {
                // Protocol mode only records an error entry; no ramp is sent.
                protocol.Entries.Add(new HighLevelProtocolError(Context, string.Format(
                    CultureInfo.InvariantCulture, "Linkam heating stage is not supported.")));
                return null;
            }

            // Direction is fixed once, from the temperature before the ramp starts. For example,
            // at 20 °C a limit of 80 means heating and a limit of 5 means cooling.
            this.isHeating = ramp.Limit > simulation.Temperature;
            simulation.SetTemperatureAsync(this.ramp.Limit, this.ramp.Rate);
            this.isRampStarted = true;
            return null;
        }

        public override AcquisitionEntityResult PreBeforeSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            if (IsProtocolMode)
            {
                return null;
            }

            switch (this.mode)
            {
                case Mode.TempLaps:
                case Mode.Manual:
                    // In temperature laps mode the very first temperature (FirstTempLapseTemperature) isn't the stage temperature
                    // but the last temperature before this experiment where acquisition was started. This initial temperature is not
                    // known in PreLoadAction because the temperature change request was sent there. So we wait until the first
                    // temperature value returns from the simulation to use it for the first temperature lap (could also be handled 
                    // in Timer_Elapsed().
                    if (this.mode == Mode.TempLaps && !this.firstTempLapseTemperature.HasValue)
                    {
                        var temperature = 0d;
                        var pressure = 0d;
                        temperature = simulation.Temperature;
                        this.firstTempLapseTemperature = temperature;
                        this.tempLapseIndex = 1;

                        WriteMetadataAndInformClient(temperature, pressure);

                        Log.DebugFormat("PreBeforeSettingAction() Temperature: {0} °C -> First Temp step -> Snap", temperature);
                        // Take an image but skip the wait for the Manual and Time Lapse operation mode that happens after this.
                        // For the manual mode this is intended. For the Time Lapse mode we already wait in Timer_Elapsed() for the next time we
                        // need an image. See hint below.
                    }
                    else if (!this.manualSnapRequested)
                    {
                        // Blocks the loop thread until a snap or an experiment change. A pending
                        // manual snap skips this because the request has already set both events.
                        int idx = WaitHandle.WaitAny(snapAndExperimentChanged.ToArray());
                        Log.DebugFormat("PreBeforeSettingAction() idx           : {0}", idx);
                        Log.DebugFormat("PreBeforeSettingAction() snap-handle   : {0}", this.snap.WaitOne(0));
                        Log.DebugFormat("PreBeforeSettingAction() changed-handle: {0}", Context.ExperimentChanged.WaitOne(0));
                    }
                    // Note: We need to reset this here because in Time Lapse mode this wait may happen if event in both
                    // Timer_Elapsed and manual snap is sent which would cause the experiment to be bascailly done.
                    // This again will cause that we skip the wait here in all operation modes.
                    Context.ExperimentChanged.Reset();
                    this.snap.Reset();
                    break;
            }

            return new AcquisitionEntityResult(true, null);
        }

        public override AcquisitionEntityResult PreAfterSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            if (IsProtocolMode)
            {
                return null;
            }

            // Release the processing service from the manual-snap wait loop
            if (this.manualSnapRequested)
            {
                this.manualSnapRequested = false;
                // Answers the "TempProfileSnap" request that set manualSnapRequested, after this
                // image's settings have been applied.
                ServiceManager.Instance.TakeServiceResponseAsync(null, "TempProfileSnapDone", null);
            }

            return new AcquisitionEntityResult(true, null);
        }

        public override AcquisitionEntityResult PostLoopAction(HighLevelProtocolList protocol)
        {
            if (IsProtocolMode)
            {
                protocol.Entries.Add(new HighLevelProtocolError(Context, string.Format(
                    CultureInfo.InvariantCulture, "Linkam heating stage is not supported.")));
                return null;
            }

            return new AcquisitionEntityResult(true, null);
        }

        private void ServiceManager_ServiceRequestAvailable(object sender, Zenlelio.Micro.Devices.ServiceRequestAvailableEventArgs e)
        {
            if (e.Request.Id == "TempProfileSnap")
            {
                // Sets the command mode to Stop and signals both events, which wakes the wait in
                // PreBeforeSettingAction. The flag makes PreAfterSettingAction send the done
                // response.
                Context.ExperimentRequest.Command.CommandMode = ExperimentCommand.CommandModeType.Stop;
                this.manualSnapRequested = true;
                Context.ExperimentChanged.Set();
                this.snap.Set();
                Log.DebugFormat("ServiceManager_ServiceRequestAvailable() Got manual request -> Snap");
            }
        }

        /// <summary>
        /// Pressure is always 0 here, so a pressure value is written only on the first poll.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var temperature = 0d;
            var pressure = 0d;

            temperature = simulation.Temperature;

            Log.DebugFormat("Timer_Elapsed() Temperature: {0} °C", temperature);

            WriteMetadataAndInformClient(temperature, pressure);

            if (this.isPaused)
            {
                return;
            }

            // Check if the next temperature lap is reached (in both heating and cooling mode) -> take an image
            if (this.mode == Mode.TempLaps && !this.isLimitReached
                && ((this.isHeating && temperature >= this.firstTempLapseTemperature + (this.tempLapseIndex * this.tempSeries.TemperatureStep))
                    || (!this.isHeating && temperature <= this.firstTempLapseTemperature - (this.tempLapseIndex * this.tempSeries.TemperatureStep))
                    )
                )
            {
                Log.DebugFormat("Timer_Elapsed() Reached {0}. temperature step -> Snap", this.tempLapseIndex);
                this.tempLapseIndex++;
                this.snap.Set();
            }

            // Check for the temperature limit (in both heating or cooling mode) 
            if (!this.isLimitReached && this.isRampStarted)
            {
                // Latches: once the simulation reports the target, later changes to its flag do
                // not clear isLimitReached.
                this.isLimitReached = simulation.IsTargetTemperatureReached;
            }

            // In case the temperature limit is reached the very first time -> take an image
            if (this.isLimitReached && !this.limitReachedDate.HasValue)
            {
                Log.DebugFormat("Timer_Elapsed() Reached temperature limit");
                // Only TempLaps snaps at the limit; every mode records the time the limit was
                // reached.
                if (this.mode == Mode.TempLaps)
                {
                    this.snap.Set();
                    Log.DebugFormat("Timer_Elapsed() Reached temperature limit -> Snap");
                }
                this.limitReachedDate = DateTime.Now;
            }

            // In case the defined hold time is reached after the temperature limit -> finish the experiment
            if (this.isLimitReached && this.limitReachedDate.HasValue)
            {
                // Calculate hold time as the time from limit reached to now - time already spend in pause
                if (DateTime.Now.Subtract(this.limitReachedDate.Value).TotalMinutes - this.totalPausedTimeInMinutes
                    >= this.ramp.HoldTime)
                {
                    Log.DebugFormat("Timer_Elapsed() Reached temperature hold time");
                    this.IsLoopBreakRequested = true;
                }
            }
        }

        /// <summary>
        /// Example: with 25.00 °C stored, a reading of 25.005 is skipped and 25.02 is written. If
        /// neither value changed, no marker or response is sent.
        /// </summary>
        private void WriteMetadataAndInformClient(double temperature, double pressure)
        {
            // Write metadata in the Event Track for when the temperature or status has changed
            DateTime now = DateTime.UtcNow;

            var sentMetadata = false;
            var metadata = new LinkamRecordingEventMetadata();
            if (!this.lastStoredTemperature.HasValue
                || Math.Abs(temperature - this.lastStoredTemperature.Value) > 0.01)
            {
                metadata.Temperature = temperature;
                this.lastStoredTemperature = temperature;
                sentMetadata = true;
            }
            if (!this.lastStoredPressure.HasValue
                || Math.Abs(pressure - this.lastStoredPressure.Value) > 0.01)
            {
                metadata.Pressure = pressure;
                this.lastStoredPressure = pressure;
                sentMetadata = true;
            }

            if (sentMetadata)
            {
                // The marker is added with a 0.5 duration at the UTC time taken on entry, and the
                // same metadata is also sent as a service response.
                var st = new XStorage("LinkamRecording");
                st.SaveElementData(metadata);
                metaDataHelper.AddEventMarker(
                    MarkerInformationData.MarkerType.EventMarker, st, 0.5, now, null);
                
                // Update the processing device in case the user looks at the finished experiment again
                ServiceManager.Instance.TakeServiceResponseAsync(null, "LinkamRecording", metadata);
            }
        }
    }
}
