/*
 * Shows a global hardware-initialization job while the microscope is not yet initialized, through
 * a singleton that is created lazily. EnsureProgress adds the job to the application job manager
 * only while initialization is still pending. The device manager's initialization state event
 * removes the job. Both paths run under one lock, so a job is never added and removed at the same
 * time, and at most one job exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// Class to handle the hardware intitialization progress job.
  /// </summary>
  public class HardwareInitializationProgress
  {
    /// <summary>
    /// Holds the one and only instance of the class.
    /// </summary>
    private static readonly Lazy<HardwareInitializationProgress> LazyInstance = new Lazy<HardwareInitializationProgress>(() => new HardwareInitializationProgress());

    /// <summary>
    /// Locker for synchronization.
    /// </summary>
    private object locker = new object();

    /// <summary>
    /// Flag indication whether the hardware is already initialized.
    /// </summary>
    private bool isHardwareInitialized;

    /// <summary>
    /// The hardware initialization job.
    /// </summary>
    private Zenlelio.Micro.ProgressJob initializingProgressJob = null;

    /// <summary>
    /// Private constructor.
    /// </summary>
    private HardwareInitializationProgress()
    {
      // If the microscope is already initialized on first access, no event subscription is made,
      // and EnsureProgress never shows anything.
      if (DeviceManager.Instance.IsMicroscopeInitialized)
      {
        this.isHardwareInitialized = true;
      }
      else
      {
        DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManagerMicroscopeInitializationStateChanged;
      }
    }

    /// <summary>
    /// Gets the one and only instance of the class.
    /// </summary>
    public static HardwareInitializationProgress Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Makes sure the hardware initialization progress is shown.
    /// </summary>
    public void EnsureProgress()
    {
      lock (this.locker)
      {
        if (!this.isHardwareInitialized)
        {
          this.CreateProgress();
        }
      }
    }

    /// <summary>
    /// Called when the hardware microscope initialization state changes.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
    {
      lock (this.locker)
      {
        // The reported state is stored even when it is false. After a change to false, a later
        // EnsureProgress call therefore adds a fresh job.
        this.isHardwareInitialized = e.Data;

        // The job is removed on every state change, whichever way the state went.
        this.RemoveProgress();
      }
    }

    /// <summary>
    /// Creates the initializing progress.
    /// </summary>
    private void CreateProgress()
    {
      // This prevents a second job when EnsureProgress is called repeatedly before initialization
      // finishes.
      if (this.initializingProgressJob == null)
      {
        // These captured locals are never reassigned, so the job always reports NaN progress and
        // no error.
        double progress = Double.NaN;
        Exception error = null;

        this.initializingProgressJob = ProgressJob.Create(() => { return progress; }, () => { return error; }, null);
        this.initializingProgressJob.Name = Localizer.Instance.GetString("HardwareInitializationProgress_InitializingHardwareProgressName", "Initialize Hardware");
        this.initializingProgressJob.Message = Localizer.Instance.GetString("HardwareInitializationProgress_InitializingHardware", "Initializing Hardware...");

        ApplicationJobManager.Instance.Add(this.initializingProgressJob);
      }
    }

    /// <summary>
    /// Removes the initializing progress.
    /// </summary>
    private void RemoveProgress()
    {
      if (this.initializingProgressJob != null)
      {
        ApplicationJobManager.Instance.Remove(this.initializingProgressJob);
        // Clearing the field lets CreateProgress build a new job the next time one is needed.
        // Removing when no job exists does nothing.
        this.initializingProgressJob = null;
      }
    }
  }
}
