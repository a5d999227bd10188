/*
 * Works out whether autofocus can be used, runs it, and reacts when it ends. The end handler
 * applies the "After" hardware settings, reports any error or takes a snapshot, then raises
 * OnAutofocusFinished. When the live image pauses or resumes, it sends hardware settings through
 * DeviceManager service requests. A stop/start that the code itself triggers is marked by
 * isStopStartLiveTriggered; in that case the "After" settings are kept in
 * stopLiveHardwareSettingBuffer until resume. When the active experiment changes, it moves the
 * PropertyChanged subscription to the new experiment and refreshes everything that depends on it,
 * holding a modification blocker the whole time. After that, one large dispatcher maps each
 * experiment property name to the sub view model refreshes, live and continuous updates and disk
 * space estimate it needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Zenlelio.Micro.Reflection;

using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.ViewModels;


using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.GUI;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Extension of view model base to support transactions
    /// </summary>
    public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
    {

        #region Private methods

        /// <summary>
        /// Sets IsFocusAvailable to true only if the device at location "MTBFocus" is a Focus and
        /// reports IsAlive. With no Microscope instance, no device, a device of another type or a
        /// dead device, the result is false.
        /// </summary>
        private void UpdateFocusAvailability()
        {
            Focus autofocus = null;

            if (Microscope.Instance != null)
            {
                autofocus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;
            }

            IsFocusAvailable = (autofocus != null) && autofocus.IsAlive;
        }

        /// <summary>
        /// Completed handler for a HardwareFunction. It unsubscribes itself first, so one
        /// subscription starts autofocus once, and autofocus starts only after that function has
        /// completed.
        /// </summary>
        private void AutoFocusBeforeSettingFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            HardwareFunction hardwareFunction = sender as HardwareFunction;
            // If the sender is not a HardwareFunction, nothing is unsubscribed but autofocus still
            // starts.
            if (hardwareFunction != null)
            {
                hardwareFunction.Completed -= AutoFocusBeforeSettingFunction_Completed;
            }

            StartAutoFocusInternal();
        }

        private void StartAutoFocusInternal()
        {
            // copies Depth of focus from AutofocusViewModel to SoftwareAutofoucsViewModel
            AutofocusViewModel.SoftwareAutofocusSetup.DepthOfFocus = AutofocusViewModel.DepthOfFocus;
            // The three parameter fields are read from AutofocusViewModel again on every start, so
            // the run uses the setups as they stand at that moment.
            autofocusParameters = AutofocusViewModel.AutofocusSetup;
            hardwareAutofocusParameters = AutofocusViewModel.HardwareAutofocusSetup;
            softwareAutofocusParameters = AutofocusViewModel.SoftwareAutofocusSetup;

            // StrategyMode is chosen from whether software autofocus is visible, whether hardware
            // autofocus is available and the user's current method selection. It is written onto
            // the setup object just taken from AutofocusViewModel.AutofocusSetup.
            autofocusParameters.StrategyMode = AutofocusMethodSelection.GetAutofocusStrategyMode(IsSoftwareAutofocusVisible, IsHardwareAutofocusAvailable, autofocusViewModel.CurrentAutofocusMethodSelection);
            // The object returned by PrepareAutofocusParameters replaces the field, and that
            // returned object is what Start receives.
            softwareAutofocusParameters = PrepareAutofocusParameters(softwareAutofocusParameters);

            // Removing before adding keeps exactly one subscription, even if an earlier run never
            // raised Completed, so AutoFocus_Completed cannot run twice for one finish.
            autoFocus.Completed -= AutoFocus_Completed;
            autoFocus.Completed += AutoFocus_Completed;
            autoFocus.Start(autofocusParameters, hardwareAutofocusParameters, softwareAutofocusParameters);
        }

        /// <summary>
        /// Unsubscribes itself at once, so it handles exactly one run. The order is: reset camera
        /// parameter use, apply or drop the "After" settings, report an error or snap, then raise
        /// OnAutofocusFinished.
        /// </summary>
        private void AutoFocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            autoFocus.Completed -= AutoFocus_Completed;

            // Camera parameters are cleared from the software setup after every run, so a later
            // run does not reuse them unless they are set again.
            AutofocusViewModel.SoftwareAutofocusSetup.UseCameraParameters = false;
            AutofocusViewModel.SoftwareAutofocusSetup.CameraParameters = null;

            // "After" settings built from autofocusTrackSetup are sent only when both automatism
            // flags allow it. Otherwise autofocusTrackSetup is dropped to null; in the sending
            // branch it is left as it is.
            if (AreAutomatismsEnabled && AreAutomaticAfterSettingsAllowed)
            {
                // Set processing and hardware settings which are not affected by live -> continuous transition
                ServiceRequest request = GetMergedHardwareSettingRequest(hardwareExperiment, autofocusTrackSetup, null, "After", false);
                DeviceManager.Instance.SendServiceRequest(request);
            }
            else
            {
                autofocusTrackSetup = null;
            }

            // The error path needs both conditions: no focus found and a non-empty error. A failed
            // focus with an empty error falls to the else branch and still snaps. A cancelled run
            // with an error logs nothing and does not snap.
            if (!e.FocusFound && !string.IsNullOrEmpty(e.Error))
            {
                if (!e.IsCanceled)
                {
                    // ShowAutofocusErrorAsWarning only chooses the severity. The title is
                    // localized, with "Autofocus Error" used when no translation exists.
                    UserInformationType type = ShowAutofocusErrorAsWarning ? UserInformationType.Warning : UserInformationType.Error;
                    LocalEventLog.Instance.Add(new UserInformation(type, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), e.Error));
                }
            }
            else
            {
                // The snap starts only when no live, continuous or experiment acquisition is
                // running, so it is never started on top of one of those.
                if (!IsLiveRunning && !IsContinuousRunning && !IsExperimentRunning)
                {
                    StartSnap();
                }
            }

            // Raised on every path, including errors and cancels, and after any snap has been
            // started.
            OnAutofocusFinished(e);
        }

        /// <summary>
        /// Forwards the autofocus object's "Actual..." running flags under this view model's names
        /// so that bindings refresh. Any other property name is ignored.
        /// </summary>
        private void AutoFocus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActualIsRunning":
                    OnPropertyChanged("IsAutofocusRunning");
                    break;

                case "ActualIsSoftwareAutofocusRunning":
                    OnPropertyChanged("IsSoftwareAutofocusRunning");
                    break;

                case "ActualIsHardwareAutofocusRunning":
                    OnPropertyChanged("IsHardwareAutofocusRunning");
                    break;
            }
        }

        /// <summary>
        /// Notifies all three running flags without conditions, so bindings re-read each one
        /// whatever changed.
        /// </summary>
        private void RaiseAllAutofocusRunningPropertyChanged()
        {
            OnPropertyChanged("IsAutofocusRunning");
            OnPropertyChanged("IsSoftwareAutofocusRunning");
            OnPropertyChanged("IsHardwareAutofocusRunning");
        }

        /// <summary>
        /// Of the definite focus object's changes, only "ActualStatus" is forwarded, as
        /// DefiniteFocusStatus. The comparison is ordinal.
        /// </summary>
        private void DefiniteFocus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualStatus", StringComparison.Ordinal))
            {
                OnPropertyChanged("DefiniteFocusStatus");
            }
        }

        /// <summary>
        /// The live image container is allowed only while the tiles definition is closed, the
        /// panorama view is closed and preventLiveImageContainer is false; any one of them blocks
        /// it.
        /// </summary>
        private bool IsLiveImageContainerAllowed()
        {
            return (this.TilesViewModel.IsTilesDefinitionOpen == false && this.PanoramaViewModel.IsPanoramaViewOpen == false && preventLiveImageContainer == false);
        }

        /// <summary>
        /// Reacts only to "Pause". On pause it either buffers the "After" settings (code-triggered
        /// stop/start) or stops live. On resume it either applies the buffer merged with the
        /// "Before" settings or applies the "Before" settings alone. IsLiveRunning is notified in
        /// every case.
        /// </summary>
        private void LiveImageDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Pause", StringComparison.Ordinal))
            {
                // The container's updating flag mirrors the pause state. This happens only when a
                // container is found for the document and it holds a Live image.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(sender as ImageDocument);
                if ((container != null) && (container.ContainedImageType == ImageDocumentType.Live))
                {
                    container.IsContainedImageUpdating = !liveCamera.LiveImageDocument.Pause;
                }

                if (liveCamera.LiveImageDocument.Pause)
                {
                    // A pause caused by a code-triggered stop/start does not stop live. It only
                    // records the "After" settings for reuse at resume. With automatisms off the
                    // buffer is set to null, so that resume goes to the branch that does not use
                    // the buffer.
                    if (isStopStartLiveTriggered)
                    {
                        if (AreAutomatismsEnabled)
                        {
                            stopLiveHardwareSettingBuffer = GetMergedHardwareSetting(hardwareExperiment, liveTrackSetup, null, "After", false);
                        }
                        else
                        {
                            stopLiveHardwareSettingBuffer = null;
                        }
                    }
                    else
                    {
                        // A pause that the code did not trigger is treated as a full stop of live.
                        StopLiveInternal(true); // Make GEM settings visible.
                    }
                }
                else
                {
                    // Resume with buffered settings. The live "Before" settings, including the
                    // live channel setup, are merged into the buffer with the true flag, so the
                    // buffer holds both sets. The result is applied in one synchronous request. If
                    // automatisms are off at this point, the flag and the buffer are left as they
                    // are.
                    if (isStopStartLiveTriggered && (stopLiveHardwareSettingBuffer != null))
                    {
                        if (AreAutomatismsEnabled)
                        {
                            stopLiveHardwareSettingBuffer.Merge(GetMergedHardwareSetting(hardwareExperiment, liveTrackSetup, liveChannelViewModel.Setup, "Before", false), true);
                            // The merged collections pass through RemoveEqualValueParameters
                            // before anything is sent.
                            RemoveEqualValueParameters(stopLiveHardwareSettingBuffer.ParameterCollections);

                            // Delete trigger card settings which are not set on hardware level in case of slide scan.
                            if (ApplicationTypeManager.Instance.EnabledApplication is SlideScanApplication)
                            {
                                // Walks backwards so that RemoveAt never shifts an entry not yet
                                // visited. For [A, TriggerCard, TriggerCard], index 2 and then
                                // index 1 are removed without skipping either.
                                for (int index = stopLiveHardwareSettingBuffer.ParameterCollections.Count - 1; index >= 0; index--)
                                {
                                    if (stopLiveHardwareSettingBuffer.ParameterCollections[index].Id == ComponentIds.TriggerCard)
                                    {
                                        stopLiveHardwareSettingBuffer.ParameterCollections.RemoveAt(index);
                                    }
                                }
                            }

                            // The request goes to the "AcquisitionAction" service as
                            // "ApplyParameterCollectionsSync" and carries only the collections
                            // left after filtering.
                            ServiceRequest request = new ServiceRequest("AcquisitionAction", "ApplyParameterCollectionsSync", stopLiveHardwareSettingBuffer.ParameterCollections);
                            DeviceManager.Instance.SendServiceRequest(request);

                            // Clearing both makes the next pause be judged on its own again.
                            isStopStartLiveTriggered = false;
                            stopLiveHardwareSettingBuffer = null;
                        }
                    }
                    else if (AreAutomatismsEnabled)
                    {
                        // Ordinary resume: applies only the "Before" settings for the live track
                        // and live channel, and only when automatisms are enabled.
                        ServiceRequest request = new ServiceRequest("AcquisitionAction", "ApplyParameterCollectionsSync",
                            GetMergedHardwareSetting(hardwareExperiment, liveTrackSetup, liveChannelViewModel.Setup, "Before", false).ParameterCollections);
                        DeviceManager.Instance.SendServiceRequest(request);
                    }
                }
                // Notified after any hardware request has been sent, for both pause and resume.
                OnPropertyChanged("IsLiveRunning");
            }
        }

        /// <summary>
        /// Both handlers are detached before StopLive, so the closing document calls in no more.
        /// The three live fields are cleared only after StopLive has been able to use them.
        /// </summary>
        private void LiveImageDocument_Closed(object sender, DocumentCloseEventArgs e)
        {
            liveCamera.LiveImageDocument.Closed -= LiveImageDocument_Closed;
            liveCamera.LiveImageDocument.PropertyChanged -= LiveImageDocument_PropertyChanged;
            StopLive();
            liveCamera = null;
            liveChannelViewModel = null;
            liveTrackSetup = null;
        }

        /// <summary>
        /// Copies a sub view model's Information into the matching info property, but only while no
        /// experiment is running. During a run, BuildExperimentInfo writes these properties from
        /// the current and total counters.
        /// </summary>
        private void SubViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Information") && !isExperimentRunning)
            {
                if (sender is TilesViewModel)
                {
                    TilesInfo = this.TilesViewModel.Information;
                }
                else if (sender is PanoramaViewModel)
                {
                    PanoramaInfo = this.PanoramaViewModel.Information;
                }
                else if (sender is TimeSeriesViewModel)
                {
                    TimeSeriesInfo = this.TimeSeriesViewModel.Information;
                }
                else if (sender is ZStackViewModel)
                {
                    ZStackInfo = this.ZStackViewModel.Information;
                }
                else if (sender is BleachingViewModel)
                {
                    BleachingInfo = this.BleachingViewModel.Information;
                }
            }
        }

        /// <summary>
        /// changedCurrentInformation names the counter that moved. For example, "ZStackCurrent"
        /// with current 3 and count 10 sets ZStackInfo from GenerateExperimentInfoString(3, 10).
        /// "TilesCurrent" and "SceneCurrent" both rebuild TilesInfo from the tile and scene
        /// counters together.
        /// </summary>
        private void BuildExperimentInfo(string changedCurrentInformation, bool isRunning)
        {
            if (changedCurrentInformation.Equals("TimeSeriesCurrent", StringComparison.Ordinal))
            {
                TimeSeriesInfo = GenerateExperimentInfoString(ExperimentManager.Instance.TimeSeriesCurrent, ExperimentManager.Instance.TimeSeriesCount);
            }
            else if (changedCurrentInformation.Equals("ZStackCurrent", StringComparison.Ordinal))
            {
                ZStackInfo = GenerateExperimentInfoString(ExperimentManager.Instance.ZStackCurrent, ExperimentManager.Instance.ZStackCount);
            }
            else if (changedCurrentInformation.Equals("TilesCurrent", StringComparison.Ordinal) || changedCurrentInformation.Equals("SceneCurrent", StringComparison.Ordinal))
            {
                TilesInfo = GenerateTilesExperimentInfoString(ExperimentManager.Instance.TilesCurrent, ExperimentManager.Instance.TilesCount,
                    ExperimentManager.Instance.SceneCurrent, ExperimentManager.Instance.SceneCount);
            }
            else
            {
                // For any other name, and only when not running, the tiles, time series and
                // z-stack infos are reset to the sub view models' Information. Panorama and
                // bleaching infos are not touched here.
                if (!isRunning)
                {
                    TilesInfo = this.TilesViewModel.Information;
                    TimeSeriesInfo = this.TimeSeriesViewModel.Information;
                    ZStackInfo = this.ZStackViewModel.Information;
                }
            }
        }

        private void Experiments_CurrentChanged(object sender, EventArgs e)
        {
            // The old experiment is detached and its blockers are cleared first, so it neither
            // notifies this view model nor stays blocked after the switch.
            if (hardwareExperiment != null)
            {
                Log.DebugFormat("Experiments_CurrentChanged(): Removing 'HardwareExperiment_PropertyChanged' event. Old experiment = {0}", hardwareExperiment.Name);
                hardwareExperiment.PropertyChanged -= HardwareExperiment_PropertyChanged;
                hardwareExperiment.ClearAllModificationBlockers();
            }

            hardwareExperiment = ActiveExperiment as HardwareExperiment;
            bool isExperimentValid = false;

            // The experiment counts as valid as soon as any block is an AcquisitionBlock; the loop
            // stops at the first one.
            if (hardwareExperiment != null)
            {
                foreach (ExperimentBlockBase block in hardwareExperiment.ExperimentBlocks)
                {
                    if (block is AcquisitionBlock)
                    {
                        isExperimentValid = true;
                        break;
                    }
                }
            }

            // An experiment with no acquisition block gets a new block with the default dimension
            // tree. The block is made current and the experiment is saved. A null experiment skips
            // this.
            if (!isExperimentValid && (hardwareExperiment != null))
            {
                // Create a default acquisition block
                AcquisitionBlock block = new AcquisitionBlock();
                AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(block);
                hardwareExperiment.CurrentExperimentBlock = block;
                hardwareExperiment.Save();
            }

            try
            {
                // All blockers are cleared before this method's own blocker is added, so only it
                // holds the experiment during the refresh.
                if (hardwareExperiment != null)
                {
                    hardwareExperiment.ClearAllModificationBlockers();
                    hardwareExperiment.AddModificationBlocker("TransactedExperimentViewModel.Experiments_CurrentChanged");
                }

                // These three notifications are raised even when no hardware experiment is active.
                OnPropertyChanged("ActiveExperiment");
                OnPropertyChanged("HardwareExperiment");
                OnPropertyChanged("IsExperimentAvailable");

                // Invoke methods which depend on experiment
                CallDependentMethods();

                // Handles module removed or added case.
                HardwareExperimentFactory.CheckAndAdaptExperiment(hardwareExperiment, null);

                if (hardwareExperiment != null)
                {
                    Log.DebugFormat("Experiments_CurrentChanged(): Adding 'HardwareExperiment_PropertyChanged' event. New experiment = {0}", hardwareExperiment.Name);
                    // Removing before adding guarantees a single subscription, even if the same
                    // experiment becomes current again.
                    hardwareExperiment.PropertyChanged -= HardwareExperiment_PropertyChanged;
                    hardwareExperiment.PropertyChanged += HardwareExperiment_PropertyChanged;
                }
            }
            finally
            {
                // The finally block releases the blocker even if a dependent method or
                // CheckAndAdaptExperiment throws.
                if (hardwareExperiment != null)
                {
                    hardwareExperiment.RemoveModificationBlocker("TransactedExperimentViewModel.Experiments_CurrentChanged");
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no experiment or no current block. Otherwise it refreshes
        /// every view that depends on the experiment. It holds its own named blocker, separate from
        /// the one Experiments_CurrentChanged holds around this call.
        /// </summary>
        private void CallDependentMethods()
        {
            if ((hardwareExperiment == null) || (hardwareExperiment.CurrentExperimentBlock == null))
            {
                return;
            }

            try
            {
                hardwareExperiment.AddModificationBlocker("TransactedExperimentViewModel.CallDependentMethods");
                OnPropertyChanged("IsDimensionOrderShown");
                OnPropertyChanged("IsAnyDimensionActivated");

                UpdateSelectedChannelCamera();
                SetMultiColoredState();
                SetDimensionOrders();
                OnPropertyChanged("SelectedDimensionOrder");
                SetExperimentSegmentedModeIndicator();
                this.MultiTrackViewModel.SetSelectedCameraAvailability();
                this.ZStackViewModel.UpdateOptimalDistance();
                this.FocusStrategyViewModel.UpdateFocusChannels();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                UpdateTileDimension();
                SetActiveCameraOfHardwareContext(null);
                SetRequiredDiskSpace();

                // AutofocusViewModel is refreshed only once the autofocusViewModel field has been
                // set.
                if (autofocusViewModel != null)
                {
                    AutofocusViewModel.UpdateOptimalDistance();
                }
            }
            finally
            {
                hardwareExperiment.RemoveModificationBlocker("TransactedExperimentViewModel.CallDependentMethods");
            }
        }

        /// <summary>
        /// Dispatches on the property name; the first matching branch wins. Equals branches need
        /// the exact name, while Contains and StartsWith branches catch whole families. For
        /// example, "Track_Channel_IsSelected" matches its Equals branch before any Contains check
        /// below. A name containing "Track_Channel_SelectedImagingDevice" matches the Contains
        /// branch that follows it.
        /// </summary>
        private void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "ModificationId" changes only mark the experiment as modified during a run. The
            // method returns before timing begins, so nothing is refreshed for them.
            if (e.PropertyName.Equals("ModificationId", StringComparison.Ordinal))
            {
                if (IsExperimentRunning)
                {
                    isExperimentModifiedDuringPause = true;
                }

                return;
            }

            // Every other name is timed from here until the Stop at the end, including names that
            // match no branch.
            TimingSection ts = new TimingSection(this, 3, "Experiment Property Changed", DocumentLockOwnerId);

            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
            {
                // Do nothing. Dimension order is decided by FocusStrategyViewModel.
            }
            else if (e.PropertyName.Equals("ExperimentLoaded"))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Contains("Tracks"))
            {
                // A change to the track list gets the full refresh: imaging device (true),
                // colours, z-stack distance, focus channels, time series, tiles, continuous update
                // and disk space.
                this.AcquisitionModeViewModel.SetSelectedImagingDeviceFromChannel(true);
                SetMultiColoredState();
                this.ZStackViewModel.UpdateOptimalDistance();
                this.FocusStrategyViewModel.UpdateFocusChannels();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();
                UpdateTileDimension();
                TriggerContinuousUpdate();
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Contains("Channels"))
            {
                // Same full refresh as for tracks.
                this.AcquisitionModeViewModel.SetSelectedImagingDeviceFromChannel(true);
                SetMultiColoredState();
                this.ZStackViewModel.UpdateOptimalDistance();
                this.FocusStrategyViewModel.UpdateFocusChannels();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();
                UpdateTileDimension();
                TriggerContinuousUpdate();
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Track_IsActivated", StringComparison.Ordinal))
            {
                // Turning a track on or off repeats the track refresh but leaves the imaging
                // device and focus channels alone.
                SetMultiColoredState();
                this.ZStackViewModel.UpdateOptimalDistance();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();
                UpdateTileDimension();
                TriggerContinuousUpdate();
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Track_Channel_IsActivated", StringComparison.Ordinal))
            {
                // Channel activation refreshes the same things as track activation.
                SetMultiColoredState();
                this.ZStackViewModel.UpdateOptimalDistance();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();
                UpdateTileDimension();
                TriggerContinuousUpdate();
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Track_Channel_IsSelected", StringComparison.Ordinal))
            {
                // Selection changes only which channel feeds live. The device is set with false,
                // the camera is updated and live is updated; no continuous update or disk space
                // estimate follows.
                this.AcquisitionModeViewModel.SetSelectedImagingDeviceFromChannel(false);
                UpdateSelectedChannelCamera();
                TriggerLiveUpdate(e);
            }
            else if (e.PropertyName.Contains("Track_Channel_SelectedImagingDevice"))
            {
                // A changed imaging device affects tiles, live, continuous and disk space, unlike
                // a plain selection change.
                this.AcquisitionModeViewModel.SetSelectedImagingDeviceFromChannel(true);
                UpdateSelectedChannelCamera();
                UpdateTileDimension();
                TriggerLiveUpdate(e);
                TriggerContinuousUpdate();
                this.ZStackViewModel.UpdateOptimalDistance();
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Track_SelectedZStackMode"))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Track_Channel_PseudoColor"))
            {
                // The continuous view is refreshed first. Then, when live is set up, each live
                // display channel i takes liveTrackSetup.Channels[i].PseudoColor, so the live
                // colours follow the experiment.
                TriggerContinuousUpdate();
                // update live image channel mapping colors
                if ((liveCamera != null) && (liveCamera.LiveImageDocument.Metadata.DisplaySetting != null) && (liveTrackSetup != null))
                {
                    for (int channelIndex = 0; channelIndex < liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels.Count; channelIndex++)
                    {
                        liveCamera.LiveImageDocument.Metadata.DisplaySetting.Channels[channelIndex].Color = liveTrackSetup.Channels[channelIndex].PseudoColor;
                    }
                }
            }
            else if (e.PropertyName.StartsWith("HardwareSetting_"))
            {
                // Hardware setting changes reach continuous, time series measurement and live.
                TriggerContinuousUpdate();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                TriggerLiveUpdate(e);
            }
            else if (e.PropertyName.StartsWith("AcquisitionModeDevice_"))
            {
                TriggerContinuousUpdate();
                TriggerLiveUpdate(e);
            }
            else if (e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                // endPropertyName is the name without its prefix.
                // "AcquisitionModeCamera_ExposureTime" gives "ExposureTime", which is excluded
                // from this continuous update and handled below. Any suffix not in the list, and
                // not containing "Temperature", triggers a continuous update. The bare prefix
                // never does.
                string endPropertyName = e.PropertyName.Replace("AcquisitionModeCamera_", string.Empty);
                if ((endPropertyName != "ExposureTime") && (endPropertyName != "Adjust") && (endPropertyName != "AutoExposure") && (endPropertyName != "EMGain") &&
                    (e.PropertyName.Contains("Temperature") == false) && (endPropertyName != "Device") && (endPropertyName != "SlaveCamera") && (endPropertyName != "ActiveCameraSetting") && (e.PropertyName != "AcquisitionModeCamera_"))
                {
                    TriggerContinuousUpdate();
                }

                if (endPropertyName == "ExposureTime")
                {
                    // In live with auto exposure, the camera's actual exposure is copied back to
                    // the live channel only when it differs. The WithoutSetupEventRaise setter is
                    // used for this.
                    if (IsLiveRunning && (liveCamera != null) && liveCamera.IsAutoExposureAvailable &&
                        liveChannelViewModel.IsAutoExposureChecked && (liveChannelViewModel != null) &&
                        (liveCamera.ExposureTime != liveChannelViewModel.ExposureTime))
                    {
                        liveChannelViewModel.ExposureTimeWithoutSetupEventRaise = liveCamera.ExposureTime;
                    }
                    else if (IsContinuousRunning)
                    {
                        RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                        if (args != null)
                        {
                            Parameter parameter = args.OriginalSource as Parameter;
                            if (parameter != null)
                            {
                                // While continuous runs, every activated channel of an activated
                                // track that uses auto exposure on a capable camera takes the
                                // changed parameter's value. Each such channel triggers a
                                // continuous update of its own.
                                foreach (TrackViewModel trackViewModel in this.MultiTrackViewModel.TrackViewModels)
                                {
                                    if (trackViewModel.IsActivated)
                                    {
                                        foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                                        {
                                            if (channelViewModel.IsActivated && channelViewModel.IsAutoExposureChecked)
                                            {
                                                Camera camera = channelViewModel.SelectedImagingDeviceInstance as Camera;
                                                if ((camera != null) && camera.IsAutoExposureAvailable)
                                                {
                                                    channelViewModel.ExposureTimeWithoutSetupEventRaise = parameter.ToDoubleValue(channelViewModel.ExposureTime);

                                                    //trigger continuous acquisition to calculate autoexposure
                                                    TriggerContinuousUpdate();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName.Contains("ExposureTime") && !e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                // A continuous update happens only when UserState is a boxed true; a missing or
                // false UserState skips it. Live is always updated.
                if ((args != null) && (args.UserState is bool) && (bool)args.UserState)
                {
                    TriggerContinuousUpdate();
                }

                TriggerLiveUpdate(e);
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();

                // The disk space estimate is refreshed only when the time series duration is not
                // Unlimited.
                if (this.TimeSeriesViewModel.DurationUnit != TimeUnitExtended.Unlimited)
                {
                    SetRequiredDiskSpace();
                }
            }
            else if (e.PropertyName.Contains("ExposureAdjust") && !e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                // Same pattern as exposure time. Exposure adjust refreshes the time string but
                // does not invalidate the measurement or change disk space.
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if ((args != null) && (args.UserState is bool) && (bool)args.UserState)
                {
                    TriggerContinuousUpdate();
                }

                TriggerLiveUpdate(e);
                this.TimeSeriesViewModel.SetTimeString();
            }
            else if (e.PropertyName.Contains("IsAutoExposureChecked") && !e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                // Auto exposure, EM gain and shading reference all share one pattern: always
                // update live, and update continuous only when UserState is a boxed true.
                TriggerLiveUpdate(e);

                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if ((args != null) && (args.UserState is bool) && (bool)args.UserState)
                {
                    TriggerContinuousUpdate();
                }
            }
            else if (e.PropertyName.Contains("EMGain") && !e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                TriggerLiveUpdate(e);
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if ((args != null) && (args.UserState is bool) && (bool)args.UserState)
                {
                    TriggerContinuousUpdate();
                }
            }
            else if (e.PropertyName.Contains("IsShadingReferenceUsed") && !e.PropertyName.StartsWith("AcquisitionModeCamera_"))
            {
                TriggerLiveUpdate(e);
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if ((args != null) && (args.UserState is bool) && (bool)args.UserState)
                {
                    TriggerContinuousUpdate();
                }
            }
            else if (e.PropertyName.Contains("PixelShift"))
            {
                // Pixel shift triggers a continuous update only when the source is a ChannelSetup
                // that is activated. Live is not touched.
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if (args != null)
                {
                    ChannelSetup channel = args.OriginalSource as ChannelSetup;
                    if ((channel != null) && channel.IsActivated)
                    {
                        TriggerContinuousUpdate();
                    }
                }
            }
            else if (e.PropertyName.StartsWith("Track_Channel_Display", StringComparison.Ordinal))
            {
                // Display changes always reach live, but reach continuous only for an activated
                // ChannelSetup source.
                TriggerLiveUpdate(e);

                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                if (args != null)
                {
                    ChannelSetup channel = args.OriginalSource as ChannelSetup;
                    if ((channel != null) && channel.IsActivated)
                    {
                        TriggerContinuousUpdate();
                    }
                }
            }
            else if (e.PropertyName.Equals("ReferenceChannelId", StringComparison.Ordinal))
            {
                // Only the autofocus optimal distance depends on the reference channel.
                if (autofocusViewModel != null)
                {
                    AutofocusViewModel.UpdateOptimalDistance();
                }
            }
            else if (e.PropertyName.Equals("IsSegmented", StringComparison.Ordinal))
            {
                // Segmented mode changes the indicator, the time string, dimension activation and
                // the disk space estimate.
                SetExperimentSegmentedModeIndicator();
                this.TimeSeriesViewModel.SetTimeString();
                OnPropertyChanged("IsAnyDimensionActivated");
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("ExperimentBlocks", StringComparison.Ordinal))
            {
                SetExperimentSegmentedModeIndicator();
                this.TimeSeriesViewModel.SetTimeString();
                OnPropertyChanged("IsAnyDimensionActivated");

                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
                // In single-track mode, when UserState carries the block list, every
                // AcquisitionBlock in it gets a default channel. Other entries are skipped. Disk
                // space is estimated after this, so it includes the added channels.
                if (IsMultiTrackActivated == false && args != null && args.UserState != null)
                {
                    IList allBlocks = args.UserState as IList;
                    if (allBlocks != null)
                    {
                        foreach (var block in allBlocks)
                        {
                            AcquisitionBlock acqBlock = block as AcquisitionBlock;
                            if (acqBlock != null)
                            {
                                HardwareExperimentFactory.EnsureDefaultChannel(acqBlock);
                            }
                        }
                    }
                }

                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Contains("BlockExecutionOrder"))
            {
                SetRequiredDiskSpace();
                this.TimeSeriesViewModel.SetTimeString();
            }
            else if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
            {
                // A plain "IsActivated" name (exact match) refreshes dimension activation, disk
                // space and time series.
                OnPropertyChanged("IsAnyDimensionActivated");
                SetRequiredDiskSpace();
                this.TimeSeriesViewModel.InvalidateMeasurement();
                this.TimeSeriesViewModel.SetTimeString();
            }
            else if (e.PropertyName.Contains("IsOnlinePyramidEnabled"))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Contains("IsLongAsPossible"))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Duration", StringComparison.Ordinal))
            {
                RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;

                // A DelayBlock duration only changes the time string. Any other duration source,
                // or args that are not RoutedPropertyChangedEventArgs, refreshes disk space
                // instead.
                if ((args != null) && (args.OriginalSource is DelayBlock))
                {
                    this.TimeSeriesViewModel.SetTimeString();
                }
                else
                {
                    SetRequiredDiskSpace();
                }
            }
            else if (e.PropertyName.Equals("DurationUnit", StringComparison.Ordinal))
            {
                // Duration unit, interval and interval unit each only refresh the disk space
                // estimate.
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("Interval", StringComparison.Ordinal))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Equals("IntervalUnit", StringComparison.Ordinal))
            {
                SetRequiredDiskSpace();
            }
            else if (e.PropertyName.Contains("TilesCount"))
            {
                // A change in tile count affects both disk space and the time string.
                SetRequiredDiskSpace();
                this.TimeSeriesViewModel.SetTimeString();
            }
            else if (e.PropertyName.Equals("IsStandardMode", StringComparison.Ordinal))
            {
                // Standard mode decides whether the dimension order is shown and refreshes the
                // time string.
                OnPropertyChanged("IsDimensionOrderShown");
                this.TimeSeriesViewModel.SetTimeString();
            }

            ts.Stop();
        }
        #endregion
    }
}
