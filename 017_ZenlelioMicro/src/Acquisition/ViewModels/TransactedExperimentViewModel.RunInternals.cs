/*
 * Estimates the disk space an experiment will need, lists the dimension orders offered for
 * recording, reacts to option changes and device errors from the service, and stops live view and
 * starts or updates experiments. The disk estimate is either the free space on the target drive
 * minus a safety margin or a sum over activated acquisition blocks, and it is recomputed when the
 * saving path changes in long-as-possible mode. Service error responses are moved onto the UI
 * dispatcher and may stop live, snap and continuous tasks. Stopping live prepares the "After"
 * hardware settings request first, stops the camera, unhooks document events, sends the request
 * and finally frees the live fields. Starting an experiment chooses the image name, ensures its
 * folder exists, and hands the experiment to ExperimentManager.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    #region TransactedExperimentViewModel

    /// <summary>
    /// Contains the logic for using the files of experiment to Save and Restore AcquisitionBlocks once the User Clicks SAVE / CANCEL respectively
    /// </summary>
    public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
    {
        /// <summary>
        /// Calculates the required disk space for an experiment with a given set of settings.
        /// </summary>
        private static double GetRequiredDiskSpace(HardwareExperiment experiment, bool isLongAsPossible)
        {
            // A null experiment yields NaN rather than 0, so "no estimate" stays distinct from a
            // real estimate of zero.
            if (experiment == null)
            {
                return double.NaN;
            }
            double diskSpace = 0;

            // In long-as-possible mode the estimate is not built from the blocks at all: it is
            // whatever the target drive can still hold after keeping a safety margin.
            if (isLongAsPossible)
            {
                string path = StorageViewModel.GetCurrentDirectoryPath(experiment);

                ulong freeBytesAvailable;
                ulong totalNumberOfBytes;
                ulong totalNumberOfFreeBytes;

                // If GetDiskFreeSpaceEx fails, diskSpace stays 0; otherwise the bytes free to the
                // caller are reduced by a margin derived from the drive's total size.
                if (NativeMethods.GetDiskFreeSpaceEx(path, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes))
                {
                    diskSpace = freeBytesAvailable - GetDiskSpaceSafety(totalNumberOfBytes);
                }
            }
            else
            {
                // Only activated AcquisitionBlock entries contribute; other block types are
                // skipped by the failed cast.
                foreach (ExperimentBlockBase experimentBlockBase in experiment.ExperimentBlocks)
                {
                    AcquisitionBlock block = experimentBlockBase as AcquisitionBlock;

                    if (block != null)
                    {
                        if (block.IsActivated)
                        {

                            // A segmented experiment counts every activated block, while a
                            // non-segmented one counts only the current block, so a non-current
                            // block adds nothing there.
                            if (experiment.IsSegmented || (experiment.CurrentExperimentBlock != null && experiment.CurrentExperimentBlock.Equals(block)))
                            {
                                // The per-timepoint size is multiplied by the time point count
                                // only when an activated TimeSeriesSetup exists, e.g. 2.5 per
                                // timepoint with 10 time points gives 25.
                                double requiredDiskSpacePerTimepoint = GetRequiredDiskSpacePerTimepoint(block);
                                DimensionSetup tsSetup = block.GetDimensionSetup(typeof(TimeSeriesSetup));

                                TimeSeriesSetup ts = tsSetup as TimeSeriesSetup;

                                if (ts != null && ts.IsActivated)
                                {
                                    requiredDiskSpacePerTimepoint = requiredDiskSpacePerTimepoint * TimeSeriesViewModel.GetTimePointCount(block);
                                }

                                int blockRepetitions = 0;
                                if (experiment.IsSegmented)
                                {
                                    // BlockExecutionOrder holds 1-based block numbers, so the
                                    // block's zero-based index plus one is compared and each match
                                    // counts as a repetition; with order {1, 2, 1}, the block at
                                    // index 0 runs twice, and a block that never appears gets 0
                                    // and adds nothing.
                                    foreach (int blockToExecute in experiment.BlockExecutionOrder)
                                    {
                                        if (blockToExecute == experiment.ExperimentBlocks.IndexOf(block) + 1)
                                        {
                                            blockRepetitions++;
                                        }
                                    }
                                }
                                else
                                {
                                    blockRepetitions = 1;
                                }

                                // Each block's share is rounded to one decimal, midpoint away from
                                // zero, before it is added, e.g. 25 × 2 = 50.0 and 12.25 × 1 =
                                // 12.3.
                                diskSpace = diskSpace + Math.Round(requiredDiskSpacePerTimepoint * blockRepetitions, 1, MidpointRounding.AwayFromZero);
                            }
                        }
                    }
                }
            }
            return diskSpace;
        }

        /// <summary>
        /// Get and set up list of possible available dimension order mode.
        /// </summary>
        private static void SetAllPossibleDimensionOrders()
        {
            // A new collection replaces any earlier one on every call, so the list never gains
            // duplicates; each item pairs a DimensionOrder value with its display text and a
            // localization key, in the order added.
            allPossibleDimensionOrders = new MetadataListItemCollection();

            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.C, "C", "AcquisitionTab_dimensionorderC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC, "T-C", "AcquisitionTab_dimensionorderTC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.CZ, "C-Z (default)", "AcquisitionTab_dimensionorderCZ"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.ZC, "Z-C", "AcquisitionTab_dimensionorderZC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPC, "R-P-C", "AcquisitionTab_dimensionorderRPC"));

            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TCZ, "T-C-Z (default)", "AcquisitionTab_dimensionorderTCZ"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC, "T-Z-C", "AcquisitionTab_dimensionorderTZC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPC, "T-R-P-C (default)", "AcquisitionTab_dimensionorderTRPC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPC, "R-T-P-C", "AcquisitionTab_dimensionorderRTPC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPCZ, "R-P-C-Z (default)", "AcquisitionTab_dimensionorderRPCZ"));

            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPZC, "R-P-Z-C", "AcquisitionTab_dimensionorderRPZC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPCZ, "T-R-P-C-Z (default)", "AcquisitionTab_dimensionorderTRPCZ"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPZC, "T-R-P-Z-C", "AcquisitionTab_dimensionorderTRPZC"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPCZ, "R-T-P-C-Z", "AcquisitionTab_dimensionorderRTPCZ"));
            allPossibleDimensionOrders.Add(new MetadataListItem(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPZC, "R-T-P-Z-C", "AcquisitionTab_dimensionorderRTPZC"));
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so one call covers a
        /// whole new path.
        /// </summary>
        private static void EnsurePathExists(string fileName)
        {
            string directoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only in long-as-possible mode does the estimate depend on the target drive, so a
            // change of saving path triggers a recomputation only there.
            if (e.PropertyName == "IsSavePathStandardWindowsFolder" || e.PropertyName == "SavingPath")
            {
                if (TimeSeriesViewModel.IsLongAsPossible)
                {
                    SetRequiredDiskSpace();
                }
            }

            if (e.PropertyName == "IsChannelSupportDeactivated")
            {
                // The option is stored as "deactivated", so its negation becomes the multitrack
                // flag.
                IsMultiTrackActivated = !AcquisitionOptions.IsChannelSupportDeactivated;
            }

        }

        private void ServiceRequest_StateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Responses with any other Id are ignored, and so are state payloads that are null or
            // not in the Error state.
            if (e.Response.Id != "ServiceRequestState")
            {
                return;
            }

            var state = e.Response.GetPayload<ServiceRequestState>();

            if (state != null && state.State == ServiceRequestStateType.Error)
            {
                // Dispatcher.Invoke runs the handler synchronously on the UI thread, blocking the
                // calling thread until the tasks are stopped and the log entry is added.
                System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() => HandleErrorResponseFromService(state.ComponentId, state.Error)));
            }
        }

        private void HandleErrorResponseFromService(string componentId, string errorText)
        {
            // Autofocus errors only matter while an experiment runs; at other times they are
            // dropped without a log entry.
            if (componentId == ComponentIds.Autofocus.Id || componentId == ComponentIds.SoftwareAutofocus.Id)
            {
                if (!this.IsExperimentRunning)
                {
                    // Ignore device error responses associated with Autofocus if there is no running experiment.
                    return;
                }
            }

            CameraTaskException exception = null;

            // Error text that is not a camera task exception is still reported, as a generic error
            // naming the component.
            if (!CameraTaskException.TryParse(errorText, out exception))
            {
                LocalEventLog.Instance.Add(
                    new UserInformation(
                        UserInformationType.Error,
                        Localizer.Instance.GetStringFormat("ServiceResponses_GenericDeviceError", "The ZEN Service reported an error for device '{0}'.", componentId),
                        errorText));
                return;
            }

            // Only the Disconnected category has an action; every other parsed category is
            // accepted silently.
            switch (exception.ErrorCategory)
            {
                case CameraErrorCategories.CameraDisconnected:
                    // Stop live snap continuous
                    LocalEventLog.Instance.Add(
                        new UserInformation(
                            UserInformationType.Warning,
                            Localizer.Instance.GetStringFormat("ServiceResponses_DeviceDisconnected", "The device {0} was disconnected. Running tasks will be stopped.", componentId),
                            errorText));
                    // Each task is stopped only if it is running, so a disconnect during a single
                    // kind of task stops just that one.
                    if (this.IsLiveRunning) { this.StopLive(); }
                    if (this.IsSnapRunning) { this.StopSnap(); }
                    if (this.IsContinuousRunning) { this.StopContinuous(); }
                    break;
            }
        }

        private void StopLiveInternal(bool allowPauseWithoutClosing)
        {
            // This overload passes false for preventSettingsAutomatism, so the "After" settings
            // are always applied when live really stops.
            StopLiveInternal(allowPauseWithoutClosing, false);
        }

        private void StopLiveInternal(bool allowPauseWithoutClosing, bool preventSettingsAutomatism)
        {
            // A null liveCamera means live is already stopped, which also makes repeated calls
            // harmless.
            if (liveCamera == null)
            {
                // Just to be sure user interface is in synch with the experiment state:
                // This may happen if Live was stopped for other reasons, e.g. if the document was closed.
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("StopLiveInternal(): allowPauseWithoutClosing = {0}, preventSettingsAutomatism = {1}",
                    allowPauseWithoutClosing, preventSettingsAutomatism);
            }

            // Prepare change of hardware values to after live (if desired)
            if (AreAutomatismsEnabled)
            {
                // With postponed settings, the current "After" settings are merged into the buffer
                // and the request takes a clone of its collections, so clearing the buffer right
                // after does not empty the request; this whole preparation runs before the pause
                // check below.
                if (AcquisitionOptions.AreAfterAutomatismsDeactivatedWhileLive && postponedAfterSettings != null)
                {
                    postponedAfterSettings.Merge(GetMergedHardwareSetting(hardwareExperiment, liveTrackSetup, null, "After", false), true);
                    stopLiveAutomatismRequest = new ServiceRequest("StopLivePostponedSettingRequest",
                        "ApplyParameterCollectionsSync", postponedAfterSettings.ParameterCollections.Clone());
                    postponedAfterSettings.Clear();
                }
                else
                {
                    // Without postponed settings the request takes the merged setting's
                    // collections directly.
                    HardwareSetting hardwareSettings = GetMergedHardwareSetting(hardwareExperiment, liveTrackSetup, null, "After", false);
                    stopLiveAutomatismRequest = new ServiceRequest("StopLivePostponedSettingRequest",
                        "ApplyParameterCollectionsSync",
                        hardwareSettings.ParameterCollections);
                }
            }

            // Stop live
            if (allowPauseWithoutClosing && liveCamera.LiveImageDocument.Pause)
            {
                // When pausing is allowed and the live document is paused, live keeps running: the
                // camera, hooks and fields stay as they are and nothing below runs.
                return;
            }
            if (postponedAfterSettings != null)
            {
                postponedAfterSettings.Clear();
            }
            // The restart flag and the settings buffer are reset before the camera stops, so no
            // stale live state outlives this stop.
            isStopStartLiveTriggered = false;
            stopLiveHardwareSettingBuffer = null;
            liveCamera.StopLive();

            // Unhook
            if (liveCamera != null)
            {
                // Unhooking comes before the close loop below, so closing the live document there
                // does not reach LiveImageDocument_Closed.
                liveCamera.LiveImageDocument.Closed -= LiveImageDocument_Closed;
                liveCamera.LiveImageDocument.PropertyChanged -= LiveImageDocument_PropertyChanged;
            }

            // Apply hardware values that should be activated after live
            if (AreAutomatismsEnabled && !preventSettingsAutomatism)
            {
                // The request prepared above is sent only now that live has stopped, and it is
                // skipped when the caller asked to prevent the automatism.
                ExecuteStopLiveAutomatismRequest();
            }

            // Close all documents that are associated to live
            // Be careful: Closing wide field image document might be already done by DocumentContainerArea.OpenItem
            // It's not a definitely clean solution but it will serve for now
            for (int containerIndex = Zenlelio.Micro.Application.DocumentContainerArea.Instance.AllDocumentContainer.Count - 1; containerIndex >= 0; containerIndex--)
            {
                // Containers are walked from last to first, so if CloseItem removes an entry the
                // unvisited indexes below it stay valid; the loop stops at the first container
                // that shows the live document.
                Zenlelio.Micro.Application.DocumentContainer container = Zenlelio.Micro.Application.DocumentContainerArea.Instance.AllDocumentContainer[containerIndex];
                if (container.Document != null && container.Document == liveCamera.LiveImageDocument)
                {
                    // If the live document is closed here, occasionally you might experience (ZEN Blue version 1.1
                    // beta 7) that there is no active document anymore (the whole document window is empty, file tab still present,
                    // though), which might cause problems to the application, because as long as there is not another document
                    // activated in the file tab you have to press stop live for some or all of the imaging modes before you can
                    // open an other document again.
                    Zenlelio.Micro.Application.DocumentContainerArea.Instance.CloseItem(container);
                    break;
                }
            }

            // Listeners are notified while the live fields are still set; they are cleared just
            // below.
            OnPropertyChanged("IsLiveRunning");

            // Free
            liveCamera = null;
            // With liveCamera cleared, any later call returns at the first check until live is
            // started again.
            liveChannelViewModel = null;
            liveTrackSetup = null;
        }

        private bool StartExperimentInternal(HardwareExperiment experiment, ExperimentType experimentType)
        {
            this.experimentType = experimentType;

            //for multidimensional snapping, using Tiles, Positions, etc
            isTilesSnap = experimentType == ExperimentType.Snap && this.TilesViewModel.IsTilesDefinitionActive();
            // Tiles and physiology snap flags can only be true for a Snap, and are reset to false
            // for every other experiment type.
            isPhysiologySnap = experimentType == ExperimentType.Snap && this.PhysiologyROIViewModel.IsPhysiologyDefinitionActive();

            // Panorama run mode must be set on the blocks before the experiment is handed to
            // ExperimentManager.
            AdaptRunMode(experiment);

            // Removing the handler before adding it keeps it attached exactly once, however many
            // experiments are started.
            ExperimentManager.Instance.PropertyChanged -= ExperimentManager_PropertyChanged;
            ExperimentManager.Instance.PropertyChanged += ExperimentManager_PropertyChanged;

            // The auto-save name is used only for Experiment and Snap runs with auto-save enabled;
            // every other case gets a generated image name and is marked as a temp file.
            if (storageViewModel != null && storageViewModel.IsAutoSaveEnabled && (experimentType == ExperimentType.Standard || experimentType == ExperimentType.Snap))
            {
                experiment.ImageName = storageViewModel.FullName;
                isTempFile = false;
            }
            else
            {
                isTempFile = true;
                // The path is ensured right after the name is chosen, so the image's folder exists
                // before the experiment starts writing.
                experiment.ImageName = GetImageName(experimentType);
            }

            // in case path doesn't exist (to prevent run time errors)
            EnsurePathExists(experiment.ImageName);

            // Clear not empty input container first (better: restore sequence)
            ExperimentImageDocuments.Clear();

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("StartExperimentInternal(): experimentType = {0}, experiment.ImageName = {1}",
                    experimentType, experiment.ImageName);
            }

            // Start Experiment
            if (!ExperimentManager.Instance.StartExperiment(experiment))
            {
                // A failed start is rolled back through StopExperiment and the start click is
                // cleared, so the view does not look as if an experiment were running.
                Log.DebugFormat("StartExperimentInternal(): The experiment was not started.");

                StopExperiment();
                IsStartExperimentClicked = false;
                return false;
            }

            // Hook up listeners from camera settings.
            if (experimentType == ExperimentType.Standard)
            {
                // Camera events are hooked only for full experiments, and only after a successful
                // start.
                AcquisitionModeViewModel.HookCameraEvents(false, false);
            }

            return true;
        }

        private void UpdateExperimentInternal(HardwareExperiment experiment)
        {
            // Run mode is adapted before the update, just as on start, so blocks run in panorama
            // mode if panorama is active.
            AdaptRunMode(experiment);

            ExperimentManager.Instance.UpdateExperiment(experiment);

            //Recording of exeperiments with Recording Manager --
            //this must be done only for live and continuous acquisition since snap is a 1/1 application --
            if (Recorder.Instance.IsRecording)
            {
                // While the recorder is active, each update is stored as a "ContinueExperiment"
                // action carrying the experiment.
                RecordedAction action = new RecordedAction("ContinueExperiment", RecordedActionType.ExperimentExecution, experiment);
                Recorder.Instance.TryRecordAction(action);
            }
        }

        private void AdaptRunMode(HardwareExperiment experiment)
        {
            // Blocks are only ever switched to Panorama here; when panorama is not running their
            // run mode is left unchanged.
            if (IsPanoramaRunning)
            {
                foreach (ExperimentBlockBase experimentBlock in experiment.ExperimentBlocks)
                {
                    AcquisitionBlock acquisitionBlock = experimentBlock as AcquisitionBlock;
                    if (acquisitionBlock != null)
                        acquisitionBlock.RunMode = AcquisitionBlockRunMode.Panorama;
                }
            }
        }
    }

    #endregion
}
