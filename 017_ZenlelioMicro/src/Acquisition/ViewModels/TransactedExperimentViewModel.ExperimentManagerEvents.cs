/*
 * Turns property-change notifications from the experiment manager singleton into view-model state:
 * pause and run flags, whether the acquisition settings area is enabled, progress jobs, the
 * frame-rate display, and the opening, reopening and closing of the experiment's image documents.
 * ExperimentManager_PropertyChanged dispatches on the property name, and each matching branch
 * returns, so one notification is handled by one branch. When a run stops, the handler releases
 * its documents, may restore the pre-snap live hardware settings, records a snap action and adds
 * recent files. A later TriggerCleanup resets every flag, detaches the handler, hands the hardware
 * context back and removes the progress jobs. The Initialize methods look up the focus and
 * processing devices again whenever the microscope initialization state changes, and they rewire
 * those devices' PropertyChanged handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ApoTome.ViewModels;
using CyriTix;
using Zenlelio.Micro.Utilities;
using RecentFile = Zenlelio.Micro.App.RecentFile;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// This view model is responsible to transaction handling of the experiment.
  /// It works closely together with the world’s most famous singleton, the experiment manager.
  /// Both singletons are located in Zenlelio.Micro.LM.Acquisition.GUI to allow subscription to LM hardware events.
  /// The singeltons are needed to orchestrate preview an multipurpose access to the hardware.
  /// </summary>
  public partial class TransactedExperimentViewModel: ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
  {
    /// <summary>
    /// Handles the PropertyChanged events of singleton ExperimentManager.
    /// </summary>
    /// <param name="sender">The experiment manager singleton.</param>
    /// <param name="e">The PropertyChangedEventArgs.</param>
    private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      #region Hardware reduced time series

      // TotalElapsedTime is driven by the elapsed timer started when a run begins and stopped in
      // TriggerCleanup. Only interval validation uses these values; every other experiment type
      // just returns.
      if (e.PropertyName.Equals("TotalElapsedTime", StringComparison.Ordinal))
      {
        if (this.experimentType is ExperimentType.IntervalValidation)
        {
          // Elapsed time and the current time-series index are passed as a pair, and
          // CalculateMinimumInterval evaluates the collected pairs once the validation run stops.
          this.TimeSeriesViewModel.CollectElapsedIntervals(ExperimentManager.Instance.TotalElapsedTime, ExperimentManager.Instance.TotalTimeSeriesCurrent);
        }

        return;
      }

      #endregion Hardware reduced time series

      #region Experiment paused

      if (e.PropertyName.Equals("IsExperimentPaused", StringComparison.Ordinal))
      {
        // The local field mirrors the manager, and the comparison turns repeated notifications
        // carrying an unchanged value into no-ops, so the work and notifications below run once
        // per real transition.
        if (this.isExperimentPaused != ExperimentManager.Instance.IsExperimentPaused)
        {
          this.isExperimentPaused = ExperimentManager.Instance.IsExperimentPaused;

          if (this.isExperimentPaused)
          {
            // The modification flag is cleared only on entering a pause. Resuming keeps it, so a
            // change made while paused stays flagged until the run state changes or cleanup runs.
            this.isExperimentModifiedDuringPause = false;
          }

          // This tests the value computed before this pause. If it was false, neither the snapshot
          // nor the recomputation happens, and hardwareStateOnPause keeps whatever it held.
          if (this.isExperimentLiveInteractionPossible == true)
          {
            if (this.isExperimentPaused)
            {
              // Keeps the device parameter group as it stands when the pause begins. It is cleared
              // again on resume and in TriggerCleanup.
              this.hardwareStateOnPause = DeviceManager.Instance.GetActualParameterGroup();
              this.isExperimentLiveInteractionPossible = this.IsExperimentLiveInteractionPossible();
            }
            else
            {
              this.hardwareStateOnPause = null;
            }
          }

          // Camera exposed can no longer be changed during paused acquisition. 
          if (this.experimentType == ExperimentType.Standard)
          {
            // Acquisitions re-hook camera events according to the new pause state; cleanup makes
            // the matching call with both arguments true.
            this.AcquisitionModeViewModel.HookCameraEvents(this.isExperimentPaused, false);
          }

          // Notify about pause state change.
          this.OnPropertyChanged("IsExperimentPaused");
          // Notifications come after the field update so bound readers see the new pause state.
          this.OnPropertyChanged("IsExperimentNotRunningOrPaused");
          this.OnPropertyChanged("IsPreviewScanPaused");

          // Enabled only when paused, live interaction is allowed and the run is not a preview
          // scan. For example, a paused acquisition with interaction allowed gives true, a paused
          // preview scan gives false, and resuming any type gives false.
          this.IsAcquisitionSettingsAreaEnabled = this.isExperimentPaused && this.isExperimentLiveInteractionPossible && !(this.experimentType == ExperimentType.PreviewScan);
        }

        return;
      }

      #endregion Experiment paused

      #region Experiment running

      if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
      {
        // Same transition guard as for pausing: only a real change of the running state gets past
        // it.
        if (this.isExperimentRunning != ExperimentManager.Instance.IsExperimentRunning)
        {
          // This runs before isExperimentRunning is updated and reads the new state straight from
          // the manager. Only containers holding a LiveImage follow the run state, so containers
          // with other image types are left as they are.
          if (this.currentImageDocument != null)
          {
            DocumentContainer documentContainer = DocumentContainerArea.Instance.ContainerFromDocument(this.currentImageDocument);

            if ((documentContainer != null) && (documentContainer.ContainedImageType is ImageDocumentType.Live))
            {
              documentContainer.IsContainedImageUpdating = ExperimentManager.Instance.IsExperimentRunning;
            }
          }

          // Both start and stop clear the pause-modification flag.
          this.isExperimentModifiedDuringPause = false;
          this.isExperimentRunning = ExperimentManager.Instance.IsExperimentRunning;

          if (this.isExperimentRunning)
          {
            // Start Elapsed timer updates the TotalElapsedTime, i.e. it forces recalculation of time series index and preview scan active images updates.
            this.TimeSeriesViewModel.StartElapsedTimer();

            // Turn off Aquisition Setup during experiment.
            if (this.experimentType is ExperimentType.Standard or ExperimentType.PreviewScan)
            {
              // Continuous, Snap and IntervalValidation runs leave the settings area as it was.
              this.IsAcquisitionSettingsAreaEnabled = false;
            }

            // Prepare the scale and tone mappings.
            this.SetExperimentImageOptionsForReopen(ExperimentManager.Instance.ActiveExperiment);

            this.IsStartExperimentClicked = false;
            // isExperimentActive stays true until TriggerCleanup sets it back to false.
            this.isExperimentActive = true;

            // Computed with the block index known at start. If BlockIndexCurrent is still 0, the
            // result is false until a later BlockIndexCurrent notification recomputes it.
            this.isExperimentLiveInteractionPossible = this.IsExperimentLiveInteractionPossible();
          }
          else
          {
            #region Cleanup after experiment running
            // OnPropertyChanged will be issued at very end
            // ---------------------------------------------------------------------

            #region Restore pre-snap LIVE settings after merged Snap experiment

            // Document containing a live image was used for merged snap - validate restoring pre-snap settings for live images after AF live
            if (this.experimentType == ExperimentType.Snap
                && this.IsLiveRunning 
                && AreAutomaticAfterSettingsAllowed == false 
                && postponedAfterSettings != null
                && postponedAfterSettings.ParameterCollections.Count > 0)
            {
              // Reached only for a snap taken while live runs, with automatic after-settings
              // disallowed and postponed after-settings present. Any other case skips the restore.
              AcquisitionBlock acquisitionBlock = ExperimentManager.Instance.ActiveExperiment.CurrentExperimentBlock as AcquisitionBlock;

              if (acquisitionBlock != null)
              {
                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

                if (multiTrackSetup != null)
                {
                  // Walks the tracks from last to first and stops at the first activated one, so
                  // only the highest-indexed activated track is compared. For example, with tracks
                  // 0 to 3 and tracks 1 and 2 activated, track 2 is checked and the loop ends.
                  for (int i = multiTrackSetup.Tracks.Count - 1; i >= 0; i--)
                  {
                    if (multiTrackSetup.Tracks[i].IsActivated)
                    {
                      // If no live track setup exists, or the before-setting names match, no
                      // request is sent.
                      if (this.liveTrackSetup != null && multiTrackSetup.Tracks[i].BeforeHardwareSettingName != this.liveTrackSetup.BeforeHardwareSettingName)
                      {
                        // Merged snap with starting live AF changed track specific hardware settings.
                        // Restore live pre-snap settings. We need no SnapParameterHandling here because previously snapped document remains open.
                        ServiceRequest request = GetMergedHardwareSettingRequest(this.hardwareExperiment, this.liveTrackSetup, this.liveChannelViewModel.Setup, "Before");

                        // The request merges the live track and live channel setups of
                        // hardwareExperiment using their "Before" settings.
                        DeviceManager.Instance.SendServiceRequest(request);
                      }
                      break;
                    }
                  }
                }
              }
            }

            #endregion Restore pre-snap LIVE settings after merged Snap experiment

            #region Release image documents
            // Let the TilesImageHandler or ImageDocumentHelper release the image documents.
            // -----------------------------------------------------------------------------

            foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
            {
              // Detaching Closed first means the closes performed further down never reach
              // ExperimentImageDocument_Closed.
              imageDocument.Closed -= new EventHandler<DocumentCloseEventArgs>(this.ExperimentImageDocument_Closed);
            }

            // Completes the helper's pending open before the current reference is dropped. The
            // FullImageName branch does the same before it switches to a new document.
            this.imageDocumentHelper.OpenFinally();
            this.currentImageDocument = null;

            // Becomes true only when a snap image was handed to tiles or physiology; it then skips
            // the close-and-reopen pass below.
            bool isPreviewImageHandlerAvailable = false;
            bool isTilesOrPhysiologySnap = this.isTilesSnap || this.isPhysiologySnap;

            if (this.experimentType == ExperimentType.IntervalValidation)
            {
              // Interval validation.

              this.TimeSeriesViewModel.CalculateMinimumInterval(this.timeSeriesIntervalValidationSafe);
            }
            else if (this.experimentType == ExperimentType.Snap)
            {
              // Snap experiment.

              // Provide snap images to tiles definition or physiology anaysis
              if (this.isTilesSnap && this.TilesViewModel.IsTilesDefinitionOpen == true)
              {
                // The first experiment document's data and metadata are copied into a fresh
                // document. The snap document is closed, and the copy goes to the tiles handler
                // under the snap's file name. The flag is set whenever a snap document existed.
                var imageDocumentTiles = new ImageDocument();
                if (this.ExperimentImageDocuments.Count > 0)
                {
                  var imageDocumentSnap = this.ExperimentImageDocuments[0];
                  imageDocumentTiles.InitializeFrom(imageDocumentSnap, ImageInitializeModes.Pixels | ImageInitializeModes.Metadata);
                  imageDocumentSnap.Close();
                  if (this.TilesViewModel.PreviewImagesHandler != null)
                  {
                    this.TilesViewModel.PreviewImagesHandler.AddNewSnapImage(imageDocumentTiles, imageDocumentSnap.FileName);
                  }
                  isPreviewImageHandlerAvailable = true;
                }
              }
              else if (this.isPhysiologySnap == true && this.physiologyROIViewModel.IsPhysiologyROIDefinitionOpen == true)
              {
                // Same hand-over as for tiles, but to the physiology ROI view model.
                var imageDocumentPhysiology = new ImageDocument();
                if (this.ExperimentImageDocuments.Count > 0)
                {
                  var imageDocumentSnap = this.ExperimentImageDocuments[0];
                  imageDocumentPhysiology.InitializeFrom(imageDocumentSnap, ImageInitializeModes.Pixels | ImageInitializeModes.Metadata);
                  imageDocumentSnap.Close();
                  this.PhysiologyROIViewModel.AddNewSnapImage(imageDocumentPhysiology, imageDocumentSnap.FileName);
                  isPreviewImageHandlerAvailable = true;
                }
              }
              // Both purpose flags are cleared at the end of every snap, so the next snap starts
              // as an ordinary one.
              this.isTilesSnap = false;
              this.isPhysiologySnap = false;
            }

            bool recorderLock = false;
            // The recorder stays locked while documents are closed and reopened. The earlier lock
            // state is put back only right before StartSnap is recorded; otherwise the lock holds
            // until TriggerCleanup unlocks it.
            if (Recorder.Instance.IsRecording)
            {
              // Unfortunately unlocking Recorder after experiment leads to a saved action record (we're inside a experimentManager event handler!) .
              recorderLock = Recorder.Instance.IsLocked;
              Recorder.Instance.IsLocked = true;
            }

            // Acquisitions always take this pass, and snaps take it only when no image was handed
            // over.
            if (((this.experimentType == ExperimentType.Standard) || (this.experimentType == ExperimentType.Snap && (!isPreviewImageHandlerAvailable))))
            {
              // Close is required only for Snap without PreviewImageHandler and Acquisition

              var documentContainerArea = DocumentContainerArea.Instance;
              foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
              {
                // Only documents currently shown in a container are closed and reopened.
                if (documentContainerArea.ContainerFromDocument(imageDocument) != null)
                {
                  String fileName = imageDocument.FileName;
                  // The keep-confirmation and temp flags are cleared on the old instance so
                  // CloseItem closes it without asking the user.
                  imageDocument.IsConfirmKeepOnCloseRequired = false;
                  imageDocument.IsTempFile = false;
                  imageDocument.IsModified = false; // to allow direct closing by documentContainer.CloseItem()
                  documentContainerArea.CloseItem(imageDocument);

                  bool autoSaveEnabled = this.storageViewModel != null && storageViewModel.IsAutoSaveEnabled == true;
                  // With autosave on and close-on-completion off, the document is reopened from
                  // its file and the storage name is updated. With autosave off, it is only
                  // reopened. With both on, it stays closed and the name is updated.
                  bool isClosedOnCompletion = this.storageViewModel != null && storageViewModel.IsAutoSaveEnabled == true && storageViewModel.IsClosedOnCompletion == true;
                  if (isClosedOnCompletion == false)
                  {
                    // Reopening by file name yields a new container and document. For temp-file
                    // runs, the temp and metadata-modified flags are set again on that new
                    // instance.
                    DocumentContainer documentContainer = documentContainerArea.Open(fileName);
                    DocumentBase document = documentContainer.Document;

                    // Restore the temporary state of the file.
                    if (document is not null && this.isTempFile == true)
                    {
                      document.IsTempFile = true;
                      document.IsMetadataModified = true;
                    }
                  }

                  if (autoSaveEnabled == true)
                  {
                    storageViewModel.UpdateFullName();
                  }
                }
              }
            }

            if (this.experimentType == ExperimentType.Snap || this.experimentType == ExperimentType.Standard)
            {
              // Panorama runs and tiles or physiology snaps add no recent files. Every experiment
              // document in the list is added, including the ones just closed.
              if (isTilesOrPhysiologySnap == false && this.IsPanoramaRunning == false)
              {
                foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
                {
                  ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(imageDocument.FileInfo));
                }
              }
            }

            // The recorded action carries the current document and the first experiment document's
            // name. The lock is restored only now, so this is the one record the stop path lets
            // through.
            if (Recorder.Instance.IsRecording && this.experimentType == ExperimentType.Snap && this.ExperimentImageDocuments.Count > 0)
            {
              // Parameter StartSnap is required to insert Snap in C# and Python scripts before SaveAs   
              RecordedAction action = new RecordedAction("StartSnap", RecordedActionType.ExperimentExecution, ExperimentManager.Instance.ActiveExperiment);
              action.Parameters.Add(new Pair<String, Object>("SnapDocument", DocumentContainerArea.Instance.CurrentDocument));
              action.Parameters.Add(new Pair<String, Object>("SnapDocumentName", this.ExperimentImageDocuments[0].Name));

              Recorder.Instance.IsLocked = recorderLock;
              Recorder.Instance.TryRecordAction(action);
            }

            // Clearing the list ends this run's ownership of its documents. The FullImageName
            // branch fills it again on the next run.
            this.ExperimentImageDocuments.Clear();
            #endregion Let the TilesImageHandler or ImageDocumentHelper release the image documents.

            #endregion Cleanup after experiment running

          }

          // Raised for both start and stop, after all state for the transition has been updated.
          base.OnPropertyChanged("IsExperimentRunning");
          base.OnPropertyChanged("IsExperimentNotRunningOrPaused");
          base.OnPropertyChanged("IsContinuousRunning");
          base.OnPropertyChanged("IsSnapRunning");
          base.OnPropertyChanged("IsPreviewScanRunning");
          base.OnPropertyChanged("IsIntervalValidationRunning");
        }

        return;
      }

      #endregion Experiment running

      #region Experiment cleanup trigger

      if (e.PropertyName.Equals("TriggerCleanup", StringComparison.Ordinal))
      {
        // Resets to the idle state. Live interaction becomes true, which matches what
        // IsExperimentLiveInteractionPossible returns when nothing is running. The handler also
        // detaches itself, so later manager notifications reach it only if it is subscribed again.
        this.IsStartExperimentClicked = false;

        this.hardwareStateOnPause = null;
        this.isExperimentActive = false;
        this.isExperimentPaused = false;
        this.isExperimentModifiedDuringPause = false;
        this.isExperimentLiveInteractionPossible = true;

        // Stop Elapsed timer, stops also TotalElapsedTime recalculation.
        this.TimeSeriesViewModel.StopElapsedTimer();

        // Reset current block index to zero.
        this.ExperimentDesignerViewModel.CurrentlyExecutedBlock = 0;

        // Notify about pause state change.
        this.IsExperimentPaused = false;
        // The pause field is already false, so the setter call serves for notification, and
        // IsPreviewScanPaused is raised explicitly.
        this.OnPropertyChanged("IsPreviewScanPaused");

        // Turn on Aquisition Setup after experiment.
        this.IsAcquisitionSettingsAreaEnabled = true;

        // Update property TransactedExperimentInfo  
        this.BuildExperimentInfo(e.PropertyName, false);

        // Detach from Experiment manager.
        ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;

        // Enable Camera exposure again, it was disabled during paused acquisition.
        if (this.experimentType == ExperimentType.Standard)
        {
          // Counterpart of the pause-time hook, here with both arguments true, so exposure is
          // usable again after the run.
          this.AcquisitionModeViewModel.HookCameraEvents(true, true);
        }

        // Release hardware context.
        HardwareAllocator.Instance.ReleaseToOthers(this.hardwareContext);

        // Unlock Recorder. (Wanted, because some actions during experiment were made.)
        if (Recorder.Instance.IsRecording)
        {
          // Unlocks unconditionally, overriding any lock left in place when the run stopped.
          Recorder.Instance.IsLocked = false;
        }

        #region Reset progress

        // Progress is set to 100 and each job is removed at most once. The null checks make a
        // repeated cleanup harmless.
        this.acquisitionBlockProgress = 100.0;
        if (this.acquisitionBlockProgressJob != null)
        {
          ApplicationJobManager.Instance.Remove(this.acquisitionBlockProgressJob);
          this.acquisitionBlockProgressJob = null;
        }

        this.totalExperimentProgress = 100.0;
        if (this.totalExperimentProgressJob != null)
        {
          ApplicationJobManager.Instance.Remove(this.totalExperimentProgressJob);
          this.totalExperimentProgressJob = null;
        }

        #endregion Reset progress

        // Re-raised on this view model, after every reset, so its own listeners learn that the run
        // has ended.
        this.RaisePropertyChanged("TriggerCleanup");

        return;
      }

      #endregion Experiment cleanup trigger

      #region Experiment progress

      if (e.PropertyName.Equals("IsExperimentPreparing", StringComparison.Ordinal))
      {
        // Preparing starting calls the calculation with true. Preparing ending, like
        // TriggerProgressCalculation, calls it with false.
        if (ExperimentManager.Instance.IsExperimentPreparing)
        {
          this.CalculateExperimentProgressInformation(true);
        }
        else
        {
          this.CalculateExperimentProgressInformation(false);
        }

        return;
      }

      if (e.PropertyName.Equals("TriggerProgressCalculation", StringComparison.Ordinal))
      {
        this.CalculateExperimentProgressInformation(false);

        return;
      }

      #endregion Experiment progress

      // Counter changes rebuild the info only for Acquisition and PreviewScan. Other types fall
      // through and nothing happens.
      if (e.PropertyName.Equals("TimeSeriesCurrent", StringComparison.Ordinal) ||
          e.PropertyName.Equals("ZStackCurrent", StringComparison.Ordinal) ||
          e.PropertyName.Equals("TilesCurrent", StringComparison.Ordinal) ||
          e.PropertyName.Equals("SceneCurrent", StringComparison.Ordinal))
      {
        // Collect 'On-The-Fly' Information in case of 'Start' and 'Preview'.
        if (this.experimentType is ExperimentType.Standard or ExperimentType.PreviewScan)
        {
          this.BuildExperimentInfo(e.PropertyName, true);

          return;
        }
      }
      else if (e.PropertyName.Equals("TotalImagesAcquired", StringComparison.Ordinal))
      {
        // Collect and display FPS information during 'Acquisition', 'Preview' and 'Start'-Live.
        if (this.experimentType is ExperimentType.Standard or ExperimentType.PreviewScan or ExperimentType.Continuous
            || this.experimentType is ExperimentType.Snap && !this.isTilesSnap)
        {
          // Each acquired frame advances the frames-per-second counter and updates the status bar.
          // The helper is then asked to reopen the document so the display picks up the new data.
          this.continuousFPSCounter.NextFrameArrived();
          this.statusBarFrameRate.Value = this.continuousFPSCounter.FramesPerSecond;

          this.imageDocumentHelper.TriggerReOpen();

          return;
        }
      }
      else if (e.PropertyName.Equals("BlockIndexCurrent", StringComparison.Ordinal))
      {
        // Each block change recomputes live interaction for the new block.
        this.isExperimentLiveInteractionPossible = this.IsExperimentLiveInteractionPossible();

        if (this.experimentType == ExperimentType.Standard && ExperimentManager.Instance.ActiveExperiment != null
              && ExperimentManager.Instance.ActiveExperiment.IsSegmented == true)
        {
          // Segmented acquisitions take the manager's block index. Otherwise the position in
          // hardwareExperiment's block list plus one gives a 1-based index, and a block that is
          // not found (IndexOf gives -1) yields 0, the value cleanup resets to.
          this.ExperimentDesignerViewModel.CurrentlyExecutedBlock = ExperimentManager.Instance.BlockIndexCurrent;
        }
        else if (this.hardwareExperiment != null)
        {
          this.ExperimentDesignerViewModel.CurrentlyExecutedBlock = this.hardwareExperiment.ExperimentBlocks.IndexOf(this.hardwareExperiment.CurrentExperimentBlock) + 1;
        }
      }
      else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
      {
        // A non-empty name announces a new image. An empty name detaches every document's Closed
        // handler and drops the current reference.
        if (String.IsNullOrEmpty(ExperimentManager.Instance.FullImageName) == false)
        {
          // The optional delegate can veto the name, and a repeated notification for the file that
          // is already current is ignored.
          if ((this.imageDocumentToDocumentContainerArea == null || this.imageDocumentToDocumentContainerArea(ExperimentManager.Instance.FullImageName) == true)
              && (this.currentImageDocument == null || this.currentImageDocument.FileName != ExperimentManager.Instance.FullImageName))
          {
            ImageDocument imageDocument = null;
            // A document already in the list with the same file name is reused instead of being
            // created again.
            foreach (var experimentImage in this.ExperimentImageDocuments)
            {
              if (experimentImage.FileName == ExperimentManager.Instance.FullImageName)
              {
                imageDocument = experimentImage;
                break;
              }
            }

            bool overwrite = false;
            var currentContainer = DocumentContainerArea.Instance.CurrentDocumentContainer;
            if (this.experimentType == ExperimentType.Snap)
            {
              // The after-snap option defaults to 0, and overwriting applies only to snaps whose
              // current container holds a non-live image document. AutomaticMode overwrites only
              // when that document is modified, AlwaysOverwrite always does, and any other mode
              // never does.
              UserDefinedOptionsAfterSnapModes userDefinedOptionsAfterSnapMode = (UserDefinedOptionsAfterSnapModes)Zenlelio.Micro.Options.Instance.GetValue("UserDefinedOptionsAfterSnap", 0);
              if (currentContainer is not null && currentContainer.Document is ImageDocument and not LiveImageDocument)
              {
                if (userDefinedOptionsAfterSnapMode == UserDefinedOptionsAfterSnapModes.AutomaticMode)
                {
                  if ((currentContainer.Document as ImageDocument).IsModified == true)
                  {
                    overwrite = true;
                  }
                }
                else if (userDefinedOptionsAfterSnapMode == UserDefinedOptionsAfterSnapModes.AlwaysOverwrite)
                {
                  overwrite = true;
                }
              }
            }

            String tempName = string.Empty;
            if (imageDocument == null)
            {
              // When overwriting, the current document is renamed and reused, and its old path is
              // kept so that file can be deleted after the open.
              if (overwrite == true && currentContainer.Document.FileInfo != null)
              {
                // Attention: experiment image document gets created by ImageDocumentHelper later!
                tempName = currentContainer.Document.FileInfo.FullName;
                imageDocument = currentContainer.Document as ImageDocument;
                imageDocument.Name = ExperimentManager.Instance.FullImageName;
              }
              else
              {
                imageDocument = new ImageDocument();
                imageDocument.Name = ExperimentManager.Instance.FullImageName;
              }

              // Both a new and a reused document join the experiment list, so stop and cleanup
              // handle them.
              this.ExperimentImageDocuments.Add(imageDocument);
            }

            // Snap and Continuous documents show the raw TransactedExperimentInfo
            if (this.experimentType == ExperimentType.Continuous)
            {
              // Removing before adding leaves exactly one subscription even when the same document
              // comes back in later notifications.
              imageDocument.Closed -= new EventHandler<DocumentCloseEventArgs>(this.ExperimentImageDocument_Closed);
              imageDocument.Closed += new EventHandler<DocumentCloseEventArgs>(this.ExperimentImageDocument_Closed);
            }

            // The previous document's open is completed before currentImageDocument switches.
            this.imageDocumentHelper.OpenFinally();
            this.currentImageDocument = imageDocument;

            imageDocument.SetModified();

            // Show experiment documents in open document containers if available (not during display - dedicated panorama automatically displays and overwrites dedicated containers)
            if ((this.experimentType is ExperimentType.Standard && this.IsPanoramaRunning == false)
                || (this.experimentType == ExperimentType.Snap && !overwrite && !this.isTilesSnap && !this.IsPanoramaRunning && !this.isPhysiologySnap && !this.TimelineEditorSnapping)
                || (this.experimentType == ExperimentType.Continuous && !this.TilesViewModel.IsTilesDefinitionOpen && !this.PanoramaViewModel.IsPanoramaViewOpen))
            {
              if (Zenlelio.Micro.Options.Instance.GetValue("OpenExperimentDocumentsInDocumentContainer", true) == true)
              {
                // True only for a snap taken while live runs with the CloseLiveAfterSnap option
                // off; that option defaults to true.
                bool alwaysKeepLiveOpen = this.IsLiveRunning && this.experimentType is ExperimentType.Snap && !Zenlelio.Micro.Options.Instance.GetValue("CloseLiveAfterSnap", true);
                DocumentContainer documentContainer = DocumentContainerArea.Instance.Add(imageDocument, alwaysKeepLiveOpen);
                if (this.experimentType == ExperimentType.Continuous)
                {
                  documentContainer.ContainedImageType = ImageDocumentType.Live;
                  // Same live marking as in the run-state branch, so the container's updating flag
                  // follows the manager.
                  documentContainer.IsContainedImageUpdating = ExperimentManager.Instance.IsExperimentRunning;
                }
              }
            }

            if (this.experimentType == ExperimentType.Snap && this.TimelineEditorSnapping)
            {
              // A timeline snap finishes on its first image. The flag is cleared and
              // TimeLineSnapFinished is raised.
              this.TimelineEditorSnapping = false;
              this.OnPropertyChanged("TimeLineSnapFinished");
            }

            bool isPreview = this.experimentType == ExperimentType.PreviewScan;
            bool isCurrent = this.experimentType != ExperimentType.Continuous;
            // Remove-then-add keeps a single reopen handler across repeated notifications.
            this.imageDocumentHelper.ExperimentImageDocumentReopened -= new EventHandler<ExperimentImageDocumentReopenedEventArgs>(ExperimentImageDocumentReopenedHandler);
            this.imageDocumentHelper.ExperimentImageDocumentReopened += new EventHandler<ExperimentImageDocumentReopenedEventArgs>(ExperimentImageDocumentReopenedHandler);

            // isPreview is true only for preview scans, and isCurrent is false only for Continuous
            // runs. The document opens under this view model's lock owner id with the run's
            // temp-file flag.
            this.imageDocumentHelper.OpenExperimentImageDocumentInitially(imageDocument, this, DocumentLockOwnerId, isPreview, isCurrent, this.isTempFile);

            // If existing snap document was overwritten, use name of existing file
            if (overwrite == true && String.IsNullOrEmpty(tempName) == false && File.Exists(tempName))
            {
              File.Delete(tempName);
              ConfigurationManager.Instance.RecentFiles.Remove(tempName);
            }
          }
        }
        else
        {
          foreach (ImageDocument imageDocument in this.ExperimentImageDocuments)
          {
            imageDocument.Closed -= new EventHandler<DocumentCloseEventArgs>(this.ExperimentImageDocument_Closed);
          }

          this.currentImageDocument = null;
        }
      }
    }

    /// <summary>
    /// Checks whether the current settings for block, track, channel, stack and time series allow to modify
    /// the hardware or acquisition during experiment paused. Some parts of experiment cant't be modified during paused experiment.
    /// </summary>
    /// <returns>Information whether the hardware or acquisition can be changed during paused experiment.</returns>
    private Boolean IsExperimentLiveInteractionPossible()
    {
      // Any state other than running, such as paused, elapsed or aborted, allows interaction.
      if (this.IsExperimentRunning == false) // (while paused or elapted or aborted)
      {
        return true;
      }

      // Always cast down from ExperimentManager.Instance.ActiveExperiment instead of this.HardwareExperiment, because it is a copy of it
      if (ExperimentManager.Instance.BlockIndexCurrent > 0 && ExperimentManager.Instance.ActiveExperiment.ExperimentBlocks.Count >= ExperimentManager.Instance.BlockIndexCurrent)
      {
        AcquisitionBlock acquisitionBlock = ExperimentManager.Instance.ActiveExperiment.ExperimentBlocks[ExperimentManager.Instance.BlockIndexCurrent - 1] as AcquisitionBlock;

        // HasFlag also matches combined run modes, so a block that has either the Remeasure or the
        // Autofocus flag blocks interaction. Blocks that are not acquisition blocks allow it.
        if ((acquisitionBlock != null) && (acquisitionBlock.RunMode.HasFlag(AcquisitionBlockRunMode.Remeasure) || acquisitionBlock.RunMode.HasFlag(AcquisitionBlockRunMode.Autofocus)))
        {
          return false;
        }
      }
      else
      {
        // Remeasure and Autofocus experiments do not support Live Interaction.
        // If current block is undefined and experiment is running, Live Interaction is not possible.
        return false;
      }

      // Fall back on default
      return true;
    }

    /// <summary>
    /// Establishes Summary items and subscribes to PropertyChanged events from sub ViewModels and refreshes Summary.
    /// </summary>
    private void EstablishExperimentSummary()
    {
      // Removing before adding makes repeated calls leave a single subscription per view model.
      // PhysiologyROIViewModel is subscribed but gets no Information refresh below.
      this.TilesViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.TilesViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      this.PanoramaViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.PanoramaViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      this.TimeSeriesViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.TimeSeriesViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      this.ZStackViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.ZStackViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      this.BleachingViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.BleachingViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      this.PhysiologyROIViewModel.PropertyChanged -= this.SubViewModel_PropertyChanged;
      this.PhysiologyROIViewModel.PropertyChanged += this.SubViewModel_PropertyChanged;

      // Workaround...doesn't work always for:
      // TilesViewModel
      // PanoramaViewModel
      // TimeSeriesViewModel
      // ZStackViewModel
      // BleachingViewModel
      this.TilesViewModel.RaisePropertyChanged("Information");
      this.PanoramaViewModel.RaisePropertyChanged("Information");
      this.TimeSeriesViewModel.RaisePropertyChanged("Information");
      this.ZStackViewModel.RaisePropertyChanged("Information");
      this.BleachingViewModel.RaisePropertyChanged("Information");
    }

    /// <summary>
    /// Every change of microscope initialization state runs the full hardware initialization again.
    /// </summary>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
    {
      this.InitializeHardwareAndDependencies();
    }

    /// <summary>
    /// apoTomeProcessing is reset to null first, so a failed lookup leaves null behind. The view
    /// model is created once and reused with the new device, and availability is true only for a
    /// live device.
    /// </summary>
    private void InitializeApoTome()
    {
      // Initialize ApoTome

      this.apoTomeProcessing = null;

      if (Microscope.Instance is not null)
      {
        this.apoTomeProcessing = Microscope.Instance.GetDeviceByLocation("ApoTomeProcessing") as ApoTomeProcessing;
      }

      if (this.apoTomeProcessing is not null && this.apoTomeProcessing.IsAlive)
      {
        if (this.ApoTomeProcessingViewModel is null)
        {
          this.ApoTomeProcessingViewModel = new ApoTomeProcessingViewModel();
        }

        this.ApoTomeProcessingViewModel.Device = this.apoTomeProcessing;

        this.IsApoTomeAvailable = true;
      }
      else
      {
        this.IsApoTomeAvailable = false;
      }
    }

    /// <summary>
    /// The old handler is detached before the field is replaced, so the previous Autofocus instance
    /// no longer calls in. A new instance is created and ConnectComplete is called on every
    /// initialization.
    /// </summary>
    private void InitializeAutoFocus()
    {
      // Initialize Autofocus

      if (this.autoFocus is not null)
      {
        this.autoFocus.PropertyChanged -= this.AutoFocus_PropertyChanged;
      }

      this.autoFocus = new Autofocus();
      this.autoFocus.ConnectComplete();

      if (this.autoFocus.IsAlive)
      {
        if (this.autofocusViewModel is null)
        {
          this.AutofocusViewModel = new ExperimentAutofocusViewModel(this);
        }

        this.autoFocus.PropertyChanged += this.AutoFocus_PropertyChanged;

        // Initial settings are 'not available', update it:
        this.IsSoftwareAutofocusAvailable = autoFocus.IsSoftwareAutofocusAlive;
        // Both availability flags come from the new instance, and the running-state notifications
        // follow so bindings refresh.
        this.IsHardwareAutofocusAvailable = autoFocus.IsHardwareAutofocusAlive;
        this.RaiseAllAutofocusRunningPropertyChanged();
      }
      else
      {
        // When the instance is not alive, it stays in the field without a handler, and both flags
        // are false.
        this.IsSoftwareAutofocusAvailable = false;
        this.IsHardwareAutofocusAvailable = false;
      }
    }

    /// <summary>
    /// Detaches the previous device's handler, then looks the device up again by location. The
    /// handler is subscribed only for a live device, and DefiniteFocusStatus is raised so its
    /// display refreshes.
    /// </summary>
    private void InitializeDefiniteFocus()
    {
      if (this.definiteFocus is not null)
      {
        this.definiteFocus.PropertyChanged -= this.DefiniteFocus_PropertyChanged;
      }

      // Initialize Definite Focus

      this.definiteFocus = null;

      if (Microscope.Instance is not null)
      {
        this.definiteFocus = Microscope.Instance.GetDeviceByLocation("MTBFocusStabilizer") as DefiniteFocus;
      }

      if (this.definiteFocus is not null && definiteFocus.IsAlive)
      {
        if (this.DefiniteFocusViewModel is null)
        {
          this.DefiniteFocusViewModel = new ExperimentDefiniteFocusViewModel(this);
        }

        this.definiteFocus.PropertyChanged += this.DefiniteFocus_PropertyChanged;

        this.IsDefiniteFocusAvailable = true;
        this.OnPropertyChanged("DefiniteFocusStatus");
      }
      else
      {
        this.IsDefiniteFocusAvailable = false;
      }
    }
  }
}
