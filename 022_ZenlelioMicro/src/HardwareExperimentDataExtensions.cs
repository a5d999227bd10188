/*
 * Answers questions about a whole experiment by scanning its blocks: whether any activated
 * acquisition block uses tiles or line scanning, whether the run is continuous, and how many time
 * points it yields in total. It also writes the full before and after settings to the debug log.
 * Only activated AcquisitionBlockData blocks count, and execute blocks are considered only when
 * logging. All readings go through the block extension methods, so missing dimension setups appear
 * as deactivated defaults.
 */
namespace Zenlelio.Micro
{
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.LM.AcquisitionEngine;

    /// <summary>
    /// A set of extension methods for the <see cref="HardwareExperimentData"/> class.
    /// </summary>
    public static class HardwareExperimentDataExtensions
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareExperimentData));

        public static bool IsTilesAcquisition(this HardwareExperimentData experiment)
        {
            foreach (var singleBlock in experiment.ExperimentBlocks)
            {
                var block = singleBlock as AcquisitionBlockData;
                if (block != null && block.IsActivated)
                {
                    var regionsData = block.RegionsData();
                    if (regionsData != null && regionsData.IsActivated)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An activated focus map counts as a line scan too, so either setup being activated on any
        /// activated acquisition block gives true.
        /// </summary>
        public static bool IsLineScanAcquisition(this HardwareExperimentData experiment)
        {
            foreach (var singleBlock in experiment.ExperimentBlocks)
            {
                var block = singleBlock as AcquisitionBlockData;
                if (block != null && block.IsActivated)
                {
                    var lineScanData = block.LineScanData();
                    var focusMapData = block.FocusMapData();
                    if ((lineScanData != null && lineScanData.IsActivated) || (focusMapData != null && focusMapData.IsActivated))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsContinuous(this HardwareExperimentData experiment)
        {
            return experiment.RunMode.HasFlag(ExperimentRunMode.Continuous);
        }

        /// <summary>
        /// Walks the blocks in BlockExecutionOrder, whose entries are 1-based indices into
        /// ExperimentBlocks. Each activated acquisition block adds its Cycles when its time series
        /// is activated, or 1 when it has none. Other blocks add nothing. An activated time series
        /// with Cycles of 0 or less, or set to IsLongAsPossible, stops the walk and makes the
        /// result -1. Example: with order [2, 1], block 2 with 5 cycles and block 1 without a time
        /// series give 6. If block 1 were IsLongAsPossible instead, the result would be -1.
        /// </summary>
        public static int GetTotalTimeSeriesCount(this HardwareExperimentData experiment)
        {
            int count = 0;
            bool isTimeSeriesEndless = true;

            for (int index = 0; index < experiment.BlockExecutionOrder.Count; index++)
            {
                // An order entry of 0, or one above the block count, makes this index throw.
                var block = experiment.ExperimentBlocks[experiment.BlockExecutionOrder[index] - 1] as AcquisitionBlockData;
                if (block != null && block.IsActivated)
                {
                    if (block.TimeSeriesData().IsActivated)
                    {
                        if (block.TimeSeriesData().Cycles > 0 && !block.TimeSeriesData().IsLongAsPossible)
                        {
                            count += block.TimeSeriesData().Cycles;
                        }
                        else
                        {
                            isTimeSeriesEndless = false;
                            break;
                        }
                    }
                    else
                    {
                        count++;
                    }
                }
            }

            // Only the break above clears the flag, so -1 marks a count with no finite end.
            if (!isTimeSeriesEndless)
            {
                count = -1;
            }

            Log.DebugFormat("GetTotalTimeSeriesCount(): TotalTimeSeriesCount: {0}", count);

            return count;
        }

        /// <summary>
        /// Does nothing unless debug logging is on. Settings are written in nesting order. The
        /// experiment's before settings come first. Then, for each activated acquisition block,
        /// come its before settings, the time series before settings, each activated track's before
        /// and after settings, the time series after settings and the block's after settings. The
        /// experiment's after settings come last. The numeric argument grows 2, 4, 8 with depth.
        /// </summary>
        public static void Debug(this HardwareExperimentData experiment, string comment)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}", comment);

                int j = 0;
                experiment.BeforeSetting.Debug("Before experiment setting:", 2);

                for (int i = 0; i < experiment.ExperimentBlocks.Count; i++)
                {
                    var block = experiment.ExperimentBlocks[i] as AcquisitionBlockData;
                    var executeBlock = experiment.ExperimentBlocks[i] as ExecuteBlockData;

                    if (block != null && block.IsActivated)
                    {
                        // j counts only activated acquisition blocks, so numbering starts at 0 and
                        // skips execute and inactive blocks.
                        Log.DebugFormat("  {0}. Acquisitionblock:", j++);
                        block.BeforeSetting.Debug("Before acqusition block settings:", 4);

                        if (block.TimeSeriesData().IsActivated)
                        {
                            block.TimeSeriesData().BeforeSetting.Debug("Before time series settings:", 4);
                        }

                        int tracks = 0;
                        foreach (TrackData track in block.MultiTrackData().Tracks)
                        {
                            if (track.IsActivated)
                            {
                                // Inactive tracks take no number, so three tracks with the middle
                                // one off are logged as 0 and 1.
                                Log.DebugFormat("      {0}. Track:", tracks++);
                                track.BeforeSetting.Debug("Before track settings:", 8);
                                track.AfterSetting.Debug("After track settings:", 8);
                            }
                        }

                        if (block.TimeSeriesData().IsActivated)
                        {
                            block.TimeSeriesData().AfterSetting.Debug("After time series settings:", 4);
                        }

                        block.AfterSetting.Debug("After acqusition block settings:", 4);
                    }
                    else if (executeBlock != null && executeBlock.IsActivated)
                    {
                        executeBlock.Setting.Debug($"{(executeBlock.IsAsynchronous ? "Async." : "Sync.")} execution block settings:", 2);
                    }
                }

                experiment.AfterSetting.Debug("After experiment setting:", 2);
                // Closes the section with a rule as long as the heading; a 5-character comment
                // gives "=====".
                Log.DebugFormat(new string('=', comment.Length));
            }
        }
    }
}
