/*
 * Drives stopping, resuming and hardware release for acquisition runs, and each Stop method acts
 * only when the current experiment type matches and records an action while the recorder is
 * recording. Resuming ends autofocus, auto exposure and live mode, then re-applies device changes
 * made during the pause, leaving out stage, focus and unchanged values. It rebuilds the running
 * experiment copy if the setup changed, and only then tells the experiment manager to continue.
 * Static helpers merge before or after hardware settings from the experiment's pool and collect
 * deferred after settings in one shared static setting. Other helpers estimate bytes per time
 * point against free disk space minus a margin, and build unique names and progress text.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

using ICSharpCode.AvalonEdit.Document;
using System.Xml.Linq;

#endregion

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The TransactedExperimentViewModel is a class that starts an experiment.
    /// The class determines the different experiments LIVE, CONTINUOUS and SNAP and therefore
    /// guarantees that the experiment runs smoothly and correctly through the experiment manager and also sets all
    /// affected devices back after the experiment.
    /// The view model controls the IsExperimentRunning state.
    /// </summary>
    public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate,
                                                 ICloseable
    {
        #region Methods

        #region Public Methods

        /// <summary>
        /// Continues the <see cref="HardwareExperiment"/>.
        /// </summary>
        public void ContinueExperiment()
        {
            // Acts only when a run is both running and paused; a call in any other state does
            // nothing at all.
            if (this.isExperimentPaused && this.isExperimentRunning)
            {
                // Interactive modes and pause-time changes are handled only when live interaction
                // is possible; otherwise the run resumes with the setup it already had.
                if (this.isExperimentLiveInteractionPossible)
                {
                    // Autofocus, auto exposure and live are stopped before any settings are
                    // restored, so none of them keeps driving the devices while the paused
                    // hardware state is re-applied and the run continues.
                    if (IsAutofocusRunning)
                    {
                        StopAutoFocus();
                    }
                    if (IsAutoExposureRunning)
                    {
                        StopAutoExposure();
                    }
                    if (IsLiveRunning)
                    {
                        // Passing true as the second argument is the same call
                        // StopLiveWithoutSettingsAutomatism makes, so the live-mode device
                        // settings are not applied on top of the state about to be restored.
                        StopLiveInternal(false, true);
                    }

                    // re-apply modification made during pause
                    if (this.hardwareStateOnPause != null && this.hardwareStateOnPause.Count > 0)
                    {
                        // Both removals edit hardwareStateOnPause in place. Parameters already at
                        // their current device value are dropped first, then every collection for
                        // the stage, its X and Y axes and focus, so the sample position reached
                        // during the pause is not moved back.
                        RemoveEqualValueParameters(this.hardwareStateOnPause);
                        RemoveDeviceParameters(this.hardwareStateOnPause,
                            new List<ComponentId>
                            {
                                ComponentIds.Stage,
                                ComponentIds.StageAxisX,
                                ComponentIds.StageAxisY,
                                ComponentIds.Focus
                            });

                        // The count is checked again because the two removals can empty the group,
                        // and in that case no request is sent at all.
                        if (this.hardwareStateOnPause.Count > 0)
                        {
                            // The pruned group itself is the payload of an
                            // ApplyParameterCollectionsSync service request sent through the
                            // device manager under the RestoreHardwareState name.
                            ServiceRequest request = new ServiceRequest("RestoreHardwareState",
                                                                        "ApplyParameterCollectionsSync",
                                                                        this.hardwareStateOnPause);
                            DeviceManager.Instance.SendServiceRequest(request);
                        }
                    }

                    /* re-create new experiment copy when configuration changes during a pause e.g. when
                     * changing channels from a LSM Acquisition experiment during a tile scan and incomplete tile
                     * mode is CHECKED and in case the tiles were deleted or the tile explorer window
                     * was closed -> missing tiles will be reset */
                    if (this.isExperimentModifiedDuringPause)
                    {
                        // A fresh copy is built from the active experiment for the current type.
                        // The flag is cleared only afterwards, so a later pause starts with it
                        // false.
                        UpdateRunningExperiment();
                        this.isExperimentModifiedDuringPause = false;
                    }
                }

                // For standard runs the camera event hooks are reset with both flags false just
                // before resuming, whether or not live interaction was possible.
                if (this.experimentType == ExperimentType.Standard)
                {
                    AcquisitionModeViewModel.HookCameraEvents(false, false);
                }
                // Resuming the manager is the last step, after devices and the experiment copy
                // have been updated.
                ExperimentManager.Instance.ContinueExperiment();
            }
        }

        /// <summary>
        /// Continue preview scan.
        /// </summary>
        public void ContinuePreviewScan()
        {
            // Uses the same guard as ContinueExperiment but for a preview scan, with no device
            // restore or experiment rebuild before resuming.
            if (IsPreviewScanPaused && IsPreviewScanRunning)
            {
                ExperimentManager.Instance.ContinueExperiment();
            }
        }
        
        /// <summary>
        /// Stops an interactive or standard experiment.
        /// This way a standard experiment can be stopped where the IsPanoramaRunning (interactive) state can be ignored.
        /// The interactive modes are PanoramaExperiment, AcquisitionPatternExperiment, FocusMapExperiment and EdfExperiment.
        /// </summary>
        public void StopInteractiveOrStandardExperiment()
        {
            // Holds the recorder's lock state from before this call so it can be put back once the
            // panorama view has closed.
            bool changeLockRecorder = false;

            // An interactive panorama run is ended by closing its view rather than by
            // StopExperiment, and no action is recorded on this path.
            if (this.IsPanoramaRunning)
            {
                if (Recorder.Instance.IsRecording)
                {
                    changeLockRecorder = Recorder.Instance.IsLocked;
                    // The recorder is locked only while it records. The finally block restores the
                    // saved state even if closing throws, but only if the recorder is still
                    // recording at that point.
                    Recorder.Instance.IsLocked = true;
                }

                try
                {
                    this.PanoramaViewModel.ClosePanoramaView(false);
                }
                finally
                {
                    if (Recorder.Instance.IsRecording)
                    {
                        Recorder.Instance.IsLocked = changeLockRecorder;
                    }
                }
            }
            else
            {
                // Standard runs stop through StopExperiment, and the action is recorded afterwards
                // with the active experiment as its payload.
                StopExperiment();

                if (Recorder.Instance.IsRecording)
                {
                    var recordData = new RecordedAction("StopInteractiveOrStandardExperiment", RecordedActionType.ExperimentExecution, ActiveExperiment);
                    Recorder.Instance.TryRecordAction(recordData);
                }
            }
        }

        /// <summary>
        /// Stops the running experiment.
        /// </summary>
        public void StopExperiment()
        {
            // When the manager reports no run, nothing is stopped. Instead the running-state
            // properties are raised so bound views re-read their current values.
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                Log.DebugFormat("StopExperiment(): Stopping running experiment: experimentType = {0}", this.experimentType);

                // isExperimentActive is cleared before the manager stops, and the continuous
                // frame-rate counter is stopped after it.
                this.isExperimentActive = false;
                ExperimentManager.Instance.StopExperiment();
                this.continuousFPSCounter.Stop();
            }
            else //Propagate the property changes
            {
                RaiseAllAutofocusRunningPropertyChanged();
                OnPropertyChanged("IsAutoExposureRunning");
                OnPropertyChanged("IsLiveRunning");
                OnPropertyChanged("IsContinuousRunning");
                OnPropertyChanged("IsSnapRunning");
            }
        }

        /// <summary>
        /// Stops the Autofocus
        /// </summary>
        public void StopAutoFocus()
        {
            // Does nothing unless autofocus is running. The stop is recorded only while recording
            // and outside a panorama run.
            if (IsAutofocusRunning)
            {
                autoFocus.Stop();

                if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
                {
                    var recordData = new RecordedAction("StopAutoFocus", RecordedActionType.ExperimentExecution, ActiveExperiment);
                    Recorder.Instance.TryRecordAction(recordData);
                }
            }
        }

        /// <summary>
        /// Stops the Autoexposure
        /// </summary>
        public void StopAutoExposure()
        {
            // Guarded by hardwareExperiment rather than by IsAutoExposureRunning, so a stop is
            // issued whenever an experiment exists. Multi-track setups stop the exposure
            // measurement through the track view model, and others through the selected camera
            // view model.
            if (hardwareExperiment != null)
            {
                if (IsMultiTrackActivated)
                {
                    MultiTrackViewModel.StopExposureMeasure();
                }
                else
                {
                    AcquisitionModeViewModel.SelectedCameraViewModel.StopCalculateExposureTime();
                }

                if (Recorder.Instance.IsRecording && !this.IsPanoramaRunning)
                {
                    // Unlike the other Stop methods, the recorded payload here is
                    // hardwareExperiment rather than ActiveExperiment.
                    var recordData = new RecordedAction("StopAutoExposure", RecordedActionType.ExperimentExecution,
                                                        hardwareExperiment);
                    Recorder.Instance.TryRecordAction(recordData);
                }
            }
        }

        /// <summary>
        /// Stops the live.
        /// </summary>
        public void StopLive()
        {
            // Called with a single argument, unlike StopLiveWithoutSettingsAutomatism, which also
            // passes true. The action is recorded whether or not live was actually running.
            StopLiveInternal(false);

            if (Recorder.Instance.IsRecording && !this.IsPanoramaRunning)
            {
                var recordData = new RecordedAction("StopLive", RecordedActionType.ExperimentExecution, ActiveExperiment);
                Recorder.Instance.TryRecordAction(recordData);
            }
        }

        /// <summary>
        /// Stops the continuous.
        /// </summary>
        public void StopContinuous()
        {
            // Only a continuous run is stopped here; if another type is running, the call neither
            // stops nor records anything.
            if (this.experimentType == ExperimentType.Continuous)
            {
                StopExperiment();

                if (Recorder.Instance.IsRecording && !IsPanoramaRunning)
                {
                    var recordData = new RecordedAction("StopContinuous", RecordedActionType.ExperimentExecution, ActiveExperiment);
                    Recorder.Instance.TryRecordAction(recordData);
                }
            }
        }

        /// <summary>
        /// Stops the snap.
        /// </summary>
        public void StopSnap()
        {
            // Snap, preview scan and interval validation each stop only their own experiment type,
            // and none of them records an action.
            if (this.experimentType == ExperimentType.Snap)
            {
                StopExperiment();
            }
        }

        /// <summary>
        /// Stops the preview scan
        /// </summary>
        public void StopPreviewScan()
        {
            if (this.experimentType == ExperimentType.PreviewScan)
            {
                StopExperiment();
            }
        }

        /// <summary>
        /// Stops a time series minimum interval validation run and nothing else; a run of any other
        /// type is left as it is.
        /// </summary>
        public void StopTimeSeriesMinimumIntervalValidation()
        {
            if (this.experimentType == ExperimentType.IntervalValidation)
            {
                StopExperiment();
            }
        }

        /// <summary>
        /// Updates the running experiment
        /// </summary>
        public void UpdateRunningExperiment()
        {
            // Acts only while a run is in progress. Each type gets a fresh copy built by
            // HardwareExperimentFactory from the active experiment, and types other than these
            // four, such as IntervalValidation, are not rebuilt.
            if (this.isExperimentRunning)
            {
                if (this.experimentType == ExperimentType.Standard)
                {
                    UpdateExperimentInternal(HardwareExperimentFactory.GetShortenedExperiment(
                                                 (HardwareExperiment)ActiveExperiment));
                }
                else if (this.experimentType == ExperimentType.Continuous)
                {
                    UpdateExperimentInternal(HardwareExperimentFactory.GetContinuousExperiment(
                                                 (HardwareExperiment)ActiveExperiment));
                    // The designer's block counter is one-based: the current block at index 2
                    // shows as 3, and a block missing from the list gives IndexOf -1 and so 0.
                    this.ExperimentDesignerViewModel.CurrentlyExecutedBlock =
                        this.hardwareExperiment.ExperimentBlocks.IndexOf(
                            this.hardwareExperiment.CurrentExperimentBlock) + 1;
                }
                else if (experimentType == ExperimentType.Snap)
                {
                    UpdateExperimentInternal(HardwareExperimentFactory.GetSnapExperiment(
                                                 (HardwareExperiment)ActiveExperiment));
                }
                else if (experimentType == ExperimentType.PreviewScan)
                {
                    // A preview scan copy also needs the sample holder returned by the tiles view
                    // model.
                    UpdateExperimentInternal(
                        HardwareExperimentFactory.GetPreviewScanExperiment(
                            (HardwareExperiment)ActiveExperiment,
                            TilesViewModel.GetSampleHolderForPreviewScan()));
                }
            }
        }

        /// <summary>
        /// Gets the reference channel.
        /// </summary>
        /// <returns>The currently reference channel or null if not existing.</returns>
        public ChannelViewModel GetReferenceChannel()
        {
            // use the stored reference channel id
            foreach (var track in MultiTrackViewModel.TrackViewModels)
            {
                // First pass: a channel whose setup id equals the focus strategy's reference id
                // wins, even if it or its track is deactivated.
                foreach (var channel in track.ChannelViewModels)
                {
                    if (channel.ChannelSetupId == FocusStrategyViewModel.ReferenceChannelId)
                    {
                        return channel;
                    }
                }
            }

            // deliver any activated channel if no channel has been defined as "reference"
            foreach (var track in this.MultiTrackViewModel.TrackViewModels)
            {
                // Second pass: the first activated channel in an activated track. For example,
                // with no reference match, a deactivated track 1 and an activated track 2 whose
                // channel B is on, B is returned.
                if (track.IsActivated)
                {
                    foreach (var channel in track.ChannelViewModels)
                    {
                        if (channel.IsActivated)
                        {
                            return channel;
                        }
                    }
                }
            }

            // Last resort: the first channel of the first track, whatever its state. The result is
            // null only when there are no tracks or the first track has no channels.
            if (MultiTrackViewModel.TrackViewModels.Count > 0)
            {
                if (MultiTrackViewModel.TrackViewModels[0].ChannelViewModels.Count > 0)
                {
                    return MultiTrackViewModel.TrackViewModels[0].ChannelViewModels[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Activates or deactivates the experiment instances.
        /// </summary>
        /// <param name="newState">The new state.</param>
        public void ActiveStateChanged(bool newState)
        {
            //The state control for isExperimentRunning
            if (newState == false)
            {
                //Make sure to stop an already running continuous scan or live scan
                if (IsLiveRunning)
                {
                    // Before deactivation, live and continuous runs are stopped through their
                    // public Stop methods, so the stops are also recorded while recording is
                    // active.
                    StopLive();
                }

                if (IsContinuousRunning)
                {
                    StopContinuous();
                }
            }

            // The blocker is added and removed under the same key. The finally block removes it
            // even if OnActiveStateChanged throws, so the experiment is not left blocked from
            // dirty notifications.
            try
            {
                // prevent DocumentIsDirty notification
                if (this.AcquisitionModeViewModel.HardwareExperiment != null)
                {
                    this.AcquisitionModeViewModel.HardwareExperiment.AddModificationBlocker(
                        "TransactedExperimentViewModel.ActiveStateChanged");
                }
                this.AcquisitionModeViewModel.OnActiveStateChanged(newState);
            }
            finally
            {
                if (this.AcquisitionModeViewModel.HardwareExperiment != null)
                {
                    this.AcquisitionModeViewModel.HardwareExperiment.RemoveModificationBlocker(
                        "TransactedExperimentViewModel.ActiveStateChanged");
                }
            }

            // The experiment view model is told after the acquisition mode view model, and the
            // hardware context's active camera is set only on activation.
            this.ExperimentViewModel.OnActiveStateChanged(newState);

            if (newState)
            {
                SetActiveCameraOfHardwareContext(
                    this.AcquisitionModeViewModel.SelectedImagingDevice);
            }

            // Every channel of every track is notified, activated or not; this step is skipped
            // when the multi-track view model field is null.
            if (this.multiTrackViewModel != null)
            {
                foreach (var trackViewModel in this.multiTrackViewModel.TrackViewModels)
                {
                    foreach (var channelViewModel in trackViewModel.ChannelViewModels)
                    {
                        channelViewModel.OnActiveStateChanged(newState);
                    }
                }
            }

            // IsActive is raised last, after all child view models have switched state.
            OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// Determines whether this instance can release the hardware to the new context.
        /// </summary>
        /// <param name="newContext">The new selected context.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can release the hardware to the new context; otherwise, <c>false</c>.
        /// </returns>
        public bool CanReleaseTo(HardwareContext newContext)
        {
            // The target context is not consulted; the hardware is withheld only while a run is in
            // progress.
            return !this.IsExperimentRunning;
        }

        /// <summary>
        /// Tries closing the opened tiles document and panorama view document and physiology ROI definition view document.
        /// </summary>
        /// <returns><c>true</c> when success at closing all documents, <c>false</c> otherwise.</returns>
        public bool CloseOpenSetupDocuments()
        {
            // close tiles view
            if (this.TilesViewModel.IsTilesDefinitionOpen)
            {
                // Views close in the order tiles, panorama, then physiology ROI. The first one
                // that refuses ends the call with false, and views closed before it stay closed.
                bool canCloseTiles = this.TilesViewModel.CloseTilesDefinition();
                if (!canCloseTiles)
                {
                    return false;
                }
            }

            // close panorama view
            if (PanoramaViewModel.IsPanoramaViewOpen)
            {
                bool canClosePanorama = PanoramaViewModel.ClosePanoramaView(true);
                if (!canClosePanorama)
                {
                    return false;
                }
            }

            // close physiology ROI definition view
            if (this.PhysiologyROIViewModel.IsPhysiologyROIDefinitionOpen)
            {
                bool canClosePhysiology = physiologyROIViewModel.ClosePhysiologyROIDefinition();
                if (!canClosePhysiology)
                {
                    return false;
                }
            }

            // Also true when none of the views was open.
            return true;
        }

        /// <summary>
        /// Stop the live without activation of the live settings.
        /// This is the case by selecting an imaging device, e.g. changing scan channel by clicking on the beam path representation.
        /// The settings from lm_imaging_device.xml are NOT applied.
        /// </summary>
        public void StopLiveWithoutSettingsAutomatism()
        {
            // Passes true as the second argument, the same call ContinueExperiment makes before
            // restoring the paused state.
            StopLiveInternal(false, true);
        }

        /// <summary>
        /// Executes the stop live automatism request. This is the set up request to any imaging device good at start live.
        /// </summary>
        public void ExecuteStopLiveAutomatismRequest()
        {
            // The stored request is sent at most once, because clearing it afterwards makes a
            // second call do nothing until a new request is stored.
            if (this.stopLiveAutomatismRequest != null)
            {
                DeviceManager.Instance.SendServiceRequest(this.stopLiveAutomatismRequest);
                this.stopLiveAutomatismRequest = null;
            }
        }

        /// <summary>
        /// Closing succeeds only if every open setup view agrees to close, as decided by
        /// CloseOpenSetupDocuments.
        /// </summary>
        public bool Close()
        {
            return CloseOpenSetupDocuments();
        }

        #endregion Public Methods      

        #region Internal/Private Methods

        /// <summary>
        /// Get a hardware setting instance, which combines the parameters defined in acquisition mode setup,
        /// current track setup, channel setup
        /// If no correspond setup is given, parameters with the same Id will be overwritten with the
        /// first parameter at found with the given Id.
        /// Note, this method will be used by starting or stoping an experiment. The
        /// acquisition mode setup or the first found setup by the experiment will
        /// be referenced. So ensure to use hardware settings, which references the active acquisition mode 
        /// Acquisition mode specific setups can be used with experiments without TrackSetups.
        /// An example is the FCS measurement, which uses two acquisition mode specific HardwareSetup. 
        /// The first HardwareSetup is used for starting the experiment and the second after stopping.
        /// </summary>
        /// <param name="experiment">The given hardware experiment.</param>
        /// <param name="track">The given track setup.</param>
        /// <param name="channel">The given channel setup.</param>
        /// <param name="executionTime">The execution time before or after setup.</param>
        /// <param name="removeEqualValueParameters">Flag indicating whether equal value parameters should be removed.</param>
        /// <returns>The HardwareSetting instance.</returns>
        internal static HardwareSetting GetMergedHardwareSetting(HardwareExperiment experiment,
                                                                 TrackSetup track,
                                                                 ChannelSetup channel,
                                                                 string executionTime, bool removeEqualValueParameters)
        {
            // A null experiment, or a current block that is not an AcquisitionBlock, returns an
            // empty setting at once. This skips the incubation adaptation, the shortening and the
            // equal-value removal.
            HardwareSetting mergedSetting = new HardwareSetting();
            if (experiment == null)
            {
                return mergedSetting; // empty one cannot remove equal value parameters
            }

            AcquisitionBlock experimentBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
            if (experimentBlock == null)
            {
                return mergedSetting; // empty one cannot remove equal value parameters
            }

            // executionTime is compared case-insensitively against Before and After and must not
            // be null, since Equals is called on it. Any other text merges nothing but still runs
            // the adaptation and shortening below.
            if (executionTime.Equals("Before", StringComparison.OrdinalIgnoreCase))
            {
                // a) the experiment hardware setting state applied before the start of the experiment
                mergedSetting.Merge(
                    experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName), true);

                // a1) the optionally hardware setting defined by TimeSeriesSetup
                TimeSeriesSetup timeSetup =
                        experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                // The time series setting joins only when its dimension is activated and the
                // time-lapse license is enabled.
                if (timeSetup != null && timeSetup.IsActivated && ZENLicensor.Instance.IsEnabledTimeLapse)
                {
                    mergedSetting.Merge(
                        experiment.HardwareSettingsPool.TryFindItemByName(timeSetup.BeforeHardwareSettingName), true);
                }

                // a2) the device setup defined by acquisition mode (DeviceControlPreset in the contextMenu)
                // this is a short hardware setting for the acquisition mode
                AcquisitionModeSetup activeAcquisitionModeSetup =
                        experimentBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (activeAcquisitionModeSetup != null)
                {
                    // The preset is shortened for the given channel on the object returned by
                    // Clone, not on the block's setup. Only its additional devices parameter
                    // collections are merged, and without the flag the other merges pass.
                    AcquisitionModeSetup presetSetup
                        = activeAcquisitionModeSetup.Clone() as AcquisitionModeSetup;
                    HardwareExperimentFactory.ShortenAcquisitionModeDevicesSetting(presetSetup, channel);
                    mergedSetting.ParameterCollections.Merge(presetSetup.AdditionalDevicesSetting.ParameterCollections);
                }

                // b) track specific hardware setting
                if (track != null)
                {
                    // On this path the track's before setting is merged last, after the
                    // experiment, time series and acquisition mode parts.
                    mergedSetting.Merge(
                        experiment.HardwareSettingsPool.TryFindItemByName(track.BeforeHardwareSettingName), true);
                }
            }
            else if (executionTime.Equals("After", StringComparison.OrdinalIgnoreCase))
            {
                // postponed last track hardware setting at finishing the experiment
                if (track != null)
                {
                    // The after path runs in reverse scope: track first, then time series, then
                    // the experiment's own after setting. Right after the track setting is merged,
                    // the track's direct device is adapted to be turned off.
                    mergedSetting.Merge(
                        experiment.HardwareSettingsPool.TryFindItemByName(track.AfterHardwareSettingName), true);
                    // check if the light source is used as detector, e.g. Transmission
                    // in this case the light source should turn off
                    HardwareSettingHelper.AdaptSettingToTurnDevicesOff(
                        mergedSetting, new List<ComponentId> { track.SelectedDirectDevice }, false, null);

                }
                // d) the optionally hardware setting defined by the experiment
                TimeSeriesSetup timeSetup =
                    experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                // Uses the same activation and license condition as the before path.
                if (timeSetup != null && timeSetup.IsActivated && ZENLicensor.Instance.IsEnabledTimeLapse)
                {
                    mergedSetting.Merge(
                        experiment.HardwareSettingsPool.TryFindItemByName(timeSetup.AfterHardwareSettingName), true);
                }

                mergedSetting.Merge(
                    experiment.HardwareSettingsPool.TryFindItemByName(experiment.AfterHardwareSettingName), true);
            }

            // eventually deprecate incubation settings as needed
            HardwareSettingHelper.AdaptSettingToPreventIncubation(mergedSetting);

            // Shortening and the optional removal of values already set on the devices run after
            // the incubation adaptation. With removal on, the result holds only parameters whose
            // values differ from the actual device state.
            mergedSetting.ShortenThisInstance();
            if (removeEqualValueParameters)
            {
                // Passing the whole group lets collections emptied by the removal be dropped as
                // well.
                RemoveEqualValueParameters(mergedSetting.ParameterCollections);
            }

            return mergedSetting;
        }

        /// <summary>
        /// Merge the track after hardware setting into postponed after settings which are later executed by background worker when experiment has ended
        /// </summary>
        /// <param name="experiment">Current hardware experiment</param>
        /// <param name="track">Current track setup</param>
        internal static void PostponeAfterSetting(HardwareExperiment experiment, TrackSetup track)
        {
            // Returns without change when there is no experiment or no track, or when the track
            // names no after setting.
            if (experiment == null || track == null || string.IsNullOrEmpty(track.AfterHardwareSettingName))
            {
                return;
            }

            // A current block that is not an AcquisitionBlock also ends the call without change.
            var experimentBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
            if (experimentBlock == null)
            {
                return;
            }

            // The pool entry is adapted to turn the track's direct device off and then merged into
            // the static postponed after settings. A name missing from the pool leaves the
            // accumulator untouched, because PostponeHardwareSetting ignores null.
            HardwareSetting mergedSetting = experiment.HardwareSettingsPool.TryFindItemByName(track.AfterHardwareSettingName);
                    
            if (mergedSetting != null && track != null) {
                HardwareSettingHelper.AdaptSettingToTurnDevicesOff(
                    mergedSetting, new List<ComponentId> { track.SelectedDirectDevice }, false, null);
            }

            PostponeHardwareSetting(mergedSetting);
        }

        /// <summary>
        /// Get a serializable setting request based on the merged hardware setting, which combines the parameters defined in acquisition mode setup,
        /// current track setup, channel setup and the given setup.
        /// If no correspond setup is given, parameters with the same Id will be overwritten with the
        /// first parameter at found with the given Id.
        /// </summary>
        /// <param name="experiment">The given hardware experiment.</param>
        /// <param name="track">The given track setup.</param>
        /// <param name="channel">The given channel setup.</param>
        /// <param name="executionTime">The execution time before or after setup.</param>
        /// <returns>The ServiceRequest instance.</returns>
        internal static ServiceRequest GetMergedHardwareSettingRequest(HardwareExperiment experiment,
                                                                       TrackSetup track, ChannelSetup channel,
                                                                       string executionTime)
        {
            // Delegates with removeEqualValueParameters set to true, so this overload always drops
            // parameters that already match the devices.
            return GetMergedHardwareSettingRequest(experiment, track, channel, executionTime, true);
        }

        /// <summary>
        /// Get a serializable setting request based on the merged hardware setting, which combines the parameters defined in acquisition mode setup,
        /// current track setup, channel setup and the given setup.
        /// If no correspond setup is given, parameters with the same Id will be overwritten with the
        /// first parameter at found with the given Id.
        /// </summary>
        /// <param name="experiment">The given hardware experiment.</param>
        /// <param name="track">The given track setup.</param>
        /// <param name="channel">The given channel setup.</param>
        /// <param name="executionTime">The execution time before or after setup.</param>
        /// <param name="removeEqualValueParameters">Flag indicating whether equal value parameters should be removed.</param>
        /// <returns>The ServiceRequest instance.</returns>
        internal static ServiceRequest GetMergedHardwareSettingRequest(HardwareExperiment experiment,
                                                                       TrackSetup track, ChannelSetup channel,
                                                                       string executionTime, bool removeEqualValueParameters)
        {
            // The request is named AcquisitionAction and carries the merged parameter collections
            // for ApplyParameterCollectionsSync; an empty setting still yields a request.
            var mergedSetting = GetMergedHardwareSetting(experiment, track, channel, executionTime, removeEqualValueParameters);

            ServiceRequest request = new ServiceRequest("AcquisitionAction",
                                                        "ApplyParameterCollectionsSync",
                                                        mergedSetting.ParameterCollections);
            return request;
        }

        /// <summary>
        /// For each activated track, sums the ImageByteSize of every activated channel's imaging
        /// device, scales it by Z slices and region tiles, then adds the tracks together. Example:
        /// two channels of 1,000,000 bytes, 10 slices and 4 tiles with an online pyramid give
        /// 2,000,000 × 10 × 4 × 1.33 = 106,400,000 bytes.
        /// </summary>
        internal static double GetRequiredDiskSpacePerTimepoint(AcquisitionBlock block)
        {
            double requiredDiskSpace = 0;
            AcquisitionModeSetup acqModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            MultiTrackSetup multiTrackSetup = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            ZStackSetup zStackSetup = block.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
            RegionsSetup regionsSetup = block.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
            // Nothing is counted, and 0 is returned, unless both a multi-track setup and an
            // acquisition mode setup are present.
            if (multiTrackSetup != null && acqModeSetup != null)
            {
                foreach (TrackSetup track in multiTrackSetup.Tracks)
                {
                    double requiredDiskSpaceForTrack = 0;
                    if (track.IsActivated)
                    {
                        foreach (ChannelSetup channel in track.Channels)
                        {
                            if (channel.IsActivated)
                            {
                                DataGrabberSetup grabberSetup = channel.DataGrabberSetup;
                                if (grabberSetup != null && grabberSetup.SelectedImagingDevice != null)
                                {
                                    // Detector parameters are looked up by the channel's selected
                                    // imaging device. A missing ImageByteSize adds nothing, and
                                    // the value is read as an integer with 0 passed as the
                                    // fallback.
                                    ParameterCollection detectorParameters = acqModeSetup.DetectorsAllParametersGroup.Find(grabberSetup.SelectedImagingDevice);
                                    if (detectorParameters != null && detectorParameters.Find("ImageByteSize") != null)
                                    {
                                        requiredDiskSpaceForTrack += detectorParameters.Find("ImageByteSize").ToInt32Value(0);
                                    }
                                }
                            }
                        }

                        // consider Z Stack
                        if (zStackSetup != null && zStackSetup.IsActivated)
                        {
                            // Yes (full z-stack) and Reassignment multiply by the slice count from
                            // First, Last and Interval, never by less than 1. Any other Z mode
                            // leaves the track total unchanged.
                            if (track.SelectedZStackMode == ZStackMode.Yes)
                            {
                                // for a full z-stack sum over the slides
                                requiredDiskSpaceForTrack *= Math.Max(1, ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval));
                            }
                            else if (track.SelectedZStackMode == ZStackMode.Reassignment)
                            {
                                // for Re Assignment use the independent slices
                                requiredDiskSpaceForTrack *= Math.Max(1, ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval));
                            }
                            else
                            {
                                // no hint for the multiplying factor - use 1
                            }
                        }

                        // consider Regions
                        if (regionsSetup != null && regionsSetup.IsActivated && regionsSetup.TilesCount > 0)
                        {
                            // Regions count only when activated with at least one tile. An online
                            // pyramid adds a third on top of the tile count, so 10 tiles multiply
                            // by 13.3 instead of 10.
                            if (regionsSetup.SampleHolder.IsOnlinePyramidEnabled)
                            {
                                // for an online pyramid the factor is 1.33
                                requiredDiskSpaceForTrack *= regionsSetup.TilesCount * 1.33;
                            }
                            else
                            {
                                // for a classic scene the factor is simply the count of scenes
                                requiredDiskSpaceForTrack *= regionsSetup.TilesCount;
                            }
                        }
                    }
                    // Deactivated tracks add their initial 0.
                    requiredDiskSpace += requiredDiskSpaceForTrack;
                }
            }

            return requiredDiskSpace;
        }

        /// <summary>
        /// Sets the <see cref="IsAutoExposureRunning"/> property.
        /// </summary>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        internal void SetIsAutoExposureRunning(bool newValue)
        {
            // Only the change from running to stopped triggers a snap, and only when no live,
            // continuous or experiment run is active. StartSnap is called before the property is
            // updated.
            if (IsAutoExposureRunning && !newValue)
            {
                if (IsLiveRunning == false &&
                    IsContinuousRunning == false &&
                    IsExperimentRunning == false)
                {
                    StartSnap();
                }
            }
            IsAutoExposureRunning = newValue;
        }

        internal SoftwareAutofocusParameters PrepareAutofocusParameters(SoftwareAutofocusParameters softwareAutofocusParameters)
        {
            // Returns null when no reference channel can be found, and in that case a running
            // autofocus is left untouched.
            ChannelViewModel referenceChannel = GetReferenceChannel();
            if (referenceChannel == null)
            {
                return null;
            }

            // A running autofocus is stopped before its parameters are rebuilt.
            if (IsAutofocusRunning)
            {
                autoFocus.Stop();
            }

            // Every value below is written to the object returned by Clone, not to the argument.
            SoftwareAutofocusParameters parameters = softwareAutofocusParameters.Clone();

            parameters.DepthOfFocus = this.AutofocusViewModel.DepthOfFocus;
            parameters.ActiveCamera = referenceChannel.SelectedImagingDevice;

            parameters.UseChannelInformation = false;

            // Camera settings come from the camera's target parameter group for its own component
            // id. The reference channel's exposure time, adjust and EM gain overwrite them as
            // invariant strings, each only if that parameter exists.
            Camera camera = this.AcquisitionModeViewModel.GetImagingDevice(referenceChannel.SelectedImagingDevice) as Camera;
            if (camera != null)
            {
                ParameterCollection cameraCollection = camera.TargetParameterGroup.Find(camera.ComponentId);
                parameters.CameraParameters = cameraCollection != null ? cameraCollection.Clone() : null;
                if (parameters.CameraParameters != null)
                {
                    Parameter exposureTime = parameters.CameraParameters.Find("ExposureTime");
                    if (exposureTime != null)
                    {
                        exposureTime.Value = PropertyConverter.GetInvariantStringFromDouble(referenceChannel.ExposureTime);
                    }
                    Parameter exposureAdjust = parameters.CameraParameters.Find("Adjust");
                    if (exposureAdjust != null)
                    {
                        exposureAdjust.Value = PropertyConverter.GetInvariantStringFromDouble(referenceChannel.ExposureAdjust);
                    }
                    Parameter emGain = parameters.CameraParameters.Find("EMGain");
                    if (emGain != null) 
                    {
                        emGain.Value = PropertyConverter.GetInvariantStringFromDouble(referenceChannel.EMGain);
                    }

                    // UseCameraParameters is true only when the imaging device is a Camera and its
                    // component collection was found; every other case sets it false.
                    parameters.UseCameraParameters = true;
                }
                else
                {
                    parameters.UseCameraParameters = false;
                }
            }
            else
            {
                parameters.UseCameraParameters = false;
            }

            // The sharpness measure set is adapted last, after all other fields are set.
            parameters.AdaptSharpnessMeasureSetFromMethod();

            return parameters;
        }

        ///<summary>
        /// Update the panorama experiment state for starting.
        /// </summary>
        /// <param name="isPanoramaRunning">If true, panorama is start Running;Otherwise false.</param>
        internal void UpdatePanoramaExperimentState(bool isPanoramaRunning)
        {
            // Setting false also clears IsStartExperimentClicked and isExperimentActive; setting
            // true leaves both as they are.
            this.IsPanoramaRunning = isPanoramaRunning;
            if (!isPanoramaRunning)
            {
                this.IsStartExperimentClicked = false;
                this.isExperimentActive = false;
            }
        }

        #region Private Static Methods

        /// <summary>
        /// Removes the equal value parameters.
        /// </summary>
        /// <param name="setting">The setting.</param>
        private static void RemoveEqualValueParameters(ParameterCollectionGroup setting)
        {
            // Null or empty groups return at once, without querying the device manager.
            if (setting == null || setting.Count == 0)
            {
                return;
            }

            // get actual snap parameter group to find the parameters for checking
            ParameterCollectionGroup snapParameters = DeviceManager.Instance.GetActualParameterGroup();

            // Both loops run backwards, so removing the current item never shifts an index still
            // to be visited. Example: if Gain equals the device's actual value and Offset differs,
            // only Offset is kept; if both match, the emptied collection itself is removed.
            for (int j = setting.Count - 1; j >= 0; j--)
            {
                ParameterCollection parameters = setting[j];
                for (int k = parameters.Count - 1; k >= 0; k--)
                {
                    Parameter param = parameters.GetItemAt(k);
                    // Lookup is by collection id and parameter name in the actual parameter group,
                    // so a parameter the devices do not report is always kept.
                    Parameter paramExisting = snapParameters.Find(parameters.Id, param.Name);
                    if (paramExisting != null && paramExisting.Value == param.Value)
                    {
                        // remove equal value parameter as it can not be reapplied during experiment!
                        parameters.Remove(param);
                    }
                }
                if (parameters.Count == 0)
                {
                    // all parameters of the collection have been removed -> collection has to be removed as well to prevent no change transition activations
                    setting.Remove(parameters);
                }
            }
        }

        /// <summary>
        /// Removes the parameters of device with ids removeableDevices complete from parameterCollections.
        /// </summary>
        /// <param name="parameterCollections">The parameter collections.</param>
        /// <param name="removeableDevices">The ids for removeable devices.</param>
        private static void RemoveDeviceParameters(ParameterCollectionGroup parameterCollections, List<ComponentId> removeableDevices)
        {
            // Null or empty inputs return without change.
            if (parameterCollections == null || parameterCollections.Count == 0 ||
                removeableDevices == null || removeableDevices.Count == 0)
            {
                return;
            }
            
            // Whole collections are removed by id, walking backwards so RemoveAt does not skip the
            // next entry.
            for (int j = parameterCollections.Count - 1; j >= 0; j--)
            {
                if (removeableDevices.Contains(parameterCollections[j].Id))
                {
                    // remove these device parameters as they can not be reapplied during experiment!
                    parameterCollections.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Postpone the hardware setting to the post period. That means the experiment is finished.
        /// </summary>
        /// <param name="hardwareSetting">The new hardware setting.</param>
        private static void PostponeHardwareSetting(HardwareSetting hardwareSetting)
        {
            // Null is ignored. The static accumulator is created on first use and shared by every
            // instance, so after settings from several tracks pile up in one setting.
            if (hardwareSetting == null)
            {
                return;
            }

            if (postponedAfterSettings == null)
            {
                postponedAfterSettings = new HardwareSetting();
            }

            postponedAfterSettings.Merge(hardwareSetting, true);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A count of 0 or less, or int.MaxValue, means the total is not known yet, and only the
        /// index is returned, such as 3. Otherwise the index, the localized separator given " of "
        /// as its text, and the count are joined.
        /// </summary>
        private static string GenerateExperimentInfoString(int currentIndex, int count)
        {
            if (count <= 0 || count == int.MaxValue)
            {
                // if count of scenes is not known yet only current index should be shown
                return PropertyConverter.GetInvariantStringFromInt32(currentIndex);
            }
            return (PropertyConverter.GetInvariantStringFromInt32(currentIndex)) +
                Localizer.Instance.GetGroupedString("AcquisitionGeneralControl",
                        "DimensionInfoXofY",
                        " of ") +
                (PropertyConverter.GetInvariantStringFromInt32(count));
        }

        /// <summary>
        /// The scene part is appended in parentheses only when there is more than one scene. With
        /// the separator " of ", tile 5 of 20 in scene 2 of 3 gives 5 of 20 (2 of 3); with one
        /// scene, just 5 of 20.
        /// </summary>
        private static string GenerateTilesExperimentInfoString(int tilesCurrentIndex, int tilesCount, int sceneCurrentIndex, int sceneCount)
        {
            StringBuilder temp = new StringBuilder();

            temp.Append(GenerateExperimentInfoString(tilesCurrentIndex, tilesCount));

            if (sceneCount > 1)
            {
                temp.Append(" (");
                temp.Append(GenerateExperimentInfoString(sceneCurrentIndex, sceneCount));
                temp.Append(")");
            }

            return temp.ToString();
        }

        /// <summary>
        /// Gets the name of the document.
        /// </summary>
        /// <param name="count">item number for appending to desired name.</param>
        /// <param name="desiredName">Name of the document.</param>
        /// <returns>A unique experiment name.</returns>
        private static string GetUniqueExperimentName(int count,
                                                      string desiredName)
        {
            // Counts 0 and 1 add no suffix, so the first candidate is the bare name and the next
            // is the name plus 2.
            string itemName = desiredName + (count == 0 || count == 1 ? string.Empty : count.ToString());

            IDocumentCollection experiments =
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments];

            // Every experiment document found across all file systems is compared by item name.
            DocumentInfoCollection dic = experiments.FindDataFiles(FindFileModes.AllFileSystems);

            foreach (DocumentInfo di in dic)
            {
                if (di.ItemName == itemName)
                {
                    // On a match the count is raised and the search restarts recursively with the
                    // new candidate. Trace from count 0 with Exp and Exp2 existing: Exp matches,
                    // count 1 gives Exp again and matches, count 2 gives Exp2 and matches, and
                    // count 3 gives Exp3, which is returned.
                    count++;

                    itemName = GetUniqueExperimentName(count,
                                                       desiredName);
                }
            }

            return itemName;
        }

        /// <summary>
        /// Calculates the disk space safety according to the total disk space.
        /// Using all 100 percent of the available space for the job causes unexpected results.
        /// </summary>
        /// <param name="totalNumberOfBytes">Lifted disk space for a new experiment.</param>
        /// <returns>
        /// The required disk space safety in bytes.
        /// </returns>
        private static double GetDiskSpaceSafety(ulong totalNumberOfBytes)
        {
            // for disk space we take the minimum of 2GB or 10% of local disk
            return Math.Min(0.1 * totalNumberOfBytes, 2147483648.0);
        }

        /// <summary>Evaluates the disk space sufficiency by calculating if the remaining space of the disk,
        /// where the directory resides, is big enough to carry out the experiment. A gap of 2GB is taken in account.
        /// </summary>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="requiredDiskSpace">requiredDiskSpace</param>
        /// <returns>Returns "true", if the required disk space is sufficient; otherwise, "false".</returns>
        private static bool GetDiskSpaceSufficiency(string directoryName, double requiredDiskSpace)
        {
            // An empty directory name counts as insufficient space, without querying the disk.
            if (string.IsNullOrEmpty(directoryName))
            {
                return false;
            }

            // if directory doesn't exist check for existing parent directory first
            if (!Directory.Exists(directoryName))
            {
                // A missing directory is replaced by its nearest existing ancestor, or by its path
                // root when none exists, so the query targets the volume the directory would be
                // created on.
                string existentParent = GetFirstExistentDirectoryPath(directoryName);
                if (!string.IsNullOrEmpty(existentParent))
                {
                    directoryName = existentParent;
                }
                else
                {
                    directoryName = Path.GetPathRoot(directoryName);
                }
            }

            UInt64 dummy1, dummy2, dummy3;
            // The first output is used as the space available to the current user and the second
            // as the disk size for the margin; the third is not read.
            NativeMethods.GetDiskFreeSpaceEx(directoryName, out dummy1, out dummy2, out dummy3);
            // The final comparison subtracts in double, because the margin is a double. A margin
            // larger than the free space therefore gives a negative limit and false, not an
            // unsigned wrap. Example: 50 GB free on a 500 GB disk gives a margin of min(50 GB, 2
            // GiB) = 2 GiB, so up to about 48 GB passes. On a 10 GB disk the margin is 1 GB.
            UInt64 availableToCurrentUser = dummy1;

            // totalNumberOfBytes: Receives the total number of bytes on a disk that are available to the user who is associated with the calling thread.
            // freeBytesToCaller:  Receives the total number of free bytes on a disk that are available to the user who is associated with the calling thread.
            // Note that the returned value is the same as lpFreeBytesAvailable if the disk that is referred to by lpDirectoryName does not have quotas

            return requiredDiskSpace < availableToCurrentUser - GetDiskSpaceSafety(dummy2);
        }

        /// <summary>
        /// Gets the first directory path which exists considering a directory and its parents 
        /// </summary>
        /// <param name="directory">input directory</param> 
        /// <returns>
        /// The valid directory path.
        /// </returns>
        private static string GetFirstExistentDirectoryPath(string directory)
        {
            // Null or empty input yields an empty string.
            if (string.IsNullOrEmpty(directory))
            {
                return string.Empty;
            }

            DirectoryInfo di = new DirectoryInfo(directory);

            if (di.Exists)
            {
                return directory;
            }

            // Walks up one parent per recursive call. For C:\data\a\b where only C:\data exists,
            // it returns C:\data, and it returns empty once even the root does not exist.
            if (di.Parent != null && !string.IsNullOrEmpty(di.Parent.FullName))
            {
                return GetFirstExistentDirectoryPath(di.Parent.FullName);
            }

            return string.Empty;
        }
        #endregion   
        #endregion
        #endregion
    }
}
