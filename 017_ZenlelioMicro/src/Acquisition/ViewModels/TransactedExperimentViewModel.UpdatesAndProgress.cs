/*
 * Wires the experiment view model's child view models to recalculation and hardware updates, and
 * tracks progress while an experiment runs. Property-change handlers from storage, acquisition
 * mode, Z-stack and designer view models recompute disk space, dimension orders, multi-colour
 * state and time estimates. Changes during live view are merged into the shared
 * updateLiveParametersGroup under lockUpdateLiveParametersGroup, and a one-shot 100 ms
 * DispatcherTimer sends them as one service request. Progress jobs hold percentages in fields that
 * CalculateExperimentProgressInformation rewrites, with NaN marking preparation. Closing saves the
 * active experiment's file name, and helpers pick temporary image names and image-document options
 * for the running experiment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.IO;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Win32;
using CyriTix.View;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// Represents the central view model, that handles all
  /// aspects of a transacted experimental description.
  /// </summary>
  public partial class TransactedExperimentViewModel : ExtendedViewModelBase,
    IHardwareContextDelegate,
    ICloseable
  {
    #region Methods

    private void SetActiveCameraOfHardwareContext(Zenlelio.Micro.ComponentId componentId)
    {
      // Without a hardware context there is nothing to update, so the call is a no-op.
      if (hardwareContext == null)
        return;

      // An empty id falls back to the device selected in the acquisition mode, so the context
      // always gets some imaging device resolved through the same lookup.
      if (Zenlelio.Micro.ComponentId.IsNullOrEmpty(componentId))
        hardwareContext.ActiveImagingDevice = this.AcquisitionModeViewModel.GetImagingDevice(this.AcquisitionModeViewModel.SelectedImagingDevice);
      else
        hardwareContext.ActiveImagingDevice = this.AcquisitionModeViewModel.GetImagingDevice(componentId);
    }

    #region Event Handlers

    /// <summary>
    /// Is called when a property of StorageViewModel instance has been changed so that the required disk space will be recalculated.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void StorageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Toggling auto-save always changes the required space, so it is recalculated at once.
      if (e.PropertyName == "IsAutoSaveEnabled")
      {
        SetRequiredDiskSpace();
        return;
      }
      // A folder change only matters while auto-save is on, because only then is the free space of
      // that folder checked.
      if (e.PropertyName == "StorageFolder" && this.StorageViewModel.IsAutoSaveEnabled)
      {
        SetRequiredDiskSpace();
        return;
      }
    }

    /// <summary>
    /// Is called when a property of the AcquisitionModeViewModel instance has been changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AcquisitionModeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Ordinal matches on the camera rectangle or maximum size, either of which changes the XY
      // tile size of the current block.
      if (e.PropertyName.Equals("Camera_ScaledImageRectangle", StringComparison.Ordinal) ||
          e.PropertyName.Equals("Camera_ScaledMaxImageSize", StringComparison.Ordinal))
      {
        // update XY tile dimension of the currently selected acq. block
        UpdateTileDimension();
        return;
      }
      else if (e.PropertyName.Contains("ImageByteSize"))
      {
        // Matched by Contains, so any property whose name includes "ImageByteSize" triggers this
        // branch; a new byte size changes the disk space and, for "as long as possible" series,
        // the time string derived from it.
        SetRequiredDiskSpace();
        if (TimeSeriesViewModel.IsLongAsPossible)
          TimeSeriesViewModel.SetTimeString();
        return;
      }
      else if (e.PropertyName == "SelectedImagingDevice")
      {
        // Keeps the hardware context's active imaging device in step with the selection.
        SetActiveCameraOfHardwareContext(AcquisitionModeViewModel.SelectedImagingDevice);
        return;
      }
    }

    /// <summary>
    /// Is called when a property of the ZStackViewModel instance has been changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ZStackViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SliceCount")
      {
        // More slices mean more images, so disk space, the time measurement and the time text all
        // depend on the count.
        SetRequiredDiskSpace();
        TimeSeriesViewModel.InvalidateMeasurement();
        TimeSeriesViewModel.SetTimeString();
        return;
      }
      else if (e.PropertyName == "Range")
      {
        // A new range affects timing but not the image count, so only the measurement is
        // invalidated.
        TimeSeriesViewModel.InvalidateMeasurement();
        return;
      }
    }

    /// <summary>
    /// Is called when a property of the ExperimentDesignerViewModel instance has been changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ExperimentDesignerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Runs only when the newly current block is an acquisition block; the other branches carry
      // the same check, so other block kinds are ignored.
      if (e.PropertyName == "CurrentExperimentBlockViewModel" && this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel is AcquisitionBlockViewModel)
      {
        UpdateSelectedChannelCamera();
        SetMultiColoredState();
        // The list must be refilled before the SelectedDimensionOrder notification so a bound
        // selector re-reads the selection against the new block's orders.
        SetDimensionOrders();
        OnPropertyChanged("SelectedDimensionOrder");
        // The field is checked, but the call goes through the property.
        if (autofocusViewModel != null)
          AutofocusViewModel.UpdateOptimalDistance();

        SetExperimentSegmentedModeIndicator();

        ZStackViewModel.UpdateOptimalDistance();
        FocusStrategyViewModel.UpdateFocusChannels();
        TimeSeriesViewModel.InvalidateMeasurement();
        UpdateTileDimension();
        TriggerContinuousUpdate();
        // Passes routed args under the "CurrentExperimentBlock" name so TriggerLiveUpdate can
        // restart live when needed.
        TriggerLiveUpdate(new RoutedPropertyChangedEventArgs("CurrentExperimentBlock", sender));

        // Disk space is recalculated last, after the tile size and segmented state for the new
        // block are set.
        SetRequiredDiskSpace();
        OnPropertyChanged("IsAnyDimensionActivated");
        return;
      }
      else if (e.PropertyName.Equals("PossibleDimensionOrders", StringComparison.Ordinal) && this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel is AcquisitionBlockViewModel)
      {
        // The block's set of allowed orders changed without a block switch, so only the list is
        // rebuilt.
        SetDimensionOrders();
        return;
      }
      else if (e.PropertyName.Equals("SelectedDimensionOrder", StringComparison.Ordinal) && this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel is AcquisitionBlockViewModel)
      {
        OnPropertyChanged("SelectedDimensionOrder");
        TimeSeriesViewModel.InvalidateMeasurement();
        return;
      }
    }

    #endregion

    /// <summary>
    /// Fills the available dimension orders.
    /// </summary>
    private void SetDimensionOrders()
    {
      // Only acquisition blocks carry dimension orders; otherwise the list is left untouched.
      var acquisitionBlockViewModel = ExperimentDesignerViewModel.CurrentExperimentBlockViewModel as AcquisitionBlockViewModel;
      if (acquisitionBlockViewModel == null || acquisitionBlockViewModel.PossibleDimensionOrders == null)
        return;

      // Each allowed order is mapped to its display item through the master list
      // allPossibleDimensionOrders.
      MetadataListItemCollection newDimensionOrders = new MetadataListItemCollection();
      foreach (AcquisitionBlockDimensionTreeHelper.DimensionOrder dimensionOrder in acquisitionBlockViewModel.PossibleDimensionOrders)
      {
        newDimensionOrders.Add(allPossibleDimensionOrders.GetAtValue(dimensionOrder));
      }

      //remove entries from old list which aren't contained in the new list anymore
      for (int i = (dimensionOrders.Count - 1); i >= 0; i--)
      {
        if (newDimensionOrders.GetAtValue(dimensionOrders[i].Value) == null)
          dimensionOrders.RemoveAt(i);
      }
      //add new dimension orders to list which are contained in the new list but not in the old list

      foreach (MetadataListItem dimensionOrder in newDimensionOrders)
      {
        // Adds only orders not already present, so no duplicates appear. Example: old {A,B}, new
        // {B,C} gives B kept, A removed, C appended, ending as {B,C}.
        if (dimensionOrders.GetAtValue(dimensionOrder.Value) == null)
          dimensionOrders.Add(dimensionOrder);
      }
      OnPropertyChanged("DimensionOrders");
    }

    /// <summary>
    /// Sets the multi colored state based on the existence or non existence of fluorescence contrast methods.
    /// </summary>
    private void SetMultiColoredState()
    {
      // A non-acquisition block or one without a multi-track setup leaves the previous value in
      // place with no notification.
      AcquisitionBlockViewModel acquisitionBlockViewModel = ExperimentDesignerViewModel.CurrentExperimentBlockViewModel as AcquisitionBlockViewModel;
      if (acquisitionBlockViewModel == null || acquisitionBlockViewModel.MultiTrackSetup == null)
        return;
      // Returns true on the first activated channel in an activated track whose contrast object is
      // a fluorescence type.
      foreach (TrackSetup track in acquisitionBlockViewModel.MultiTrackSetup.Tracks)
      {
        if (track.IsActivated)
        {
          foreach (ChannelSetup channel in track.Channels)
          {
            if (channel.IsActivated)
            {
              if (channel.SelectedChannelContrastObject is Zenlelio.Micro.LM.FluorescenceContrastObject)
              {
                isMultiColored = true;
                OnPropertyChanged("IsMultiColored");
                return;
              }
            }
          }
        }
      }
      // Reached only when no such channel exists; the notification is raised in both outcomes.
      isMultiColored = false;
      OnPropertyChanged("IsMultiColored");
    }

    private void SetRequiredDiskSpace()
    {
      if (hardwareExperiment == null)
        return;

      // An activated time series whose point count is int.MaxValue has no finite size, so the
      // space is NaN rather than a number.
      if (TimeSeriesViewModel.IsActivated && TimeSeriesViewModel.TimePointCount == int.MaxValue)
      {
        requiredDiskSpace = double.NaN;
      }
      else
      {
        requiredDiskSpace = GetRequiredDiskSpace(hardwareExperiment, TimeSeriesViewModel.IsLongAsPossible);
      }
      // RequiredDiskSpace is announced before sufficiency is computed from the same value against
      // the current storage directory.
      OnPropertyChanged("RequiredDiskSpace");
      IsDiskSpaceSufficient = GetDiskSpaceSufficiency(StorageViewModel.GetCurrentDirectoryPath(hardwareExperiment), requiredDiskSpace);
    }

    /// <summary>
    /// Creates the experiment progress job.
    /// </summary>
    private void CreateExperimentProgressJob()
    {
      // Any earlier job is removed first so the job manager never lists two experiment jobs from
      // this view model.
      if (totalExperimentProgressJob != null)
        ApplicationJobManager.Instance.Remove(totalExperimentProgressJob);

      Exception error = null;

      // The job reads totalExperimentProgress through the lambda on each poll, so later writes to
      // the field show up without touching the job; cancelling the job calls StopExperiment.
      totalExperimentProgress = 1.0;
      // The error getter returns a local that this method leaves null.
      totalExperimentProgressJob = Zenlelio.Micro.ProgressJob.Create(() => totalExperimentProgress, () => error, () => StopExperiment());
      totalExperimentProgressJob.Name = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressExperimentTitle", "Experiment");
      totalExperimentProgressJob.Message = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressExperimentPreparation", "Experiment Preparation...");
      ApplicationJobManager.Instance.Add(totalExperimentProgressJob);
    }

    /// <summary>
    /// Creates the acquisition block progress job.
    /// </summary>
    private void CreateAcquisitionBlockProgressJob()
    {
      if (acquisitionBlockProgressJob != null)
        ApplicationJobManager.Instance.Remove(acquisitionBlockProgressJob);

      Exception error = null;

      acquisitionBlockProgress = 1.0;
      // Same pattern as the experiment job, but reads acquisitionBlockProgress, so both jobs can
      // show separate percentages.
      acquisitionBlockProgressJob = Zenlelio.Micro.ProgressJob.Create(() => acquisitionBlockProgress, () => error, () => StopExperiment());
      acquisitionBlockProgressJob.Name = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressAcquisitionBlockTitle", "Acquisition Block");
      acquisitionBlockProgressJob.Message = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressAcquisitionBlockCompletion", "Acquisition Block Completion...");
      ApplicationJobManager.Instance.Add(acquisitionBlockProgressJob);
    }

    /// <summary>
    /// Calculates the experiment progress.
    /// </summary>
    private void CalculateExperimentProgressInformation(bool isIndeterminate)
    {
      // Continuous experiments have no end, so no progress is calculated for them.
      if (!ExperimentManager.Instance.IsExperimentRunning || ExperimentManager.Instance.ActiveExperiment == null || experimentType == ExperimentType.Continuous)
        return;

      if (totalExperimentProgressJob == null)
        CreateExperimentProgressJob();

      if (isIndeterminate)
      {
        // NaN is the marker for the preparation phase; the message change and removal of the block
        // job happen only on the first switch into it.
        if (!double.IsNaN(totalExperimentProgress))
        {
          totalExperimentProgressJob.Message = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressExperimentPreparation", "Experiment Preparation...");
          totalExperimentProgress = double.NaN;
          if (acquisitionBlockProgressJob != null)
          {
            ApplicationJobManager.Instance.Remove(acquisitionBlockProgressJob);
            acquisitionBlockProgressJob = null;
          }
        }
        return;
      }

      // Leaving preparation resets the value to 1 and switches the message to completion.
      if (double.IsNaN(totalExperimentProgress))
      {
        totalExperimentProgress = 1.0;
        totalExperimentProgressJob.Message = Localizer.Instance.GetGroupedString("AcquisitionGeneralControl", "ProgressExperimentCompletion", "Experiment Completion...");
      }

      if (acquisitionBlockProgressJob == null && ExperimentManager.Instance.ActiveExperiment.IsSegmented)
        CreateAcquisitionBlockProgressJob();

      // The default, used when no block-specific measure applies, is clamped up to 1 percent
      // below.
      double currentProgress = 0.01;

      // BlockIndexCurrent is one-based, hence the range check 1..Count and the index minus one.
      if (ExperimentManager.Instance.ActiveExperiment != null && ExperimentManager.Instance.BlockIndexCurrent >= 1 && ExperimentManager.Instance.BlockIndexCurrent <= ExperimentManager.Instance.ActiveExperiment.ExperimentBlocks.Count)
      {
        var currentBlock = ExperimentManager.Instance.ActiveExperiment.ExperimentBlocks[ExperimentManager.Instance.BlockIndexCurrent - 1] as AcquisitionBlock;
        if (currentBlock != null)
        {
          var timeDimension = currentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

          if (timeDimension != null && timeDimension.IsLongAsPossible)
          {
            ulong freeBytesAvailable, totalBytes, totalFreeBytes;

            // For "as long as possible" series the fraction is written size over written size plus
            // free space minus the safety margin from GetDiskSpaceSafety. Example: 10 GB written,
            // 30 GB free, 2 GB margin gives 10 / 38, about 26 percent.
            if (currentImageDocument != null && NativeMethods.GetDiskFreeSpaceEx(currentImageDocument.FileInfo.DirectoryName, out freeBytesAvailable, out totalBytes, out totalFreeBytes))
              currentProgress = (double)currentImageDocument.Size / ((double)freeBytesAvailable + currentImageDocument.Size - GetDiskSpaceSafety(totalBytes));
          }
          else if (timeDimension != null && timeDimension.DurationUnit == TimeUnitExtended.Unknown)
          {
            // With no duration unit the fraction is images acquired over images expected; a zero
            // count keeps the default.
            if (ExperimentManager.Instance.ImagesCount > 0)
              currentProgress = (double)ExperimentManager.Instance.ImagesAcquired / ExperimentManager.Instance.ImagesCount;
          }
          else if (timeDimension != null)
          {
              // Otherwise elapsed milliseconds are divided by the configured duration; a zero
              // duration keeps the default.
              double durationInMs = TimeSeriesViewModel.GetTimeSpanFromExtendedTimeUnit(timeDimension.Duration, timeDimension.DurationUnit).TotalMilliseconds;

              if (durationInMs > 0)
                currentProgress = ExperimentManager.Instance.ElapsedTime / durationInMs;
          }
        }
      }

      if (ExperimentManager.Instance.ActiveExperiment.IsSegmented)
      {
        double currentTotalProgress = 0.01;
        // Finished blocks count as whole shares. Example: block 2 of 4 at half done gives 0.25
        // plus 0.25 × 0.5, so 37.5 percent overall and 50 percent for the block. With a single
        // block the base stays 0.01.
        if (ExperimentManager.Instance.TotalAcquisitionBlockCount > 1)
          currentTotalProgress = (double)(ExperimentManager.Instance.TotalAcquisitionBlockCurrent - 1) / ExperimentManager.Instance.TotalAcquisitionBlockCount;

        // Both values are kept between 1 and 99, so the bars never show empty or complete while
        // running.
        acquisitionBlockProgress = Math.Min(Math.Max(1.0, (currentProgress * 100d)), 99.0);
        totalExperimentProgress = Math.Min(Math.Max(1.0, ((currentTotalProgress + (1.0 / ExperimentManager.Instance.TotalAcquisitionBlockCount * currentProgress)) * 100d)), 99.0);
      }
      else
      {
        totalExperimentProgress = Math.Min(Math.Max(1.0, currentProgress * 100d), 99.0);
      }
    }

    /// <summary>
    /// Sets the multi block progress indicator.
    /// </summary>
    private void SetExperimentSegmentedModeIndicator()
    {
      // False when no hardware experiment is loaded.
      isExperimentSegmented = hardwareExperiment != null && hardwareExperiment.IsSegmented;
      OnPropertyChanged("IsExperimentSegmented");
    }

    /// <summary>
    /// Starts the continuous update.
    /// </summary>
    private void TriggerContinuousUpdate()
    {
      // Only a running, active, continuous experiment receives these updates.
      if (!isExperimentActive || !isExperimentRunning || ExperimentManager.Instance.ActiveExperiment == null || experimentType != ExperimentType.Continuous)
        return;

      // The timer is created once and reused; Start is skipped while it is enabled, so repeated
      // triggers within 100 ms collapse into one tick.
      if (updateContinuousTimer == null)
      {
        updateContinuousTimer = new DispatcherTimer();
        updateContinuousTimer.Tick += UpdateContinuousTimer_Tick;
        updateContinuousTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
      }

      if (!updateContinuousTimer.IsEnabled)
        updateContinuousTimer.Start();
    }

    /// <summary>
    /// Updates the continuous.
    /// </summary>
    private void UpdateContinuousTimer_Tick(object sender, EventArgs e)
    {
      try
      {
        // Scans for any activated channel in an activated track; the two breaks stop at the first
        // hit.
        bool isActivated = false;
        foreach (TrackSetup track in MultiTrackViewModel.Setup.Tracks)
        {
          if (track.IsActivated)
          {
            foreach (ChannelSetup channel in track.Channels)
            {
              if (channel.IsActivated)
              {
                isActivated = true;
                break;
              }
            }
            if (isActivated)
              break;
          }
        }
        // Without an activated channel there is nothing to acquire, so the running experiment is
        // not updated.
        if (isActivated)
          UpdateRunningExperiment();
      }
      finally
      {
        // Stopping in finally makes the timer one-shot, even when UpdateRunningExperiment throws.
        updateContinuousTimer.Stop();
      }
    }

    /// <summary>
    /// Starts the update live timer.
    /// </summary>
    private void StartUpdateLiveTimer()
    {
      // Created once and reused; an enabled timer is not restarted, so the first change in a burst
      // fixes when the batch is sent.
      if (updateLiveTimer == null)
      {
        updateLiveTimer = new DispatcherTimer();
        updateLiveTimer.Tick += UpdateLiveTimer_Tick;
        updateLiveTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
      }

      if (!updateLiveTimer.IsEnabled)
      {
        updateLiveTimer.Start();
      }
    }

    /// <summary>
    /// Updates the live of the active document.
    /// </summary>
    private void UpdateLiveTimer_Tick(object sender, EventArgs e)
    {
      // The clone is taken under the same lock as the merges, so the request gets a snapshot and
      // nothing merged in between is lost when the group is cleared.
      lock (lockUpdateLiveParametersGroup)
      {
        DeviceManager.Instance.SendServiceRequest(new ServiceRequest("TransactedUpdateLiveTimer", "ApplyParameterCollectionsAsync",
          updateLiveParametersGroup.Clone()));
        updateLiveParametersGroup.Clear();
      }
      // Stopping makes each batch send once; the next merged change restarts the timer.
      updateLiveTimer.Stop();
    }

    /// <summary>
    /// Triggers the live update of the active document.
    /// </summary>
    /// <param name="e"></param>
    private void TriggerLiveUpdate(PropertyChangedEventArgs e)
    {
      // Only routed change args carry the source object and user state needed here; plain args and
      // the other missing prerequisites make the call a no-op.
      RoutedPropertyChangedEventArgs routedPropertyChangedEventArgs = e as RoutedPropertyChangedEventArgs;
      if (!IsLiveRunning || routedPropertyChangedEventArgs == null || liveCamera == null || liveChannelViewModel == null || hardwareExperiment == null)
        return;

      // A new device for a channel restarts live entirely rather than merging a parameter.
      if (e.PropertyName == "Track_Channel_SelectedImagingDevice")
      {
        StartLive();
      }
      else if (e.PropertyName == "Track_Channel_IsSelected")
      {
        ChannelSetup channelSetup = routedPropertyChangedEventArgs.OriginalSource as ChannelSetup;
        if (channelSetup != null)
        {
          // Only selecting a channel restarts live; deselecting does nothing.
          if (channelSetup.IsSelected)
          {
            StartLive();
          }
        }
      }
      else if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
      {
        if (hardwareExperiment.CurrentExperimentBlock is AcquisitionBlock)
          StartLive();
      }
      else if (e.PropertyName.StartsWith("HardwareSetting_") || e.PropertyName.StartsWith("AcquisitionModeDevice_"))
      {
        // update HardwareSettings
        if (liveTrackSetup != null)
        {
          if (routedPropertyChangedEventArgs != null)
          {
            var parameter = routedPropertyChangedEventArgs.OriginalSource as Parameter;
            // The UserState text is parsed as the target component id; only activated, writable
            // parameters are queued.
            if (parameter != null && routedPropertyChangedEventArgs.UserState != null && parameter.IsActivated && !parameter.IsReadOnly)
            {
              lock (lockUpdateLiveParametersGroup)
              {
                updateLiveParametersGroup.Merge(ComponentId.FromString(routedPropertyChangedEventArgs.UserState.ToString()), parameter);
              }
              StartUpdateLiveTimer();
            }
          }
        }
      }
      else if (IsMultiTrackActivated)
      {
        // Only these five camera-frame properties are forwarded, and only while multi-track is
        // activated.
        if (e.PropertyName == "Track_Channel_ExposureTime" || e.PropertyName == "Track_Channel_ExposureAdjust" ||
          e.PropertyName == "Track_Channel_IsAutoExposureChecked" || e.PropertyName == "Track_Channel_EMGain" ||
          e.PropertyName == "Track_Channel_IsShadingReferenceUsed")
        {
          CameraFrameSetup cameraFrameSetup = routedPropertyChangedEventArgs.OriginalSource as CameraFrameSetup;
          if (cameraFrameSetup != null)
          {
            // The target camera is found in the live camera's slave chain by the frame's selected
            // device; no match means no update.
            Zenlelio.Micro.Devices.Cameras.Camera camera = GetCameraToBeUpdated(liveCamera, cameraFrameSetup);
            if (camera != null)
            {
              Parameter param = null;
              // Maps each UI property to the camera parameter name and current value; Merge
              // combines it with pending changes for that camera.
              switch (e.PropertyName)
              {
                case "Track_Channel_ExposureTime":
                  param = new Parameter("ExposureTime", cameraFrameSetup.ExposureTime);
                  break;
                case "Track_Channel_ExposureAdjust":
                  param = new Parameter("Adjust", cameraFrameSetup.ExposureAdjust);
                  break;
                case "Track_Channel_IsAutoExposureChecked":
                  param = new Parameter("AutoExposure", cameraFrameSetup.IsAutoExposureChecked);
                  break;
                case "Track_Channel_EMGain":
                  param = new Parameter("EMGain", cameraFrameSetup.EMGain);
                  break;
                case "Track_Channel_IsShadingReferenceUsed":
                  param = new Parameter("ShadingReference", cameraFrameSetup.IsShadingReferenceUsed);
                  break;
              }

              if (param != null)
              {
                lock (lockUpdateLiveParametersGroup)
                {
                  updateLiveParametersGroup.Merge(camera.ComponentId, param);
                }
                StartUpdateLiveTimer();
              }
            }
          }
        }
      }
    }

    private Zenlelio.Micro.Devices.Cameras.Camera GetCameraToBeUpdated(Zenlelio.Micro.Devices.Cameras.Camera camera, Zenlelio.Micro.Acquisition.CameraFrameSetup cameraFrame)
    {
      if (camera == null || cameraFrame == null)
        return null;

      // Recurses through SlaveCamera until the ids match; the end of the chain yields null.
      if (camera.ComponentId == cameraFrame.SelectedImagingDevice)
        return camera;
      else
        return GetCameraToBeUpdated(camera.SlaveCamera, cameraFrame);
    }

    private void SetLiveImageDisplaySettings(ChannelSetting channelSetting, ChannelSetup channel)
    {
      // The colour is always copied; the other display values are copied only when non-negative,
      // so a negative value leaves the setting as it is.
      channelSetting.Color = channel.PseudoColor;

      if (channel.DisplayGamma >= 0)
        channelSetting.Gamma = channel.DisplayGamma;
      if (channel.DisplayLowerBestFit >= 0)
        channelSetting.SetLowerBestFitThreshold(channel.DisplayLowerBestFit);
      if (channel.DisplayUpperBestFit >= 0)
        channelSetting.SetUpperBestFitThreshold(channel.DisplayUpperBestFit);
      // Auto-apply mode and flag are copied only when at least one best-fit threshold was given.
      if ((channel.DisplayLowerBestFit >= 0) ||
        (channel.DisplayUpperBestFit >= 0))
      {
        channelSetting.SetAutoApplyMode(channel.DisplayAutoApplyMode);
        channelSetting.IsAutoApplyEnabled = channel.DisplayIsAutoApplyEnabled;
      }
      if (channel.DisplayLow >= 0)
        channelSetting.Low = channel.DisplayLow;
      if (channel.DisplayHigh >= 0)
        channelSetting.High = channel.DisplayHigh;
      // The range is initialised from the bit count last, after low and high have been set.
      if (channel.DisplayComponentBitCount >= 0)
        channelSetting.InitializeRange(channel.DisplayComponentBitCount);
    }

    /// <summary>
    /// Handles the Closing event of the ApplicationManager.Instance
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Application_OnClosing(object sender, CancelEventArgs e)
    {
      // Another handler already cancelled closing, so nothing is saved.
      if (e.Cancel)
        return;

      string activeExperimentFileName = null;
      // This local shadows the field; the name stored is that of ActiveExperiment, and null is
      // stored when it is not a hardware experiment.
      Zenlelio.Micro.Acquisition.HardwareExperiment hardwareExperiment = ActiveExperiment as Zenlelio.Micro.Acquisition.HardwareExperiment;

      if (hardwareExperiment != null)
      {
        activeExperimentFileName = hardwareExperiment.FileName;
      }

      InitializationSettings.Instance.SetValue("DocumentManager", "ActiveExperiment", activeExperimentFileName);
    }

    private string GetImageName(ExperimentType experimentType)
    {
      // Temporary images go to a "temp" subfolder of the default save directory.
      string pathName = System.IO.Path.Combine(StorageViewModel.GetDefaultSaveDirectoryPath(), "temp");
      string experimentFileName = null;
      string extension = "czi";

      switch (experimentType)
      {
        case ExperimentType.Standard:
          // Standard, snap and continuous runs get fresh indexed names from their naming schemes,
          // while the other types use fixed names, so repeated runs of those reuse one path.
          experimentFileName = ApplicationInfo.Instance.IndexedNames["Experiment"].CreateNewFileName(null, null, pathName, extension, true);
          break;
        case ExperimentType.Snap:
          experimentFileName = ApplicationInfo.Instance.IndexedNames["Snap"].CreateNewFileName(null, null, pathName, extension, true);
          break;
        case ExperimentType.Continuous:
          experimentFileName = ApplicationInfo.Instance.IndexedNames["Continuous"].CreateNewFileName(null, null, pathName, extension, true);
          break;
        case ExperimentType.PreviewScan:
          experimentFileName = System.IO.Path.Combine(pathName, "PreviewScan." + extension);
          break;
        case ExperimentType.IntervalValidation:
          experimentFileName = System.IO.Path.Combine(pathName, "IntervalValidation." + extension);
          break;
        default:
          experimentFileName = System.IO.Path.Combine(pathName, "Undefined." + extension);
          break;
      }

      return experimentFileName;
    }

    /// <summary>
    /// Sets the experiment image document options depending of the experiment configuration
    /// </summary>
    /// <param name="experiment"></param>
    private void SetExperimentImageOptionsForReopen(Zenlelio.Micro.Acquisition.HardwareExperiment experiment)
    {
      if (experiment == null)
      {
        return;
      }

      // Flags gathered from all activated acquisition blocks and view-model state, then applied
      // together to imageDocumentHelper.
      bool tilesActivated = false;
      bool downScaleNeeded = false;
      bool zstackActivated = false;
      bool apoTomePhaseActivated = false;
      bool physiologySelectionActive = false;

      foreach (var block in experiment.ExperimentBlocks)
      {
        var acqBlock = block as AcquisitionBlock;
        if (acqBlock != null && acqBlock.IsActivated)
        {
          var tilesSetup = acqBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
          if (tilesSetup != null && tilesSetup.IsActivated)
          {
            tilesActivated = true;
            // Any activated tile setup without an online pyramid asks for downscaled data.
            if (!tilesSetup.SampleHolder.IsOnlinePyramidEnabled)
            {
              downScaleNeeded = true;
            }

            // HasFlag with a combined value is true only when both SingleZStack and Acquisition
            // are set.
            if (acqBlock.RunMode.HasFlag(AcquisitionBlockRunMode.SingleZStack | AcquisitionBlockRunMode.Acquisition))
            {
              var zStackSetup = acqBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
              if (zStackSetup != null && zStackSetup.IsActivated)
              {
                zstackActivated = true;
                // The break leaves the block loop, so blocks after the first tiled Z-stack are not
                // examined.
                break;
              }
            }
          }
        }
      }

      if (downScaleNeeded)
        downScaleNeeded = Options.Instance.GetValue("UseDownScaledDataOnly", true);

      if (experimentType != ExperimentType.Continuous && isApoTomeAvailable && apoTomePhaseViewModel != null && apoTomePhaseViewModel.IsActivated)
      {
        apoTomePhaseActivated = true;
      }

      // Physiology selection counts only for standard experiments whose ROI step is activated but
      // has no active definition.
      if (experimentType == ExperimentType.Standard && this.PhysiologyROIViewModel.IsActivated
             && !this.PhysiologyROIViewModel.IsPhysiologyDefinitionActive())
      {
        physiologySelectionActive = true;
      }

      imageDocumentHelper.SuppressUpdateForTiles = tilesActivated;
      imageDocumentHelper.UseDownScaledDataOnly = downScaleNeeded;
      imageDocumentHelper.UseSingleZPlaneOnly = zstackActivated;
      // Shared pixel access is blocked when either ApoTome phase or physiology selection is
      // active.
      imageDocumentHelper.BlockSharedPixelAccess = (apoTomePhaseActivated || physiologySelectionActive);
    }

    #endregion

  }
}
