/*
 * Runs one acquisition block at the root of the acquisition loop, and checks beforehand whether
 * its settings allow the fastest time-lapse mode. Perform picks one of two runs. In a classic run,
 * child entities drive the hardware step by step. In a fast run, the children build a high level
 * protocol that the dispatcher compiles, transfers and executes, and a failed compilation falls
 * back to the classic run. Stage speed, processing-graph forwarding, focus helper and
 * hardware-manager events are switched around either run and restored in finally blocks.
 * InitializeCore must fill the helper fields first, and every execution is bracketed by starting
 * and stopping the time-series execution controllers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Root entity of the loop tree. It owns the block-wide concerns that the child entities it
    /// performs do not touch here: illumination optimization, stage speed, focus surface, execution
    /// controllers and protocol event wiring.
    /// </summary>
    public class RootLoopEntity : Zenlelio.Micro.AcquisitionEngine.LoopEntity
    {
        public RootLoopEntity()
        { }

        /// <summary>
        /// Returns true unconditionally, independent of the block's contents.
        /// </summary>
        protected override bool IsActivated
        {
            get { return true; }
        }

        /// <summary>
        /// Typed view of the context's experiment block. The as-cast yields null for any other
        /// block type, and InitializeCore checks for that before the other members dereference it.
        /// </summary>
        protected Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData AcquisitionBlock
        {
            get
            {
                return this.ExperimentBlock as Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData;
            }
        }

        /// <summary>
        /// Dispatcher of the controller that InitializeCore caches. Before initialization the
        /// controller field is still null, so reading this property then throws.
        /// </summary>
        protected Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolDispatcher Dispatcher
        {
            get
            {
                return this.controller.LowLevelProtocolDispatcher;
            }
        }

        /// <summary>
        /// Runs the whole block: it sets the stage speed and focus first, then picks the fast or
        /// classic path from ExecutionMode. The finally undoes everything switched in the try, even
        /// when a step throws or returns early, so any new switch added here needs a matching undo
        /// there. The result stays false until one of the perform paths replaces it.
        /// </summary>
        public override Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult Perform()
        {
            Log.Debug("Perform()");

            // Zero means no initial speed was saved. ResetInitialContinualSpeedParameter only
            // writes back values above zero, so axes that SetContinualSpeedParameter did not
            // change are left alone.
            double initContinualSpeedX = 0;
            double initContinualSpeedY = 0;
            Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult result = new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);

            try
            {
                if (this.AcquisitionBlock.IsReallyExecuted)
                {
                    this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Progression;

                    // Send new experiment state to client b/c otherwise the client would see the experiment state 'Initializing'
                    // as long as 'focusHelper.EnsureFocusSurfaceDetermined' works.
                    this.SendExperimentState(true);
                }

                // Runs before focus initialization. It hands the saved axis speeds back through
                // ref so the finally can restore them even if a later step fails.
                SetContinualSpeedParameter(ref initContinualSpeedX, ref initContinualSpeedY);

                // A failed focus initialization ends the block with the initial false result. The
                // finally still restores the speed and finalizes the focus helper.
                if ((this.focusHelper != null) && !this.focusHelper.InitializeInRootLoop(this, null, Zenlelio.Micro.Hardware.ActionManager.Mode.Now, false))
                {
                    this.Error = Zenlelio.Micro.Localizer.Instance.GetString("RootLoopEntity_FocusInitFailed", "Focus strategy initialization failed!");
                    return result;
                }

                if (this.AcquisitionBlock.IsReallyExecuted)
                {
                    // Forwarding is paused when the block streams to the processing graph or the
                    // internal setting asks for it. The finally tests the same two conditions,
                    // without IsReallyExecuted, and writes false whenever either holds.
                    if (this.AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.StreamDataToProcessingGraph)
                        || Zenlelio.Micro.InitializationSettings.Instance.GetValue("Internal", "DisableFileStreamingDuringHighSpeedAcquisition", false))
                    {
                        // Disable data forwarding to DataGrabber during fast acquisition.
                        this.processingGraphHelper.IsForwardToProcessingGraphPaused = true;
                        UserLog.WarnFormat("Streaming camera data to file system during acquisition is disabled.");
                    }
                }

                // Silence is only used when the block does not already ask for a hardware update
                // after execution. The finally lifts it under the same test and then pushes the
                // full hardware state to the requesting client once.
                if (this.AcquisitionBlock.IsReallyExecuted && !this.AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.UpdateHardwareAfterExecution))
                {
                    // Silence HardwareManager.ComponentStatusChanged events during acquisition for performance reasons.
                    Zenlelio.Micro.Hardware.HardwareManager.Instance.IsSilent = true;
                }

                // Both fast execution modes, with or without live images, share PerformFast; any
                // other mode goes to PerformClassic.
                if (this.AcquisitionBlock.IsProtocolMode())
                {
                    result = PerformFast();
                    // Only a low level protocol generation problem triggers the classic retry.
                    // Failures during transfer, triggered device preparation or execution return
                    // the fast result unchanged.
                    if (!result.Success && this.fastPerfromFailedWithProtcolGenerationProblem)
                    {
                        // PerformFast sets the problem field only when ClassicModeWhenLlpFails is
                        // clear, so the XOR on RunMode below switches that flag on for the retry.
                        // The focus helper is then initialized again with the same arguments as
                        // the first initialization in this method, before PerformClassic runs.
                        Log.WarnFormat("Perform(): PerfromFast() failed with protocol generation failure --> perform acquisition block in classic mode");

                        // Change IntensityMode to Classic when protocol generation fails.
                        AcquisitionBlock.RunMode ^= Acquisition.AcquisitionBlockRunMode.ClassicModeWhenLlpFails;

                        // Ensure focus strategy is still initialized.
                        if (this.focusHelper != null)
                            this.focusHelper.InitializeInRootLoop(this, null, Zenlelio.Micro.Hardware.ActionManager.Mode.Now, false);

                        // Execute acquisition block classically.
                        result = PerformClassic();
                    }
                }
                else
                {
                    result = PerformClassic();
                }
            }
            finally
            {
                // Reactivate data forwarding to DataGrabber after fast acquisition.
                if (this.AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.StreamDataToProcessingGraph)
                    || Zenlelio.Micro.InitializationSettings.Instance.GetValue("Internal", "DisableFileStreamingDuringHighSpeedAcquisition", false))
                {
                    this.processingGraphHelper.IsForwardToProcessingGraphPaused = false;
                }

                // Restores the axis speeds saved at the start. It applies only under the same
                // sample holder condition that allowed them to be changed.
                ResetInitialContinualSpeedParameter(initContinualSpeedX, initContinualSpeedY);

                if (this.focusHelper != null)
                    this.focusHelper.FinalizeInRootLoop();

                if (this.AcquisitionBlock.IsReallyExecuted && !this.AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.UpdateHardwareAfterExecution))
                {
                    // Update HardwareManager after finish of acquisition block execution.
                    Zenlelio.Micro.Hardware.HardwareManager.Instance.IsSilent = false;
                    Zenlelio.Micro.Hardware.HardwareManager.Instance.UpdateClientWithFullHardwareSetting(this.Request);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the current setting for classic and fast acquisition and adapts the request if necessary.
        /// </summary>
        /// <param name="activeAcquisitionBlock">The acquisition block to check.</param>
        /// <param name="blockName">Name of block to check.</param>
        /// <param name="regionTimeTileTrackWithOneTilePerRegion">Flag whether 'Positions' are used in the RegionTimeTileTrack sequence.</param>
        internal static void ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData activeAcquisitionBlock, string blockName, bool regionTimeTileTrackWithOneTilePerRegion)
        {
            // Reads the block's time series, z-stack, tracks, channels, camera, regions, focus,
            // ApoTome and bleaching settings. It collects every reason that rules out the fast
            // mode instead of stopping at the first one. Any reason turns IsFastAsPossible off and
            // logs one warning. With no reason, a protocol-mode block that is really executed gets
            // its FastAcquisition run-mode bit flipped. The block is changed in place.
            Log.Debug("ValidateAsFastAsPossibleAndAdaptAcquisitionBlock()");

            bool error = false;
            List<string> errorMessages = new List<string>();

            // Continue only if time series is activated and if "AsFastAsPossible" is requested.
            if (!activeAcquisitionBlock.TimeSeriesData().IsActivated)
            {
                // Both early returns leave the block untouched, because validation only applies
                // when a time series exists and asks for the fast mode.
                Log.Debug("ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(): No validation needed, because time series is not active.");
                return;
            }
            if (!activeAcquisitionBlock.TimeSeriesData().IsFastAsPossible)
            {
                Log.Debug("ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(): No validation needed, because 'AsFastAsPossible' is not activated.");
                return;
            }

            // Check Z-Stack.
            if (activeAcquisitionBlock.ZStackData().IsActivated)
            {
                errorMessages.Add("Z-Stack is activated.");
                error = true;
            }

            // Check Tracks.
            if (activeAcquisitionBlock.MultiTrackData().Tracks.FindAll((entry) => { return (entry.IsActivated == true); }).Count > 1)
            {
                errorMessages.Add("Multiple tracks are requested.");
                error = true;
            }
            // Check Channels.
            int activeTrackIndex = activeAcquisitionBlock.MultiTrackData().Tracks.FindIndex((entry) => { return (entry.IsActivated == true); });
            // FindIndex returns the first activated track, or -1 when none is active. At -1 the
            // channel, exposure and camera checks are all skipped. With several active tracks,
            // only the first one's channels are inspected.
            if (activeTrackIndex >= 0)
            {
                // More than one active channel already disqualifies the track, so exposure and
                // streaming support are only checked for a single active channel.
                if (activeAcquisitionBlock.MultiTrackData().Tracks[activeTrackIndex].Channels.FindAll((entry) => { return (entry.IsActivated == true); }).Count > 1)
                {
                    errorMessages.Add("Multiple channels are requested.");
                    error = true;
                }
                else
                {
                    int activeChannelIndex = activeAcquisitionBlock.MultiTrackData().Tracks[activeTrackIndex].Channels.FindIndex((entry) => { return (entry.IsActivated == true); });
                    if (activeChannelIndex >= 0)
                    {
                        ChannelData channel = activeAcquisitionBlock.MultiTrackData().Tracks[activeTrackIndex].Channels[activeChannelIndex];

                        // Check Auto Exposure.
                        Parameter autoExposureParameter = channel.ValidatedCameraParameters.Find("AutoExposure");
                        // A missing AutoExposure parameter does not block the fast mode; only a
                        // parameter that reads as true adds a reason.
                        if ((autoExposureParameter != null) && (autoExposureParameter.ToBooleanValue(false)))
                        {
                            errorMessages.Add("Auto Exposure is requested.");
                            error = true;
                        }

                        // Check camera's streaming mode property.
                        Zenlelio.Micro.Hardware.ICameraComponent camera = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as Zenlelio.Micro.Hardware.ICameraComponent;
                        // The camera is looked up by the channel's imaging device name. When no
                        // camera component matches, streaming support is not checked and no reason
                        // is added.
                        if ((camera != null) && (!camera.IsStreamingModeSupported(channel.ValidatedCameraParameters)))
                        {
                            errorMessages.Add("Camera does not support streaming mode.");
                            error = true;
                        }
                    }
                }
            }

            // Check RegionTimeTileTrack sequence.
            if ((activeAcquisitionBlock.RegionsData() != null) && (activeAcquisitionBlock.RegionsData().IsActivated))
            {
                // With active regions, the only accepted setup order is regions, then time series,
                // then tiles, then tracks. In that order the block still needs single positions,
                // as reported by CheckRegionTimeTileTrackWithOneTilePerRegion through the flag
                // argument. Any other order is rejected outright.
                if (activeAcquisitionBlock.HasSetupOrder(new Type[] { typeof(RegionsData), typeof(TimeSeriesData), typeof(TilesData), typeof(MultiTrackData) }, true))
                {
                    if (!regionTimeTileTrackWithOneTilePerRegion)
                    {
                        errorMessages.Add("Tiles is activated with one or more tile regions. Only single positions (one tile per region) are supported.");
                        error = true;
                    }
                }
                else
                {
                    // Only full time series per tile region / multichamber sample holder is supported.
                    errorMessages.Add("Tiles is activated with the dimension order 'All Tile Regions per Time Point'. Only 'Full Time Series per Tile Region' is supported.");
                    error = true;
                }
            }

            // Check Focus strategy.
            FocusStrategyMode focusMode = activeAcquisitionBlock.FocusData().FocusStrategy.StrategyMode;
            // FocusHelper decides which strategy modes the high speed recorder accepts. A rejected
            // mode's name goes into the message.
            if (!FocusHelper.IsStrategyAllowedForHighSpeedRecorder(focusMode))
            {
                errorMessages.Add(string.Format("The focus strategy '{0}' is not supported.", focusMode));
                error = true;
            }

            // Check ApoTome.
            ApoTomePhaseData apoTomePhaseData = activeAcquisitionBlock.ApoTomePhaseData();
            if (apoTomePhaseData.IsActivated)
            {
                errorMessages.Add(string.Format("ApoTome is not supported."));
                error = true;
            }

            // Check bleaching / FRAP.
            if ((activeAcquisitionBlock.BleachingData() != null) && (activeAcquisitionBlock.BleachingData().IsActivated))
            {
                errorMessages.Add(string.Format("FRAP is not supported."));
                error = true;
            }

            if (error)
            {
                // Build combined error message from entries of the error list.
                string listEntries = null;
                // With one reason the message reads inline, as in 'because: Z-Stack is
                // activated.'. With two or more, each reason follows on its own line, prefixed by
                // a line break and '  - '. listEntries starts null, and string concatenation
                // treats null as empty, so nothing precedes the first entry.
                errorMessages.ForEach(entry => { listEntries += string.Format("\n  - {0}", entry); });
                string message;
                if (errorMessages.Count == 1)
                    message = string.Format("The 'As Fast as Possible' mode is disabled in acquisition block '{0}' because: {1}", blockName, errorMessages[0]);
                else
                    message = string.Format("The 'As Fast as Possible' mode is disabled in acquisition block '{0}' because:{1}", blockName, listEntries);

                Log.WarnFormat("ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(): {0}", message);
                // Clearing IsFastAsPossible is the only change made on failure. The reasons reach
                // the user through this warning log.
                activeAcquisitionBlock.TimeSeriesData().IsFastAsPossible = false;
            }
            else
            {
                // With no blocking reason, a protocol-mode block that will really execute has
                // FastAcquisition flipped by XOR: a set bit becomes clear and a clear one becomes
                // set.
                if (activeAcquisitionBlock.IsProtocolMode() && activeAcquisitionBlock.IsReallyExecuted)
                {
                    Log.WarnFormat("ValidateAsFastAsPossibleAndAdaptAcquisitionBlock(): Fast Acquisition is disabled in acquisition block '{0}' because the 'As Fast as Possible' mode is activated.", blockName);
                    activeAcquisitionBlock.RunMode ^= Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.FastAcquisition;
                }
            }
        }

        /// <summary>
        /// Checks the current setting for RegionTimeTileTrack sequence with one tile per region.
        /// </summary>
        /// <param name="activeAcquisitionBlock">The acquisition block to check.</param>
        /// <returns>Flag whether 'Positions' are used in the RegionTimeTileTrack sequence.</returns>
        internal static bool CheckRegionTimeTileTrackWithOneTilePerRegion(Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData activeAcquisitionBlock)
        {
            // Returns true only when three things hold: regions are active, the setup order is
            // regions, time series, tiles, tracks, and no tile region of the sample holder is
            // marked for acquisition. An empty tile region list counts as none marked. Example:
            // three tile regions with none used gives true, one of them used gives false, and
            // regions off gives false.
            Log.Debug("CheckRegionTimeTileTrackWithOneTilePerRegion()");

            bool retVal = false;

            // Check RegionTimeTileTrack sequence.
            if ((activeAcquisitionBlock.RegionsData() != null) && (activeAcquisitionBlock.RegionsData().IsActivated))
            {
                if (activeAcquisitionBlock.HasSetupOrder(new Type[] { typeof(RegionsData), typeof(TimeSeriesData), typeof(TilesData), typeof(MultiTrackData) }, true))
                {
                    // Check used sample holder:

                    Zenlelio.Micro.Acquisition.SampleHolder holder = activeAcquisitionBlock.RegionsData().SampleHolder;

                    var positionUsed = false;
                    if (holder.TileRegions.Count > 0)
                    {
                        // Chamber or holder was choosen.

                        // Search for at least one tile region (position) that is used for acquisition.
                        foreach (var tileRegion in holder.TileRegions)
                        {
                            if (tileRegion.IsUsedForAcquisition)
                            {
                                positionUsed = true;
                                break;
                            }
                        }
                    }

                    if (!positionUsed)
                    {
                        // If no position in the sample holder is used, only a simple band with one scene is requested.
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        protected override bool InitializeCore()
        {
            // Takes the controller and helpers from the context before the block check, so they
            // are assigned even when the method returns false. The focus helper may be null and is
            // tested wherever it is used. The storage and processing-graph helpers are cast with
            // as, so other helper types give null.
            Log.Debug("InitializeCore()");

            this.controller = this.Context.Controller as LiMiExperimentController;

            this.focusHelper = this.Context.Get<FocusHelper>();
            this.scalingHelper = this.Context.Get<ScalingHelper>();
            this.storageHelper = this.Context.StorageHelper as LiMiStorageHelper;
            this.processingGraphHelper = this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;

            // Without an acquisition block there is nothing to run. Returning false here happens
            // before any experiment state is touched.
            if (this.AcquisitionBlock == null)
                return false;

            if (this.AcquisitionBlock.IsReallyExecuted)
            {
                // Do not open the *.czi document here. We do it later, because File Interleave during acquisition might depend on
                // setup elements, which are not known at the moment.
                this.storageHelper.InitializeAcquisitionBlockBeforeSetting(this.AcquisitionBlock);

                Context.Get<MultiLiveHelper>().InitializeSubBlocks();
            }

            this.scalingHelper.InitializeDataGrabberScalingInformations();

            // The block starts in Initializing with all progress counters at zero. Perform and the
            // perform paths later switch the state to Executing.
            this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Preparing;
            this.Context.ExperimentState.ImagesAcquired = 0;
            this.Context.ExperimentState.TracksCount = 0;
            this.Context.ExperimentState.ChannelsCount = 0;
            this.Context.ExperimentState.ScenesCount = 0;
            this.Context.ExperimentState.TilesCount = 0;
            this.Context.ExperimentState.TimeSeriesCount = 0;
            this.Context.ExperimentState.ZStackCount = 0;

            if (this.Context.Controller != null)
            {
                // While a running experiment, the experiment might be changed.
                this.Context.Controller.ActiveExperimentChanged -= ExperimentController_ActiveExperimentChanged; // Add event handler only once.
                // Removing the handler first keeps exactly one subscription, even if
                // InitializeCore runs again on the same instance. UninitializeCore removes it.
                this.Context.Controller.ActiveExperimentChanged += ExperimentController_ActiveExperimentChanged;
            }

            return true;
        }

        /// <summary>
        /// Connects the processing graph to the storage helper's file and document, and registers
        /// analysis filters as feedback sources. Each filter is tested against both roles
        /// independently, so one that is both a CZI sink and an analysis filter gets both
        /// treatments.
        /// </summary>
        protected override void PrepareProcessingGraphCore(Zenlelio.Micro.Acquisition.Processing.IProcessingGraph graph)
        {
            foreach (Zenlelio.Micro.Acquisition.Processing.IProcessingFilter filter in graph.Filters)
            {
                Zenlelio.Micro.Acquisition.Processing.CziFileSinkFilter czii = filter as Zenlelio.Micro.Acquisition.Processing.CziFileSinkFilter;
                if (czii != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: CziFileSinkFilter");
                    czii.SetFileAndDocument(this.storageHelper.File, this.storageHelper.Document, this.storageHelper.SharedImageInformation);
                    // Channel indices used by the sink are mapped through the storage helper's
                    // channel setting lookup.
                    czii.MapChannelIndexDelegate = this.storageHelper.GetChannelSettingIndex;
                }

                Zenlelio.Micro.Acquisition.Processing.IAnalysisFilter analysis = filter as Zenlelio.Micro.Acquisition.Processing.IAnalysisFilter;
                if (analysis != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: IAnalysisFilter");
                    Zenlelio.Micro.AcquisitionFeedback.AnalysisFeedbackSource.Instance.RegisterWeakSource(analysis);
                }
            }
        }

        /// <summary>
        /// Only detaches the experiment-change handler; the helper references stay in their fields.
        /// </summary>
        protected override bool UninitializeCore()
        {
            if (this.Context.Controller != null)
                this.Context.Controller.ActiveExperimentChanged -= ExperimentController_ActiveExperimentChanged;

            return true;
        }

        /// <summary>
        /// Runs when the block is replaced during execution. Multi live sub-blocks are updated from
        /// the old block. Then the focus helper is initialized again, with its last argument true
        /// instead of the false used in Perform.
        /// </summary>
        protected override void UpdateCore(Zenlelio.Micro.Acquisition.ExperimentBlockBase oldBlock, Zenlelio.Micro.Acquisition.ExperimentBlockBase newBlock)
        {
            Log.Debug("UpdateCore()");

            Context.Get<MultiLiveHelper>().UpdateSubBlocks(oldBlock as Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData);

            if (this.focusHelper != null)
            {
                // A strategy is needed for reinitialization for example because of changed WaitTimeBeforeAutofocus.
                Log.Debug("UpdateCore(): Reinitializing the FocusHelper due to an experiment update.");
                this.focusHelper.InitializeInRootLoop(this, null, Zenlelio.Micro.Hardware.ActionManager.Mode.Now, true);
            }
        }

        /// <summary>
        /// Called when protocol execution of an acquisition block is resumed.
        /// </summary>
        protected override void ResumeCore()
        {
            // Only the focus helper is notified on resume; without a helper nothing happens.
            if (this.focusHelper != null)
            {
                Log.Debug("ResumeCore(): Calling ResumeExperiment() on the FocusHelper.");
                this.focusHelper.ResumeExperiment();
            }
        }

        /// <summary>
        /// Classic execution runs in this order: tune the illumination settings on the block, start
        /// the execution controllers, apply the block's before setting, make sure the focus surface
        /// exists, let the child entities acquire, then apply the after setting and stop the
        /// controllers. The optimizers edit acquisitionBlock.BeforeSetting, which is applied
        /// afterwards, so they must run first.
        /// </summary>
        private Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult PerformClassic()
        {
            Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData acquisitionBlock = this.Context.ExperimentBlock as Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData;

            // Optimize Colibri settings for classical acquisition, except "PreviewMode" is activated.
            if (!this.Context.Experiment.RunMode.HasFlag(Zenlelio.Micro.Acquisition.ExperimentRunMode.PreviewMode))
            {
                // Preview runs keep the block's LED and lamp settings exactly as they are.
                OptimizeColibriSettings(acquisitionBlock);
            }

            // Optimize laser module settings for classical acquisition, if laser module is available.
            if (Zenlelio.Micro.Hardware.HardwareManager.Instance.ContainsHardwareComponent("MTBLaserModule"))
            {
                // Checked by component id. OptimizeLaserModuleSettings also returns by itself when
                // the component is not a laser module.
                OptimizeLaserModuleSettings(acquisitionBlock);
            }

            if (this.focusHelper != null)
            {
                // Set request for the root loop. This is necessary to ensure that all actions of the focus helper are performed silently.
                this.focusHelper.SetRequestStateForRootLoop(null);
            }

            // Start execution controllers for "As Fast as Possible" mode.
            if (!StartExecutionControllers())
            {
                // A failed start ends the block before any block setting is applied.
                // StartExecutionControllers has already stopped the start controller.
                return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
            }

            // It is important that the ExperimentState stand now at "Executing".
            // Otherwise the client might skip the current acquisition block wrongly.
            if (this.AcquisitionBlock.IsReallyExecuted)
            {
                this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Progression;

                // Send new experiment state to client b/c otherwise the client would see the experiment state 'Initializing'
                // as long as PerformChild() works.
                this.SendExperimentState(true);
            }

            // The block's before setting is applied before the focus surface is determined. By now
            // it includes any intensity or lamp mode that the Colibri optimizer moved up.
            ActionManager.Instance.PerformExperimentAction(acquisitionBlock.BeforeSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
            bool abortRequested;

            // The focus surface is only determined for really executed blocks. An abort gives a
            // result built with true and an empty Error. A failed determination gives false with a
            // localized message.
            if ((this.AcquisitionBlock.IsReallyExecuted) && (this.focusHelper != null) && ((!this.focusHelper.EnsureFocusSurfaceDetermined(null, ActionManager.Mode.Now, out abortRequested)) || (abortRequested)))
            {
                this.Error = abortRequested ? string.Empty : Zenlelio.Micro.Localizer.Instance.GetString("RootLoopEntity_FocusSurfaceFailed", "The determination of the focus surface with autofocus failed.");
                ActionManager.Instance.PerformExperimentAction(acquisitionBlock.AfterSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
                StopExecutionControllers();
                return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(abortRequested, null);
            }

            // Child entities perform the actual acquisition here; their result is returned
            // unchanged.
            Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult performResult = base.PerformChild();

            ActionManager.Instance.PerformExperimentAction(acquisitionBlock.AfterSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);

            // Stop experiment execution controllers.
            StopExecutionControllers();

            return performResult;
        }

        /// <summary>
        /// Fast execution runs in two stages. First the child entities are run into a high level
        /// protocol, unless a reusable one exists. Then the dispatcher turns it into a low level
        /// protocol, transfers it, prepares the triggered devices and executes it. Several run-mode
        /// flags end the process after a stage. Every exit from the try passes through the finally,
        /// which stops the controllers, restores triggered devices, resets the dispatcher and
        /// forwards collected messages.
        /// </summary>
        private Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult PerformFast()
        {

            Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast()");
            // These flags record which steps completed, so the finally undoes only those.
            // Triggered devices are restored only after a successful preparation, and the
            // run-state handler is removed only after it was added.
            bool triggeredDevicesPrepared = false;
            // Collects errors and user messages from every dispatcher call. Any error in it makes
            // the final result false.
            LowLevelProtocolExperimentInformation llpExpInfo = new LowLevelProtocolExperimentInformation();
            bool protocolExecutionSucceeded = true;
            bool beginProtocolEventHandling = false;

            // Unlike the classic path, the fast path cannot run without a focus helper. The
            // exception still passes through Perform's finally.
            if (this.focusHelper == null)
            {
                throw new ArgumentNullException("RootLoopEntity.PerformFast() needs FocusHelper for correct operation!");
            }

            this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Progression;

            // The existing high level protocol is reused only when three conditions hold: the
            // experiment has a single block, a 'Main' protocol already exists, and the focus
            // surface is not determined with autofocus. Otherwise the protocol is rebuilt from
            // scratch.
            try
            {
                // Speedup generation of high level protocol:
                // If the experiment has only one acquisition block and this acquisition block contains a high level protocol that
                // was generated during an "As Fast as Possible" preview with zero focus surface points, then this high level protocol is reused.
                if ((Context.Experiment.BlockExecutionOrder.Count == 1)
                    && AcquisitionBlock.ProtocolDescription() != null
                    && AcquisitionBlock.ProtocolDescription().Protocols.ContainsKey("Main")
                    && !this.focusHelper.IsFocusSurfaceDeterminedWithAutofocus)
                {
                    Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() High level protocol is available");
                }
                else
                {
                    // Reset and create serial high level protocol.
                    AcquisitionBlock.ProtocolDescription().Reset();
                    // Reset clears the previous protocols, so 'Main' can be added without a
                    // duplicate key. The serial protocol then receives the entries the children
                    // produce.
                    AcquisitionBlock.ProtocolDescription().Protocols.Add("Main", new HighLevelProtocolSerial(this.Context));

                    // Set request for the root loop. This is necessary to ensure that all actions of the focus helper are performed silently
                    // during high level protocol generation. Then they'll be doubled during low level protocol execution.
                    this.focusHelper.SetRequestStateForRootLoop(AcquisitionBlock.ProtocolDescription().Protocols["Main"]);

                    // Only for a really executed block with an autofocus-determined focus surface
                    // are the controllers started here, with the before and after settings applied
                    // around the surface determination. The later start at transfer time skips
                    // this autofocus case.
                    if (this.AcquisitionBlock.IsReallyExecuted && this.focusHelper.IsFocusSurfaceDeterminedWithAutofocus)
                    {
                        try
                        {
                            // We start execution controllers here b/c the determination of the focus surface could be time-consuming.
                            // Otherwise countdowns regarding pausing the experiment would elapse too early.
                            if (!StartExecutionControllers())
                            {
                                return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                            }

                            Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() Before performing 'before acquisition block setting' before calling FocusHelper.EnsureFocusSurfaceInitialized()");
                            ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.BeforeSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);

                            bool abortRequested;
                            // Returns inside this try still run the finally, so the block's after
                            // setting is applied even when the focus surface fails or the user
                            // aborts.
                            if ((!this.focusHelper.EnsureFocusSurfaceDetermined(null, ActionManager.Mode.Now, out abortRequested)) || abortRequested)
                            {
                                this.Error = abortRequested ? string.Empty : Zenlelio.Micro.Localizer.Instance.GetString("RootLoopEntity_FocusSurfaceFailed", "The determination of the focus surface with autofocus failed.");
                                return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(abortRequested, null);
                            }
                        }
                        finally
                        {
                            Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() Before performing 'after acquisition block setting' after calling FocusHelper.EnsureFocusSurfaceInitialized()");
                            ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.AfterSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
                        }
                    }

                    // In this mode, PerformChild's result is expected to be the generated protocol
                    // list. The as-cast adds null when the result is of another type.
                    AcquisitionBlock.ProtocolDescription().Protocols["Main"].Entries.Add(base.PerformChild().Result as HighLevelProtocolList);

                    // Synchronize log messages by adding them to high level protocol.
                    System.Threading.Tasks.Task syncToProtocolTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // We have to wait until the service queue is empty, otherwise the wrong exposurces are taken for the protocol
                        // (code messages have been sent to client, server messages have not).
                        Zenlelio.Micro.Hardware.ServiceManager.Instance.Wait();
                        AcquisitionBlock.ProtocolDescription().AddInformation(UserLog, UserInformationType.Info | UserInformationType.Warning);
                    });
                    // The log sync runs on a pool task and is waited for at once.
                    // ServiceManager.Wait drains the service queue first; then the info and
                    // warning entries of UserLog are copied into the protocol description.
                    syncToProtocolTask.Wait();

                    foreach (HighLevelProtocolList llpDesc in AcquisitionBlock.ProtocolDescription().Protocols.Values)
                    {
                        // Every protocol in the description is compressed after generation. The
                        // reuse branch skips this and takes the stored protocol as it is.
                        llpDesc.Compress();
                    }

                    Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() After high level protocol generation");
                }

                // Sends the high level protocol to the client and waits at most 100 ms for the
                // response task. The wait's outcome is ignored, so a timeout does not fail the
                // block.
                if (AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.SendGeneratedHighLevelProtocol))
                {
                    // Send processed high level protocol description to client.
                    Zenlelio.Micro.Hardware.ResponseTask responseTask = new Zenlelio.Micro.Hardware.ResponseTask(this.Request, "HighLevelProtocolDescription", AcquisitionBlock.ProtocolDescription(), true);
                    Zenlelio.Micro.Hardware.ServiceManager.Instance.TakeResponseAsync(responseTask);

                    // Wait for 100 ms to ensure that the response can be sent before processing is continued.
                    responseTask.Wait(100);
                }

                // Stopping after generation returns a failed result. The finally still stops the
                // controllers and resets the dispatcher, and Perform does not retry classically
                // because the protocol-problem field stays unset.
                if (AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.StopAfterHighLevelProtocolCreation))
                {
                    Log.Info("PerformFast(): Experiment is not performed b/c 'StopAfterHighLevelProtocolCreationEnabled' is set in acquisition block run mode.");
                    return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                }

                if (Log4NetWrapper.IsFullLoggingLevelEnabled)
                {
                    Log.InfoFormat("------ HighLevelProtocol ------\n{0}", this.AcquisitionBlock.ProtocolDescription().GetXmlString("HLP"));
                }

                // Convert high level protocol into low level protocol.
                if (AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.CreateLowLevelProtocol))
                    Dispatcher.CreateProtocol(Context, llpExpInfo);
                else
                {
                    // Without CreateLowLevelProtocol nothing is compiled, and the block ends as
                    // failed with no classic retry.
                    Log.Info("PerformFast(): No low level protocol created b/c 'LowLevelProtocolCreationEnabled' is not set in acquisition block run mode.");
                    return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                }
                Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() After low level protocol generation");

                // A null protocol description after CreateProtocol means compilation failed; the
                // dispatcher's ErrorDescription carries the reason into the warning.
                if (Dispatcher.ProtocolDescription == null)
                {
                    Log.WarnFormat("PerformFast(): Problem with low level protocol generation: {0}", Dispatcher.ErrorDescription);

                    if (!AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.ClassicModeWhenLlpFails))
                    {
                        llpExpInfo.AddInformation(UserInformationType.Error, "Problem with protocol generation!");
                        // Setting this field is what makes Perform rerun the block classically.
                        // When ClassicModeWhenLlpFails is already set, the block simply fails here
                        // and no error is added to llpExpInfo.
                        fastPerfromFailedWithProtcolGenerationProblem = true;
                    }
                    return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                }

                // Unlike the high level protocol, the low level one is sent without waiting for
                // the response.
                if (AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.SendGeneratedLowLevelProtocol))
                {
                    Zenlelio.Micro.Hardware.ServiceManager.Instance.TakeResponseAsync(new Zenlelio.Micro.Hardware.ResponseTask(
                        this.Request,
                        "LowLevelProtocolDescription",
                        Dispatcher.ProtocolDescription));
                }

                if (AcquisitionBlock.RunMode.HasFlag(Zenlelio.Micro.Acquisition.AcquisitionBlockRunMode.StopAfterLowLevelProtocolCreation))
                {
                    Log.Info("PerformFast(): Experiment is not performed b/c 'StopAfterLowLevelProtocolCreationEnabled' is set in acquisition block run mode.");
                    return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                }

                if (Log.IsDebugEnabled)
                {
                    Log.InfoFormat("------ LowLevelProtocol ------\n{0}", Dispatcher.ProtocolDescription.GetXmlString("LLP"));
                }

                // Change laser module optimization for mode ModeFixedWavelengthEnabled and ModeSimultaneousMultiWavelength because on the fly wavelength changes take too much time.
                LowLevelProtocolExperimentValidationInformation validationInformation = this.controller.LowLevelProtocolDispatcher.ValidationInformation;
                // After compilation, the dispatcher's validation information holds the trigger
                // mode calculated for the laser module. For the fixed wavelength and simultaneous
                // multi-wavelength modes, the track laser settings are loaded into an interactive
                // sequence before transfer.
                if (validationInformation != null)
                {
                    ILowLevelProtocolComponentValidationInformation componentInformation = validationInformation.GetComponentValidationInformation("MTBLaserModule");

                    if (componentInformation != null)
                    {
                        ExperimentTriggerMode mode = componentInformation.CalculatedTriggerMode;
                        if (mode == ExperimentTriggerMode.ModeFixedWavelengthEnabled || mode == ExperimentTriggerMode.ModeSimultaneousMultiWavelength)
                        {
                            this.OptimizeLaserModuleSettings(this.AcquisitionBlock);
                        }
                    }
                }

                // When TransferProtocol returns false, nothing is executed.
                // protocolExecutionSucceeded stays true, so the result then depends only on
                // whether llpExpInfo recorded an error.
                Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() Before low level protocol transfer");
                // Transfer low level protocol to executing hardware.
                if (Dispatcher.TransferProtocol(llpExpInfo))
                {   // Execute low level protocol.
                    Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() After low level protocol transfer");
                    // The controllers were started earlier only on the autofocus branch. Every
                    // other case starts them here, just before execution, so the block start time
                    // that the pause and stop controllers measure from is taken now.
                    if (!this.focusHelper.IsFocusSurfaceDeterminedWithAutofocus)
                    {   // If we already started the execution controllers before the focus surface determination, they're already running.
                        if (!StartExecutionControllers())
                        {
                            return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                        }
                    }

                    // It is important that the ExperimentState stand now at "Executing".
                    // Otherwise the client might skip the current acquisition block wrongly.
                    this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Progression;

                    // Send new experiment state to client b/c otherwise the client would see the experiment state "Initializing"
                    // as long as ExecuteSelectedProtocol works.
                    this.SendExperimentState(true);

                    try
                    {
                        Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() Before performing 'before acquisition block setting'");
                        // The before setting is applied after transfer and before the triggered
                        // devices are prepared. The inner finally applies the after setting on
                        // every exit from this try.
                        ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.BeforeSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);

                        // Prepare involved triggered devices.
                        if (Dispatcher.PrepareTriggeredDevices(llpExpInfo))
                        {
                            triggeredDevicesPrepared = true;
                        }
                        else
                        {
                            this.Error = Zenlelio.Micro.Localizer.Instance.GetString("RootLoopEntity_PrepareTriggeredComponentsFailed", "Preparing triggered components failed!");
                            return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(false, null);
                        }

                        Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() After preparing triggered devices; directly before protocol execution");
                        // The run-state handler is attached just before execution, and the flag
                        // records this so the outer finally detaches it once.
                        Dispatcher.ProtocolRunStateChangedEvent += Dispatcher_ProtocolRunStateChanged;
                        beginProtocolEventHandling = true;
                        // Its boolean becomes the result unless llpExpInfo holds an error.
                        // Meanwhile, ExperimentController_ActiveExperimentChanged routes pause,
                        // resume and abort commands to the low level protocol manager.
                        protocolExecutionSucceeded = Dispatcher.ExecuteSelectedProtocol(Context, llpExpInfo);
                     }
                    finally
                    {
                        Zenlelio.Micro.Hardware.ServiceManager.Instance.LogTiming("RootLoopEntity.PerformFast() Before performing 'after acquisition block setting'");
                        ActionManager.Instance.PerformExperimentAction(AcquisitionBlock.AfterSetting, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the fast path becomes an error entry in llpExpInfo instead of
                // being rethrown. It therefore ends as a failed result with the hardware error
                // message set below.
                string msg = "Protocol execution caused uncaught exception: " + e.Message;
                Log.ErrorFormat("PerformFast(): Protocol execution caused uncaught exception: {0}", e);
                llpExpInfo.AddInformation(UserInformationType.Error, msg);
            }
                
            finally
            {
                // Cleanup runs in this order: detach the handler, stop the controllers, restore
                // triggered devices, reset the dispatcher, then forward messages to the client.
                if (beginProtocolEventHandling)
                    Dispatcher.ProtocolRunStateChangedEvent -= Dispatcher_ProtocolRunStateChanged;

                // Stop experiment execution controllers.
                StopExecutionControllers();

                if (triggeredDevicesPrepared)
                    Dispatcher.RestoreTriggeredDevices(llpExpInfo);

                // Reset is called on every exit from the try, early returns included.
                Dispatcher.Reset();

                // Transfer protocol log information to client.
                UserInformation ldi = llpExpInfo.GetLogInformation(UserInformationType.Error);

                // The first error log entry is forwarded to the client relabelled as Info. Both
                // forwards are held back after a protocol generation problem, so the classic retry
                // does not come with fast-path error messages.
                if (ldi != null && !fastPerfromFailedWithProtcolGenerationProblem)
                {
                    ldi.MessageType = UserInformationType.Info;
                    ServiceManager.Instance.TakeUserInformationAsync(Context.ExperimentRequest, ldi);
                }


                // Transfer protocol user information to client.
                UserInformation udi = llpExpInfo.GetUserInformation(UserInformationType.Error);

                if (udi != null && !fastPerfromFailedWithProtcolGenerationProblem)
                {
                    ServiceManager.Instance.TakeUserInformationAsync(Context.ExperimentRequest, udi);
                }
            }

            // If user aborts during a LLP pausing phase the protocol execution is marked as failed but here replaced by a different message.
            if (llpExpInfo.ContainsError || !protocolExecutionSucceeded)
            {
                // Only exits that reach this point set the message. Early returns inside the try
                // leave after the finally and keep whatever Error they set themselves.
                this.Error = Zenlelio.Micro.Localizer.Instance.GetString("RootLoopEntity_ProtocolExecutionFailed", "Experiment execution failed. Please check cabling and power-on state of hardware.");
            }

            // Example: execution returned true but the catch added an error, so the result is
            // false. With no error recorded, the execution's boolean is returned.
            return new Zenlelio.Micro.AcquisitionEngine.AcquisitionEntityResult(llpExpInfo.ContainsError ? false : protocolExecutionSucceeded, null);
        }

        /// <summary>
        /// Starts the start, pause and stop controllers only for blocks with an activated time
        /// series; without one it returns true and starts nothing. When ExecuteSync reports false,
        /// the start controller is stopped and the whole start fails.
        /// </summary>
        private bool StartExecutionControllers()
        {
            if ((this.AcquisitionBlock.TimeSeriesData() != null) && (this.AcquisitionBlock.TimeSeriesData().IsActivated))
            {
                if (!this.Context.Get<StartExperimentExecutionController>().ExecuteSync(this.AcquisitionBlock.TimeSeriesData().StartMode, this.Context.ExperimentStart))
                {
                    this.Context.Get<StartExperimentExecutionController>().Stop();
                    return false;
                }

                // The block start time is taken once the start controller has succeeded. The pause
                // and stop controllers measure from it and call the controller's PauseExperiment
                // and StopExperimentAsync according to their modes.
                this.Context.AcquistionBlockStart = DateTime.UtcNow;

                this.Context.Get<PauseExperimentExecutionController>().ExecuteAsync(this.AcquisitionBlock.TimeSeriesData().PauseBeginMode, this.controller.PauseExperiment, this.Context.AcquistionBlockStart);
                this.Context.Get<StopExperimentExecutionController>().ExecuteAsync(this.AcquisitionBlock.TimeSeriesData().StopMode, this.controller.StopExperimentAsync, this.Context.AcquistionBlockStart);
            }

            return true;
        }

        /// <summary>
        /// Stops all four controllers under the same time series test as the start, including the
        /// resume controller, which is not started here.
        /// </summary>
        private void StopExecutionControllers()
        {
            if ((this.AcquisitionBlock.TimeSeriesData() != null) && (this.AcquisitionBlock.TimeSeriesData().IsActivated))
            {
                this.Context.Get<StartExperimentExecutionController>().Stop();
                this.Context.Get<PauseExperimentExecutionController>().Stop();
                this.Context.Get<ResumeExperimentExecutionController>().Stop();
                this.Context.Get<StopExperimentExecutionController>().Stop();
            }
        }

        /// <summary>
        /// When the sample holder asks for it, sets both stage axes to one continual speed derived
        /// from the holder, saving the previous axis values for the restore. If either axis or its
        /// configuration is missing, or the derived speed is not positive, no stage setting is sent
        /// and the saved values stay zero.
        /// </summary>
        private void SetContinualSpeedParameter(ref double initContinualSpeedX, ref double initContinualSpeedY)
        {
            if ((this.AcquisitionBlock.RegionsData() == null) || (!this.AcquisitionBlock.RegionsData().IsActivated))
            {
                return;
            }

            Zenlelio.Micro.Acquisition.SampleHolder holder = this.AcquisitionBlock.RegionsData().SampleHolder;

            double continualSpeed = holder.StageContinualSpeed;

            if ((holder.UseStageContinualSpeed) && (continualSpeed > 0))
            {
                // Set stage continual speed depending from sample holder.
                Log.DebugFormat("SetContinualSpeedParameter(): Using stage continual speed from the sample holder: {0}", continualSpeed);

                MtbAxis stageAxisX = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
                MtbAxis stageAxisY = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;

                if (stageAxisX != null && stageAxisY != null)
                {
                    AxisConfiguration stageConfigX = stageAxisX.Configuration as AxisConfiguration;
                    AxisConfiguration stageConfigY = stageAxisY.Configuration as AxisConfiguration;

                    if (stageConfigX != null && stageConfigY != null)
                    {
                        // When both axes use percent units, the holder value is scaled by 100, so
                        // 0.4 becomes 40.
                        if (stageConfigX.ContinualSpeedUnit == "%" && stageConfigY.ContinualSpeedUnit == "%")
                        {
                            continualSpeed *= 100;
                        }
                        else
                        {
                            // Calculate percenage continual speed setting from hardware min/max values.

                            double maxContinualSpeed = Math.Min(stageConfigX.MaxContinualSpeed, stageConfigY.MaxContinualSpeed);

                            // Otherwise the holder value is a fraction of the smaller axis
                            // maximum, clamped to the larger axis minimum. Example with maxima 10
                            // and 8 and minima 0.5 and 1: holder 0.4 gives 3.2; holder 0.05 gives
                            // 0.4, raised to 1; holder 1.5 gives 12, lowered to 8.
                            if (maxContinualSpeed > 0)
                            {
                                continualSpeed *= maxContinualSpeed;

                                double tmpMin = Math.Max(stageConfigX.MinContinualSpeed, stageConfigY.MinContinualSpeed);
                                if (continualSpeed < tmpMin)
                                {
                                    continualSpeed = tmpMin;
                                }
                                else if (continualSpeed > maxContinualSpeed)
                                {
                                    continualSpeed = maxContinualSpeed;
                                }
                            }
                            else
                            {
                                // A non-positive maximum leaves the speed at zero, so nothing is
                                // sent.
                                continualSpeed = 0;
                            }
                        }

                        if (continualSpeed > 0)
                        {
                            // Set stage continual speed to identical value for both axes.
                            Log.DebugFormat("SetContinualSpeedParameter(): Setting stage continual speed to {0}", continualSpeed);

                            // Save initial stage speed, to reset it after the acquisition block execution.
                            initContinualSpeedX = stageAxisX.ContinualSpeedParameter.ToDoubleValue(0);
                            // Previous values are read only when a speed will really be set, so
                            // the saved values stay zero on every other path.
                            initContinualSpeedY = stageAxisY.ContinualSpeedParameter.ToDoubleValue(0);

                            // Both axes get the identical value in one group, applied as a single
                            // high priority action.
                            ParameterCollectionGroup group = new ParameterCollectionGroup();
                            group.Add(ComponentIds.StageAxisX, new Parameter("ContinualSpeed", continualSpeed));
                            group.Add(ComponentIds.StageAxisY, new Parameter("ContinualSpeed", continualSpeed));
                            ActionManager.Instance.PerformExperimentAction(group, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same holder test as SetContinualSpeedParameter, so it acts only when a speed
        /// could have been changed. Each axis is restored only if a value above zero was saved, and
        /// no action is sent when neither was.
        /// </summary>
        private void ResetInitialContinualSpeedParameter(double initContinualSpeedX, double initContinualSpeedY)
        {
            if ((this.AcquisitionBlock.RegionsData() == null) || (!this.AcquisitionBlock.RegionsData().IsActivated))
            {
                return;
            }

            Zenlelio.Micro.Acquisition.SampleHolder holder = this.AcquisitionBlock.RegionsData().SampleHolder;

            double continualSpeed = holder.StageContinualSpeed;

            if ((holder.UseStageContinualSpeed) && (continualSpeed > 0))
            {
                // Reset stage continual speed to the initial values.

                Log.DebugFormat("ResetInitialContinualSpeedParameter(): Resetting continual speed to: initContinualSpeedX = {0}, initContinualSpeedY = {1}", initContinualSpeedX, initContinualSpeedY);

                ParameterCollectionGroup group = new ParameterCollectionGroup();

                if (initContinualSpeedX > 0)
                {
                    group.Add(ComponentIds.StageAxisX, new Parameter("ContinualSpeed", initContinualSpeedX));
                }

                if (initContinualSpeedY > 0)
                {
                    group.Add(ComponentIds.StageAxisY, new Parameter("ContinualSpeed", initContinualSpeedY));
                }

                if (group.Count > 0)
                {
                    ActionManager.Instance.PerformExperimentAction(group, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);
                }
            }
        }

        /// <summary>
        /// Only the Paused run state is acted on: the experiment switches to Pausing and the client
        /// is told. Other states are only logged. PerformFast attaches this handler just before
        /// execution and detaches it in its finally.
        /// </summary>
        private void Dispatcher_ProtocolRunStateChanged(object sender, Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.ProtocolRunStateChangedEventArgs e)
        {
            if (e == null) return;
            Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.ProtocolRunStateChangedEventArgs args = e;
            if (args == null) return;

            Log.Debug("Dispatcher_ProtocolRunStateChanged(): protocol state has changed to '" + args.ProtocolState.ToString() + "'.");

            switch (args.ProtocolState)
            {
                case Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.ProtocolRunStateChangedEventArgs.ProtocolRunState.Paused:
                    this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Paused;
                    this.SendExperimentState(true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only while the block runs in protocol mode, turning the request's current command
        /// into low level protocol manager calls. Other commands, and blocks not in protocol mode,
        /// are ignored here.
        /// </summary>
        private void ExperimentController_ActiveExperimentChanged(object sender, Zenlelio.Micro.Hardware.ExperimentChangedEventArgs e)
        {
            if ((this.AcquisitionBlock != null) && this.AcquisitionBlock.IsProtocolMode())
            {
                switch (this.Request.Command.CommandMode)
                {
                    // Abort stops the low level protocol and reports Aborting to the client.
                    case ExperimentCommand.CommandModeType.Stop:
                        LowLevelProtocol.LowLevelProtocolManager.Instance.StopLowLevelProtocol();
                        this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Aborting;
                        this.SendExperimentState(true);
                        break;

                    case ExperimentCommand.CommandModeType.Pause:
                        LowLevelProtocol.LowLevelProtocolManager.Instance.PauseLowLevelProtocol();
                        break;

                    // Resume sends two updates, Resuming and then Executing, and resets the
                    // command to Idle so that a later change event does not resume again.
                    case ExperimentCommand.CommandModeType.Resume:
                        LowLevelProtocol.LowLevelProtocolManager.Instance.ResumeLowLevelProtocol();
                        this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Resumed;
                        this.SendExperimentState(true);
                        this.Context.ExperimentState.ExperimentState = Zenlelio.Micro.Devices.ExperimentStateData.State.Progression;
                        this.Request.Command.CommandMode = ExperimentCommand.CommandModeType.NoCommand;
                        this.SendExperimentState(true);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rewrites LED, lamp mode and shutter settings in the block and its tracks to cut
        /// switching between tracks. It reads each activated track's lamp mode and each present
        /// LED's intensities, then edits the track settings per LED. When all tracks share one
        /// non-zero intensity, that intensity moves to the block's before setting, and lamp mode
        /// moves to block level when no two tracks disagree. colibriModes and intensityList hold
        /// one entry per activated track, which lets the track loops index both with trackIndex.
        /// </summary>
        private void OptimizeColibriSettings(Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData acquisitionBlock)
        {
            const string name_colibri_LampMode = "LampMode";
            const string name_colibri_Intensity = "Intensity";
            const string name_colibri_IsEnabled = "IsEnabled";
            const string name_colibri_IsClosed = "IsClosed";
            // Intensities below 0.5 count as off, and two intensities closer than 0.5 count as
            // equal.
            const double eps = 0.5d;

            // Component ids used by the active experiment; with no Colibri and no LED there is
            // nothing to optimize.
            Dictionary<string, HashSet<string>> components = this.controller.UsedComponentsByActiveExperiment;

            // Skip optimization it if no Colibri or LED is used.
            if (!(components.ContainsKey(ComponentIds.Colibri.Id) || components.ContainsKey(ComponentIds.LED1.Id) || components.ContainsKey(ComponentIds.LED2.Id) || components.ContainsKey(ComponentIds.LED3.Id) || components.ContainsKey(ComponentIds.LED4.Id)))
            {
                return;
            }

            Log.Debug("==== Result of Colibri settings analysis:");

            // The following logic goes through the setup:

            int trackIndex = 0;

            bool shutterOptimizationDone = false;
            string[] leds = new string[] { ComponentIds.LED1.Id, ComponentIds.LED2.Id, ComponentIds.LED3.Id, ComponentIds.LED4.Id };

            bool hXP120ShutterAvailable = HardwareManager.Instance.ContainsHardwareComponent(ComponentIds.HXP120Shutter.Id);
            bool flIntegratedShutterAvailable = HardwareManager.Instance.ContainsHardwareComponent(ComponentIds.FLLEDShutter.Id);

            //check whether the light from the Hxp is reflected in the Colibri lightpath
            if (hXP120ShutterAvailable)
            {
                MtbShutter shutter = HardwareManager.Instance.HardwareComponentById(ComponentIds.HXP120Shutter.Id) as MtbShutter;

                // The HXP shutter only counts if its reflected light path node directly follows
                // the Colibri; otherwise it is ignored. A shutter with no reflected light path
                // node stays available.
                if ((shutter != null) && (shutter.Component.ReflectedLightPathNode != null) && (shutter.Component.ReflectedLightPathNode.Predecessor.ID != ComponentIds.Colibri.Id))
                {
                    // HXP Shutter is not involved in the Colibri light path.
                    hXP120ShutterAvailable = false;
                }
            }

            ComponentId reflectivedShutter = null;
            ComponentId transmittedShutter = null;

            // Shutter roles: with both shutters, HXP is the reflected one and the FL LED shutter
            // the transmitted one. With only one, it becomes the reflected shutter and no
            // transmitted shutter is set.
            if (hXP120ShutterAvailable && flIntegratedShutterAvailable)
            {
                reflectivedShutter = ComponentIds.HXP120Shutter;
                transmittedShutter = ComponentIds.FLLEDShutter;
            }
            else if (hXP120ShutterAvailable)
            {
                reflectivedShutter = ComponentIds.HXP120Shutter;
            }
            else if (flIntegratedShutterAvailable)
            {
                reflectivedShutter = ComponentIds.FLLEDShutter;
            }

            // Analyse Colibri LampMode setting of all tracks:

            List<ColibriMode?> colibriModes = new List<ColibriMode?>();

            bool allColibriModesEqualOrNull = true;

            // Adds one entry per activated track: null when the track sets no lamp mode or one
            // that resolves to Undefined, otherwise the mode. Inactive tracks add nothing, so
            // positions match activated tracks only.
            foreach (TrackData trackData in acquisitionBlock.MultiTrackData().Tracks)
            {
                if (!trackData.IsActivated)
                {
                    continue;
                }

                Parameter param = trackData.BeforeSetting.Find(ComponentIds.Colibri, name_colibri_LampMode);

                if (param == null)
                {
                    colibriModes.Add(null);
                    continue;
                }

                ColibriMode mode = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString(param.ToStringValue(), ColibriMode.Undefined);

                if (mode == ColibriMode.Undefined)
                {
                    colibriModes.Add(null);
                    continue;
                }

                colibriModes.Add(mode);
            }

            // Modes disagree only when two tracks both carry a value and the values differ; null
            // entries never count. Example: Classic, null, Classic stays equal, while Classic and
            // ShutterControl do not.
            if (colibriModes.Count > 1)
            {
                // If at least two tracks are used, check whether the Colibri modus in all tracks is the same.

                for (int i = 0; i < colibriModes.Count; i++)
                {
                    for (int j = i + 1; j < colibriModes.Count; j++)
                    {
                        if (colibriModes[i].HasValue && colibriModes[j].HasValue &&
                            colibriModes[i].Value != colibriModes[j].Value)
                        {
                            // diffeerent LampMode values found.
                            allColibriModesEqualOrNull = false;
                            break;
                        }
                    }
                }
            }


            // Each LED present in the hardware is handled on its own. The track loop below runs
            // once per LED, so its lamp mode and shutter edits are applied again for each LED.
            foreach (string led in leds)
            {
                ComponentId ledId = ComponentId.FromString(led);

                if (!HardwareManager.Instance.ContainsHardwareComponent(ledId.Id))
                {
                    continue;
                }

                // Analyse LED intensity / isEnabled setting of all tracks:

                List<double?> intensityList = new List<double?>();

                TrackData lastTrackData = null;

                foreach (TrackData trackData in acquisitionBlock.MultiTrackData().Tracks)
                {
                    if (!trackData.IsActivated)
                    {
                        continue;
                    }

                    Parameter intensityParam = trackData.BeforeSetting.Find(ledId, name_colibri_Intensity);
                    Parameter isEnabled = trackData.BeforeSetting.Find(ledId, name_colibri_IsEnabled);
                    Parameter intensityParamAfter = lastTrackData != null ? lastTrackData.AfterSetting.Find(ledId, name_colibri_Intensity) : null;

                    double? tmpIntensity;

                    // Intensity comes from the track's before setting. Null marks a track that
                    // does not set it.
                    if (intensityParam != null)
                    {
                        tmpIntensity = intensityParam.ToDoubleValue(0);
                    }
                    else if (intensityParamAfter != null)
                    {
                        // If intensity parameter does not exist in current track, take setting from last track.
                        tmpIntensity = intensityParamAfter.ToDoubleValue(0);
                    }
                    else
                    {
                        tmpIntensity = null;
                    }

                    // IsEnabled overrides intensity, and a missing or false IsEnabled records 0.
                    // Example: Intensity 50 with IsEnabled false gives 0, and with IsEnabled true
                    // gives 50. A null entry remains only when IsEnabled is true and no intensity
                    // is set.
                    if (isEnabled != null)
                    {
                        if (!isEnabled.ToBooleanValue(false))
                        {
                            // LED is disabled in track, treat it as intensity 0.
                            tmpIntensity = 0;
                        }
                    }
                    else
                    {
                        // if nothing is set the led is disabled as well.
                        tmpIntensity = 0;
                    }

                    intensityList.Add(tmpIntensity);

                    lastTrackData = trackData; // Remember this track for the next track's intensity lookup.
                }

                // Log analysis before optimization:

                if (Log.IsDebugEnabled)
                {
                    string list = string.Format(CultureInfo.InvariantCulture, "{0}: ", ledId);
                    for (int i = 0; i < intensityList.Count; i++)
                    {
                        if (intensityList[i] == null)
                        {
                            list += "   null";
                        }
                        else
                        {
                            list += string.Format("{0,7:F1}%", intensityList[i].Value);
                        }

                        // colibriModes shares the indexing of intensityList, since both hold one
                        // entry per activated track. The suffix marks the track's lamp mode in the
                        // debug line.
                        switch (colibriModes[i])
                        {
                            case null:
                                list += " (-)\t";
                                break;

                            case ColibriMode.Undefined:
                                list += " (?)\t";
                                break;

                            case ColibriMode.Classic:
                                list += " (c)\t";
                                break;

                            case ColibriMode.ShutterControl:
                                list += " (e)\t";
                                break;

                            case ColibriMode.Ganymede:
                                list += " (g)\t";
                                break;

                            default:
                                break;
                        }
                    }

                    Log.Debug(list);
                }

                // Check whether the intensities are identical:

                bool identicalIntensities = true;
                // -1 means no intensity of at least 0.5 has been seen yet.
                double identicalIntensity = -1;

                // LED settings in the time series prevent the intensity optimization.
                if (acquisitionBlock.TimeSeriesData().IsActivated)
                {
                    Parameter timeSeriesIntensityBefore = acquisitionBlock.TimeSeriesData().BeforeSetting.Find(ledId, name_colibri_Intensity);
                    Parameter timeSeriesIsEnabledBefore = acquisitionBlock.TimeSeriesData().BeforeSetting.Find(ledId, name_colibri_IsEnabled);
                    Parameter timeSeriesIntensityAfter = acquisitionBlock.TimeSeriesData().AfterSetting.Find(ledId, name_colibri_Intensity);
                    Parameter timeSeriesIsEnabledAfter = acquisitionBlock.TimeSeriesData().AfterSetting.Find(ledId, name_colibri_IsEnabled);

                    // Any LED setting before or after the time series keeps the intensities in the
                    // tracks.
                    if (timeSeriesIntensityBefore != null || timeSeriesIsEnabledBefore != null || timeSeriesIntensityAfter != null || timeSeriesIsEnabledAfter != null)
                    {
                        identicalIntensities = false;
                    }
                }

                // Any track with an unknown intensity prevents consolidation. Intensities below
                // 0.5 are skipped, and the first higher one becomes the reference. Example: 20,
                // 20.3 and 0 are identical with reference 20, while 20 and 21 are not.
                foreach (double? intensity in intensityList)
                {
                    if (intensity == null)
                    {
                        identicalIntensities = false;
                        break;
                    }

                    if (intensity.HasValue && intensity.Value >= eps)
                    {
                        if (identicalIntensity < 0)
                        {
                            identicalIntensity = intensity.Value;
                        }
                        else if (Math.Abs(intensity.Value - identicalIntensity) >= eps)
                        {
                            identicalIntensities = false;
                            break;
                        }
                    }
                }

                // Check whether all intensities are zero:

                bool allIntensitiesZero = intensityList.All(intensity => { return (!(intensity != null && intensity.Value >= eps)); });

                // trackIndex counts activated tracks only, matching the two lists.
                trackIndex = 0;

                // Analyse track by track:

                foreach (TrackData trackData in acquisitionBlock.MultiTrackData().Tracks)
                {
                    if (!trackData.IsActivated)
                    {
                        continue;
                    }

                    // Colibri Lamp mode optimization.
                    if (colibriModes[trackIndex] != null && colibriModes[trackIndex] == ColibriMode.ShutterControl)
                    {
                        // ShutterControl tracks open the reflected shutter before and close it
                        // after. They drop the transmitted shutter commands and remove this LED's
                        // IsEnabled and Intensity settings entirely.
                        if (!ComponentId.IsNullOrEmpty(reflectivedShutter))
                        {
                            trackData.BeforeSetting.Merge(reflectivedShutter, new Parameter(name_colibri_IsClosed, false));
                            trackData.AfterSetting.Merge(reflectivedShutter, new Parameter(name_colibri_IsClosed, true));
                        }

                        if (!ComponentId.IsNullOrEmpty(transmittedShutter))
                        {
                            trackData.BeforeSetting.Remove(transmittedShutter, name_colibri_IsClosed);
                            trackData.AfterSetting.Remove(transmittedShutter, name_colibri_IsClosed);
                        }

                        // Remove LED settings.
                        trackData.BeforeSetting.Remove(ledId, name_colibri_IsEnabled);
                        trackData.AfterSetting.Remove(ledId, name_colibri_IsEnabled);

                        trackData.BeforeSetting.Remove(ledId, name_colibri_Intensity);
                        trackData.AfterSetting.Remove(ledId, name_colibri_Intensity);
                    }
                    else if (colibriModes[trackIndex] != null && colibriModes[trackIndex] == ColibriMode.Classic)
                    {
                        // Colibri Lamp mode optimization.
                        // IsEnabled optimization.
                        if (intensityList[trackIndex] == null || (intensityList[trackIndex] != null && intensityList[trackIndex].Value > 0))
                        {
                            // Classic tracks switch the LED on before and off after whenever its
                            // intensity is unknown or above zero; with intensity 0, both IsEnabled
                            // entries are removed. This test is above zero rather than the 0.5
                            // threshold, so 0.3 still enables the LED.
                            trackData.BeforeSetting.Merge(ledId, new Parameter(name_colibri_IsEnabled, true));
                            trackData.AfterSetting.Merge(ledId, new Parameter(name_colibri_IsEnabled, false));
                        }
                        else
                        {
                            trackData.BeforeSetting.Remove(ledId, name_colibri_IsEnabled);
                            trackData.AfterSetting.Remove(ledId, name_colibri_IsEnabled);
                        }

                        // Intensity optimization.
                        if (identicalIntensities)
                        {
                            // Identical intensities are removed from the track. The block receives
                            // the shared value below only when at least one track reaches 0.5.
                            trackData.BeforeSetting.Remove(ledId, name_colibri_Intensity);
                            trackData.AfterSetting.Remove(ledId, name_colibri_Intensity);
                        }

                        // Shutter optimization.
                        if (!ComponentId.IsNullOrEmpty(reflectivedShutter))
                        {
                            // Classic tracks lose all open and close commands for both shutters.
                            trackData.BeforeSetting.Remove(reflectivedShutter, name_colibri_IsClosed);
                            trackData.AfterSetting.Remove(reflectivedShutter, name_colibri_IsClosed);
                        }

                        if (!ComponentId.IsNullOrEmpty(transmittedShutter))
                        {
                            trackData.BeforeSetting.Remove(transmittedShutter, name_colibri_IsClosed);
                            trackData.AfterSetting.Remove(transmittedShutter, name_colibri_IsClosed);
                        }
                    }

                    // Colibri Lamp mode optimization.
                    if (allColibriModesEqualOrNull)
                    {
                        // If Lamp Mode is equal in all tracks, it is set once in the acquisition block.
                        trackData.BeforeSetting.Remove(ComponentIds.Colibri, name_colibri_LampMode);
                        // When lamp modes agree, they are removed from every track and set once at
                        // block level after the LED loop. Otherwise each track with a known mode
                        // gets it written back as an invariant string, and tracks without one keep
                        // what they had.
                        trackData.AfterSetting.Remove(ComponentIds.Colibri, name_colibri_LampMode);
                    }
                    else if (colibriModes[trackIndex].HasValue)
                    {
                        // Save Colibri LampMode in track in invariant culture.
                        trackData.BeforeSetting.Merge(ComponentIds.Colibri, new Parameter(name_colibri_LampMode, Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromEnum(colibriModes[trackIndex].Value)));
                    }

                    // Increment track list index.
                    trackIndex++;
                }

                // Set intensity in the acquisition block when it was removed from the tracks due to identical intensities:

                if (identicalIntensities == true && allIntensitiesZero == false)
                {
                    // Marks that the block now carries Classic lamp mode for an LED. This keeps
                    // the block lamp mode from being removed when the tracks' modes disagree.
                    shutterOptimizationDone = true;

                    // Set intensity in AcquisitionBlock.BeforeSetting.
                    acquisitionBlock.BeforeSetting.Merge(ledId, new Parameter(name_colibri_Intensity, identicalIntensity));
                    acquisitionBlock.BeforeSetting.Merge(ComponentIds.Colibri, new Parameter(name_colibri_LampMode, Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Classic)));
                }
            }

            // Update Colibri Lamp mode setting in acquisition block.
            if (allColibriModesEqualOrNull)
            {
                // The first known mode is written to the block. If every track's mode is null, the
                // block setting is left unchanged.
                foreach (ColibriMode? mode in colibriModes)
                {
                    if (mode.HasValue)
                    {
                        acquisitionBlock.BeforeSetting.Merge(ComponentIds.Colibri, new Parameter(name_colibri_LampMode, Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromEnum(mode.Value)));
                        break;
                    }
                }
            }
            else if (shutterOptimizationDone == false)
            {
                // When modes disagree and no LED got a block-level intensity, the block's lamp
                // mode is removed so that only per-track modes apply.
                acquisitionBlock.BeforeSetting.Remove(ComponentIds.Colibri, name_colibri_LampMode);
            }

            Log.Debug("==== Acquisition block after Colibri optimization:");
            acquisitionBlock.BeforeSetting.Debug("Before acquisition block setting:", 2);

            trackIndex = 0;

            // Debug dump only. Here trackIndex counts every track, inactive ones included, so the
            // printed number is the position in the full track list.
            foreach (TrackData trackData in acquisitionBlock.MultiTrackData().Tracks)
            {
                if (!trackData.IsActivated)
                {
                    trackIndex++;
                    continue;
                }

                Log.DebugFormat("    {0}. Track:", trackIndex);
                trackData.BeforeSetting.Debug("Before track setting:", 6);
                trackData.AfterSetting.Debug("After track setting:", 6);

                trackIndex++;
            }

            Log.Debug("============================================");

        }

        /// <summary>
        /// Gathers the serialized laser module settings of every track, activated or not, in track
        /// order with each track's before setting ahead of its after setting. It then starts one
        /// interactive sequence with them. Tracks without a LaserModuleSetting add nothing, and an
        /// empty list starts no sequence.
        /// </summary>
        private void OptimizeLaserModuleSettings(Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData acquisitionBlock)
        {
            // Returns quietly when the laser module is missing or of another type, or when the
            // block has no multi-track setup.
            MtbRtLaserModule laserModule = HardwareManager.Instance.HardwareComponentById("MTBLaserModule") as MtbRtLaserModule;
            if (laserModule == null) return;

            MultiTrackData multiTracks = acquisitionBlock.GetDimensionSetup<MultiTrackData>();
            if (multiTracks == null) return;

            List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting> settings = new List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting>();
            foreach (TrackData track in multiTracks.Tracks)
            {
                ParameterCollection prevLaser = track.BeforeSetting.Find(ComponentIds.RTLaserModule);
                if (null != prevLaser)
                {
                    Parameter prevModuleSetting = prevLaser.Find("LaserModuleSetting");
                    if (null != prevModuleSetting)
                    {
                        // Each stored value is deserialized into a setting object before it is
                        // collected.
                        ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting prevModuleSettingValue = Zenlelio.Micro.Components.MtbRt.MtbRtLaserModuleSetting.DeserializeSetting(prevModuleSetting.Value);
                        settings.Add(prevModuleSettingValue);
                    }
                }

                ParameterCollection aftLaser = track.AfterSetting.Find(ComponentIds.RTLaserModule);
                if (null != aftLaser)
                {
                    Parameter aftModuleSetting = aftLaser.Find("LaserModuleSetting");
                    if (null != aftModuleSetting)
                    {
                        ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting aftModuleSettingValue = Zenlelio.Micro.Components.MtbRt.MtbRtLaserModuleSetting.DeserializeSetting(aftModuleSetting.Value);
                        settings.Add(aftModuleSettingValue);
                    }
                }
            }

            ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] settingsArray = settings.ToArray();
            if (settings.Count > 0)
            {
                Log.DebugFormat("OptimizeLaserModuleSettings(): Starting interactive sequence for laser module settings");
                // A failed start is only logged, and execution continues without the sequence.
                bool success = laserModule.Component.StartInteractiveSequence(settingsArray);
                if (!success)
                {
                    Log.WarnFormat("OptimizeLaserModuleSettings(): Start of laser module interactive sequence failed");
                    return;
                }
            }
            else
            {
                Log.DebugFormat("OptimizeLaserModuleSettings(): Starting interactive sequence for laser module settings is not necessary because setting list is empty.");
            }
        }

        /// <summary>
        /// Log is the diagnostic logger. UserLog goes through the service logger, and PerformFast
        /// copies its info and warning entries into the protocol description.
        /// </summary>
        private static readonly Zenlelio.Micro.Diagnostics.ILog2 Log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(RootLoopEntity));
        private static readonly Zenlelio.Micro.Diagnostics.ILog2 UserLog = Zenlelio.Micro.Hardware.ServiceLog4NetWrapper.GetLogger(typeof(RootLoopEntity));

        /// <summary>
        /// Set from the context in InitializeCore. focusHelper may be null and is tested wherever
        /// it is used, except that PerformFast requires it.
        /// </summary>
        private LiMiExperimentController controller;
        private FocusHelper focusHelper;
        private ScalingHelper scalingHelper;
        private LiMiStorageHelper storageHelper;
        private LiMiProcessingGraphHelper processingGraphHelper;

        /// <summary>
        /// Set by PerformFast when low level protocol compilation fails while
        /// ClassicModeWhenLlpFails is clear. Perform reads it to retry classically, and
        /// PerformFast's finally reads it to hold back error messages.
        /// </summary>
        private bool fastPerfromFailedWithProtcolGenerationProblem = false;
    }
}
