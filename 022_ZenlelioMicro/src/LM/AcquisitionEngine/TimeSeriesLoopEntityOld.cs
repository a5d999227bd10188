/*
 * Runs a series of timed acquisitions. Each cycle applies the before-settings, optional bleaching,
 * focus handling, the child entities and the after-settings, then waits for the next slot on a
 * fixed time grid. In protocol mode it instead builds one inner protocol for a single cycle, wraps
 * it in a time series protocol entry and returns without waiting. Waiting uses two threading
 * timers and the context's ExperimentChanged event: sleepTimer ends the wait by setting the event,
 * updateTimer counts TimeToNextSnap down and sends the state, and the Interval setter cancels a
 * running wait. InitializeCore must run before Perform.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;
    using System.Threading;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// The loop entity used to simulate time series.
    /// This loop is repeated multiple times in case of a time series experiment.
    /// </summary>
    /// 
    [LoopEntity("TimeSeriesSetup")]
    public class TimeSeriesLoopEntity : LoopEntity
    {
        #region Logging members

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TimeSeriesLoopEntity));
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(TimeSeriesLoopEntity));

        #endregion Logging members

        #region Constants

        /// <summary>
        /// Period in milliseconds between updates of the time to the next snap.
        /// </summary>
        /// 
        private const int TimeToSnapUpdatePeriod = 500;

        /// <summary>
        /// Wait time in milliseconds above which the time to the next snap is updated periodically.
        /// </summary>
        /// 
        private const int TimeToSnapUpdateAfter = 3000;

        #endregion Constants

        #region Construction and Initializing

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesLoopEntity" /> class.
        /// </summary>
        /// 
        public TimeSeriesLoopEntity()
        {
            // Both timers are created disarmed, with infinite due time and period, and are armed
            // only inside Perform's wait loop. Their callbacks run on thread-pool threads, not on
            // the thread executing Perform.
            sleepTimer = new Timer(new TimerCallback(HandleSleepTimer), null, Timeout.Infinite, Timeout.Infinite);
            updateTimer = new Timer(new TimerCallback(HandleUpdateTimer), null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion Construction and Initializing

        #region Member variables

        /// <summary>
        /// Helper objekt to access focus drift data.
        /// </summary>
        /// 
        private FocusHelper focusHelper;

        /// <summary>
        /// Helper objekt to access bleaching data.
        /// </summary>
        /// 
        private BleachingHelper bleachingHelper;

        /// <summary>
        /// Timer used to do the sleep. This is necessary to avoid blocking the engine.
        /// </summary>
        /// 
        private Timer sleepTimer;

        /// <summary>
        /// Timer used to trigger updates of the sleep progress.
        /// </summary>
        /// 
        private Timer updateTimer;

        /// <summary>
        /// The index offset used for the current experiment.
        /// </summary>
        /// 
        private int timeIndexOffset;


        /// <summary>
        /// Interval between different acquisitions.
        /// </summary>
        /// 
        private double interval;

        /// <summary>
        /// Wether the relative wait time must be applied.
        /// </summary>
        /// 
        private bool applyRelativeWait;

        /// <summary>
        /// Lock object used to synchronize access to interval.
        /// </summary>
        /// 
        private object intervalLock = new object();

        /// <summary>
        /// Lock object used to synchronize access to the time to the next snap.
        /// </summary>
        /// 
        private object timeToSnapLock = new object();

        #endregion Member variables

        #region Properties

        /// <summary>
        /// Gets the actual interval used between different acquisitions.
        /// </summary>
        ///
        public double Interval
        {
            get
            {
                bool lockWasTaken = false;
                double result;
                try
                {
                    // The Enter overload with lockWasTaken, paired with the finally block,
                    // releases the lock exactly when it was acquired, even if an exception
                    // interrupts Enter.
                    Monitor.Enter(this.intervalLock, ref lockWasTaken);
                    result = this.interval;
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(this.intervalLock);
                    }
                }

                return result;
            }

            set
            {
                bool lockWasTaken = false;
                try
                {
                    // The setter holds the lock across the change check, the wake-up and the
                    // assignment, so readers of Interval never see a half-applied change.
                    Monitor.Enter(this.intervalLock, ref lockWasTaken);

                    // Check whether the interval has changed.
                    if (value != interval)
                    {
                        // Cancel wait and adopt new interval.
                        this.applyRelativeWait = true;
                        // A changed interval switches the wait loop to relative waiting and calls
                        // HandleSleepTimer directly. That disarms both timers and sets
                        // ExperimentChanged, so a blocked Perform wakes and recomputes its wait.
                        // applyRelativeWait is never reset in this class, so relative waiting
                        // stays in effect afterwards.
                        this.HandleSleepTimer(null);
                    }

                    // The value is stored after the wake-up call, but the woken thread reads
                    // Interval through the same lock, so it waits until the new value is in place.
                    this.interval = value;
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(this.intervalLock);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether a loop entity is activated.
        /// Only activated loop entities are executed during an experiment.
        /// </summary>
        /// 
        protected override bool IsActivated
        {
            get
            {
                // The entity is active only when time series data exists and is itself activated.
                return (AcquisitionBlock.TimeSeriesData() != null &&
                        AcquisitionBlock.TimeSeriesData().IsActivated);
            }
        }

        /// <summary>
        /// Gets the acquisition block for this loop entity.
        /// </summary>
        /// 
        protected AcquisitionBlockData AcquisitionBlock
        {
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        #endregion Properties

        #region Base class overrides

        /// <summary>
        /// Initializes the loop entity immediately before it is executed.
        /// This is usually the right time to acquire shared ressources.
        /// </summary>
        /// 
        /// <returns>Returns true if initialization was successful; false otherwise.</returns>
        /// 
        protected override bool InitializeCore()
        {
            #region Logging

            if (log.IsDebugEnabled)
            {
                log.Debug("InitializeCore()");
            }

            #endregion Logging

            // Get the helper objekts from the context.
            focusHelper = Context.Get<FocusHelper>();
            bleachingHelper = Context.Get<BleachingHelper>();

            if (AcquisitionBlock == null)
            {
                throw new System.ArgumentNullException("No acquisition block available!");
            }

            if (focusHelper == null)
            {
                throw new System.ArgumentNullException("TimeSeriesLoopEntity needs FocusHelper for correct operation!");
            }

            // The time index offset lets TotalTimeSeriesCurrent continue across a resumed run;
            // with an offset of 5, the first slice of this run reports 6.
            if (AcquisitionBlock.TimeSeriesData() != null)
            {
                // Handle special case of state transition from paused state to running state.
                if (this.Experiment.RunMode.HasFlag(ExperimentRunMode.IntJump))
                {
                    // We are resuming an fast forwarded experiment after just a single cycle or we
                    // are in step by step mode. As you can see, the time series loop entity was
                    // not executed at all, since we fast-forward until the first snapshot was
                    // taken. But the experiments state flags containing information about the
                    // bleaching state indicate, that the time series loop was executed at least
                    // once. So lets simply set the time series offset to 0, since, this is the
                    // first cycle we are executing...
                    this.timeIndexOffset = 0;
                }
                else
                {
                    // We need to process the time series setting now. The time series loop entity was
                    // executed at least once before. So the number of executed time slices is available
                    // from experiment context.
                    this.timeIndexOffset = Context.ExperimentState.TotalTimeSeriesCurrent;
                }

                // Validate time series parameter
                // Interval is set to minimum 2.0736e+06 seconds (24 days) => only for active time series
                if (AcquisitionBlock.TimeSeriesData().IsActivated && AcquisitionBlock.TimeSeriesData().IntervalInSeconds > 2.0736e+06)
                {
                    // 2.0736e+06 s equals 24 × 86400 s. The block's own interval is overwritten,
                    // so Perform and UpdateCore both read the clipped value.
                    AcquisitionBlock.TimeSeriesData().IntervalInSeconds = 2.0736e+06;
                    userLog.Warn("Time series interval is only supported up to 24 days. Clipped interval time to 24 days.");
                }
            }

            // TimeSeriesCurrent counts the slices of this run only, while TotalTimeSeriesCurrent
            // adds the offset.
            Context.ExperimentState.TimeSeriesCurrent = 0;

            // Cycles are not counting down the time series loop entity with long as possible setting!!!!!
            // BUT Long As Possible is only possible with endless cycles...
            if ((AcquisitionBlock.TimeSeriesData().Cycles > 0) && (!AcquisitionBlock.TimeSeriesData().IsLongAsPossible))
            {
                // A positive cycle count is reported as the total unless long-as-possible is set.
                // Zero or negative cycles, or long-as-possible, report -1 as an open-ended count.
                Context.ExperimentState.TimeSeriesCount = AcquisitionBlock.TimeSeriesData().Cycles;
            }
            else
            {
                // We don't known the time series amount, so let something like an endless loop...
                Context.ExperimentState.TimeSeriesCount = -1;
            }

 
            // Initialize the bleaching helper, if bleaching is activated...
            if ((AcquisitionBlock.BleachingData() != null) && 
                (AcquisitionBlock.BleachingData().IsActivated))
            {
                // Bleaching is prepared once per initialization, not per cycle. Perform later
                // calls PerformBleaching or builds bleaching protocols from the prepared helper.
                this.bleachingHelper.Initialize();
                this.bleachingHelper.PrepareAcquisitionBlock();
            }

            return true;
        }

        /// <summary>
        /// Adjust internal data members within existing loop entity.
        /// </summary>
        /// 
        /// <param name="oldBlock">Old experiment block.</param>
        /// <param name="newBlock">Refreshed experiment block.</param>
        /// 
        protected override void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            #region Logging

            if (log.IsDebugEnabled)
            {
                log.Debug("UpdateCore(): Updating the current time series.");
            }

            #endregion Logging

            // Cycles are not counting down the time series loop entity with long as possible setting!!!!!
            // BUT Long As Possible is only possible with endless cycles...
            if ((AcquisitionBlock.TimeSeriesData().Cycles > 0) && (!AcquisitionBlock.TimeSeriesData().IsLongAsPossible))
            {
                Context.ExperimentState.TimeSeriesCount = AcquisitionBlock.TimeSeriesData().Cycles;
            }
            else
            {
                // We don't known the time series amount, so let something like an endless loop...
                Context.ExperimentState.TimeSeriesCount = -1;
            }

            // Assigning through the property rather than the field cancels a running wait when the
            // value changed; for example, 2.5 s becomes 2500 ms.
            Interval = AcquisitionBlock.TimeSeriesData().IntervalInSeconds * 1000;
        }

        /// <summary>
        /// Performs the task of the current loop entity.
        /// </summary>
        /// 
        /// <returns>Result container for the acquisition process.</returns>
        /// 
        public override AcquisitionEntityResult Perform()
        {
            // We do it the IAF way and use a high-level protocol for execution of experiments.
            HighLevelProtocolList protocol = new HighLevelProtocolSerial(Context);

            DateTime intervalStart = default(DateTime);     // The time of the entity start.
            DateTime overallIntervalStart = default(DateTime);     // The overal time of the entity start.
            DateTime overallIntervalEnd = default(DateTime);     // The overal time of the end of first acquisition.

            // Collect performance information for adaptive scan.
            int skippedTimeSlices = 0;                      // The number of experiment intervals, that might have been missed by the experiment.
            int numPausedTimeSlices = 0;                    // Sum of paused time slices.
            int i = 0;                                      // The index of the current time slice.

            // Additional state flags for IsStateChanged.
            bool wasPaused = false;
            bool wasUpdated = false;

            // Additional state flags for sleep coordination between threads.
            long intervalElapsedTime = 0;

            // Will be set to false, when an action manager call fails.
            bool successResult = true;

            if (!IsActivated)
            {
                // Just descend the loop instead of the actual activity to preserve the embedded activities.
                AcquisitionEntityResult childResult = PerformChild();
                protocol.Entries.Add((childResult.Result as HighLevelProtocolList));

                // End loop early.
                return new AcquisitionEntityResult(childResult.Success, protocol);
            }

            // If we are running in protocol mode, we have to implement special code to
            // handle the XYZ mover component and other aspects.
            if (AcquisitionBlock.IsProtocolMode())
            {
                // These checks add error entries to the protocol instead of aborting, and protocol
                // building continues after them.
                if ((this.Parent is RegionsLoopEntity) || (this.Parent is TilesLoopEntity))
                {
                    // A time series does not make any sense for multiple acquisitions.
                    // Lets force acquisition of a single image only...
                    if (AcquisitionBlock.TimeSeriesData().Cycles < 0)
                    {
                        protocol.Entries.Add(new HighLevelProtocolError(Context, "Time series with a time duration is not possible with the given acquisition order. Please specify a time series with a determined number of cycles."));
                    }

                    if (AcquisitionBlock.TimeSeriesData().IsLongAsPossible)
                    {
                        protocol.Entries.Add(new HighLevelProtocolError(Context, "Endless time series not possible with the given acquisition order."));
                    }
                }

                // Add the AF-code.
                this.focusHelper.SetRequestStateForTimeSeriesLoop(protocol, 0);

                // Add the pre-settings.
                protocol.Add(ActionManager.Instance.PerformExperimentAction(null, true).Second);

                // ... all experiment setups ...
                HighLevelProtocolSerial innerProtocol = new HighLevelProtocolSerial(Context);

                // Add the pre-setting for the time series.
                innerProtocol.Add(ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.TimeSeriesData().BeforeSetting, true, this.Experiment.ExecutionMode).Second);

                // Add bleaching flags, if bleaching is activated...
                if (AcquisitionBlock.BleachingData().IsActivated)
                {
                    // This is a bit tricky... Performing the bleaching BEFORE the time series...
                    // In this case, we should do it BEFORE the first time slice, assuming the
                    // user took a look at the live image and started the time series after
                    // the bleaching was performed (this is more like an after event prior
                    // to the time slices, as one would expect).
                    // But this solution does not work in protocol mode... So stick to it, at
                    // least when we are in protocol mode...
                    protocol.Entries.Add(this.bleachingHelper.CreateBeforeTimeseriesBleachingProtocol());
                    // The bleaching protocol goes into the inner per-cycle protocol, while the
                    // before-series bleaching goes into the outer protocol ahead of the time
                    // series entry.
                    innerProtocol.Entries.Add(this.bleachingHelper.CreateBleachingProtocol());
                }

                // Pause the periodic stabilization
                this.focusHelper.EnsurePeriodicStabilizationPaused(innerProtocol);

                // This INDIRECTLY executes the focus correction
                innerProtocol.Entries.Add(PerformChild().Result as HighLevelProtocolList);

                // Restart the periodic stabilization
                this.focusHelper.EnsurePeriodicStabilizationRestarted(innerProtocol, true);

                // Add the post-setting for the time series.
                innerProtocol.Add(ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.TimeSeriesData().AfterSetting, true, ActionManager.Mode.Now).Second);

                // Add the actual time series protocol to the outer protocol.
                protocol.Entries.Add(new HighLevelProtocolTimeSeries(Context, innerProtocol, AcquisitionBlock.TimeSeriesData()));
                // Protocol mode returns here with success: no timers are armed, no interval is set
                // and no waiting happens in this method.
                return new AcquisitionEntityResult(true, protocol);
            }

            //// Begin normal execution of time series in whole experiment mode.

            // Compute the interval between experiment steps.
            this.interval = AcquisitionBlock.TimeSeriesData().IntervalInSeconds * 1000;

            //// Start of execution loop.

            // Remember the original experiment start time.
            overallIntervalStart = DateTime.UtcNow;

            //// Start of iteration loop.

            for (i = 0; (i < AcquisitionBlock.TimeSeriesData().Cycles) || (AcquisitionBlock.TimeSeriesData().DurationInSeconds >= 0) || (AcquisitionBlock.TimeSeriesData().IsLongAsPossible); ++i)
            {
                // The loop ends by its cycle count only when duration is negative and
                // long-as-possible is off. Otherwise it is left only through a terminating state
                // change, a failed child or an exceeded duration.
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("+++++++++++++++++++++++++++++++++ TIME SLICE: {0}", i);
                }

                // Remember the original interval start time to retrieve the processing time.
                intervalStart = DateTime.UtcNow;

                // Get the change information from the experiment.
                // This is done at least once per iteration.
                if (this.MyIsStateChanged(Context.ExperimentState, intervalStart, out wasPaused, out wasUpdated, ref numPausedTimeSlices))
                {
                    // Terminate the experiment.
                    break;
                }

                // Both counters are one-based; for example, offset 5 and i = 0 give a total of 6
                // and a current value of 1.
                Context.ExperimentState.TotalTimeSeriesCurrent = i + this.timeIndexOffset + 1;

                Context.ExperimentState.TimeSeriesCurrent = i + 1;

                // Perform all actions BEFORE the time series.
                ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.TimeSeriesData().BeforeSetting, false, Experiment.ExecutionMode);

                // Perform bleaching if activated...
                if (AcquisitionBlock.BleachingData().IsActivated)
                {
                    // Bleaching receives the zero-based slice index of this run, not the offset
                    // total.
                    this.bleachingHelper.PerformBleaching(i);
                }

                // NOTE Assume a bad delay between sending the AF request and accessing the AF values.
                // But we do not have tiles at the same time as time series.

                // Pause the periodic stabilization
                this.focusHelper.EnsurePeriodicStabilizationPaused(protocol);

                // Set the state for the AF...
                this.focusHelper.SetRequestStateForTimeSeriesLoop(protocol, i);

                // We need to careful place code for execution of the AFD correction
                this.focusHelper.ExecuteRequestForTimeSeriesLoop(protocol, Experiment.ExecutionMode, i);

                // Do NOT use chained _wait_ for execution of continual axis here.
                successResult = PerformChild().Success;

                // Restart the periodic stabilization
                this.focusHelper.EnsurePeriodicStabilizationRestarted(protocol, true);

                // Perform all actions AFTER the time series
                // Expert user experience: We do not want to turn on the fluo lamp (here the parameters will set ndfilter to 100 percent),
                // if we do not run the time series loop (fast forwarding). As the FFF sets the abs height, to suppress
                // "abs height moves" during FFF we should not turn on the FL lamp in FFF.
                ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.TimeSeriesData().AfterSetting, false, ActionManager.Mode.Now);

                // A failed child stops the series after the after-settings were applied, and no
                // wait follows.
                if (!successResult)
                {
                    break;
                }

                // Check to get out of the loop. It is necessary to handle
                // the case of starting with a certain delay.
                if ((AcquisitionBlock.TimeSeriesData().DurationInSeconds >= 0) &&
                    (!(AcquisitionBlock.TimeSeriesData().IsLongAsPossible)))
                {
                    DateTime now = DateTime.UtcNow;
                    TimeSpan span = now.Subtract(overallIntervalStart);
                    // In duration mode, elapsed time since the first slice decides the end: with
                    // 60 s, the first slice finishing past 60000 ms stops the series.
                    if (span.TotalMilliseconds > (AcquisitionBlock.TimeSeriesData().DurationInSeconds * 1000))
                    {
                        // We have to adjust the counter due to continue statement.
                        i++;
                        // i is raised by hand because break skips the loop's ++i; afterwards i
                        // equals the number of slices run, which the logging below uses.
                        break;
                    }
                }

                // Skip waiting after last time slice, because there are no other experiment steps planed.
                // The Context.ExperimentState.TotalTimeSeriesCurrent may be zero after the resuming, because
                // resuming of the experiment does not really invoke the experiment loop.
                // Thus in the case of resuming in "Interval jump" state the intermediate images
                // were not taken, but the snap commands are available in the experiment, the
                // line below will be true - this avoids waiting for the last image to be taken
                if ((i < (AcquisitionBlock.TimeSeriesData().Cycles - 1)) ||
                    (AcquisitionBlock.TimeSeriesData().DurationInSeconds >= 0) ||
                    (AcquisitionBlock.TimeSeriesData().IsLongAsPossible))
                {
                    //// Start of wait loop.

                    do
                    {
                        // Calculate the time to wait to reach the new interval.
                        intervalElapsedTime = 0;

                        // Relative time slice - to trigger immediately
                        // if the snapping did take to long.
                        double relativeTimeSlice = this.Interval - DateTime.UtcNow.Subtract(intervalStart).TotalMilliseconds;

                        // Absolute time slice - controls the next execution
                        // time to be in necessary interval.
                        double absoluteTimeSlice = ((overallIntervalStart.Ticks + ((((i + 1) + numPausedTimeSlices) + skippedTimeSlices) * ((long)(this.Interval * 10000))) - DateTime.UtcNow.Ticks) / 10000);

                        // We could use intervalStart instead of DateTime.UtcNow, if we ignore
                        // the fact about the "long as possible" mode, were we adjust our loop counter.

                        // Skipping some time slices. But do this only, if the Experiment.Interval is a
                        // nonzero value, otherwise all intermediate images are faster executed.
                        if ((absoluteTimeSlice < 0) && (this.Interval > 0))
                        {
                            // Some time was exceeded, some timeslices are skipped by loop counter.
                            int eliminated = (int)Math.Floor(-absoluteTimeSlice / (double)this.Interval);
                            // Slot k lies at overallIntervalStart + k × Interval, with k = i + 1 +
                            // paused + skipped and 10000 ticks per ms. If that slot passed, whole
                            // missed intervals are skipped: with 1000 ms and a slot 2500 ms late,
                            // floor(2.5) = 2, so no sleep happens now and the next target moves
                            // 2000 ms later.
                            skippedTimeSlices += eliminated;

                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Perform():   slices skipped: {0} and total: {1}", eliminated, skippedTimeSlices);
                            }
                        }

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Perform(): Needed time {0} msec", DateTime.UtcNow.Subtract(intervalStart).TotalMilliseconds);

                            log.DebugFormat("Perform():   rel. WAIT {0} msec {1}", relativeTimeSlice, this.applyRelativeWait ? "(apply)" : string.Empty);
                            log.DebugFormat("Perform():   abs. WAIT {0} msec {1}", absoluteTimeSlice, this.applyRelativeWait ? string.Empty : "(apply)");
                        }

                        // Use relative _wait time_ if it has changed ...
                        intervalElapsedTime = (long)(this.applyRelativeWait ? relativeTimeSlice : absoluteTimeSlice);

                        // If there is still time to go - sleep beneath...
                        if (intervalElapsedTime > 0)
                        {
                            Context.ExperimentChanged.Reset();
                            // The wait is the relative value (Interval minus this slice's
                            // duration) only after the Interval setter saw a change; otherwise it
                            // is the grid-based absolute value. A wait of zero or less skips
                            // sleeping and goes straight to the state check.
                            if (intervalElapsedTime > TimeToSnapUpdateAfter)
                            {
                                // Only waits over 3000 ms show a countdown. updateTimer sends the
                                // value and then lowers it by 500, so a 4200 ms wait reports 4200,
                                // 3700, 3200 and so on.
                                Context.ExperimentState.TimeToNextSnap = intervalElapsedTime;
                                // A due time of 0 makes the first update fire at once, and the
                                // period of 500 repeats it.
                                updateTimer.Change(0, TimeToSnapUpdatePeriod); // So the timer fires first...
                            }

                            // Easy code - no need to see the ticks count down...
                            sleepTimer.Change(intervalElapsedTime, -1);

                            // Wait until timer fires or the sleep is aborted by an experiment
                            // state change notification (which sets the interval to zero).
                            // The event is reset before WaitOne so an earlier signal cannot end
                            // this wait. The wait ends when HandleSleepTimer sets the event or a
                            // state change notification sets it.
                            Context.ExperimentChanged.WaitOne();

                            // The countdown is cleared and the updates are stopped whichever
                            // signal ended the wait.
                            lock (this.timeToSnapLock)
                            {
                                Context.ExperimentState.TimeToNextSnap = 0;
                            }
                            updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        }

                        // Get the change information from the experiment.
                        // This might be done multiple times within an iteration.
                        if (this.MyIsStateChanged(Context.ExperimentState, intervalStart, out wasPaused, out wasUpdated, ref numPausedTimeSlices))
                        {
                            // Terminate the experiment.
                            break;
                        }

                        // A pause or update keeps the wait loop running. The wait is recomputed,
                        // and pause slices added by MyIsStateChanged move the absolute slot later.
                        if (wasUpdated)
                        {
                            // Adjust interval to update value.
                            Interval = AcquisitionBlock.TimeSeriesData().IntervalInSeconds * 1000;
                        }

                        // Stay in the waiting loop as long as the experiment state allows it
                        // and either the experiment was paused or the interval was changed.
                    } while (wasUpdated || wasPaused); // End of wait loop.
                }
            } // End of experiment loop.

            overallIntervalEnd = DateTime.UtcNow;

            #region Logging

            if (log.IsDebugEnabled)
            {
                double protocolTime = (overallIntervalEnd.Subtract(overallIntervalStart).TotalMilliseconds) + (intervalElapsedTime > 0 ? intervalElapsedTime : 0);
                // The average divides elapsed time plus any last positive wait by slices run plus
                // paused slices; for example, 10000 ms over 9 slices and 1 paused slice gives 1000
                // ms, or 1 Hz.
                double averageInterval = protocolTime / (i + numPausedTimeSlices);
                log.InfoFormat("Perform(): Total time        : {0:F2} msec", overallIntervalEnd.Subtract(overallIntervalStart).TotalMilliseconds);
                log.InfoFormat("Perform(): Measured interval : {0:F2} msec", averageInterval);
                log.InfoFormat("Perform(): Measured frequency: {0:F2} Hz", 1000 / averageInterval);
            }

            #endregion Logging

            // The protocol stays empty in this direct mode; success reflects the last child
            // result.
            return new AcquisitionEntityResult(successResult, protocol);
        }

        /// <summary>
        /// Releases unmanaged and, optionally, managed resources.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to 
        /// release only unmanaged resources.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            // This pattern is described in the msdn:
            // http://msdn.microsoft.com/en-us/library/ms244737(v=vs.120).aspx

            // Check to see if Dispose has already been called.
            if (!base.Disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose timers.
                    if (sleepTimer != null)
                    {
                        // Timers are disposed only when disposing is true and only once, guarded
                        // by base.Disposed. The fields are set to null so a repeated release skips
                        // them.
                        sleepTimer.Dispose();
                        sleepTimer = null;
                    }

                    if (updateTimer != null)
                    {
                        updateTimer.Dispose();
                        updateTimer = null;
                    }
                }

                base.Disposed = true;
            }
        }

        #endregion Base class overrides

        #region private and protected methods

        /// <summary>
        /// IsStateChanged() of the base class adapted to handle indirectly paused
        /// state (i.e. PRE-Paused state). A continual time series is at the PRE-Paused
        /// state, when the interval between two snaps _and_ the snap itself are NOT
        /// yet executed. In this state the experiment controls can be modified to
        /// make the experiment environment ready for IsPaused state. The change
        /// notification of the PRE-Paused state can be detected by the time series
        /// only; other loopEntities and sublevels do not evaluate this flag. IsPaused
        /// state is a pausing happening not within the time series but within a loop
        /// shorter length.
        /// The effective controls of PRE-Paused state can be summarized as follows:
        /// (1) Continually moving axis are stopped using HaltGoto()
        /// (2) Live blink is turned off (via LL protocoll)
        /// (3) Focus correction is turned off (not yet implemented)
        /// (4) Irrelevant device are halted (NOT relevant for continual time series)
        /// (5) Irrelevant devices are disabled (NOT relevant for continual time series)
        /// IsPaused state leads to the same controlling, but the additional flags
        /// wasPaused is returned to the calling frame.
        /// </summary>
        /// <param name="experimentState">The current experiment state.</param>
        /// <param name="intervalStart">The start time of the current interval.</param>
        /// <param name="wasPaused">Set to true, if the experiment was paused.</param>
        /// <param name="wasUpdated">Set to true, if the experiment was updated.</param>
        /// <param name="timeSlicesPaused">The number of time slices spent in pause state.</param>
        /// <returns>True, if the experiment has to be terminated; false otherwise.</returns>
        protected bool MyIsStateChanged(ExperimentStateData experimentState, DateTime intervalStart, out bool wasPaused, out bool wasUpdated, ref int timeSlicesPaused)
        {
            // The out flags are cleared first, so callers never see values left from an earlier
            // call.
            wasPaused = false;
            wasUpdated = false;

            // These two flags are never dealt with "relatively" to the loop entity...
            // So this code is still valid.
            bool isPaused;
            bool isUpdated;

            // Only the base class's terminating result ends the series; pause and update are
            // passed on through the out flags.
            if (IsStateChanged(experimentState, out isPaused, out isUpdated))
            {
                return true;
            }

            if (isPaused)
            {
                wasPaused = true;

                // The duration spent in pause state by rounded numbers of interval time
                // is necessary to compensate the PAUSE state caused time slice negligence.
                if (AcquisitionBlock.TimeSeriesData().IntervalInSeconds > 0)
                {
                    // Whole intervals elapsed since this slice started are added; for example,
                    // 3700 ms with a 1 s interval adds 3. This is skipped when the interval is
                    // zero, which would otherwise divide by zero.
                    timeSlicesPaused += (int)Math.Floor(DateTime.UtcNow.Subtract(intervalStart).TotalMilliseconds / (AcquisitionBlock.TimeSeriesData().IntervalInSeconds * 1000));
                }

                log.DebugFormat("MyIsStateChanged():   paused slices: {0}", timeSlicesPaused);
            }

            if (isUpdated)
            {
                // wasUpdated makes Perform reread the interval and stay in its wait loop.
                wasUpdated = true;
            }

            return false; // TERMINATE THE EXPERIMENT ONLY!!!! when state is CANCELED...
        }
        
        /// <summary>
        /// Handles an firing of the sleep timer.
        /// </summary>
        /// 
        /// <param name="data">Time out data for the loop timer.</param>
        /// 
        private void HandleSleepTimer(object data)
        {
            // Set sleep timer to highest priority to ensure fast respond of the
            // interrupting SetExperimentStateCommand.
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;

            // Disable sleep timer.
            sleepTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // Both timers are disarmed and TimeToNextSnap is zeroed before the event is set, so
            // the woken Perform finds no countdown running.
            Context.ExperimentState.TimeToNextSnap = 0;

            // Disable update timer.
            updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
            
            // Release waiting thread.
            Context.ExperimentChanged.Set();
        }

        /// <summary>
        /// Handles an firing of the update timer.
        /// </summary>
        /// 
        /// <param name="data">Time out data for the loop timer.</param>
        /// 
        private void HandleUpdateTimer(object data)
        {
            // Update sleep time.
            this.SendExperimentState(true);
            // The current value is sent before it is lowered, so the first update reports the full
            // wait computed in Perform.
            lock (this.timeToSnapLock)
            {
                if (Context.ExperimentState.TimeToNextSnap > 0)
                {
                    Context.ExperimentState.TimeToNextSnap -= TimeToSnapUpdatePeriod;
                }
            }
        }

        #endregion private and protected methods
    }
}
