/*
 * Keeps focus stabilization out of the way while each time point's settings are applied.
 * Initialize fetches the focus helper from the context and reads whether the time series runs as
 * fast as possible. PreLoopAction sets the focus request state for the first time point and, in
 * fast mode, runs the high-speed recorder check. PostBeforeSettingAction pauses periodic
 * stabilization and PreAfterSettingAction restarts it, so the two act as a pair around every time
 * point. In protocol mode the helper gets the time-series protocol content and no focus request is
 * executed.
 */
using System;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionEngine
{
    [PlugIn(typeof(ITimeSeriesLoopStrategy))]
    public class TimeSeriesLoopStrategyFocus : TimeSeriesLoopStrategyBase
    {
        private FocusHelper focusHelper;
        private TimeSeriesData timeSeries;
        private bool isAsFastAsPossible;

        public override void Initialize(ExperimentContext context)
        {
            base.Initialize(context);
            // The strategy is always required, so Initialize throws rather than letting the loop
            // run without the focus helper.
            IsRequired = true;
            this.focusHelper = this.Context.Get<FocusHelper>();
            if (this.focusHelper == null)
            {
                throw new ArgumentNullException("TimeSeriesLoopStrategyFocus needs FocusHelper for correct operation!");
            }

            // get timeseries data
            var abd = context.ExperimentBlock as AcquisitionBlockData;
            // If the block is not an acquisition block, timeSeries stays null and
            // isAsFastAsPossible stays false, so PreLoopAction never runs the high-speed check.
            if (abd != null)
            {
                this.timeSeries = abd.GetDimensionSetup<TimeSeriesData>();
                this.isAsFastAsPossible = this.timeSeries.IsFastAsPossible;
            }
        }

        public override AcquisitionEntityResult PreLoopAction(HighLevelProtocolList protocol)
        {
            if (IsProtocolMode)
            {
                // Index 0 is the first time point; later points use TimeSeriesCurrent - 1 in
                // PostBeforeSettingAction.
                this.focusHelper.SetRequestStateForTimeSeriesLoop(protocol, 0);
            }

            if (this.isAsFastAsPossible)
            {
                this.focusHelper.CheckAndExecuteRequestForHighSpeedRecorderLoop(Context.Experiment.ExecutionMode);
            }

            return new AcquisitionEntityResult(true, null);
        }

        public override AcquisitionEntityResult PostBeforeSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            if (IsProtocolMode)
            {
                this.focusHelper.EnsurePeriodicStabilizationPaused(timeSeriesContent);
            }
            else
            {
                this.focusHelper.EnsurePeriodicStabilizationPaused(null);
                // Subtracting one turns the current count into the index used here; for example, a
                // current value of 3 gives index 2, matching the 0 used before the loop.
                this.focusHelper.SetRequestStateForTimeSeriesLoop(protocol, this.Context.ExperimentState.TimeSeriesCurrent - 1);
                // execute the request only AFTER the focus stabilization has been paused!
                this.focusHelper.ExecuteRequestForTimeSeriesLoop(
                    protocol,
                    this.Context.Experiment.ExecutionMode,
                    this.Context.ExperimentState.TimeSeriesCurrent - 1);
            }

            return new AcquisitionEntityResult(true, null);
        }

        public override AcquisitionEntityResult PreAfterSettingAction(HighLevelProtocolList protocol, HighLevelProtocolList timeSeriesContent)
        {
            if (IsProtocolMode)
            {
                // Matches the pause made with the same protocol content in
                // PostBeforeSettingAction.
                this.focusHelper.EnsurePeriodicStabilizationRestarted(timeSeriesContent, true);
            }
            else
            {
                // Ensure that continous refocus is restarted; this "releases" the focus device that was paused
                // during EnsurePeriodicStabilizationPaused()!
                this.focusHelper.EnsurePeriodicStabilizationRestarted(null, true);
            }
            return new AcquisitionEntityResult(true, null);
        }
    }
}
