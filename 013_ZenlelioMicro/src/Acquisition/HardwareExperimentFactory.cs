/*
 * Builds reduced copies of a hardware experiment for shortened, snap, continuous,
 * interval-validation and preview-scan runs, and keeps the experiment's named hardware settings in
 * step with the places that reference them. Each Get...Experiment method clones its input, records
 * the original run mode, prunes blocks and setups, and then runs shared private steps in a fixed
 * order: unused elements, tracks and channels, acquisition mode device settings, and last the
 * hardware settings pool. The pool step filters the settings, splits shared ones, and adapts the
 * settings of tracks that use direct devices. A processing graph is reloaded from a settings file
 * and tuned to each block's active setups. Other members adapt experiments to license limits and
 * to the channel-free option, asking the user through an event log entry when needed.
 */
using System;

using System.Collections.Generic;



using System.IO;

using System.Linq;

using System.Text;

using Zenlelio.Micro.Analyzing.Regions;

using Zenlelio.Micro.Diagnostics;

using Zenlelio.Micro.Acquisition.Processing;

using Zenlelio.Micro.Acquisition.Processing.Analysis;

using CyriTix;

using Zenlelio.Micro.LM;

using Zenlelio.Micro.Graphics;

using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Utilities;

using Zenlelio.Micro.Devices;

using Zenlelio.Micro.Devices.ApoTome;

using Zenlelio.Micro.Devices.Mtb;

using Zenlelio.Micro.Devices.VivaTome;

using Zenlelio.Micro.Devices.Yokogawa;

using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition

{
    /// <summary>

    /// Hardware Experiment factory helper class

    /// </summary>

    public static class HardwareExperimentFactory

    {
        /// <summary>
        /// Name of the factory default before-setting: the scan experiment stores its before settings under it (017 scan-profile wizard).
        /// </summary>
        public const string BeforeHardwareSettingName = "HardwareBefore";


        /// <summary>
        /// Shared logger for this static class. In the code here only GetProcessingGraphFromFile
        /// writes to it, to report a missing graph file or a load that threw.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareExperimentFactory));

        /// <summary>

        /// Gets a shortened clone of the input experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> Shortened experiment clone </returns>

        public static HardwareExperiment GetShortenedExperiment(HardwareExperiment experiment)

        {

            // Every Get...Experiment method rejects a null input with NotSupportedException rather
            // than ArgumentNullException, so callers that catch by exception type must expect that
            // type.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // All changes below are made on the clone, so the caller's experiment object is not
            // modified. OriginalRunMode is copied before any flag changes, so the flags as they
            // were before shortening remain readable on the result.
            HardwareExperiment shortenedExperiment = (HardwareExperiment)experiment.Clone();

            // Remember the original run mode before overwriting it with forced values

            shortenedExperiment.OriginalRunMode = shortenedExperiment.RunMode;

            #region Invoke Post Run Mode

            // Both flags are added with bitwise OR. That is idempotent, so an experiment that
            // already carries FixedSnap or SnapExperiment keeps the same value.
            shortenedExperiment.RunMode |= ExperimentRunMode.FixedSnap;

            shortenedExperiment.RunMode |= ExperimentRunMode.SnapExperiment;

            #endregion

            // First delete experiment blocks which are not chosen for execution

            if (!shortenedExperiment.IsSegmented)

            {

                // A segmented experiment keeps all of its blocks. Otherwise only the block equal
                // to CurrentExperimentBlock survives, and the execution order is reset to that
                // single block, so the loop below usually sees one block.
                ClearUnselectedExperimentBlocks(shortenedExperiment);

            }

            // Then shorten remaining experiment blocks

            int currentAcquisitionBlockCount = 0;

            // Non-acquisition blocks pass through the loop untouched. currentAcquisitionBlockCount
            // counts the acquisition blocks that survived pruning and is used after the loop,
            // where SegmentedMap is dropped only when exactly one remains.
            foreach (ExperimentBlockBase adjustedExperimentBlock in shortenedExperiment.ExperimentBlocks)

            {

                AcquisitionBlock adjustedAcquisitionBlock = adjustedExperimentBlock as AcquisitionBlock;

                if (adjustedAcquisitionBlock != null)

                {

                    currentAcquisitionBlockCount++;

                    // With the AllowPauseAcquisition option missing, the default false applies and
                    // the block's run mode is left unchanged. Otherwise Pause is ORed in, which
                    // keeps all other block flags.
                    if (Options.Instance.GetValue("AllowPauseAcquisition", false))

                    {

                        adjustedAcquisitionBlock.RunMode |= AcquisitionBlockRunMode.Pause;

                    }

                    // Deactivate temperature and linkam for short blocks

                    TempSeriesSetup tempSeriesSetup = adjustedAcquisitionBlock.GetHelperSetup(typeof(TempSeriesSetup)) as TempSeriesSetup;

                    // Only helper setups that exist and are currently activated are switched off.
                    // The same guard is used for the ramp setup below. Setups that are absent or
                    // already inactive are left exactly as they are.
                    if (tempSeriesSetup != null && tempSeriesSetup.IsActivated)

                    {

                        tempSeriesSetup.IsActivated = false;

                    }

                    LinkamRampSetup linkamRampSetup = adjustedAcquisitionBlock.GetHelperSetup(typeof(LinkamRampSetup)) as LinkamRampSetup;

                    if (linkamRampSetup != null && linkamRampSetup.IsActivated)

                    {

                        linkamRampSetup.IsActivated = false;

                    }

                    // Make time point interactive for short blocks

                    TimeSeriesSetup timeSeriesSetup = adjustedAcquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

                    // Only an activated time series is made interactive. An inactive one is left
                    // as is. Interval, duration and the start and stop modes are never changed
                    // here, unlike in the continuous and validation paths.
                    if (timeSeriesSetup != null && timeSeriesSetup.IsActivated && !timeSeriesSetup.IsInteractive)

                    {

                        timeSeriesSetup.IsInteractive = true;

                    }

                    // The order of these calls matters. Unused elements are cleared before
                    // CheckConsistency, so a regions setup that CheckConsistency later deactivates
                    // keeps its sample holder. The processing graph is built last, so it sees the
                    // final activation of regions, Z-stack, and the half pupil setup that
                    // AdaptDimensionTree may have moved.
                    ClearUnusedElements(adjustedAcquisitionBlock);

                    CheckConsistency(adjustedAcquisitionBlock);

                    ResetVivaTomeImageAveraging(adjustedAcquisitionBlock);

                    AdaptRegionsSetupProperties(adjustedAcquisitionBlock);

                    AdaptDimensionTree(adjustedAcquisitionBlock);

                    // respectExistingProcessingGraph is true here, so a block that already carries
                    // a graph keeps it and only blocks without one receive the default graph. The
                    // analysis script is read from the passed experiment and is null unless its
                    // feedback setting reports that an analysis filter is needed.
                    EnsureDefaultProcessingGraph(adjustedAcquisitionBlock, shortenedExperiment.AutoSaveData, false, GetActualAnalysisScript(experiment), true);

                }

            }

            {

                // Determine whether a valid and activated loop definition is contained, because if not, the segmented state must be resetted

                bool timeSeriesContained = false;

                // A loop definition counts only when it is both valid and activated. The first
                // such definition ends the search.
                foreach (LoopDefinition loopDefinition in shortenedExperiment.LoopDefinitions)

                {

                    if (loopDefinition.IsValid && loopDefinition.IsActivated)

                    {

                        timeSeriesContained = true;

                        break;

                    }

                }

                // Check if experiment is segmented

                if (shortenedExperiment.IsSegmented && currentAcquisitionBlockCount == 1 && !timeSeriesContained && shortenedExperiment.RunMode.HasFlag(ExperimentRunMode.SegmentedMap))

                {

                    // Example: a segmented experiment with one acquisition block and no active
                    // loop loses SegmentedMap. With two acquisition blocks, or with an active
                    // loop, the flag stays. HasFlag has confirmed that the flag is set before it
                    // is subtracted. IsSegmented itself is left true in either case.
                    shortenedExperiment.RunMode -= ExperimentRunMode.SegmentedMap;

                }

                // Both filters run after every block has been adapted, so FilterHardwareSettings
                // counts setting usages against the final blocks, tracks and time series setups.
                FilterAcquisitionMode(shortenedExperiment);

                FilterHardwareSettings(shortenedExperiment);

                return shortenedExperiment;

            }

        }

        /// <summary>

        /// Gets a snap experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> Snap experiment </returns>

        public static HardwareExperiment GetSnapExperiment(HardwareExperiment experiment)

        {

            // Snap path contract: a null input throws, while a current block that is not an
            // acquisition block makes the method return null. Callers must handle both outcomes.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // From here on only the clone is changed. OriginalRunMode holds the caller's flags
            // from before SnapExperiment is taken out and VariableSnap is added.
            HardwareExperiment snapExperiment = experiment.Clone() as HardwareExperiment;

            // Remember the original run mode before overwriting it with forced values

            snapExperiment.OriginalRunMode = snapExperiment.RunMode;

            #region Invoke Post Run Mode

            snapExperiment.RunMode -= ExperimentRunMode.SnapExperiment;

            snapExperiment.RunMode |= ExperimentRunMode.VariableSnap;

            #endregion

            // Experiment feedback is disabled and its analysis script dropped.
            // EnsureDefaultProcessingGraph below is also passed null for the script, which always
            // leaves the analysis sink inactive in the snap graph.
            ExperimentFeedbackSetting feedbackSetting = snapExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            feedbackSetting.AnalysisScript = null;

            feedbackSetting.UseExperimentFeedback = false;

            AcquisitionBlock acquisitionBlock = snapExperiment.CurrentExperimentBlock as AcquisitionBlock;

            // Without an acquisition block as the current block there is nothing to snap. null is
            // returned before any further pruning, so no half-adapted clone reaches the caller.
            if (acquisitionBlock == null)

            {

                return null;

            }

            // The run mode is replaced, not combined. Every other block run flag, including Pause
            // or FixTemperature, is cleared, and only the region/tile and Z-stack fix flags
            // remain.
            acquisitionBlock.RunMode = AcquisitionBlockRunMode.FixRegionsAndTile | AcquisitionBlockRunMode.FixZStack;

            // The snap path reorders the tree with DimensionOrder.C. The continuous and preview
            // paths pass TC and RPC instead, and the validation path does not reorder at all.
            AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(acquisitionBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);

            // Deactivate all additional temperature, linkam, yokogawa, or apotome iterations for snapping

            DeactivateSubSetups(DimensionSetupAttribute.SupportedExperimentTypes.Snap,

                                acquisitionBlock.SubDimensionSetups,

                                acquisitionBlock.HelperSetups);

            // Deactivate all possible focus surface iterations

            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            // DeactivateSubSetups changes only IsActivated flags. The focus strategy mode is a
            // separate value, so it is reset to None here explicitly.
            if (focusSetup != null)

            {

                focusSetup.FocusStrategy.StrategyMode = FocusStrategyMode.None;

            }

            // Image averaging is only reset for blocks flagged FixTemperature or with a
            // fast-as-possible time series. Because the run mode assigned above no longer holds
            // FixTemperature, in this path only a fast-as-possible time series triggers the reset.
            ResetVivaTomeImageAveraging(acquisitionBlock);

            AdaptDimensionTree(acquisitionBlock);

            // isContinuous is false and no analysis script is passed, so the file sink filter does
            // not enable updates and the analysis sink is switched off. An existing graph on the
            // block is always replaced.
            EnsureDefaultProcessingGraph(acquisitionBlock, snapExperiment.AutoSaveData, false, null, false);

            // Cleanup other experiment blocks of other processing settings

            ClearUnselectedExperimentBlocks(snapExperiment);

            // Block pruning has left only the current block, so the segmented flag is reset
            // unconditionally, unlike in the shortened path.
            snapExperiment.IsSegmented = false;

            // Cleanup elements, which are not used

            ClearUnusedElements(acquisitionBlock);

            // Deactivated tracks and channels are removed here. ClearUnusedElements above has
            // already trimmed the detector parameter groups by looking at all channels, including
            // the deactivated ones removed now.
            FilterTracksAndChannels(acquisitionBlock);

            FilterAcquisitionMode(snapExperiment);

            // FilterHardwareSettings runs after tracks have been filtered, so a setting that only
            // a removed track referenced has a usage count of zero and is dropped from the pool.
            FilterHardwareSettings(snapExperiment);

            // Prevent incubation in hardware settings

            foreach (HardwareSetting hardwareSetting in snapExperiment.HardwareSettingsPool)

            {

                // Applied to every setting left in the pool. This includes any clones or hidden
                // after-track settings that FilterHardwareSettings added.
                HardwareSettingHelper.AdaptSettingToPreventIncubation(hardwareSetting);

            }

            return snapExperiment;

        }

        /// <summary>

        /// Gets a continuous experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> Continuous experiment </returns>

        public static HardwareExperiment GetContinuousExperiment(HardwareExperiment experiment)

        {

            // Same contract as the snap path: a null input throws, and a current block that is not
            // an acquisition block yields null.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            HardwareExperiment continuousExperiment = experiment.Clone() as HardwareExperiment;

            // Remember the original run mode before overwriting it with forced values

            continuousExperiment.OriginalRunMode = continuousExperiment.RunMode;

            #region Invoke Post Run Mode

            continuousExperiment.RunMode -= ExperimentRunMode.SnapExperiment;

            continuousExperiment.RunMode |= ExperimentRunMode.ContinuousMode;

            #endregion

            // Feedback is disabled exactly as in the snap path, and the graph below is again built
            // without an analysis script, so its analysis sink is inactive.
            ExperimentFeedbackSetting feedbackSetting = continuousExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            feedbackSetting.AnalysisScript = null;

            feedbackSetting.UseExperimentFeedback = false;

            AcquisitionBlock acquisitionBlock = continuousExperiment.CurrentExperimentBlock as AcquisitionBlock;

            if (acquisitionBlock == null)

            {

                return null;

            }

            // The fixed run mode is the same as in the snap path. Only the dimension order passed
            // for reordering differs: TC instead of C.
            acquisitionBlock.RunMode = AcquisitionBlockRunMode.FixRegionsAndTile | AcquisitionBlockRunMode.FixZStack;

            AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(acquisitionBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC);

            // Deactivate all additional temperature, linkam, yokogawa, or apotome iterations

            DeactivateSubSetups(DimensionSetupAttribute.SupportedExperimentTypes.Continuous,

                                acquisitionBlock.SubDimensionSetups,

                                acquisitionBlock.HelperSetups);

            // Deactivate all possible focus surface iterations

            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            if (focusSetup != null)

            {

                focusSetup.FocusStrategy.StrategyMode = FocusStrategyMode.None;

            }

            // The time series is activated even if the source experiment had it off, and is set up
            // as an interactive series. It gets interval 0, a duration of 1 second with
            // IsLongAsPossible set, and manual modes for start, stop and both pause ends. A block
            // without a time series setup gets no series at all.
            TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

            if (timeSeriesSetup != null)

            {

                timeSeriesSetup.IsActivated = true;

                timeSeriesSetup.IsInteractive = true;

                timeSeriesSetup.Interval = 0;

                timeSeriesSetup.Duration = 1;

                timeSeriesSetup.DurationUnit = TimeUnitExtended.s;

                // IsFastAsPossible is cleared. The run mode above has also dropped FixTemperature,
                // so ResetVivaTomeImageAveraging below finds neither trigger and leaves image
                // averaging as it was.
                timeSeriesSetup.IsFastAsPossible = false;

                timeSeriesSetup.IsLongAsPossible = true;

                timeSeriesSetup.StartMode = new TimeSeriesManualMode();

                timeSeriesSetup.StopMode = new TimeSeriesManualMode();

                timeSeriesSetup.PauseBeginMode = new TimeSeriesManualMode();

                timeSeriesSetup.PauseEndMode = new TimeSeriesManualMode();

            }

            ResetVivaTomeImageAveraging(acquisitionBlock);

            AdaptDimensionTree(acquisitionBlock);

            // isContinuous is true, which makes the file sink filter enable updates. This is the
            // only graph setting that differs from the snap path.
            EnsureDefaultProcessingGraph(acquisitionBlock, continuousExperiment.AutoSaveData, true, null, false);

            // Cleanup other experiment blocks of other processing settings

            ClearUnselectedExperimentBlocks(continuousExperiment);

            continuousExperiment.IsSegmented = false;

            // Cleanup elements, which are not used

            ClearUnusedElements(acquisitionBlock);

            // Deactivated tracks and channels are removed before the acquisition mode device
            // settings are filtered. The device filter then only looks at channels that will
            // actually run.
            FilterTracksAndChannels(acquisitionBlock);

            FilterAcquisitionMode(continuousExperiment);

            FilterHardwareSettings(continuousExperiment);

            // Prevent incubation in hardware settings

            foreach (HardwareSetting hardwareSetting in continuousExperiment.HardwareSettingsPool)

            {

                // Every setting in the pool, including clones created by FilterHardwareSettings,
                // is adapted so that it does not control incubation.
                HardwareSettingHelper.AdaptSettingToPreventIncubation(hardwareSetting);

            }

            return continuousExperiment;

        }

        /// <summary>

        /// Gets a time series minimum interval validation experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> Time series interval validation experiment </returns>

        public static HardwareExperiment GetTimeSeriesMinimumIntervalValidationExperiment(HardwareExperiment experiment)

        {

            // Null input throws as in the other paths. A non-acquisition current block below
            // yields null.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // OriginalRunMode is recorded before ContinuousMode is taken out, and no other run flags are forced.
            // It also does not reorder the dimension tree or replace the block run mode.
            HardwareExperiment timeSeriesMinimumIntervalValidationExperiment = experiment.Clone() as HardwareExperiment;

            // Remember the original run mode before overwriting it with forced values

            timeSeriesMinimumIntervalValidationExperiment.OriginalRunMode = timeSeriesMinimumIntervalValidationExperiment.RunMode;

            if (timeSeriesMinimumIntervalValidationExperiment.RunMode.HasFlag(ExperimentRunMode.ContinuousMode))

            {

                timeSeriesMinimumIntervalValidationExperiment.RunMode -= ExperimentRunMode.ContinuousMode;

            }

            // Feedback is disabled and the script dropped, so no automation runs during the
            // validation experiment.
            ExperimentFeedbackSetting feedbackSetting = timeSeriesMinimumIntervalValidationExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            feedbackSetting.AnalysisScript = null;

            feedbackSetting.UseExperimentFeedback = false;

            AcquisitionBlock acquisitionBlock = timeSeriesMinimumIntervalValidationExperiment.CurrentExperimentBlock as AcquisitionBlock;

            if (acquisitionBlock == null)

            {

                return null;

            }

            // Deactivate all additional temperature, linkam, yokogawa, or apotome iterations

            DeactivateSubSetups(DimensionSetupAttribute.SupportedExperimentTypes.TimeSeriesIntervalValidation,

                                acquisitionBlock.SubDimensionSetups,

                                acquisitionBlock.HelperSetups);

            // The series is activated with interval 0 and a fixed duration in seconds: 21 when
            // IsFastAsPossible is set, and 6 otherwise. IsFastAsPossible itself is kept, so the
            // choice follows the source experiment. IsLongAsPossible is cleared, and all start,
            // stop and pause modes become manual.
            TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

            if (timeSeriesSetup != null)

            {

                timeSeriesSetup.IsActivated = true;

                timeSeriesSetup.Interval = 0;

                if (timeSeriesSetup.IsFastAsPossible)

                {

                    timeSeriesSetup.Duration = 21;

                }

                else

                {

                    timeSeriesSetup.Duration = 6;

                }

                timeSeriesSetup.DurationUnit = TimeUnitExtended.s;

                timeSeriesSetup.IsLongAsPossible = false;

                timeSeriesSetup.StartMode = new TimeSeriesManualMode();

                timeSeriesSetup.StopMode = new TimeSeriesManualMode();

                timeSeriesSetup.PauseBeginMode = new TimeSeriesManualMode();

                timeSeriesSetup.PauseEndMode = new TimeSeriesManualMode();

            }

            // Deactivate all possible focus surface iterations

            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            if (focusSetup != null)

            {

                focusSetup.FocusStrategy.StrategyMode = FocusStrategyMode.None;

            }

            // Cleanup other experiment blocks of other processing settings

            ClearUnselectedExperimentBlocks(timeSeriesMinimumIntervalValidationExperiment);

            timeSeriesMinimumIntervalValidationExperiment.IsSegmented = false;

            // Cleanup elements, which are not used

            ClearUnusedElements(acquisitionBlock);

            // In this path EnsureDefaultProcessingGraph is not called and FilterTracksAndChannels
            // is not run. AdaptDimensionTree here comes after ClearUnusedElements.
            AdaptDimensionTree(acquisitionBlock);

            FilterAcquisitionMode(timeSeriesMinimumIntervalValidationExperiment);

            FilterHardwareSettings(timeSeriesMinimumIntervalValidationExperiment);

            // Prevent light and incubation in hardware settings

            foreach (HardwareSetting hardwareSetting in timeSeriesMinimumIntervalValidationExperiment.HardwareSettingsPool)

            {

                // This is the only path that also adapts each setting to prevent light, in
                // addition to preventing incubation.
                HardwareSettingHelper.AdaptSettingToPreventLight(hardwareSetting);

                HardwareSettingHelper.AdaptSettingToPreventIncubation(hardwareSetting);

            }

            return timeSeriesMinimumIntervalValidationExperiment;

        }

        /// <summary>

        /// Gets a validation experiment for the preview scan if the given sample holder contains a valid preview size

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <param name="previewScanSampleHolder"> The sample holder to use </param>

        /// <returns> Region validation experiment </returns>

        public static HardwareExperiment GetPreviewScanExperiment(HardwareExperiment experiment, SampleHolder previewScanSampleHolder)

        {

            // Null input throws, a non-acquisition current block yields null, and the sample
            // holder argument is not checked before use.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // All changes apply to the clone. OriginalRunMode keeps the caller's flags, although
            // this path leaves the run mode itself unchanged.
            HardwareExperiment previewScanExperiment = (HardwareExperiment)experiment.Clone();

            // Remember the original run mode before overwriting it with forced values

            previewScanExperiment.OriginalRunMode = previewScanExperiment.RunMode;

            ExperimentFeedbackSetting feedbackSetting = previewScanExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            feedbackSetting.AnalysisScript = null;

            feedbackSetting.UseExperimentFeedback = false;

            AcquisitionBlock acquisitionBlock = previewScanExperiment.CurrentExperimentBlock as AcquisitionBlock;

            if (acquisitionBlock == null)

            {

                return null;

            }

            // The tree is reordered with DimensionOrder.RPC. Sub setups not flagged for
            // PreviewScan are then deactivated. This happens before regions and tiles are switched
            // on below, so those two end up active regardless of their attribute.
            acquisitionBlock.RunMode = AcquisitionBlockRunMode.FixRegionsAndTile | AcquisitionBlockRunMode.FixZStack;

            AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(acquisitionBlock, AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPC);

            // Deactivate all sub setups not supported by the preview scan

            DeactivateSubSetups(DimensionSetupAttribute.SupportedExperimentTypes.PreviewScan,

                                acquisitionBlock.SubDimensionSetups,

                                acquisitionBlock.HelperSetups);

            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            if (regionsSetup != null)

            {

                // previewScanSampleHolder is passed straight to LoadSampleHolder. It replaces
                // whatever sample holder the regions setup carried, and it is only applied when
                // the block has a regions setup.
                regionsSetup.IsActivated = true;

                regionsSetup.LoadSampleHolder(previewScanSampleHolder);

            }

            TilesSetup tilesSetup = acquisitionBlock.GetDimensionSetup(typeof(TilesSetup)) as TilesSetup;

            if (tilesSetup != null)

            {

                // Tiles are activated whenever the block has a tiles setup, independently of the
                // regions result above.
                tilesSetup.IsActivated = true;

            }

            // Deactivate all possible focus surface iterations

            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            if (focusSetup != null)

            {

                focusSetup.FocusStrategy.StrategyMode = FocusStrategyMode.None;

            }

            // Cleanup other experiment blocks of other processing settings

            ClearUnselectedExperimentBlocks(previewScanExperiment);

            previewScanExperiment.IsSegmented = false;

            // Cleanup elements, which are not used

            ClearUnusedElements(acquisitionBlock);

            // No processing graph is built for the preview scan. Deactivated tracks and channels
            // are removed before the device and hardware setting filters, as in the snap path.
            AdaptDimensionTree(acquisitionBlock);

            FilterTracksAndChannels(acquisitionBlock);

            FilterAcquisitionMode(previewScanExperiment);

            FilterHardwareSettings(previewScanExperiment);

            // Prevent incubation in hardware settings

            foreach (HardwareSetting hardwareSetting in previewScanExperiment.HardwareSettingsPool)

            {

                // Remaining settings, including any clones added during filtering, are adapted so
                // that they do not control incubation.
                HardwareSettingHelper.AdaptSettingToPreventIncubation(hardwareSetting);

            }

            return previewScanExperiment;

        }

        /// <summary>

        /// Clears all unused experiment settings

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        public static void ClearExperimentSettings(HardwareExperiment experiment)

        {

            // A null experiment is silently ignored here, while most other public members throw.
            // Settings are visited from the end so RemoveAt does not shift entries still to be
            // checked. Example: pool [A, B, C] with only B referenced removes C and then A.
            if (experiment == null)

            {

                return;

            }

            // Drop sample settings from experiment

            for (int i = experiment.HardwareSettingsPool.Count - 1; i >= 0; i--)

            {

                string users;

                // A usage count depends only on references held elsewhere in the experiment, so
                // removing one unused setting never changes the count of another setting in the
                // pool.
                if (GetHardwareSettingUsageCount(experiment, experiment.HardwareSettingsPool[i].Name, out users) == 0)

                {

                    experiment.HardwareSettingsPool.RemoveAt(i);

                }

            }

            // IsModified is set even when no setting was removed.
            experiment.IsModified = true;

        }

        /// <summary>

        /// Returns a hardware setting from the given experiment's hardware settings pool

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="hardwareSettingName"> The hardware setting name </param>

        /// <returns> The setting or null </returns>

        public static HardwareSetting GetHardwareSetting(HardwareExperiment experiment, string hardwareSettingName)

        {

            // Names are compared case-insensitively and the first match is returned, so "lamp"
            // finds a setting named "Lamp". A null or unknown name returns null rather than
            // throwing.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            foreach (HardwareSetting hardwareSetting in experiment.HardwareSettingsPool)

            {

                if (hardwareSetting.Name.Equals(hardwareSettingName, StringComparison.OrdinalIgnoreCase))

                {

                    return hardwareSetting;

                }

            }

            return null;

        }

        /// <summary>

        /// Removes a hardware setting from the given experiment's hardware settings pool

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="hardwareSettingName"> The hardware setting name </param>

        public static void RemoveHardwareSetting(HardwareExperiment experiment, string hardwareSettingName)

        {

            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // Unlike the lookup above, this compares with ==, which is case-sensitive, and it
            // removes every exact match. Walking backwards keeps RemoveAt from skipping the entry
            // after a removed one. References to the removed name elsewhere in the experiment are
            // left as they are.
            for (int i = experiment.HardwareSettingsPool.Count - 1; i >= 0; i--)

            {

                if (experiment.HardwareSettingsPool[i].Name == hardwareSettingName)

                {

                    experiment.HardwareSettingsPool.RemoveAt(i);

                }

            }

        }

        /// <summary>

        /// Returns a clone of the hardware settings existing in the given experiment

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="hardwareSettingName"> The hardware setting name </param>

        /// <param name="createUniqueName"> Determines whether the returned hardware setting should have a unique name, e.g. after cloning </param>

        /// <returns> The cloned setting </returns>

        public static HardwareSetting GetHardwareSettingClone(HardwareExperiment experiment, string hardwareSettingName, bool createUniqueName)

        {

            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            HardwareSetting existingSetting = null;

            // The loop does not stop at a match. When several settings match case-insensitively,
            // the clone of the last one is the one returned.
            foreach (HardwareSetting hardwareSetting in experiment.HardwareSettingsPool)

            {

                if (hardwareSetting.Name.Equals(hardwareSettingName, StringComparison.OrdinalIgnoreCase))

                {

                    existingSetting = hardwareSetting.Clone() as HardwareSetting;

                }

            }

            if (existingSetting != null)

            {

                // GetUniqueHardwareSettingName starts at count 1, which adds no suffix. Because
                // the source name is still in the pool, a digit is always appended, after the
                // whole name including any extension. Example: cloning "Lamp" from pool [Lamp,
                // Lamp2] yields "Lamp3". The clone is returned without being added to the pool.
                if (createUniqueName)

                {

                    existingSetting.Name = GetUniqueHardwareSettingName(experiment, 1, existingSetting.Name);

                }

                return existingSetting;

            }

            return null;

        }

        /// <summary>

        /// Gets the usage count of the passed hardware setting name and the users

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="hardwareSettingName"> The hardware setting name </param>

        /// <param name="users"> User string receiving the used hardware setting </param>

        /// <returns> The hardware setting's usage count </returns>

        public static int GetHardwareSettingUsageCount(HardwareExperiment experiment, string hardwareSettingName, out string users)

        {

            // Every reference adds one usage and one localized line to users. References are the
            // experiment's before and after settings, each execute block, each track's before and
            // after settings, and each time series' before and after settings. Matches in the
            // feedback scripts add one more. Name comparisons use ==, so they are case-sensitive.
            // Example: a name used as the experiment's before setting and as track 2's after
            // setting returns 2.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // A null or empty name throws instead of returning 0. Callers that iterate the pool
            // therefore rely on every setting having a name.
            if (String.IsNullOrEmpty(hardwareSettingName))

            {

                throw new NotSupportedException("No valid hardware setting object provided!");

            }

            int usageCount = 0;

            StringBuilder builder = new StringBuilder();

            // Check experiment

            if (experiment.BeforeHardwareSettingName == hardwareSettingName)

            {

                builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryBeforeExperimentSetting", "Before experiment setting"));

                usageCount++;

            }

            if (experiment.AfterHardwareSettingName == hardwareSettingName)

            {

                builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryAfterExperimentSetting", "After experiment setting"));

                usageCount++;

            }

            // Check experiment blocks

            foreach (ExperimentBlockBase experimentBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acquisitionBlock = experimentBlockBase as AcquisitionBlock;

                if (acquisitionBlock == null)

                {

                    // For non-acquisition blocks only execute blocks matter. Their single hardware
                    // setting name is compared, and the loop moves on to the next block.
                    ExecuteBlock executeBlock = experimentBlockBase as ExecuteBlock;

                    if (executeBlock != null && executeBlock.HardwareSettingName == hardwareSettingName)

                    {

                        builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryExecuteBlockSetting", "Execute Block No. {0}", executeBlock.BlockId));

                        usageCount++;

                    }

                    continue;

                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (multiTrackSetup != null)

                {

                    foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)

                    {

                        if (trackSetup.BeforeHardwareSettingName == hardwareSettingName)

                        {

                            // Track numbers in the user text are one-based: the IndexOf result
                            // plus 1. The first track is therefore reported as track 1.
                            builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryBeforeTrackSetting", "Before setting of track {0}", multiTrackSetup.Tracks.IndexOf(trackSetup) + 1));

                            usageCount++;

                        }

                        if (trackSetup.AfterHardwareSettingName == hardwareSettingName)

                        {

                            builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryAfterTrackSetting", "After setting of track {0}", multiTrackSetup.Tracks.IndexOf(trackSetup) + 1));

                            usageCount++;

                        }

                    }

                }

                TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

                // The time series check uses the same null guard on both lines, so a block without
                // a time series setup contributes nothing here.
                if (timeSeriesSetup != null && timeSeriesSetup.BeforeHardwareSettingName == hardwareSettingName)

                {

                    builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryBeforeTimepointSetting", "Before time point setting"));

                    usageCount++;

                }

                if (timeSeriesSetup != null && timeSeriesSetup.AfterHardwareSettingName == hardwareSettingName)

                {

                    builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryAfterTimepointSetting", "After time point setting"));

                    usageCount++;

                }

            }

            // Check scripts for hints of hardware setting

            ExperimentFeedbackSetting feedbackSettings = experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            if (feedbackSettings.UseExperimentFeedback)

            {

                // Scripts are only searched while feedback is enabled. A hit in any of the three
                // scripts adds a single usage. The test is a case-sensitive substring match, so
                // "Lamp" is also found in a script that only mentions "Lamp2".
                if (feedbackSettings.PreScript.Contains(hardwareSettingName) ||

                    feedbackSettings.LoopScript.Contains(hardwareSettingName) ||

                    feedbackSettings.PostScript.Contains(hardwareSettingName))

                {

                    builder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryExperimentFeedbackScript", "Experiment Feedback Script"));

                    usageCount++;

                }

            }

            // users is never null. It is empty when no use was found, and otherwise holds the
            // collected lines with their trailing line breaks.
            if (builder.Length > 0)

            {

                users = builder.ToString();

            }

            else

            {

                users = string.Empty;

            }

            return usageCount;

        }

        /// <summary>

        /// Renames a hardware setting in the experiment

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="oldHardwareSettingName"> The old name </param>

        /// <param name="newHardwareSettingName"> The new name </param>

        public static void RenameHardwareSetting(HardwareExperiment experiment, string oldHardwareSettingName, string newHardwareSettingName)

        {

            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // The new name is forced to carry HardwareSetting.Extension. A name already ending
            // with it, in any letter case, is kept. Otherwise Path.ChangeExtension adds the
            // extension or replaces another one, so "Lamp.v1" becomes "Lamp" plus the extension.
            if (!newHardwareSettingName.EndsWith(HardwareSetting.Extension, StringComparison.OrdinalIgnoreCase))

            {

                newHardwareSettingName = Path.ChangeExtension(newHardwareSettingName, HardwareSetting.Extension);

            }

            bool renamed = false;

            // Only the first case-insensitive match in the pool is renamed. If nothing matches,
            // the method returns before touching any reference, and IsModified stays as it was.
            foreach (HardwareSetting hardwareSetting in experiment.HardwareSettingsPool)

            {

                if (hardwareSetting.Name.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

                {

                    renamed = true;

                    hardwareSetting.Name = newHardwareSettingName;

                    break;

                }

            }

            if (!renamed)

            {

                return;

            }

            // Rename usage in the experiment

            if (experiment.BeforeHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

            {

                // References are matched case-insensitively here, while
                // GetHardwareSettingUsageCount compares names exactly.
                experiment.BeforeHardwareSettingName = newHardwareSettingName;

            }

            if (experiment.AfterHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

            {

                experiment.AfterHardwareSettingName = newHardwareSettingName;

            }

            // Rename usage in experiment blocks

            foreach (ExperimentBlockBase experimentBlockBase in experiment.ExperimentBlocks)

            {

                // Only acquisition blocks are searched below. In each one, the before and after
                // names of every track and of the time series setup are renamed.
                AcquisitionBlock acquisitionBlock = experimentBlockBase as AcquisitionBlock;

                if (acquisitionBlock == null)

                {

                    continue;

                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (multiTrackSetup != null)

                {

                    foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)

                    {

                        // Every track is checked, activated or not. A track using the old name for
                        // both before and after gets both renamed.
                        if (trackSetup.BeforeHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

                        {

                            trackSetup.BeforeHardwareSettingName = newHardwareSettingName;

                        }

                        if (trackSetup.AfterHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

                        {

                            trackSetup.AfterHardwareSettingName = newHardwareSettingName;

                        }

                    }

                }

                TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

                if (timeSeriesSetup != null && timeSeriesSetup.BeforeHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

                {

                    timeSeriesSetup.BeforeHardwareSettingName = newHardwareSettingName;

                }

                if (timeSeriesSetup != null && timeSeriesSetup.AfterHardwareSettingName.Equals(oldHardwareSettingName, StringComparison.OrdinalIgnoreCase))

                {

                    timeSeriesSetup.AfterHardwareSettingName = newHardwareSettingName;

                }

            }

            // IsModified is only set when a pool entry was actually renamed, because the early
            // return above skips this line otherwise.
            experiment.IsModified = true;

        }

        /// <summary>

        /// Gets a unique hardware setting name for the given experiment

        /// </summary>

        /// <param name="experiment"> The experiment object </param>

        /// <param name="count"> Initial count </param>

        /// <param name="desiredName"> Desired base name </param>

        /// <returns> The updated name </returns>

        public static string GetUniqueHardwareSettingName(HardwareExperiment experiment, int count, string desiredName)

        {

            // Counts 0 and 1 both mean no suffix, and higher counts are appended as digits, e.g.
            // ("Lamp", 3) gives "Lamp3". On a case-sensitive collision the method recurses with
            // the next count, and the inner call checks that candidate against the whole pool.
            // Example: pool [Lamp, Lamp2] and ("Lamp", 1) returns "Lamp3".
            string updatedName = desiredName + ((count == 0 || count == 1) ? string.Empty : count.ToString());

            foreach (HardwareSetting hardwareSetting in experiment.HardwareSettingsPool)

            {

                if (hardwareSetting.Name == updatedName)

                {

                    count++;

                    updatedName = GetUniqueHardwareSettingName(experiment, count, desiredName);

                }

            }

            return updatedName;

        }

        /// <summary>

        /// Adapts the passed experiment to match license restrictions

        /// </summary>

        /// <param name="experiment"> The experiment </param>

        /// <returns> The user feedback message string </returns>

        public static string AdaptExperimentToMatchLicense(HardwareExperiment experiment)

        {

            // A null experiment yields an empty message. Otherwise the result collects one
            // localized line for each restriction that was applied, and it is empty when nothing
            // had to change.
            if (experiment == null)

            {

                return string.Empty;

            }

            StringBuilder strb = new StringBuilder();

            ZENLicensor licensor = ZENLicensor.Instance;

            // If no experiment designer: remove all experiment blocks but the first acquisition block

            if (!licensor.IsEnabledExperimentDesigner && RemoveAllButOneAcquisitionBlock(experiment))

            {

                // Block and script removal each report only when their helper actually removed
                // something, because each helper returns false when there was nothing to remove.
                strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseExperimentDesigner", "The usage of the experiment designer is not licensed. All experiment blocks except the first one were removed."));

            }

            // If no experiment automation: remove all scripts as not supported

            if (!licensor.IsEnabledAdvancedProcessing && RemoveExperimentAutomation(experiment))

            {

                strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseExperimentAutomation", "The usage of experiment automation is not licensed. All automation scripts were removed and automation is deactivated."));

            }

            // The remaining checks run once per acquisition block. With several affected blocks,
            // the same message is appended once for each block.
            foreach (ExperimentBlockBase experimentBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acquisitionBlock = experimentBlockBase as AcquisitionBlock;

                if (acquisitionBlock != null)

                {

                    #region Dimensions

                    // Do not acquire Z-Stack

                    ZStackSetup zStack = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;

                    if (zStack != null && zStack.IsActivated && !licensor.IsEnabledZStack)

                    {

                        // Only an activated Z-stack is switched off, and only when the Z-stack
                        // license is missing. An inactive Z-stack produces no message.
                        zStack.IsActivated = false;

                        strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseZStack", "The usage of Z-Stack is not licensed. The activation state of the Z-Stack dimension of all acquisition blocks is set to false."));

                    }

                    // Do not measure at different time points

                    TimeSeriesSetup timeSeries = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

                    // A time series is kept without the time-lapse license when the experiment
                    // runs in Live mode. Only non-live experiments lose it.
                    if (timeSeries != null && timeSeries.IsActivated && !licensor.IsEnabledTimeLapse && !experiment.RunMode.HasFlag(ExperimentRunMode.Live))

                    {

                        timeSeries.IsActivated = false;

                        strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseTimeSeries", "The usage of Time Series is not licensed. The activation state of the Time Series dimension of all acquisition blocks is set to false."));

                    }

                    // Do not acquire panoramas

                    PanoramaSetup panorama = acquisitionBlock.GetDimensionSetup(typeof(PanoramaSetup)) as PanoramaSetup;

                    if (panorama != null && panorama.IsActivated && !licensor.IsEnabledPanorama)

                    {

                        panorama.IsActivated = false;

                        strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicensePanorama", "The usage of Panorama is not licensed. The activation state of the Panorama dimension of all acquisition blocks is set to false."));

                    }

                    // Do not use multiple channels, removes the list of tracks

                    if (!licensor.IsEnabledMultiChannel && RemoveAllButOneChannel(acquisitionBlock))

                    {

                        // RemoveAllButOneChannel runs for every block while multi-channel is
                        // unlicensed. The message only appears for blocks where it removed a track
                        // or a channel.
                        strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseMultiTrack", "The usage of multiple tracks or channels is not licensed. All tracks/channels except the first one were removed."));

                    }

                    #endregion

                    #region Helper Setups

                    // Do not analyze image objects

                    PhysiologyROISetup physiology = acquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;

                    // Physiology is switched off only when it is activated and its license is
                    // missing.
                    if (physiology != null && physiology.IsActivated && !licensor.IsEnabledPhysiology)

                    {

                        physiology.IsActivated = false;

                        strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicensePhysiology", "The usage of Physiology is not licensed. The activation state of Physiology of all acquisition blocks is set to false."));

                    }

                    // Do not do focusing

                    FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

                    // This branch runs whenever a focus setup exists and autofocus is unlicensed,
                    // whether or not the focus setup is activated.
                    if (focusSetup != null && !licensor.IsEnabledAutofocus)

                    {

                        FocusStrategySetup focusStrategy = focusSetup.FocusStrategy;

                        // Software autofocus is removed if not licensed

                        if (FocusHelper.IsSoftwareAutofocusStrategy(focusStrategy.StrategyMode))

                        {

                            focusStrategy.StrategyMode = FocusStrategyMode.None;

                            strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseSoftwareAutofocusStrategy", "The software autofocus is not licensed. The focus strategy of all acquisition blocks is set to 'None'."));

                        }

                        // Check for software autofocus support point determination

                        FocusSurfaceMode mode = FocusHelper.GetFocusSurfaceMode(focusStrategy.StrategyMode);

                        // The focus surface mode is checked independently of the strategy reset
                        // above. Any surface mode other than None whose support points come from
                        // software autofocus is switched to a fixed Z position.
                        if (mode != FocusSurfaceMode.NoSurface && focusStrategy.SupportPointsMode == FocusSurfaceSupportPointsMode.SoftwareAutofocus)

                        {

                            focusStrategy.SupportPointsMode = FocusSurfaceSupportPointsMode.FixedZPosition;

                            strb.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryLicenseSoftwareAutofocusSupportPointsMode", "The software autofocus is not licensed. The method to determine the support points in all acquisition blocks is set to 'Fixed Z-Position'."));

                        }

                    }

                    #endregion

                }

            }

            return strb.ToString();

        }

        /// <summary>

        /// Ensure that there is a default channel support in case of an acquisition block that does not support any channel

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        public static void EnsureDefaultChannel(AcquisitionBlock acquisitionBlock)

        {

            // Does nothing unless the IsChannelSupportDeactivated option is on. When it is on,
            // every track of the block is replaced by one activated, selected track holding one
            // transmitted-light brightfield channel named with the localized "Unspecified" string.
            // A multi-track setup is created if the block has none.
            if (!Options.Instance.GetValue("IsChannelSupportDeactivated", false))

            {

                return;

            }

            MultiTrackSetup mts = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (mts == null)

            {

                mts = new MultiTrackSetup();

                acquisitionBlock.SubDimensionSetups.Add(mts);

            }

            // All existing tracks are discarded together with their channels and their before and
            // after setting references. The default track starts with empty setting names.
            mts.Tracks.Clear();

            TrackSetup trackSetup = new TrackSetup();

            trackSetup.IsActivated = true;

            trackSetup.IsSelected = true;

            trackSetup.SelectedZStackMode = ZStackMode.Yes;

            trackSetup.BeforeHardwareSettingName = string.Empty;

            trackSetup.AfterHardwareSettingName = string.Empty;

            ChannelSetup channelSetup = new ChannelSetup();

            channelSetup.IsActivated = true;

            channelSetup.IsSelected = true;

            channelSetup.SelectedChannelContrastObject = new ChannelContrastObject(

                                                                                   Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),

                                                                                   Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified"),

                                                                                   Zenlelio.Micro.IlluminationType.Transmitted,

                                                                                   ContrastManagerContrastMethods.TransmittedLightBrightfield,

                                                                                   ContrastTypes.Unknown

                                                                                   );

            channelSetup.Name = channelSetup.SelectedChannelContrastObject.Name;

            // A transparent pseudo color and ContrastTypes.Unknown are two of the values
            // GetNoChannelState tests when it decides whether a track still looks like the
            // default.
            channelSetup.PseudoColor = Colors.Transparent;

            // Try to initialize exposure time & Co. properties

            CameraFrameSetup cameraFrameSetup = new CameraFrameSetup();

            // Camera values are seeded from the detector parameter collection of the acquisition
            // mode's selected imaging device. Any parameter missing from that collection keeps the
            // CameraFrameSetup default. Without an acquisition mode setup, the frame setup gets no
            // imaging device at all.
            AcquisitionModeSetup amSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            ParameterCollection parameterCollection = null;

            if (amSetup != null)

            {

                cameraFrameSetup.SelectedImagingDevice = amSetup.SelectedImagingDevice;

                parameterCollection = amSetup.DetectorsParameterGroup.Find(amSetup.SelectedImagingDevice);

            }

            if (parameterCollection != null)

            {

                Parameter parameter = parameterCollection.Find("ExposureTime");

                if (parameter != null)

                {

                    cameraFrameSetup.ExposureTime = parameter.ToDoubleValue(0);

                }

                parameter = parameterCollection.Find("Adjust");

                if (parameter != null)

                {

                    cameraFrameSetup.ExposureAdjust = parameter.ToDoubleValue(0);

                }

                parameter = parameterCollection.Find("AutoExposure");

                if (parameter != null)

                {

                    cameraFrameSetup.IsAutoExposureChecked = parameter.ToBooleanValue(false);

                }

                parameter = parameterCollection.Find("EMGain");

                if (parameter != null)

                {

                    cameraFrameSetup.EMGain = parameter.ToDoubleValue(0);

                }

                parameter = parameterCollection.Find("ShadingReference");

                if (parameter != null)

                {

                    cameraFrameSetup.IsShadingReferenceUsed = parameter.ToBooleanValue(false);

                }

            }

            channelSetup.DataGrabberSetup = cameraFrameSetup;

            trackSetup.Channels.Add(channelSetup);

            mts.Tracks.Add(trackSetup);

            FocusSetup fs = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            if (fs != null)

            {

                // The focus strategy is pointed at the new channel because the previous reference
                // id belonged to a channel that was just removed.
                fs.FocusStrategy.ReferenceChannelId = channelSetup.ChannelSetupId;

            }

        }

        /// <summary>

        /// Check the experiment and adapt in interactive mode

        /// </summary>

        /// <param name="experiment"> The experiment to check and adapt </param>

        /// <param name="title"> The title string </param>

        public static void CheckAndAdaptExperiment(HardwareExperiment experiment, string title = null)

        {

            // With the option off, the experiment is simply marked standard. With it on,
            // GetNoChannelState decides. Blocks already holding only the default channel mark the
            // experiment non-standard. A differing track posts a two-button question answered
            // later in CheckAndAdaptAnswer. Any other case, such as a block without tracks, is
            // adapted at once.
            if (experiment == null)

            {

                return;

            }

            if (string.IsNullOrEmpty(title))

            {

                // The default title is only used when the caller passes null or an empty string.
                title = Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryNoChannelModeTitle", "The currently selected experiment has channel support!");

            }

            string message = Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryNoChannelModeMessage", "Do you want to adapt the experiment by removing all existing channels? Or do you want to deactivate the option \"Acquisition Tab without Channel support\"?");

            bool optionState = Options.Instance.GetValue("IsChannelSupportDeactivated", false);

            if (optionState)

            {

                Tuple<bool, bool> state = GetNoChannelState(experiment);

                if (state.Item1 == true)

                {

                    experiment.IsStandardMode = !optionState;

                    return;

                }

                if (state.Item2)

                {

                    string[] buttons = { Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryNoChannelModeButtonAdapt", "Adapt"), Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_FactoryNoChannelModeButtonDeactivate", "Deactivate Option") };

                    // The experiment travels in ui.Data so the answer callback can find it. The
                    // button order matters, because the callback maps choice 0 to adapting the
                    // experiment and choice 1 to turning the option off.
                    UserInformation ui = new UserInformation(title, message, CheckAndAdaptAnswer, buttons);

                    ui.Data = experiment;

                    LocalEventLog.Instance.Add(ui);

                    return;

                }

                else

                {

                    AdaptExperiment(experiment);

                    return;

                }

            }

            // Option is not activated

            experiment.IsStandardMode = !optionState;

        }

        /// <summary>

        /// Shortens the acquisition mode setup devices setting of the given acquisition setup based on the dependendent channel setup

        /// </summary>

        /// <param name="acquisitionMode"> The acquisition mode </param>

        /// <param name="channel"> The channel setup </param>

        /// <remarks>

        /// Removes the device settings of ApoTome, VivaTome and the CSU spinning disk if they are not used by the channel.

        /// </remarks>

        public static void ShortenAcquisitionModeDevicesSetting(AcquisitionModeSetup acquisitionMode, ChannelSetup channel)

        {

            // The additional devices setting is shortened first, whatever the channel. Then, for
            // each of three devices that is present on the microscope but not used by the channel,
            // every parameter collection id of its target parameter group is removed from the
            // setting. Without a microscope instance only the shortening happens.
            acquisitionMode.AdditionalDevicesSetting.ShortenThisInstance();

            // If no microscope no further evaluation is needed

            if (Microscope.Instance == null)

            {

                return;

            }

            // If common device settings contains ApoTome and if no ApoTome is used it gets removed

            ApoTomeHardware apoTomeControl = Microscope.Instance.GetDeviceByLocation("ApoTome") as ApoTomeHardware;

            // IsApoTomeUsed compares the channel's camera with the generic camera of the ApoTome
            // processing device. Without that device, the ApoTome collections are treated as
            // unused and removed.
            if (apoTomeControl != null && !IsApoTomeUsed(channel))

            {

                foreach (ParameterCollection pi in apoTomeControl.TargetParameterGroup)

                {

                    if (acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Contains(pi.Id))

                    {

                        acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Remove(pi.Id);

                    }

                }

            }

            // If common device settings contains VivaTome and if no VivaTome is used it gets removed

            VivaTomeHardware vivaTome = Microscope.Instance.GetDeviceByLocation("VivaTome") as VivaTomeHardware;

            // The VivaTome collections are removed unless the channel's camera is the one fixed
            // imaging device name tested in IsVivaTomeUsed.
            if (vivaTome != null && !IsVivaTomeUsed(channel))

            {

                foreach (ParameterCollection pi in vivaTome.TargetParameterGroup)

                {

                    if (acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Contains(pi.Id))

                    {

                        acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Remove(pi.Id);

                    }

                }

            }

            // If common device settings contains YokogawaCSU and if no spinning disk is used it gets removed

            YokogawaCSU yokogawaCSU = Microscope.Instance.GetDeviceByLocation("CSUControl") as YokogawaCSU;

            // The CSU device is looked up at location "CSUControl". Its collections stay only for
            // channels whose camera is one of the two names tested in IsSpinningDiskUsed.
            if (yokogawaCSU != null && !IsSpinningDiskUsed(channel))

            {

                foreach (ParameterCollection pi in yokogawaCSU.TargetParameterGroup)

                {

                    if (acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Contains(pi.Id))

                    {

                        acquisitionMode.AdditionalDevicesSetting.ParameterCollections.Remove(pi.Id);

                    }

                }

            }

        }

        /// <summary>

        /// Assures the presence of a post processing graph, and adapts the offline analysis filter and the file sink filter

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block for which processing is about to be adapted </param>

        /// <param name="autoSaveData"> Parameter for the single file sink filter - if this is available, single file save becomes activated, else deactivated </param>

        /// <param name="isContinuous"> A boolean value determining whether continuous updates should be configured </param>

        /// <param name="analysisScript"> The analysis script to use if applicable, else set null </param>

        /// <param name="respectExistingProcessingGraph"> A boolean flag which determines whether the processing graph of the acquisition block should be untouched if present </param>

        public static void EnsureDefaultProcessingGraph(AcquisitionBlock acquisitionBlock, HardwareExperimentAutoSaveData autoSaveData, bool isContinuous, ImageAnalysisSetting analysisScript, bool respectExistingProcessingGraph)

        {

            // Returns early for a null block, and when asked to respect an existing graph that the
            // block already has. Otherwise every call loads a fresh graph from file and configures
            // each known filter that the graph contains. Filters absent from the file are skipped.
            if (acquisitionBlock == null || (respectExistingProcessingGraph && acquisitionBlock.ProcessingGraph != null))

            {

                return;

            }

            // needsGraph becomes true when any of the stitching, pyramid, feature measurement,
            // analysis or EDF filters ends up active. It later switches the raw decode filter on
            // or off. The phase gradient, Z fill and file sink filters do not count toward it.
            bool needsGraph = false;

            IProcessingGraph graph = GetProcessingGraphFromFile();

            // If the graph file is missing, the block's current graph is left unchanged and
            // nothing is configured.
            if (graph == null)

            {

                return;

            }

            #region Dynamic pattern configurations

            // Adapts the phase gradient calculation filter

            PhaseGradientCalculationFilter phaseCalculating = graph.TryGetFilter<PhaseGradientCalculationFilter>();

            if (phaseCalculating != null)

            {

                HalfPupilSetup halfPupil = acquisitionBlock.GetDimensionSetup(typeof(HalfPupilSetup)) as HalfPupilSetup;

                // The phase gradient filter follows the half pupil setup. The callers run
                // AdaptDimensionTree first, which activates the half pupil only when the changer
                // device and an activated phase gradient channel are present.
                phaseCalculating.IsActive = halfPupil != null && halfPupil.IsActivated;

            }

            FillZStackFilter zStackFill = graph.TryGetFilter<FillZStackFilter>();

            if (zStackFill != null)

            {

                ZStackSetup zStackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                bool hasZStrides = false;

                // globalChannelIndex numbers activated channels of activated tracks across all
                // tracks. Example: track 1 with ZStackMode Yes and two active channels gives
                // indices 0 and 1. Track 2 with mode No and one active channel gives index 2. So
                // modes is {0: Yes, 1: Yes, 2: No}, and hasZStrides is true.
                int globalChannelIndex = 0;

                Dictionary<int, ZStackMode> modes = new Dictionary<int, ZStackMode>();

                if (zStackSetup != null && zStackSetup.IsActivated && multiTrackSetup != null &&

                    multiTrackSetup.IsActivated)

                {

                    foreach (TrackSetup trackSetup in multiTrackSetup.Tracks.Where(t => t.IsActivated))

                    {

                        if (trackSetup.SelectedZStackMode != ZStackMode.No)

                        {

                            hasZStrides = true;

                        }

                        foreach (ChannelSetup channelSetup in trackSetup.Channels.Where(c => c.IsActivated))

                        {

                            modes.Add(globalChannelIndex, trackSetup.SelectedZStackMode);

                            globalChannelIndex++;

                        }

                    }

                    // The Z fill filter is only switched on here, never off. If no track uses Z
                    // strides, or if Z-stack or multi-track is inactive, its IsActive stays as
                    // loaded from the file.
                    if (hasZStrides)

                    {

                        zStackFill.IsActive = true;

                        zStackFill.Modes = modes;

                        zStackFill.SliceCount = ZStackCalculations.GetSliceCount(zStackSetup.First,

                                                                                 zStackSetup.Last,

                                                                                 zStackSetup.Interval);

                    }

                }

            }

            CompositeDispatchFilterStitching2 dispatchFilter = graph.TryGetFilter<CompositeDispatchFilterStitching2>();

            if (dispatchFilter != null)

            {

                RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

                // Stitching runs only with activated regions whose sample holder enables online
                // stitching. Even an inactive stitching filter still receives a reference plane
                // below.
                dispatchFilter.IsActive = regionsSetup != null && regionsSetup.IsActivated && regionsSetup.SampleHolder.IsOnlineStitchingEnabled;

                needsGraph = needsGraph || dispatchFilter.IsActive;

                // Determine the reference plane, which is presented to the stitching filter, if multiple channels are present

                ReferencePlane referencePlane = new ReferencePlane();

                // The reference of Z is the middle slice of the Z-stack

                ZStackSetup zStackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;

                if (zStackSetup != null && zStackSetup.IsActivated)

                {

                    // The reference Z plane is the middle slice, using integer division. 11 slices
                    // give index 5, and 10 slices also give index 5.
                    int zStackSliceCount = ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval);

                    int zStackSliceIndex = zStackSliceCount/2;

                    referencePlane.Add(new DimensionPositionCombination(ImageDimension.Z, zStackSliceIndex));

                }

                // The reference of C is taken from the regions setup or the focus strategy's reference channel id for the current block

                int sitchingReferenceChannelIndex = DetermineStitchingReferenceChannelIndex(acquisitionBlock);

                // The C reference is always added, so the plane holds at least one entry. Its
                // index counts only activated channels of activated tracks, in the same way as
                // FindChannelIndexWithReferenceId.
                referencePlane.Add(new DimensionPositionCombination(ImageDimension.C, sitchingReferenceChannelIndex));

                if (referencePlane.Count > 0)

                {

                    dispatchFilter.ReferencePlane = referencePlane;

                }

            }

            MultiTilePyramidFilter pyrFilter = graph.TryGetFilter<MultiTilePyramidFilter>();

            if (pyrFilter != null)

            {

                RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

                // The pyramid filter is active only for activated regions whose sample holder
                // enables the online pyramid.
                pyrFilter.IsActive = regionsSetup != null && regionsSetup.IsActivated && regionsSetup.SampleHolder.IsOnlinePyramidEnabled;

                needsGraph = needsGraph || pyrFilter.IsActive;

                bool hasColorGenerating = false;

                MultiTrackSetup channelsSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (channelsSetup != null)

                {

                    foreach (TrackSetup trackSetup in channelsSetup.Tracks.Where(t => t.IsActivated))

                    {

                        foreach (ChannelSetup channelSetup in trackSetup.Channels.Where(c => c.IsActivated))

                        {

                            // Any activated channel whose contrast method is neither
                            // epi-fluorescence nor multi-color fluorescence, for example
                            // brightfield, makes the pyramid fill its background with a color. A
                            // setup with only fluorescence channels fills with a value.
                            if (channelSetup.SelectedChannelContrastObject.ContrastMethods != ContrastManagerContrastMethods.ReflectedLightFluorescence && channelSetup.SelectedChannelContrastObject.ContrastMethods != ContrastManagerContrastMethods.MultiColorFluorescence)

                            {

                                hasColorGenerating = true;

                            }

                        }

                    }

                }

                // Determine which fill option is necessary for the background of the pyramid

                pyrFilter.BackgroundFillMethod = hasColorGenerating ? BackgroundFillType.Color : BackgroundFillType.Value;

            }

            CziFileSinkFilter cziSink = graph.TryGetFilter<CziFileSinkFilter>();

            if (cziSink != null)

            {

                RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

                // File updates are enabled only when the caller asks for continuous behaviour.
                // JPEG XR compression follows the IsJpgXRCompressionEnabled option, which defaults
                // to off.
                cziSink.IsUpdateEnabled = isContinuous;

                cziSink.IsCompressWithJpegXr = Options.Instance.GetValue("IsJpgXRCompressionEnabled", false);

                // Scene splitting is read from the sample holder only when regions are active.
                // Otherwise the value loaded from the graph file stays.
                if (regionsSetup != null && regionsSetup.IsActivated)

                {

                    cziSink.IsSplitScenes = regionsSetup.SampleHolder.SplitScenesInSeparateFiles;

                }

            }

            FeatureMeasureFilter featureMeasurer = graph.TryGetFilter<FeatureMeasureFilter>();

            if (featureMeasurer != null)

            {

                PhysiologyROISetup physioRoiSetup = acquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;

                // The feature measurer filter contains layers which should be used to save as scene overlay

                if (physioRoiSetup != null)

                {

                    // The feature measurer follows the physiology setup's activation. The ROI and
                    // background layers are renamed to their usage strings before being handed
                    // over. This also changes their names on the physiology setup itself.
                    featureMeasurer.IsActive = physioRoiSetup.IsActivated;

                    GraphicLayerCollection layers = new GraphicLayerCollection();

                    physioRoiSetup.PhysiologyROILayer.Name = physioRoiSetup.PhysiologyROILayer.Usage;

                    physioRoiSetup.PhysiologyBackgroundLayer.Name = physioRoiSetup.PhysiologyBackgroundLayer.Usage;

                    layers.Add(physioRoiSetup.PhysiologyROILayer);

                    layers.Add(physioRoiSetup.PhysiologyBackgroundLayer);

                    featureMeasurer.Layers = layers;

                    // If image subtraction in physiology is activated the name must be defined

                    if (physioRoiSetup.PhysiologyMetadata.MeasurementSettings.IsBackgroundImageUsed)

                    {

                        // The background image name is only set when background subtraction is
                        // used. Otherwise the name loaded from the file is kept.
                        featureMeasurer.BackgroundImageName = physioRoiSetup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName;

                    }

                }

                else

                {

                    featureMeasurer.IsActive = false;

                }

                // Reference image setting and RatioSetup

                RatioSetup ratioSetup = acquisitionBlock.GetHelperSetup(typeof(RatioSetup)) as RatioSetup;

                if (ratioSetup != null)

                {

                    // Without a ratio setup, the reference image name and ratio setup on the
                    // filter keep their loaded values.
                    featureMeasurer.ReferenceImageName = ratioSetup.RatioReferenceImageName;

                    featureMeasurer.RatioSetup = ratioSetup;

                }

                // Determine all available channel setups from all setup's channel collections and provide all available channels

                MultiTrackSetup channelMultiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (channelMultiTrackSetup != null)

                {

                    // Every channel of every track is offered, activated or not. Contains keeps
                    // the same channel object from being listed twice.
                    List<ChannelSetup> channels = new List<ChannelSetup>();

                    foreach (TrackSetup trackSetup in channelMultiTrackSetup.Tracks)

                    {

                        foreach (ChannelSetup channelSetup in trackSetup.Channels)

                        {

                            if (!channels.Contains(channelSetup))

                            {

                                channels.Add(channelSetup);

                            }

                        }

                    }

                    featureMeasurer.AvailableChannels = channels;

                }

                needsGraph = needsGraph || featureMeasurer.IsActive;

            }

            AnalysisSinkFilter analysisSink = graph.TryGetFilter<AnalysisSinkFilter>();

            if (analysisSink != null)

            {

                if (analysisScript != null)

                {

                    // Expected bounds combine the expected range of each activated dimension
                    // setup. Setups that return no range are skipped by WhereNotNull.
                    IEnumerable<ImageDimensionRange> expect =

                        acquisitionBlock.GetDimensionSetups()

                            .Where(setup => setup.IsActivated)

                            .Select(setup => setup.GetExpectedRange());

                    analysisSink.ExpectedBounds = new SubsetBounds(expect.WhereNotNull());

                    MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup<MultiTrackSetup>();

                    string[] availableChannels = multiTrackSetup == null

                                                     ? new string[0]

                                                         : multiTrackSetup.GetActiveChannels().Select(c => c.Name)

                                                            .ToArray();

                    // The sink runs only if every channel name the script uses is among the active
                    // channel names. Example: script channels {A, B} against active channels {A}
                    // leave B over, so the sink is off. {A} against {A, B} turns it on. A script
                    // naming no channels always turns it on.
                    analysisSink.IsActive = !ImageAnalysisSettingHelper.GetChannelNames(analysisScript)

                                                 .Except(availableChannels)

                                                 .Any();

                    analysisSink.ChannelNames = availableChannels;

                }

                else

                {

                    // Without a script the sink is switched off, and its expected bounds and
                    // channel names keep their loaded values.
                    analysisSink.IsActive = false;

                }

                needsGraph = needsGraph || analysisSink.IsActive;

            }

            // The Edf filter needs to know the expected data volume

            EdfFilter edf = graph.TryGetFilter<EdfFilter>();

            // The EDF filter is only configured when it is active in the loaded file. An inactive
            // EDF filter is left alone and does not change the analysis bounds.
            if (edf != null && edf.IsActive)

            {

                // Determine data volume

                IEnumerable<ImageDimensionRange> expect =

                    acquisitionBlock.GetDimensionSetups()

                        .Where(setup => setup.IsActivated)

                        .Select(setup => setup.GetExpectedRange());

                edf.ExpectedBounds = new SubsetBounds(expect.WhereNotNull());

                // EDF does not make any sense if Z not activated

                if (!edf.ExpectedBounds.ValidZ || edf.ExpectedBounds.SizeZ <= 1)

                {

                    // With an invalid Z or a single slice the filter is turned off. Otherwise an
                    // active analysis sink with bounds is told to expect one Z plane. Example: a
                    // 20-slice stack keeps EDF on, and the analysis bounds get SizeZ 1.
                    edf.IsActive = false;

                }

                else if (analysisSink != null && analysisSink.IsActive && analysisSink.ExpectedBounds != null)

                {

                    // EDF filter collapses Z, so the analysis receives a single Z plane

                    analysisSink.ExpectedBounds.SizeZ = 1;

                }

                // Remove Z from the stitching reference plane

                if (edf.IsActive && dispatchFilter != null && dispatchFilter.ReferencePlane != null)

                {

                    // The existing comment says EDF collapses Z, so a Z entry in the stitching
                    // reference plane would name a plane that no longer exists, and it is removed.
                    dispatchFilter.ReferencePlane.RemoveDimension(ImageDimension.Z);

                }

                needsGraph = needsGraph || edf.IsActive;

            }

            RawDecodeImageFilter rawFilter = graph.TryGetFilter<RawDecodeImageFilter>();

            if (rawFilter != null)

            {

                // Raw decoding is switched on or off purely by needsGraph, overriding the state it
                // had in the file.
                rawFilter.IsActive = needsGraph;

            }

            SingleFileSink singleSaveSink = graph.TryGetFilter<SingleFileSink>();

            if (singleSaveSink != null)

            {

                // A single file sink that is inactive in the file stays inactive. An active one
                // keeps running only when auto save data with single file save enabled is given.
                // In that case its parameters are rebuilt from that data.
                if (singleSaveSink.IsActive)

                {

                    // Adapt parameters - if no parameters are passed to the processing graph, there is no single file save despite default values

                    if (autoSaveData != null && autoSaveData.EnableSingleFileSave)

                    {

                        SingleFileSinkParameters parameters = CreateSingleFileSinkParameters(autoSaveData);

                        singleSaveSink.Parameters = parameters;

                    }

                    else

                    {

                        singleSaveSink.IsActive = false;

                    }

                }

            }

            // Compress runs before the graph is stored on the block, and storing it replaces any
            // graph the block had.
            graph.Compress();

            acquisitionBlock.ProcessingGraph = graph;

            #endregion

        }

        /// <summary>

        /// Determines the reference channel id in the channel collection for a given acquisition block

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        /// <returns> The global channel index </returns>

        public static int DetermineStitchingReferenceChannelIndex(AcquisitionBlock acquisitionBlock)

        {

            // Returns 0 whenever the focus, multi-track or regions setup is missing, or when no
            // reference channel is found. That makes the first activated channel the fallback.
            // With UseFocusReferenceChannel, the focus strategy's channel is used. Otherwise the
            // sample holder's own reference channel is tried first, and the focus channel is used
            // if that id is not among the activated channels.
            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup<FocusSetup>();

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            if (focusSetup != null && multiTrackSetup != null && regionsSetup != null)

            {

                long focusReferenceChannelId = focusSetup.FocusStrategy.ReferenceChannelId;

                int stitchingReferenceChannelIndex = 0;

                OnlineStitchingParameter onlineStitchingParameter = regionsSetup.SampleHolder.OnlineStitchingParameter;

                if (onlineStitchingParameter.UseFocusReferenceChannel)

                {

                    // Use the focus strategy's reference channel

                    stitchingReferenceChannelIndex = FindChannelIndexWithReferenceId(focusReferenceChannelId,

                                                                                     multiTrackSetup);

                }

                else

                {

                    // Try to use the regions setup's reference channel setup

                    stitchingReferenceChannelIndex = FindChannelIndexWithReferenceId(

                        onlineStitchingParameter.ReferenceChannelId,

                        multiTrackSetup);

                    // -1 means the id does not belong to any activated channel of an activated
                    // track. A deactivated channel with that id is also not found.
                    if (stitchingReferenceChannelIndex == -1)

                    {

                        // Try to use the focus strategy's reference channel

                        stitchingReferenceChannelIndex = FindChannelIndexWithReferenceId(focusReferenceChannelId,

                                                                                         multiTrackSetup);

                    }

                }

                if (stitchingReferenceChannelIndex == -1)

                {

                    return 0;

                }

                return stitchingReferenceChannelIndex;

            }

            return 0;

        }

        /// <summary>

        /// Create the single file saving parameters object from the auto save data

        /// </summary>

        /// <param name="autoSaveData"> The auto save data </param>

        /// <returns> The file saving parameters </returns>

        private static SingleFileSinkParameters CreateSingleFileSinkParameters(HardwareExperimentAutoSaveData autoSaveData)

        {

            // The format string is converted with FileFormatFromString. The separate-folder string
            // is parsed into pairs of a flag and a dimension, and only flagged dimensions are
            // passed on.
            SingleFileSinkParameters.FileType singleFileSaveType =

                SingleFileSinkParameters.FileFormatFromString(autoSaveData.SingleFileSaveFormat);

            // The Where/Select chain is lazy. It is evaluated whenever the parameters object
            // enumerates it, not at this line.
            IEnumerable<ImageDimension> dimensionsForSeparateFolders =

                HardwareExperimentAutoSaveData.SeparateFoldersForDimensionsStringToEnumeration(

                    autoSaveData.DimensionsForSeparateFolders).Where(x => x.Item1).Select(x => x.Item2);

            SingleFileSinkParameters parameters = new SingleFileSinkParameters(

                autoSaveData.SingleFileSaveDestinationFolder,

                singleFileSaveType,

                dimensionsForSeparateFolders);

            return parameters;

        }

        /// <summary>

        /// Finds the index of a channel with the specified reference id.

        /// </summary>

        /// <param name="referenceId"> The reference id </param>

        /// <param name="multiTrackSetup"> The multi track setup </param>

        /// <returns> The global channel index </returns>

        private static int FindChannelIndexWithReferenceId(long referenceId, MultiTrackSetup multiTrackSetup)

        {

            // Only activated channels of activated tracks get an index, counted across tracks.
            // Example: track 1 active [A on, B off, C on], track 2 off [D], track 3 active [E on]
            // gives A=0, C=1 and E=2. B and D can never be found, and an unknown id returns -1.
            int index = 0;

            foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)

            {

                if (trackSetup.IsActivated)

                {

                    foreach (ChannelSetup channel in trackSetup.Channels)

                    {

                        if (channel.IsActivated)

                        {

                            if (channel.ChannelSetupId == referenceId)

                            {

                                return index;

                            }

                            index++;

                        }

                    }

                }

            }

            return -1;

        }

        /// <summary>

        /// Determines whether a spinning disk is used by the channel's imaging device

        /// </summary>

        /// <param name="channel"> The channel setup to check </param>

        /// <returns> True if the spinning disk is used, otherwise false </returns>

        private static bool IsSpinningDiskUsed(ChannelSetup channel)

        {

            if (channel != null)

            {

                // Only a camera frame setup with a non-empty imaging device can match. A null
                // channel or any other data grabber setup reports false.
                CameraFrameSetup frameSetup = channel.DataGrabberSetup as CameraFrameSetup;

                if (frameSetup != null && !ComponentId.IsNullOrEmpty(frameSetup.SelectedImagingDevice))

                {

                    if (frameSetup.SelectedImagingDevice.Primary == "MTBCamera_MTBCSU_Left" ||

                        frameSetup.SelectedImagingDevice.Primary == "MTBCamera_MTBCSU_Top")

                    {

                        return true;

                    }

                }

            }

            return false;

        }

        /// <summary>

        /// Determines whether a VivaTome is used by the channel's imaging device

        /// </summary>

        /// <param name="channel"> The channel setup to check </param>

        /// <returns> True if the VivaTome is used, otherwise false </returns>

        private static bool IsVivaTomeUsed(ChannelSetup channel)

        {

            if (channel != null)

            {

                CameraFrameSetup frameSetup = channel.DataGrabberSetup as CameraFrameSetup;

                if (frameSetup != null &&

                    !ComponentId.IsNullOrEmpty(frameSetup.SelectedImagingDevice) &&

                    frameSetup.SelectedImagingDevice.Primary == "MTBCamera_MTBElnerioSD62")

                {

                    return true;

                }

            }

            return false;

        }

        /// <summary>

        /// Determines whether an ApoTome is used by the channel's imaging device

        /// </summary>

        /// <param name="channel"> The channel setup to check </param>

        /// <returns> True if the ApoTome is used, otherwise false </returns>

        private static bool IsApoTomeUsed(ChannelSetup channel)

        {

            // Without a microscope or an ApoTome processing device the result is false. Otherwise
            // the channel's imaging device must equal the component id parsed from the processor's
            // ActualGenericCamera string.
            ApoTomeProcessing processor = null;

            if (Microscope.Instance != null)

            {

                processor = Microscope.Instance.GetDeviceByLocation("ApoTomeProcessing") as ApoTomeProcessing;

            }

            if (channel != null)

            {

                CameraFrameSetup frameSetup = channel.DataGrabberSetup as CameraFrameSetup;

                if (frameSetup != null && !ComponentId.IsNullOrEmpty(frameSetup.SelectedImagingDevice) && processor != null &&

                    frameSetup.SelectedImagingDevice == ComponentId.FromString(processor.ActualGenericCamera))

                {

                    return true;

                }

            }

            return false;

        }

        /// <summary>

        /// Shortens the acquisition mode setup devices setting of the given acquisition block based on its activated channel setups

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        /// <remarks>

        /// Removes the device settings of ApoTome, VivaTome and the CSU spinning disk if they are not used by a channel.

        /// </remarks>

        private static void ShortenAcquisitionModeDevicesSetting(AcquisitionBlock acquisitionBlock)

        {

            // Visits only activated channels of activated tracks and calls the public overload
            // once for each. Every such call shortens the additional devices setting again before
            // removing device collections. A block without an acquisition mode or multi-track
            // setup is left unchanged.
            AcquisitionModeSetup amSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            if (amSetup != null)

            {

                MultiTrackSetup mts = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (mts != null)

                {

                    foreach (TrackSetup ts in mts.Tracks)

                    {

                        if (ts.IsActivated)

                        {

                            foreach (ChannelSetup cs in ts.Channels)

                            {

                                if (cs.IsActivated)

                                {

                                    ShortenAcquisitionModeDevicesSetting(amSetup, cs);

                                }

                            }

                        }

                    }

                }

            }

        }

        /// <summary>

        /// Processes the click events for channel support check with experiment

        /// </summary>

        /// <param name="answer"> The answer class instance </param>

        private static void CheckAndAdaptAnswer(UserInformationAnswer answer)

        {

            // Choice 0 adapts the experiment. Choice 1 turns the IsChannelSupportDeactivated
            // option off and leaves the experiment and its IsStandardMode unchanged. Any other
            // choice, or an answer without an experiment in Data, does nothing.
            HardwareExperiment experiment = answer.Data as HardwareExperiment;

            if (experiment == null)

            {

                return;

            }

            switch (answer.Choice)

            {

                case 0:

                    // Adapt the experiment to be conform to channel less acquisition

                    AdaptExperiment(experiment);

                    break;

                case 1:

                    // Deactivate the option

                    Options.Instance.SetValue("IsChannelSupportDeactivated", false);

                    break;

            }

        }

        /// <summary>

        /// Adapt experiment to acquisition mode for no channel support

        /// </summary>

        /// <param name="experiment"> The experiment to adapt </param>

        private static void AdaptExperiment(HardwareExperiment experiment)

        {

            if (experiment == null)

            {

                return;

            }

            // The option is read again when this runs. If it was turned off in the meantime, no
            // channel is rewritten and the experiment is only marked standard.
            bool optionState = Options.Instance.GetValue("IsChannelSupportDeactivated", false);

            // Adapt experiment

            if (optionState)

            {

                // Every acquisition block gets the default channel. Other blocks are skipped.
                foreach (ExperimentBlockBase eb in experiment.ExperimentBlocks)

                {

                    AcquisitionBlock acqBlock = eb as AcquisitionBlock;

                    if (acqBlock != null)

                    {

                        // Ensures that at least the default channel setup exists in the experiment

                        EnsureDefaultChannel(acqBlock);

                    }

                }

            }

            experiment.IsStandardMode = !optionState;

        }

        /// <summary>

        /// Gets the no channel value combination of the experiment

        /// </summary>

        /// <param name="experiment"> The experiment instance </param>

        /// <returns> The tuple with item1 experiment needs no adaption, item2 user guidance if the channel setup differs from the default </returns>

        private static Tuple<bool, bool> GetNoChannelState(HardwareExperiment experiment)

        {

            // The result is (true, false) only if every acquisition block already looks like the
            // default channel. It is (false, true) as soon as one block has tracks that differ,
            // which stops the scan. It is (false, false) for a null or empty experiment, or when
            // some block has no tracks and none differs. A list of only non-acquisition blocks
            // gives (true, false).
            if (experiment == null || experiment.ExperimentBlocks.Count == 0)

            {

                return new Tuple<bool, bool>(false, false);

            }

            Tuple<bool, bool> state = new Tuple<bool, bool>(true, false);

            foreach (ExperimentBlockBase expBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acqBlock = expBlockBase as AcquisitionBlock;

                if (acqBlock != null)

                {

                    // A track differs from the default for any one of these: track count,
                    // activation, selection, before or after names, Z-stack mode, channel count,
                    // contrast type, or a non-transparent pseudo color. A camera device other than
                    // the acquisition mode's selected device also counts, as does a channel id
                    // other than the focus reference. These last two tests apply only when their
                    // setups exist.
                    MultiTrackSetup multiTrackSetup = acqBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                    FocusSetup focusSetup = acqBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

                    AcquisitionModeSetup detectorSetup = acqBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

                    // A block without tracks sets (false, false), but the scan goes on. Later
                    // default-looking blocks never set Item1 back to true.
                    if (multiTrackSetup == null || multiTrackSetup.Tracks.Count == 0)

                    {

                        // No tracks present

                        state = new Tuple<bool, bool>(false, false);

                    }

                    else if (multiTrackSetup.Tracks.Count != 1 ||

                             !multiTrackSetup.Tracks[0].IsActivated ||

                             !multiTrackSetup.Tracks[0].IsSelected ||

                             multiTrackSetup.Tracks[0].BeforeHardwareSettingName != string.Empty ||

                             multiTrackSetup.Tracks[0].AfterHardwareSettingName != string.Empty ||

                             multiTrackSetup.Tracks[0].SelectedZStackMode != ZStackMode.Yes ||

                             multiTrackSetup.Tracks[0].Channels.Count != 1 ||

                             !multiTrackSetup.Tracks[0].Channels[0].IsActivated ||

                             !multiTrackSetup.Tracks[0].Channels[0].IsSelected ||

                             multiTrackSetup.Tracks[0].Channels[0].SelectedChannelContrastObject == null ||

                             multiTrackSetup.Tracks[0].Channels[0].SelectedChannelContrastObject.ContrastTypes != ContrastTypes.Unknown ||

                             multiTrackSetup.Tracks[0].Channels[0].PseudoColor != Colors.Transparent ||

                             ((detectorSetup != null && multiTrackSetup.Tracks[0].Channels[0].DataGrabberSetup is CameraFrameSetup && ((CameraFrameSetup)multiTrackSetup.Tracks[0].Channels[0].DataGrabberSetup).SelectedImagingDevice != detectorSetup.SelectedImagingDevice) ||

                              (focusSetup != null && multiTrackSetup.Tracks[0].Channels[0].ChannelSetupId != focusSetup.FocusStrategy.ReferenceChannelId)))

                    {

                        // The track differs from the default channel, user guidance is required

                        state = new Tuple<bool, bool>(false, true);

                    }

                    // Once one block needs user guidance, later blocks cannot change the answer,
                    // so the scan stops.
                    if (state.Item2)

                    {

                        break;

                    }

                }

            }

            return state;

        }

        #region Shortening

        /// <summary>

        /// Removes all experiment blocks except the first acquisition block from the passed experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> True if removed, false otherwise </returns>

        private static bool RemoveAllButOneAcquisitionBlock(HardwareExperiment experiment)

        {

            // Keeps only the first acquisition block in list order. Every later acquisition block
            // and every non-acquisition block, such as an execute block, is collected and removed.
            // Example: [Execute, Acq1, Acq2] leaves [Acq1]. Removal waits until the scan is done,
            // so the block collection is not changed while it is being enumerated.
            if (experiment == null)

            {

                return false;

            }

            bool blockRemoved = false;

            int count = 0;

            ExperimentBlockCollection removeList = new ExperimentBlockCollection();

            foreach (ExperimentBlockBase expBlockBase in experiment.ExperimentBlocks)

            {

                if (expBlockBase is AcquisitionBlock)

                {

                    count++;

                    if (count > 1)

                    {

                        removeList.Add(expBlockBase);

                    }

                }

                else

                {

                    removeList.Add(expBlockBase);

                }

            }

            foreach (ExperimentBlockBase removeItem in removeList)

            {

                experiment.ExperimentBlocks.Remove(removeItem);

                blockRemoved = true;

            }

            return blockRemoved;

        }

        /// <summary>

        /// Removes all scripts and automation settings

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        /// <returns> True if removed, false otherwise </returns>

        private static bool RemoveExperimentAutomation(HardwareExperiment experiment)

        {

            // Reports true when feedback was enabled or any of the three scripts was non-empty. In
            // that case all three scripts are cleared and feedback is disabled. The analysis
            // script property is not touched.
            if (experiment == null)

            {

                return false;

            }

            bool removedAnyScript = false;

            // Remove experiment scripts with feedback stuff

            ExperimentFeedbackSetting expFeedbackSetting = experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            if (expFeedbackSetting.UseExperimentFeedback || !string.IsNullOrEmpty(expFeedbackSetting.PreScript) || !string.IsNullOrEmpty(expFeedbackSetting.LoopScript) || !string.IsNullOrEmpty(expFeedbackSetting.PostScript))

            {

                removedAnyScript = true;

                expFeedbackSetting.UseExperimentFeedback = false;

                expFeedbackSetting.PreScript = string.Empty;

                expFeedbackSetting.LoopScript = string.Empty;

                expFeedbackSetting.PostScript = string.Empty;

            }

            return removedAnyScript;

        }

        /// <summary>

        /// Removes all channels except the first one activated from the tracks of the passed acquisition block

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block where tracks are present </param>

        /// <returns> True if removed, false otherwise </returns>

        private static bool RemoveAllButOneChannel(AcquisitionBlock acquisitionBlock)

        {

            // A block without a multi-track setup is reported as unmodified. Otherwise one track
            // is kept, and within it channels are kept up to the second activated one.
            bool modified = false;

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (multiTrackSetup == null)

            {

                return modified;

            }

            // First, find the first activated track containing an activated channel

            TrackSetup firstSetup = null;

            // The kept track is the first activated track holding at least one activated channel.
            // Tracks before it are skipped even if they hold channels.
            foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)

            {

                if (trackSetup.IsActivated && trackSetup.Channels.Count > 0)

                {

                    foreach (ChannelSetup channelSetup in trackSetup.Channels)

                    {

                        if (channelSetup.IsActivated)

                        {

                            firstSetup = trackSetup;

                            break;

                        }

                    }

                }

                if (firstSetup != null)

                {

                    break;

                }

            }

            // Second, remove all other track setups

            for (int i = multiTrackSetup.Tracks.Count - 1; i >= 0; i--)

            {

                if (!multiTrackSetup.Tracks[i].Equals(firstSetup))

                {

                    multiTrackSetup.Tracks.RemoveAt(i);

                    modified = true;

                }

            }

            if (firstSetup != null)

            {

                // Third, remove all other channels

                int channelsFirstSetup = 0;

                // channelsFirstSetup counts the activated channels seen so far, and a channel is
                // removed only once that count exceeds 1. Example: [off, on, off, on] counts 0, 1,
                // 1, 2, so only the fourth channel is removed. Deactivated channels before the
                // second activated one stay.
                ChannelSetupCollection removeList = new ChannelSetupCollection();

                foreach (ChannelSetup channelSetup in firstSetup.Channels)

                {

                    if (channelSetup.IsActivated)

                    {

                        channelsFirstSetup++;

                    }

                    // Keeps the first activated and all preceding non activated channels

                    if (channelsFirstSetup <= 1)

                    {

                        continue;

                    }

                    removeList.Add(channelSetup);

                }

                foreach (ChannelSetup removeChannel in removeList)

                {

                    firstSetup.Channels.Remove(removeChannel);

                    modified = true;

                }

            }

            return modified;

        }

        /// <summary>

        /// Clears unselected experiment blocks

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        private static void ClearUnselectedExperimentBlocks(HardwareExperiment experiment)

        {

            // Keeps only the blocks equal to the current block cast to an acquisition block, using
            // the overridden Equals noted below. Walking backwards keeps indices valid while
            // RemoveAt runs.
            AcquisitionBlock selectedAcquisitionBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;

            for (int experimentBlockCount = experiment.ExperimentBlocks.Count - 1;

                 experimentBlockCount >= 0;

                 experimentBlockCount--)

            {

                // ExperimentBlock::Equals has been overwritten - use this for filtering

                if (!experiment.ExperimentBlocks[experimentBlockCount].Equals(selectedAcquisitionBlock))

                {

                    experiment.ExperimentBlocks.RemoveAt(experimentBlockCount);

                }

            }

            // The execution order is reset to the single entry 1, so it no longer refers to the
            // removed blocks.
            experiment.BlockExecutionOrder.Clear();

            experiment.BlockExecutionOrder.Add(1);

        }

        /// <summary>

        /// Clears unused elements

        /// </summary>

        /// <param name="acquisitionBlock"> The input acquisition block </param>

        private static void ClearUnusedElements(AcquisitionBlock acquisitionBlock)

        {

            // Trims data the run will not use. It resets the sample holder of inactive regions,
            // drops detector parameter groups that no channel refers to, removes two device
            // parameters, shortens the bleaching setting, and drops deactivated camera parameters.
            if (acquisitionBlock == null)

            {

                return;

            }

            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            if (regionsSetup != null && !regionsSetup.IsActivated)

            {

                regionsSetup.ResetSampleHolder();

            }

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            AcquisitionModeSetup amSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            if (amSetup != null)

            {

                if (multiTrackSetup != null)

                {

                    // A detector group is kept if any channel of any track, activated or not,
                    // selects its device. The scan walks backwards so RemoveAt keeps the remaining
                    // indices valid. A block without a multi-track setup keeps all its groups.
                    for (int ranges = amSetup.DetectorsParameterGroup.Count - 1; ranges >= 0; ranges--)

                    {

                        bool foundDevice = false;

                        foreach (TrackSetup ts in multiTrackSetup.Tracks)

                        {

                            foreach (ChannelSetup cs in ts.Channels)

                            {

                                DataGrabberSetup dataGrabberSetup = cs.DataGrabberSetup;

                                if (dataGrabberSetup != null &&

                                    amSetup.DetectorsParameterGroup[ranges].Id == dataGrabberSetup.SelectedImagingDevice)

                                {

                                    foundDevice = true;

                                    break;

                                }

                            }

                            if (foundDevice)

                            {

                                break;

                            }

                        }

                        if (!foundDevice)

                        {

                            // The device from the detector group with index 'ranges' is not used by the current experiment, so remove it from the group

                            amSetup.DetectorsParameterGroup.RemoveAt(ranges);

                        }

                    }

                }

                // Shorten the additional devices setting

                amSetup.AdditionalDevicesSetting.ShortenThisInstance();

                // The ApoTome live mode must not be part of the experiment

                ParameterCollection apoTomeParameters =

                    amSetup.AdditionalDevicesSetting.Find(ComponentIds.ApoTome);

                // Only these single parameters are removed. The rest of each device's parameter
                // collection stays in the shortened setting.
                if (apoTomeParameters != null)

                {

                    apoTomeParameters.Remove("ApoTomeLiveMode");

                }

                // The rotation state of the CSU spinning disk must not be part of the experiment

                ParameterCollection yokogawaParameters =

                    amSetup.AdditionalDevicesSetting.Find(ComponentIds.CSUSpinningDisk);

                if (yokogawaParameters != null)

                {

                    yokogawaParameters.Remove("IsRotationOff");

                }

            }

            BleachingSetup bleachingSetup = acquisitionBlock.GetHelperSetup(typeof(BleachingSetup)) as BleachingSetup;

            if (bleachingSetup != null)

            {

                bleachingSetup.BleachingSetting.ShortenThisInstance();

            }

            if (multiTrackSetup != null)

            {

                foreach (TrackSetup ts in multiTrackSetup.Tracks)

                {

                    foreach (ChannelSetup cs in ts.Channels)

                    {

                        CameraFrameSetup datGSetup = cs.DataGrabberSetup as CameraFrameSetup;

                        if (datGSetup != null)

                        {

                            // Take only activated parameters

                            List<Parameter> removeList = new List<Parameter>();

                            // Deactivated parameters are collected first and removed afterwards.
                            // Removing them from DeviceParameters inside the foreach would
                            // invalidate the enumeration.
                            foreach (Parameter param in datGSetup.DeviceParameters)

                            {

                                if (!param.IsActivated)

                                {

                                    removeList.Add(param);

                                }

                            }

                            foreach (Parameter param in removeList)

                            {

                                datGSetup.DeviceParameters.Remove(param);

                            }

                        }

                    }

                }

            }

        }

        /// <summary>

        /// Filters deactivated tracks and channels

        /// </summary>

        /// <param name="acquisitionBlock"> The input acquisition experiment block </param>

        private static void FilterTracksAndChannels(AcquisitionBlock acquisitionBlock)

        {

            // Walks tracks from the end so removals do not shift tracks not yet visited. A
            // deactivated track is dropped whole. An activated track loses its deactivated
            // channels and is dropped too if none remain. Example: an activated track with
            // channels [off, off] is removed.
            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (multiTrackSetup == null)

            {

                return;

            }

            for (int tracks = multiTrackSetup.Tracks.Count - 1; tracks >= 0; tracks--)

            {

                if (!multiTrackSetup.Tracks[tracks].IsActivated)

                {

                    // Remove track setup

                    multiTrackSetup.Tracks.RemoveAt(tracks);

                }

                else

                {

                    for (int channels = multiTrackSetup.Tracks[tracks].Channels.Count - 1; channels >= 0; channels--)

                    {

                        if (!multiTrackSetup.Tracks[tracks].Channels[channels].IsActivated)

                        {

                            // Remove channel setup

                            multiTrackSetup.Tracks[tracks].Channels.RemoveAt(channels);

                        }

                    }

                    if (multiTrackSetup.Tracks[tracks].Channels.Count < 1)

                    {

                        // Remove track setup

                        multiTrackSetup.Tracks.RemoveAt(tracks);

                    }

                }

            }

        }

        /// <summary>

        /// Filters the acquisition mode devices setting for all acquisition blocks of the passed experiment

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        private static void FilterAcquisitionMode(HardwareExperiment experiment)

        {

            // Throws for a null experiment. Otherwise each acquisition block's additional device
            // settings are trimmed channel by channel, and other block types are skipped.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            foreach (ExperimentBlockBase expBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acquisitionBlock = expBlockBase as AcquisitionBlock;

                if (acquisitionBlock == null)

                {

                    continue;

                }

                // Remove unused additional device settings belonging to ApoTome, VivaTome and CSU

                ShortenAcquisitionModeDevicesSetting(acquisitionBlock);

            }

        }

        /// <summary>

        /// Filters unused hardware settings in the passed experiment's hardware setting pool and shortens the remaining ones

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        private static void FilterHardwareSettings(HardwareExperiment experiment)

        {

            // Runs three passes in a fixed order. First, unused settings are removed and used ones
            // shortened. Second, RearrangeHardwareSettings gives each reference its own setting.
            // Third, hidden after-settings are adapted per track. Because each track then owns its
            // after setting, turning a device off in it cannot alter a setting another reference
            // uses.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            for (int i = experiment.HardwareSettingsPool.Count - 1; i >= 0; i--)

            {

                // Remove unused settings from shortened experiment

                string users;

                // The pool is walked backwards so RemoveAt does not skip the entry that follows a
                // removed one. Usage counts use exact name comparison.
                int useCount = GetHardwareSettingUsageCount(experiment,

                                                            experiment.HardwareSettingsPool[i].Name,

                                                            out users);

                if (useCount == 0)

                {

                    experiment.HardwareSettingsPool.RemoveAt(i);

                }

                else

                {

                    experiment.HardwareSettingsPool[i].ShortenThisInstance();

                }

            }

            // At first, unify common hardware settings if applicable (rearranging values)

            RearrangeHardwareSettings(experiment);

            // At second, adapt the before/after turn off functionality for hidden settings on the basis of their use cases

            AdaptBeforeAfterOnTheBasisOfHiddenSetting(experiment);

        }

        /// <summary>

        /// Rearranges the hardware settings of the given experiment to always have one before/after hardware setting per setting and use case

        /// </summary>

        /// <param name="experiment"> The input experiment </param>

        private static void RearrangeHardwareSettings(HardwareExperiment experiment)

        {

            // For each pool setting, a list of candidate names is built: the original name first,
            // then one clone for every extra usage. Example: "Lamp" referenced three times yields
            // [Lamp, Lamp_Clone, Lamp_Clone2], and two clones are added to the pool.
            // AdaptReference then hands these names out in traversal order, so the first reference
            // met keeps the original.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            // Orders hardware settings such that every usage gets its own setting reference

            Dictionary<string, List<Pair<string, bool>>> orderedExperimentHardwareSettings = new Dictionary<string, List<Pair<string, bool>>>();

            List<HardwareSetting> usableSettings = new List<HardwareSetting>();

            // Goes over all present hardware settings

            foreach (HardwareSetting setting in experiment.HardwareSettingsPool)

            {

                // Dictionary.Add throws on a duplicate key, so the pool must not hold two settings
                // with exactly the same name.
                orderedExperimentHardwareSettings.Add(setting.Name, new List<Pair<string, bool>>());

                // Add reference as first possible list entry

                orderedExperimentHardwareSettings[setting.Name].Add(new Pair<string, bool>(setting.Name, false));

                string users;

                int hardwareSettingCount = GetHardwareSettingUsageCount(experiment, setting.Name, out users);

                if (hardwareSettingCount > 1)

                {

                    // Generate additional possible references for every further usage

                    for (int usage = 1; usage < hardwareSettingCount; usage++)

                    {

                        HardwareSetting clone = setting.Clone() as HardwareSetting;

                        // Names come from GetUniqueHardwareSettingName, with count equal to usage,
                        // checked against the pool before any clone is added. Usage 1 gives
                        // "<name>_Clone" and usage 2 gives "<name>_Clone2", unless those names
                        // already exist.
                        clone.Name = GetUniqueHardwareSettingName(experiment, usage, clone.Name + "_Clone");

                        // Append usage

                        usableSettings.Add(clone);

                        orderedExperimentHardwareSettings[setting.Name].Add(new Pair<string, bool>(clone.Name, false));

                    }

                }

            }

            // Only now the pool can be changed, since usage count must bring the pool variable to its original state

            foreach (HardwareSetting hardwareSetting in usableSettings)

            {

                experiment.HardwareSettingsPool.Add(hardwareSetting);

            }

            // Resets the very high level hardware settings

            experiment.BeforeHardwareSettingName = AdaptReference(experiment.BeforeHardwareSettingName, orderedExperimentHardwareSettings);

            // The traversal order decides which reference keeps the original name: experiment
            // before, experiment after, then per block the execute block, each track's before and
            // after, and the time series' before and after.
            experiment.AfterHardwareSettingName = AdaptReference(experiment.AfterHardwareSettingName, orderedExperimentHardwareSettings);

            foreach (ExperimentBlockBase expBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acquisitionBlock = expBlockBase as AcquisitionBlock;

                if (acquisitionBlock == null)

                {

                    ExecuteBlock executeBlock = expBlockBase as ExecuteBlock;

                    if (executeBlock != null)

                    {

                        // Execute blocks take part in the rearrangement even though they are not
                        // acquisition blocks, matching how GetHardwareSettingUsageCount counts
                        // them.
                        executeBlock.HardwareSettingName = AdaptReference(executeBlock.HardwareSettingName, orderedExperimentHardwareSettings);

                    }

                    continue;

                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (multiTrackSetup != null)

                {

                    foreach (TrackSetup track in multiTrackSetup.Tracks)

                    {

                        track.BeforeHardwareSettingName = AdaptReference(track.BeforeHardwareSettingName, orderedExperimentHardwareSettings);

                        track.AfterHardwareSettingName = AdaptReference(track.AfterHardwareSettingName, orderedExperimentHardwareSettings);

                    }

                }

                TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

                if (timeSeriesSetup != null)

                {

                    timeSeriesSetup.BeforeHardwareSettingName = AdaptReference(timeSeriesSetup.BeforeHardwareSettingName, orderedExperimentHardwareSettings);

                    timeSeriesSetup.AfterHardwareSettingName = AdaptReference(timeSeriesSetup.AfterHardwareSettingName, orderedExperimentHardwareSettings);

                }

            }

        }

        /// <summary>

        /// Searches for proper replacement for the specified reference in the references dictionary

        /// </summary>

        /// <param name="originalHardwareSettingReference"> The name of the hardware setting which is possibly replaced by something unique </param>

        /// <param name="references"> The dictionary of references </param>

        /// <returns> Setting reference usable for one hardware setting instance </returns>

        private static string AdaptReference(string originalHardwareSettingReference, Dictionary<string, List<Pair<string, bool>>> references)

        {

            // Names not in the dictionary are returned unchanged. This covers null, empty, and
            // names differing in case from the pool entry. Otherwise the first candidate not yet
            // taken is marked and returned, so successive calls for "Lamp" give Lamp, then
            // Lamp_Clone, then Lamp_Clone2.
            if (string.IsNullOrEmpty(originalHardwareSettingReference) || !references.ContainsKey(originalHardwareSettingReference))

            {

                return originalHardwareSettingReference;

            }

            List<Pair<string, bool>> selection = references[originalHardwareSettingReference];

            foreach (Pair<string, bool> usage in selection)

            {

                if (!usage.Second)

                {

                    usage.Second = true;

                    return usage.First;

                }

            }

            // Reached only when more references ask for a name than candidates were created. The
            // usage count computed earlier and the references adapted here must therefore agree.
            throw new InvalidOperationException("Passed references dictionary needs to contain the key matching original hardware setting reference. In additionthere needs to be enough possible new references for every user!");

        }

        /// <summary>

        /// Ensures that tracks with a direct device turn that device off in their after hardware setting

        /// </summary>

        /// <param name="experiment"> The input hardware experiment </param>

        private static void AdaptBeforeAfterOnTheBasisOfHiddenSetting(HardwareExperiment experiment)

        {

            // Looks at every track whose selected direct device differs from the standard entry.
            // The track's after setting is found case-insensitively, or, if missing, created under
            // a unique "HiddenAfterTrackSetting" name and attached to the track. The setting is
            // then adapted to turn that device off, with the before setting, if any, passed along,
            // and shortened.
            if (experiment == null)

            {

                throw new NotSupportedException("No valid experiment object provided!");

            }

            foreach (ExperimentBlockBase expBlockBase in experiment.ExperimentBlocks)

            {

                AcquisitionBlock acquisitionBlock = expBlockBase as AcquisitionBlock;

                if (acquisitionBlock == null)

                {

                    continue;

                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (multiTrackSetup != null)

                {

                    foreach (TrackSetup track in multiTrackSetup.Tracks)

                    {

                        if (track.SelectedDirectDevice != TrackSetup.StandardDirectDeviceEntry)

                        {

                            // Find hardware setting

                            HardwareSetting setting = GetHardwareSetting(experiment, track.AfterHardwareSettingName);

                            // A track with no after setting, or one naming a setting absent from
                            // the pool, gets a new one. GetHardwareSetting returns null in both
                            // cases.
                            if (setting == null)

                            {

                                // Create new setting

                                setting = new HardwareSetting();

                                setting.Name = GetUniqueHardwareSettingName(experiment, 1, "HiddenAfterTrackSetting");

                                experiment.HardwareSettingsPool.Add(setting);

                                track.AfterHardwareSettingName = setting.Name;

                            }

                            // Adapt settings in setting to turn off the selected device

                            HardwareSettingHelper.AdaptSettingToTurnDevicesOff(setting, new List<ComponentId> { track.SelectedDirectDevice }, true, GetHardwareSetting(experiment, track.BeforeHardwareSettingName));

                            // Shorten the setting

                            setting.ShortenThisInstance();

                        }

                    }

                }

            }

        }

        /// <summary>

        /// Deactivates the sub setups based on an experiment type

        /// </summary>

        /// <param name="experimentType"> The experiment type which will not be removed </param>

        /// <param name="dimensionSetups"> The dimension setup collection </param>

        /// <param name="helperSetups"> The helper setup collection </param>

        /// <remarks>

        /// Dimension setups whose attribute does not support the experiment type are deactivated, helper setups are always deactivated.

        /// </remarks>

        private static void DeactivateSubSetups(DimensionSetupAttribute.SupportedExperimentTypes experimentType, IReadOnlyCollection<DimensionSetup> dimensionSetups, IReadOnlyCollection<BindableObject> helperSetups)

        {

            // Walks the dimension tree recursively. A dimension setup is deactivated when its
            // class's DimensionSetupAttribute lacks the given experiment type flag. Its sub setups
            // are checked the same way even when it stays active. Helper setups come only at the
            // top level, and each one that is a SetupBase is deactivated.
            if (dimensionSetups != null && dimensionSetups.Count > 0)

            {

                foreach (DimensionSetup setup in dimensionSetups)

                {

                    DimensionSetupAttribute attr =

                        (DimensionSetupAttribute)

                        Attribute.GetCustomAttribute(setup.GetType(), typeof(DimensionSetupAttribute));

                    // HasFlag is tested on the attribute's flags. An attribute listing several
                    // experiment types keeps the setup active for each of them.
                    if (!attr.SupportedExperimentType.HasFlag(experimentType))

                    {

                        setup.IsActivated = false;

                    }

                    DeactivateSubSetups(experimentType, setup.SubDimensionSetups, null);

                }

            }

            if (helperSetups != null && helperSetups.Count > 0)

            {

                foreach (BindableObject bindableObject in helperSetups)

                {

                    SetupBase setup = bindableObject as SetupBase;

                    // Helper setups that are not SetupBase are skipped. Every other helper setup
                    // is deactivated regardless of the experiment type.
                    if (setup != null)

                    {

                        setup.IsActivated = false;

                    }

                }

            }

        }

        /// <summary>

        /// Assures that the activated setups match the available devices

        /// Also assures that regions does not cause a fatal error in case the hardware stage is turned off

        /// </summary>

        /// <param name="acquisitionBlock"> The input acquisition block for the experiment </param>

        private static void CheckConsistency(AcquisitionBlock acquisitionBlock)

        {

            // With a microscope present, each setup needs live hardware: regions a motorized
            // stage, Z-stack a motorized focus, bleaching a FRAP slider plus an active time
            // series, and the ApoTome phase setup a motorized ApoTome. Without a microscope,
            // regions, tiles, Z-stack and ApoTome phase are all switched off. An active panorama
            // then disables its conflicting setups and itself.
            BleachingSetup bleachingSetup = acquisitionBlock.GetHelperSetup(typeof(BleachingSetup)) as BleachingSetup;

            TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

            ZStackSetup zStackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;

            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            TilesSetup tilesSetup = acquisitionBlock.GetDimensionSetup(typeof(TilesSetup)) as TilesSetup;

            PanoramaSetup panoramaSetup = acquisitionBlock.GetDimensionSetup(typeof(PanoramaSetup)) as PanoramaSetup;

            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

            ApoTomePhaseSetup apotomePhaseSetup =

                acquisitionBlock.GetDimensionSetup(typeof(ApoTomePhaseSetup)) as ApoTomePhaseSetup;

            if (Microscope.Instance != null)

            {

                // Deactivate regions if stage is not available

                if (regionsSetup != null && regionsSetup.IsActivated)

                {

                    Stage mtbStage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;

                    // Regions stay active only for a live stage with motorized configuration. A
                    // stage that is missing, not alive or manual deactivates them.
                    regionsSetup.IsActivated = mtbStage != null && mtbStage.IsAlive && mtbStage.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;

                    // Tiles depend on regions, so the tiles dimension setup follows the regions activation

                    if (tilesSetup != null)

                    {

                        // Tiles follow the new regions state in both directions. This can switch
                        // tiles on if they were off while regions stay active.
                        tilesSetup.IsActivated = regionsSetup.IsActivated;

                    }

                    // Validate stage speed inside range if regions is supposed to be executed

                    if (regionsSetup.IsActivated)

                    {

                        double minSpeed;

                        double maxSpeed;

                        if (mtbStage.Configuration.MaxContinualSpeedX <= 0 || mtbStage.Configuration.MaxContinualSpeedY <= 0)

                        {

                            // Never do continual stage speed when the device configuration is unknown or faulty.

                            regionsSetup.SampleHolder.StageContinualSpeed = 0;

                        }

                        else

                        {

                            // The speed range is the overlap of both axes. Example: min X 10 and
                            // min Y 20 give minSpeed 20, and max X 80 and max Y 100 give maxSpeed
                            // 80. Percent units give 0.2 to 0.8. Other units give 20/80 = 0.25 to
                            // 1. A stored speed of 0.1 is then raised to 0.25.
                            minSpeed = Math.Max(mtbStage.Configuration.MinContinualSpeedX, mtbStage.Configuration.MinContinualSpeedY);

                            maxSpeed = Math.Min(mtbStage.Configuration.MaxContinualSpeedX, mtbStage.Configuration.MaxContinualSpeedY);

                            if (mtbStage.Configuration.ContinualSpeedUnitX == "%" &&

                                mtbStage.Configuration.ContinualSpeedUnitY == "%")

                            {

                                // Convert from percentation to a relative 0...1

                                minSpeed /= 100;

                                maxSpeed /= 100;

                            }

                            else if (maxSpeed > 0)

                            {

                                // Convert from any unit to a relative 0...1

                                minSpeed /= maxSpeed;

                                maxSpeed = 1;

                            }

                            // Clip from above and below

                            if (regionsSetup.SampleHolder.StageContinualSpeed < minSpeed)

                            {

                                regionsSetup.SampleHolder.StageContinualSpeed = minSpeed;

                            }

                            else if (regionsSetup.SampleHolder.StageContinualSpeed > maxSpeed)

                            {

                                regionsSetup.SampleHolder.StageContinualSpeed = maxSpeed;

                            }

                        }

                        // Zero speed means "off"

                        if (regionsSetup.SampleHolder.StageContinualSpeed == 0)

                        {

                            // Zero covers an unusable stage configuration as well as a stored 0
                            // that survived clipping because the minimum speed is 0.
                            regionsSetup.SampleHolder.UseStageContinualSpeed = false;

                        }

                    }

                }

                // Deactivate Z-Stack if focus device is not available

                if (zStackSetup != null && zStackSetup.IsActivated)

                {

                    Focus mtbFocus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;

                    // Z-stack needs a live, motorized focus drive. Otherwise it is deactivated.
                    zStackSetup.IsActivated = mtbFocus != null && mtbFocus.IsAlive && mtbFocus.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;

                }

                // Deactivate bleaching if FRAP slider is not available

                if (bleachingSetup != null && bleachingSetup.IsActivated)

                {

                    FRAPSlider mtbFRAP = Microscope.Instance.GetDeviceByLocation("MTBFRAP") as FRAPSlider;

                    // Bleaching also requires an activated time series. That is read before the
                    // panorama check below, which may deactivate the time series afterwards.
                    bleachingSetup.IsActivated = mtbFRAP != null && mtbFRAP.IsAlive && timeSeriesSetup != null &&

                                                 timeSeriesSetup.IsActivated;

                }

                // Deactivate ApoTomePhase if ApoTome is not available or not motorized

                if (apotomePhaseSetup != null && apotomePhaseSetup.IsActivated)

                {

                    ApoTomeHardware apo = Microscope.Instance.GetDeviceByLocation("ApoTome") as ApoTomeHardware;

                    apotomePhaseSetup.IsActivated = apo != null && apo.IsAlive &&

                                                    apo.Configuration.Motorization ==

                                                    DeviceConfiguration.MotorizationMode.Motorized;

                }

            }

            else

            {

                // Every component which depends on present hardware gets deactivated

                if (regionsSetup != null)

                {

                    regionsSetup.IsActivated = false;

                }

                if (tilesSetup != null)

                {

                    tilesSetup.IsActivated = false;

                }

                if (zStackSetup != null)

                {

                    zStackSetup.IsActivated = false;

                }

                if (apotomePhaseSetup != null)

                {

                    apotomePhaseSetup.IsActivated = false;

                }

            }

            // Panorama

            if (panoramaSetup != null && panoramaSetup.IsActivated)

            {

                // Deactivate time series

                if (timeSeriesSetup != null)

                {

                    // Panorama takes precedence over time series, regions, tiles, bleaching and
                    // the focus strategy, and is then itself deactivated. A block leaving this
                    // method never has an active panorama.
                    timeSeriesSetup.IsActivated = false;

                }

                // Deactivate scanning modes supplied by tile and regions

                if (regionsSetup != null)

                {

                    regionsSetup.IsActivated = false;

                }

                if (tilesSetup != null)

                {

                    tilesSetup.IsActivated = false;

                }

                // Do not do bleaching

                if (bleachingSetup != null)

                {

                    bleachingSetup.IsActivated = false;

                }

                // Do not use focus strategies

                if (focusSetup != null)

                {

                    focusSetup.FocusStrategy.StrategyMode = FocusStrategyMode.None;

                }

                panoramaSetup.IsActivated = false;

            }

            // Constrain the z stack slice index of the tracks into the valid range

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (multiTrackSetup != null && zStackSetup != null && zStackSetup.IsActivated)

            {

                // Track slice indices are one-based and clamped into 1..slice count. Example: with
                // 10 slices, index 0 becomes 1, index 15 becomes 10, and index 4 stays 4.
                int zStackCount = ZStackCalculations.GetSliceCount(zStackSetup.First,

                                                                   zStackSetup.Last,

                                                                   zStackSetup.Interval);

                foreach (TrackSetup ts in multiTrackSetup.Tracks)

                {

                    ts.ZStackSliceIndex = Math.Max(1, Math.Min(ts.ZStackSliceIndex, zStackCount));

                }

            }

        }

        /// <summary>

        /// Loads the default processing graph file

        /// </summary>

        /// <returns> The processing graph or null in case of loading errors </returns>

        private static IProcessingGraph GetProcessingGraphFromFile()

        {

            // Reads ProcessingGraph.xml from the settings folder on every call, so each caller
            // gets its own graph instance to configure. A missing file is logged and yields null.
            // An exception while loading is logged instead of thrown.
            string profilesFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationSettings);

            string defaultFileName = "ProcessingGraph.xml";

            string filename = Path.Combine(profilesFolder, defaultFileName);

            IProcessingGraph processingGraph = null;

            if (File.Exists(filename))

            {

                try

                {

                    processingGraph = new ProcessingGraph();

                    processingGraph.LoadFromXmlFile(filename);

                }

                catch (Exception e)

                {

                    // The exception is logged together with the file path, and the method still
                    // returns normally.
                    processingGraph = null;
                    Log.ErrorFormat(

                        "GetProcessingGraphFromFile(): The default processing graph could not be loaded from file '{0}'. Exception:\n{1}",

                        filename,

                        e);

                }

            }

            else

            {

                Log.ErrorFormat(

                    "GetProcessingGraphFromFile(): The default processing graph file was not found in path '{0}'.",

                    filename);

            }

            return processingGraph;

        }

        /// <summary>

        /// Gets the actual analysis script or determines that no script is available

        /// </summary>

        /// <param name="experiment"> The experiment instance </param>

        /// <returns> The actual script or null </returns>

        private static ImageAnalysisSetting GetActualAnalysisScript(HardwareExperiment experiment)

        {

            // Returns null unless the feedback setting reports that an analysis filter is needed.
            // Otherwise it returns the stored analysis script, which may itself be null.
            ExperimentFeedbackSetting settings = experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            if (!settings.NeedsAnalysisFilter)

            {

                return null;

            }

            return settings.AnalysisScript;

        }

        /// <summary>

        /// Resets image averaging of VivaTome, so that the minimum interval settings can be kept.

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block of the experiment </param>

        /// <remarks>

        /// For time series with fast as possible enabled one relies on the minimum interval setting, which requires an image averaging of one.

        /// </remarks>

        private static void ResetVivaTomeImageAveraging(AcquisitionBlock acquisitionBlock)

        {

            // Forces the VivaTome ImageAveraging parameter to 1 when the block carries
            // FixTemperature or its time series is fast-as-possible. If the acquisition mode setup
            // or the parameter is missing, nothing changes.
            TimeSeriesSetup timeSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

            AcquisitionModeSetup amSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            if (amSetup != null)

            {

                if (acquisitionBlock.RunMode.HasFlag(AcquisitionBlockRunMode.FixTemperature) || (timeSetup != null && timeSetup.IsFastAsPossible))

                {

                    Parameter imageAveraging = amSetup.AdditionalDevicesSetting.Find(ComponentIds.VivaTome, "ImageAveraging");

                    if (imageAveraging != null)

                    {

                        imageAveraging.SetValue(1);

                    }

                }

            }

        }

        /// <summary>

        /// Adapts the focus surface properties of the regionssetup's sample holder

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block for which the regions setup should be adapted </param>

        private static void AdaptRegionsSetupProperties(AcquisitionBlock acquisitionBlock)

        {

            // Only an activated regions setup has its sample holder's focus surface properties
            // refreshed from the options.
            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            if (regionsSetup != null)

            {

                if (regionsSetup.IsActivated)

                {

                    regionsSetup.SampleHolder.UpdateFocusSurfacePropertiesFromOptions();

                }

            }

        }

        /// <summary>

        /// Place and move dimension setups in tree

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        /// <remarks>

        /// This function currently takes care about half pupil setup and apoTomePhaseSetup.

        /// </remarks>

        private static void AdaptDimensionTree(AcquisitionBlock acquisitionBlock)

        {

            // The half pupil setup is placed first. The ApoTome phase placement then runs on a
            // tree that already reflects that move.
            AdaptHalfPupilSetupInDimensionTree(acquisitionBlock);

            AdaptApotomePhaseSetup(acquisitionBlock);

        }

        /// <summary>

        /// Adapts the half pupil setup in tree: it is activated and moved below the multi track setup if a phase gradient channel is present, otherwise deactivated

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        private static void AdaptHalfPupilSetupInDimensionTree(AcquisitionBlock acquisitionBlock)

        {

            // Without a microscope or a half pupil changer device, the setup is simply
            // deactivated. With the device, it is activated and placed under the multi-track setup
            // only when an activated channel of an activated track uses phase gradient contrast.
            // Otherwise it is deactivated.
            HalfPupilSetup halfPupil = acquisitionBlock.GetDimensionSetup(typeof(HalfPupilSetup)) as HalfPupilSetup;

            if (halfPupil != null)

            {

                HalfPupilChanger halfPupilChanger = null;

                if (Microscope.Instance != null)

                {

                    halfPupilChanger = Microscope.Instance.GetDeviceByLocation("MTBHalfPupilChanger") as HalfPupilChanger;

                }

                // Check if device is present

                if (halfPupilChanger != null)

                {

                    MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                    bool phaseGradientChannelPresent = false;

                    foreach (TrackSetup track in multiTrackSetup.Tracks)

                    {

                        if (track.IsActivated)

                        {

                            foreach (ChannelSetup channel in track.Channels)

                            {

                                if (channel.IsActivated && IsPhaseGradientChannel(channel))

                                {

                                    phaseGradientChannelPresent = true;

                                    break;

                                }

                            }

                            if (phaseGradientChannelPresent)

                            {

                                break;

                            }

                        }

                    }

                    if (phaseGradientChannelPresent)

                    {

                        halfPupil.IsActivated = true;

                        // If setup is listed on block level, move it below the multi track setup

                        if (acquisitionBlock.SubDimensionSetups.Contains(halfPupil))

                        {

                            // Removing the setup from the block's top level keeps it from being
                            // listed both there and under the multi-track setup.
                            acquisitionBlock.SubDimensionSetups.Remove(halfPupil);

                        }

                        multiTrackSetup.SubDimensionSetups.Add(halfPupil);

                        return;

                    }

                    halfPupil.IsActivated = false;

                    return;

                }

                halfPupil.IsActivated = false;

            }

        }

        /// <summary>

        /// Determines is a channel setup corresponds to a phase gradient imaging channel

        /// </summary>

        /// <param name="channelSetup"> The channel setup to check whether it corresponds to phase gradient imaging </param>

        /// <returns> True if phase gradient channel, false otherwise </returns>

        private static bool IsPhaseGradientChannel(ChannelSetup channelSetup)

        {

            // HasFlag also accepts channels that combine phase gradients with other contrast
            // methods. A channel without a contrast object is never a phase gradient channel.
            return channelSetup.SelectedChannelContrastObject != null &&

                   channelSetup.SelectedChannelContrastObject.ContrastMethods.HasFlag(ContrastManagerContrastMethods.TransmittedLightPGC);

        }

        /// <summary>

        /// Adapts the apotome phase setup in tree if an activated apotome phase dimension is present

        /// It is moved below the last dimension setup of the first activated sub tree.

        /// </summary>

        /// <param name="acquisitionBlock"> The acquisition block </param>

        private static void AdaptApotomePhaseSetup(AcquisitionBlock acquisitionBlock)

        {

            // An activated ApoTome phase setup is removed from the block's top level. It is then
            // appended under the leaf reached through first children of the first activated
            // top-level setup. Example: top level [Tiles (off), Time (on) with child Z] puts it
            // under Z. An inactive setup is left where it is.
            ApoTomePhaseSetup apotomePhaseSetup =

                acquisitionBlock.GetDimensionSetup(typeof(ApoTomePhaseSetup)) as ApoTomePhaseSetup;

            if (apotomePhaseSetup != null && apotomePhaseSetup.IsActivated)

            {

                // Remove the dimension setup from first level

                acquisitionBlock.SubDimensionSetups.Remove(apotomePhaseSetup);

                foreach (DimensionSetup setup in acquisitionBlock.SubDimensionSetups)

                {

                    if (setup.IsActivated)

                    {

                        // Insert into tree at the end of the sub tree

                        DimensionSetup lastChild = GetLastDimensionSetup(setup);

                        if (lastChild != null)

                        {

                            lastChild.SubDimensionSetups.Add(apotomePhaseSetup);

                            break;

                        }

                        else

                        {

                            setup.SubDimensionSetups.Add(apotomePhaseSetup);

                            break;

                        }

                    }

                }

            }

        }

        /// <summary>

        /// Gets the last dimension setup in a sub dimension setup tree

        /// Only the last dimension setup is returned, not all of them

        /// </summary>

        /// <param name="dimension"> The input dimension </param>

        /// <returns> The last dimension setup or null </returns>

        private static DimensionSetup GetLastDimensionSetup(DimensionSetup dimension)

        {

            // Descends through the first sub setup at each level until it reaches a setup without
            // children, and returns that leaf. Example: A with children [B with child D, C]
            // returns D. A setup without children returns itself.
            if (dimension.SubDimensionSetups.Count == 0)

            {

                return dimension;

            }

            foreach (DimensionSetup setup in dimension.SubDimensionSetups)

            {

                return GetLastDimensionSetup(setup);

            }

            return null;

        }

        #endregion

    }

}
