/*
 * Watches the storage of an acquisition run. Once the file opens, a one-shot timer checks free
 * disk space and a smoothed free-memory figure every two seconds. If either falls below its limit,
 * it asks the controller to stop the experiment and shows the user one message per condition. It
 * also passes the open file and document to the metadata helper and records one time offset for
 * each new time-series point. When the file closes, it writes those offsets and the marker events
 * into the document. InitializeExperiment must run before the file opens, because it allocates the
 * static delayed-write queue that CloseCore later measures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  public class LiMiStorageHelper : StorageHelper
  {
    private const int ResourceCheckInterval = 2000;
    private const int MaximalDiskSafety = 2;
    private const int MinimalRAMSafety = 50;
    private const int MaximumPoolSize = 10;
    private const double MeanRAMAlpha = 0.1;
    private static readonly ILog2 Log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(LiMiStorageHelper));
    private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(LiMiStorageHelper));
    private readonly bool isMultiChannelOnlyExperiment;
    private readonly List<double> timestamps = new List<double>();
    private readonly object oldTotalTimeSeriesCurrentLock = new object();
    /// <summary>
    /// -1 is below any non-negative time-series index, so the first UpdateTimestamps call of a run
    /// always records a timestamp.
    /// </summary>
    private int oldTotalTimeSeriesCurrent = -1;
    private MetadataHelper metadataHelper;
    private System.Timers.Timer diskFullTimer;
    private bool diskFullMessageDisplayed;
    private bool ramFullMessageDisplayed;
    /// <summary>
    /// Moving average of free memory in MB; zero means no sample has been taken yet, and the first
    /// sample seeds it.
    /// </summary>
    private double meanFreeRAM;

    private LiMiExperimentController limiExperimentController;

    static LiMiStorageHelper()
    {
      // -1 marks the delayed-write queue as not allocated yet; since the field is static, one
      // queue serves every instance in the process.
      DelayedImageWriteQueueId = -1;
    }

    internal LiMiStorageHelper(Zenlelio.Micro.AcquisitionEngine.ExperimentContext context)
      : base(context)
    {
      this.diskFullTimer = new System.Timers.Timer();
      this.diskFullTimer.Interval = 2000.0;
      // One-shot timer: the Elapsed handler calls Start again at its end, so a slow check cannot
      // overlap the next one.
      this.diskFullTimer.AutoReset = false;
      this.diskFullTimer.Stop();
      this.ImageSubBlockToStorageMap = new System.Collections.Generic.Dictionary<CyriTix.ImageSubBlock, object>();
      this.isMultiChannelOnlyExperiment = false;
      if (this.Context.ExperimentRequest != null)
      {
        HardwareExperimentData experiment = this.Context.Experiment;
        // A run counts as multi-channel-only only when it has a single acquisition block that
        // passes the HasSetupOrder check for MultiTrackData alone; such runs get a warning instead
        // of a stop when the disk is low.
        if (experiment != null && experiment.ExperimentBlocks.Count == 1 && experiment.ExperimentBlocks[0] is AcquisitionBlockData)
        {
          AcquisitionBlockData acquisitionBlockData = experiment.ExperimentBlocks[0] as AcquisitionBlockData;
          this.isMultiChannelOnlyExperiment = acquisitionBlockData != null && acquisitionBlockData.HasSetupOrder(new[] { typeof(MultiTrackData) }, true);
        }
      }
      
      // Construction fails if the context's controller is not a LiMiExperimentController.
      this.limiExperimentController = this.Context.Controller as LiMiExperimentController;
      if (this.limiExperimentController == null)
      {
        throw new NullReferenceException("Error: experiment controller cannot be accessed");
      }
    }

    internal static int DelayedImageWriteQueueId { get; private set; }   

    internal Dictionary<ImageSubBlock, Object> ImageSubBlockToStorageMap { get; private set; }          
    
    internal ulong MinimalRequiredFreeDiscSpace { get; private set; }

    public override void Initialize()
    {
      base.Initialize();
      this.metadataHelper = this.Context.Get<MetadataHelper>();
    }

    internal void InitializeExperiment()
    {
      Log.Debug("InitializeExperiment()");
      this.metadataHelper.InitializeExperiment();

      // The queue is allocated once per process and reused; each experiment only clears it.
      if (DelayedImageWriteQueueId < 0)
      {
        DelayedImageWriteQueueId = CameraImageStreamPool.Instance.AllocateStream(0);
      }
      
      CameraImageStreamPool.Instance.Clear(DelayedImageWriteQueueId);
    }

    protected override void OpenCore()
    {
      base.OpenCore();            
      
      // The metadata helper must have the file and document before recording starts below.
      this.metadataHelper.File = this.File;
      this.metadataHelper.Document = this.Document;            
      
      // Removing the handler before adding it keeps a single subscription when the same instance
      // is opened again.
      this.diskFullTimer.Elapsed -= this.DiskFullTimer_Elapsed;
      this.diskFullTimer.Elapsed += this.DiskFullTimer_Elapsed;
      this.diskFullTimer.Start();

      this.metadataHelper.StartAsyncMetaDataRecording();
      this.metadataHelper.StartSyncMetaDataRecording();     

      this.Document.Metadata.HardwareSettingStorage = HardwareManager.Instance.GetHardwareSettingAndConfiguration();
    }

    protected override void CloseCore()
    {
      base.CloseCore();

      // The pool is emptied when memory ran low during the run or when it holds more than
      // MaximumPoolSize (10) entries; otherwise it is left as it is.
      if (this.ramFullMessageDisplayed || CameraImageStreamPool.Instance.GetLength(DelayedImageWriteQueueId) > MaximumPoolSize)
      {
        // clean up memory pool
        CameraImageStreamPool.Instance.Empty(DelayedImageWriteQueueId);
      }
      
      this.metadataHelper.StopAsyncMetaDataRecording();
      this.metadataHelper.StopSyncMetaDataRecording();

      if (this.File != null && this.Document != null)
      {
        // Timestamps are stored as one binary list attachment in seconds since the experiment
        // start, followed by the marker events attachment.
        this.Document.Metadata.Information.Image.Dimensions.T.SetTimestampsAsBinaryList(this.Document.Attachments, this.timestamps.ToArray());
        TimelineTracksMetadataCollection.AddEventListAttachment(this.Document.Attachments, this.metadataHelper.MarkerEvents);

        // In preview runs the marker list is emptied after saving, so the next run starts without
        // those events.
        if (this.Context.Experiment.RunMode.HasFlag(ExperimentRunMode.Preview))
        {
          this.metadataHelper.MarkerEvents.Clear();
        }

        this.metadataHelper.File = null;
        this.metadataHelper.Document = null;
      }
      
      this.diskFullTimer.Elapsed -= this.DiskFullTimer_Elapsed;
      this.diskFullTimer.Stop();
    }


    internal void InitializeAcquisitionBlockBeforeSetting(AcquisitionBlockData acquisitionBlock)
    {
      this.metadataHelper.InitializeAcquisitionBlockBeforeSetting(acquisitionBlock);
      // Hardware state updates stay enabled only for blocks whose run mode includes LaserOn.
      this.Context.Controller.IsStateUpdateEnabled = acquisitionBlock.RunMode.HasFlag(AcquisitionBlockRunMode.LaserOn);
    }

    internal bool IsDiskFull()
    {
      try
      {
        ulong freeBytesAvailable;
        ulong totalBytes;
        ulong totalFreeBytes;

        // If the free-space query fails, the disk counts as not full and the required space is set
        // to zero.
        if (!NativeMethods.GetDiskFreeSpaceEx(this.FolderName, out freeBytesAvailable, out totalBytes, out totalFreeBytes))
        {
          this.MinimalRequiredFreeDiscSpace = 0;
          return false;
        }

        // The required free space is a tenth of the volume, capped at 2 GB. For a 500 GB disk that
        // is min(50 GB, 2 GB) = 2 GB; a 10 GB disk needs 1 GB.
        this.MinimalRequiredFreeDiscSpace = (ulong)Math.Min(MeanRAMAlpha * totalBytes, MaximalDiskSafety * 1024.0 * 1024.0 * 1024.0);

        if (freeBytesAvailable < this.MinimalRequiredFreeDiscSpace)
        {
          if (Log.IsDebugEnabled)
          {
            // The division is integer division, so the log shows whole GB and 1.5 GB prints as 1.
            Log.DebugFormat("IsDiskFull(): Free disk space below {0} GB", MinimalRequiredFreeDiscSpace / (1024 * 1024 * 1024));
          }

          return true;
        }
      }
      catch (Exception)
      {

        // Any exception while querying reports the disk as not full.
        return false;
      }

      return false;
    }

    internal bool CheckDiskFull(bool initialCheck)
    {
      if (this.IsDiskFull())
      {
        Localizer localizer = Localizer.Instance;

        // Multi-channel-only runs are never stopped for disk space. They get a warning only on the
        // initial check, and the method returns false.
        if (this.isMultiChannelOnlyExperiment)
        {         
          if (initialCheck)
          {            
            UserLog.WarnFormat(localizer.GetStringFormat("StorageHelper_Warning", "Free disk space on {0} is below limit of {1:F0} GB.", this.FolderName, MinimalRequiredFreeDiscSpace / (1024 * 1024 * 1024)));
          }

          return false;
        }
        else
        {
          // The dialog appears once per instance; later hits skip it but still return true.
          if (!this.diskFullMessageDisplayed)
          {
            UserInformation userInformation = new UserInformation();
            userInformation.ButtonText.Add(localizer.GetString("StorageHelper_Ok", "Ok"));
            userInformation.MessageType = UserInformationType.Error;

            if (initialCheck)
            {            
                Log.InfoFormat("CheckDiskFull(): Free disk space below limit. Abort experiment ...");
                userInformation.Title = localizer.GetString("StorageHelper_StartCancelledTitle", "Cancelled experiment start.");
                userInformation.Message = localizer.GetStringFormat("StorageHelper_StartCancelledDiskSpace", "Free disk space on {0} is below limit of {1:F0} GB.", this.FolderName, MinimalRequiredFreeDiscSpace / (1024 * 1024 * 1024));            
            }
            else
            {                    
                Log.InfoFormat("CheckDiskFull(): Free disk space below limit. Stopping experiment now ...");
                userInformation.Title = localizer.GetString("StorageHelper_ExecutionStoppedTitle", "Stopped experiment execution.");
                userInformation.Message = localizer.GetStringFormat("StorageHelper_ExecutionStoppedDiskSpace", "Free disk space on {0} is below limit of {1:F0} GB.", this.FolderName, MinimalRequiredFreeDiscSpace / (1024 * 1024 * 1024));              
            }

            ServiceManager.Instance.TakeUserInformationAsync(null, userInformation);
            this.diskFullMessageDisplayed = true;
          }

          return true;
        }
      }

      return false;
    }

    internal bool CheckRAMFull(int minimalRAM, double alpha)
    {  
      double freeRAM = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory / (1024 * 1024);

      if (this.meanFreeRAM == 0)
      {
        this.meanFreeRAM = freeRAM;
      }
      else
      {
        // With alpha 0.1, a mean of 200 MB and a new sample of 100 MB give 0.1*100 + 0.9*200 = 190
        // MB, so a short dip moves the mean only a little.
        this.meanFreeRAM = alpha * freeRAM + (1.0 - alpha) * this.meanFreeRAM;
      }

      if (this.meanFreeRAM < minimalRAM)
      {
        if (this.Context.ExperimentBlock != null && this.Context.ExperimentBlock.RunMode.HasFlag(AcquisitionBlockRunMode.PreviewAutoFocus))
        {
          // do not abort a live experiment since the mean value will be calculated only for a short period
          if (Log.IsDebugEnabled)
          {
            Log.DebugFormat("Mean free RAM {0:F2}; <{1:F2}> MB", freeRAM, this.meanFreeRAM);
          }

          return false;
        }

        // As with the disk dialog, this message is shown only once; its flag also makes CloseCore
        // empty the delayed-write pool.
        if (!this.ramFullMessageDisplayed)
        {
          Localizer localizer = Localizer.Instance;
          UserInformation userInformation = new UserInformation();
          userInformation.ButtonText.Add(localizer.GetString("StorageHelper_Ok", "Ok"));
          userInformation.MessageType = UserInformationType.Error;
          userInformation.Title = localizer.GetString("StorageHelper_ExecutionStoppedTitle", "Stopped experiment execution.");
          userInformation.Message = localizer.GetStringFormat("StorageHelper_ExecutionStoppedRAM", "Free memory is below limit of {0} MB.", minimalRAM);
          ServiceManager.Instance.TakeUserInformationAsync(null, userInformation);
          this.ramFullMessageDisplayed = true;
        }

        return true;
      }


      return false;
    }

    internal void UpdateTimestamps(DateTime acquisitionTime, ExperimentStateData experimentState)
    {
      if (this.Document == null)
      {
        return;
      }

      // The lock keeps the comparison, the append and the counter update together when calls
      // arrive from several threads.
      lock (this.oldTotalTimeSeriesCurrentLock)
      {
        // Only the first call for a higher time-series index adds a timestamp; further calls with
        // the same or a lower index are ignored.
        if (this.oldTotalTimeSeriesCurrent < experimentState.TotalTimeSeriesCurrent)
        {
          if (this.timestamps.Count == 0)
          {
            // The first timestamp also sets the document's T start time to the experiment start,
            // which all offsets are measured from.
            this.Document.Metadata.Information.Image.Dimensions.T.StartTime = this.Context.ExperimentStart;
          }

          // Example: a start at 10:00:00 and a frame at 10:00:02.5 give 2.5 seconds.
          this.timestamps.Add(acquisitionTime.Subtract(this.Context.ExperimentStart).TotalSeconds);
          this.oldTotalTimeSeriesCurrent = experimentState.TotalTimeSeriesCurrent;
        }
      }
    }

    /// <summary>
    /// Without a document, startC is returned unchanged. The result is -1 when the block is not an
    /// acquisition block or no activated channel sits at position startC.
    /// </summary>
    internal int GetChannelSettingIndex(int startC)
    {
      if (this.Document == null)
      {
        return startC;
      }

      var channelIndex = 0;
      var channelName = string.Empty;

      var multiRun = this.Context.ExperimentBlock as AcquisitionBlockData;

      if (multiRun == null)
      {
        return -1;
      }

      // Activated channels are counted across all tracks in order, and the name of the one at
      // position startC is kept; inactive channels do not advance the count.
      foreach (var track in multiRun.MultiTrackData().Tracks)
      {
        foreach (var channel in track.Channels)
        {
          if (channel.IsActivated)
          {
            if (channelIndex == startC)
            {
              channelName = channel.Name;
            }

            channelIndex++;
          }
        }
      }

      if (string.IsNullOrEmpty(channelName))
      {
        return -1;
      }

      // Names are matched ordinally, so case matters. Example: activated channels A, B, C with
      // startC 1 pick B, and a document listing C, B returns 1.
      for (var i = 0; i < this.Document.Metadata.Information.Image.Dimensions.Channels.Count; i++)
      {
        if (String.Compare(this.Document.Metadata.Information.Image.Dimensions.Channels[i].Name, channelName, StringComparison.Ordinal) == 0)
        {
          channelIndex = i;
          break;
        }
      }

      return channelIndex;
    }

    protected override void Dispose(bool disposing)
    {
      if (!this.Disposed)
      {
        if (disposing)
        {
          if (this.diskFullTimer != null)
          {
            this.diskFullTimer.Dispose();
            this.diskFullTimer = null;
          }
        }

        this.Disposed = true;
      }
    }

    /// <summary>
    /// Each failed check stops the timer and asks the controller asynchronously to stop the current
    /// experiment request; both checks run on every tick.
    /// </summary>
    private void DiskFullTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      bool stopRequested = false;

      if (this.CheckDiskFull(false))
      {
        this.diskFullTimer.Stop();
        this.Context.Controller.StopExperimentAsync(this.Context.ExperimentRequest, false);
        stopRequested = true;
      }

      if (this.CheckRAMFull(MinimalRAMSafety, MeanRAMAlpha))
      {
        this.diskFullTimer.Stop();
        this.Context.Controller.StopExperimentAsync(this.Context.ExperimentRequest, false);
        stopRequested = true;
      }

      if (!stopRequested)
      {
        this.diskFullTimer.Start();
      }
    }
  }
}
