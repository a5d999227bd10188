/*
 * Wraps one Camera device for WPF data binding. Almost every property reads the device and falls
 * back to a fixed value when no device is attached. Almost every setter writes the device, calls
 * ApplyDevice and then SetModifiedInternal, which marks the active camera setting file as
 * modified. Device_PropertyChanged turns device notifications into the view-model property names
 * the panel binds to. Setting Device builds a nested view model for a slave camera whose
 * masterCameraViewModel points back here, and dual-camera calibrations from MultiCameraController
 * are matched by frame and binning. Long-running camera functions (auto exposure, automatic white
 * balance, overview refresh) are started asynchronously between the PreExecution and PostExecution
 * delegates and are finished by completion handlers that clear the stored function reference.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.GUI.Controls;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

#endregion

namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
  public class CameraViewModel : LightPathDeviceViewModel
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraViewModel));

    /// <summary>
    /// Held while RefreshDualCameraCalibrationIfNecessary removes and adds entries in
    /// availableCalibrations.
    /// </summary>
    private readonly object availableCalibrationsLock = new object();

    /// <summary>
    /// Backing field for IsAutoExposureRunning. CalculateExposureTime checks it together with
    /// activeCameraAutoExposureFunction, so a second calculation cannot start while one is pending.
    /// </summary>
    private bool isAutoExposureRunning;
    private bool isRefreshOverviewRunning;
    /// <summary>
    /// Not null from the moment CalculateExposureTime starts the function until
    /// Device_CalculateExposureTimeCompleted sees the matching completion.
    /// StopCalculateExposureTime uses it to cancel the function, and the handler compares against
    /// it to ignore completions of other functions.
    /// </summary>
    private CameraFunction activeCameraAutoExposureFunction;
    /// <summary>
    /// Set by SetWhiteBalanceAutomatic and cleared only by Device_WhiteBalanceAutomaticCompleted
    /// when the completing function is this same instance.
    /// </summary>
    private CameraFunction activeCameraWhiteBalanceAutomaticFunction;
    /// <summary>
    /// Set by RefreshOverviewFrame, cancelled by StopRefreshOverview and cleared in
    /// RefreshFunction_Completed after its Completed handler is removed.
    /// </summary>
    private CameraFunction activeCameraRefreshOverviewFunction;
    /// <summary>
    /// True by default and changed only from outside. It gates only IsAdjustAvailable and
    /// IsAutoExposureAvailable; CalculateExposureTime checks the device's IsAdjustEnabled instead.
    /// </summary>
    private bool isAutoExposureAllowed = true;
    /// <summary>
    /// When true, SetModifiedInternal also calls the base SetModified after marking the camera
    /// setting as modified.
    /// </summary>
    private bool isModificationRaised;
    /// <summary>
    /// Nested view model for Device.SlaveCamera. It is created by the Device setter, lazily by the
    /// SlaveCameraViewModel getter, or anew when the device reports a SlaveCamera change.
    /// </summary>
    private CameraViewModel slaveCameraViewModel;
    /// <summary>
    /// Both delegates bracket the asynchronous functions: PreExecution runs before a function
    /// starts, and PostExecution runs from its completion handler.
    /// </summary>
    private Action preExecutionDelegate;
    private Action postExecutionDelegate;
    /// <summary>
    /// Set only on a slave view model, by the master that creates it. Null means this instance acts
    /// as master, which is what SlaveOrMasterString reports.
    /// </summary>
    private CameraViewModel masterCameraViewModel;

    // Resolution color mode mechanism. Needed since resolution is reset on switch of ColorMode.
    private int resolutionColorMode0 = -1;
    /// <summary>
    /// The value -1 means no resolution has been remembered yet for that color mode, so the
    /// ColorMode setter leaves the device resolution alone. Only color modes 0 and 1 are tracked.
    /// </summary>
    private int resolutionColorMode1 = -1;

    // Defines whether expert options shall be shown.
    private bool isExpertOptionsShown;

    // Calibration options of the device
    private ObservableCollection<DualCameraCalibrationInfo> availableCalibrations = new ObservableCollection<DualCameraCalibrationInfo>();

    // Helper string for detecting if camera configuration was replaced in between
    private string calibrationDeviceId;
    /// <summary>
    /// Shared one-item placeholder (index 0) that every CameraItemCollection getter returns when no
    /// device is attached, so bound item lists are never null.
    /// </summary>
    private CameraItemCollection emptyList;
    /// <summary>
    /// Taken from the document manager's "CameraSetting" category. It is exposed through
    /// CameraSettingCollection only while a device is attached.
    /// </summary>
    private CameraSettingCollection cameraSettingCollection;

    /// <summary>
    /// Builds the placeholder list, reads the expert-option flag and subscribes to global option
    /// changes (removed again in Dispose). It then loads the camera setting files into the shared
    /// collection and hooks application exit so live acquisition is stopped before shutdown.
    /// </summary>
    public CameraViewModel()
    {
      emptyList = new CameraItemCollection
                  {
                    new CameraItem(0, "0", "empty")
                  };

      this.isExpertOptionsShown = ApplicationOptions.IsCameraExpertOptionsShown;
      Options.Instance.PropertyChanged += this.Options_PropertyChanged;

      // A direct cast: if the "CameraSetting" category held another type, this would throw
      // InvalidCastException during construction.
      this.cameraSettingCollection = (CameraSettingCollection)ApplicationDocumentManager.Instance.Categories["CameraSetting"];
      IDocumentCollection cameraSettingDocumentCollectionItf = this.cameraSettingCollection;
      // Files are listed sorted by ascending file name and pushed into the collection, so the
      // setting list matches the files on disk when the view model is created.
      DocumentInfoCollection businessFileInfos = cameraSettingDocumentCollectionItf.FindDataFiles(FindFileModes.SortByFileNameAscending);
      this.cameraSettingCollection.RefreshFromFileInfos(businessFileInfos);

      // Maintain shutdown behavior
      ApplicationContext.Current.BeginExit -= this.Application_BeginExit;
      // Removing before adding keeps this instance subscribed at most once. Application_BeginExit
      // unhooks itself after it runs.
      ApplicationContext.Current.BeginExit += this.Application_BeginExit;
    }

    /// <summary>
    /// Hides the base Device with a Camera-typed view, so base.Device must always hold a Camera or
    /// the getter cast throws. The setter swaps the slave wiring, raises the slave-related
    /// notifications and installs AddCalibrationData as the device's calibration store hook.
    /// </summary>
    public new Camera Device
    {
      get { return (Camera)base.Device; }
      set
      {
        // The previous slave device is unhooked first; otherwise it would keep forwarding its
        // property changes to this view model after the device is replaced.
        this.DisposeSlaveCameraViewModel();
        this.slaveCameraViewModel = null;

        base.Device = value;
        if (this.Device != null && this.Device.SlaveCamera != null)
        {
          // The one that has the master camera set is the slave, no other way
          this.slaveCameraViewModel = new CameraViewModel();
          this.slaveCameraViewModel.masterCameraViewModel = this; // for reference,
          // Assigning Device on the slave runs this same setter for the slave camera; it nests
          // further only if that camera reports a SlaveCamera of its own.
          this.slaveCameraViewModel.Device = this.Device.SlaveCamera;

          // Take care for events pointing to the right direction.
          this.slaveCameraViewModel.Device.PropertyChanged -= this.SlaveCamera_PropertyChanged;
          // Removing before adding guarantees a single subscription, even if the slave device was
          // already hooked to this instance.
          this.slaveCameraViewModel.Device.PropertyChanged += this.SlaveCamera_PropertyChanged;
        }
        else
        {
          // No unhook is needed here because the old slave was already detached at the top of the
          // setter.
          this.slaveCameraViewModel = null;
        }

        // Raised for a null value too, so bound slave sections refresh when the camera is removed.
        OnPropertyChanged("SlaveCameraViewModel");
        OnPropertyChanged("SlaveCameraItems");
        if (value != null)
        {
          // Notified only when there is a device, because ActiveCameraSetting reads the device's
          // cameraSetting field.
          OnPropertyChanged("ActiveCameraSetting");

          // Hook for hiding calibration store methods
          this.Device.AddCalibrationMethod = this.AddCalibrationData;
        }
      }
    }

    #region Delegation action sequence methods

    /// <summary>
    /// The preexecution delegate is called await before running a function
    /// </summary>
    public Action PreExecutionDelegate
    {
      // Called by PreExecution before CalculateExposureTime, SetWhiteBalanceAutomatic and
      // RefreshOverviewFrame start their functions. When the delegate is null, nothing is called.
      get { return this.preExecutionDelegate; }
      set { this.preExecutionDelegate = value; }
    }

    /// <summary>
    /// The preexecution delegate is called awaited after running a function
    /// </summary>
    public Action PostExecutionDelegate
    {
      // Called by PostExecution from the three completion handlers, and only when the completing
      // function is the one this view model stored. If a function never completes, this delegate
      // is not called for it.
      get { return this.postExecutionDelegate; }
      set { this.postExecutionDelegate = value; }
    }

    #endregion

    #region Camera Setting Properties

    /// <summary>
    /// Returns null without a device. ApplyCameraSetting, SetCameraSettingInitial and
    /// CreateCameraSettingDefault use it without a check, so they need a device attached.
    /// </summary>
    public DocumentCollection<CameraSetting> CameraSettingCollection
    {
      get
      {
        if (this.Device == null)
        {
          return null;
        }

        return this.cameraSettingCollection;
      }
    }

    /// <summary>
    /// Gets the list of available calibrations for the currently configured devices.
    /// </summary>
    public ObservableCollection<DualCameraCalibrationInfo> AvailableCalibrations
    {
      get
      {
        // Passing true, false rebuilds the list only when the device's component id differs from
        // the last refresh, and the getter never raises a change notification for the property
        // being read.
        this.RefreshDualCameraCalibrationIfNecessary(true, false);
        return this.availableCalibrations;
      }
    }

    /// <summary>
    /// Gets or sets the selected camera setting.
    /// </summary>
    public CameraSetting ActiveCameraSetting
    {
      get
      {
        if (this.Device == null)
        {
          return null;
        }

        // Reads the device's field directly; the device and this view model therefore share one
        // CameraSetting object.
        return this.Device.cameraSetting;
      }

      set
      {
        // This dereferences Device without a null check, so the setter needs an attached device.
        // The previous setting's modified mark is cleared even when value is null; assigning null
        // therefore only resets that mark and keeps the old setting active.
        if (this.Device.cameraSetting != null && this.Device.cameraSetting.IsModified)
        {
          this.Device.cameraSetting.IsModified = false;
        }

        if (value == null)
        {
          return;
        }

        this.Device.cameraSetting = value;

        this.Device.cameraSetting.CameraDevice = this.Device;
        // The setting is bound to this camera and re-read from its file before Apply pushes it to
        // the hardware.
        this.Device.cameraSetting.Open(value.FileName);

        // During recording, the recorder's current lock state is saved and the recorder is locked
        // for the duration of Apply. The finally block restores the lock and records a single
        // entry for the setting change.
        bool recorderLocked = false;
        if (Recorder.Instance.IsRecording)
        {
          recorderLocked = Recorder.Instance.IsLocked;
          Recorder.Instance.IsLocked = true;
        }

        try
        {
          this.Device.cameraSetting.Apply();
        }
        finally
        {
          if (Recorder.Instance.IsRecording)
          {
            // A RecordAsManual action that carries the chosen setting, recorded even if Apply
            // threw.
            var recordedAction = new RecordedAction("ItemChanged", RecordedActionType.RecordAsManual, value);

            Recorder.Instance.IsLocked = recorderLocked;

            Recorder.Instance.TryRecordAction(recordedAction);
          }
        }
      }
    }

    #endregion

    #region Expert options

    public bool IsExpertOptionsShown
    {
      get
      {
        return this.isExpertOptionsShown;
      }

      private set
      {
        // The private setter is driven only by Options_PropertyChanged. It raises both the bool
        // form and the Visibility form, so either binding updates.
        this.isExpertOptionsShown = value;
        this.OnPropertyChanged("IsExpertOptionsShown");
        this.OnPropertyChanged("IsExpertOptionsVisible");
      }
    }

    /// <summary>
    /// <see cref="IsExpertOptionsShown"/> as Visibility, for binding purposes
    /// </summary>
    public Visibility IsExpertOptionsVisible
    {
      get
      {
        // Collapsed rather than Hidden, so hidden expert controls take no layout space in WPF.
        return this.isExpertOptionsShown ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    #endregion

    #region Bound properties

    /// <summary>
    /// Gets a value indicating whether auto exposure is running.
    /// </summary>
    public bool IsAutoExposureRunning
    {
      get
      {
        return this.isAutoExposureRunning;
      }

      private set
      {
        // A notification is raised only on an actual change, so repeated assignments from the
        // start and completion paths do not re-trigger bindings.
        if (this.isAutoExposureRunning != value)
        {
          this.isAutoExposureRunning = value;
          this.OnPropertyChanged("IsAutoExposureRunning");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether overview refreshing is running.
    /// </summary>
    public bool IsRefreshOverviewRunning
    {
      get
      {
        return this.isRefreshOverviewRunning;
      }

      private set
      {
        if (this.isRefreshOverviewRunning != value)
        {
          this.isRefreshOverviewRunning = value;
          this.OnPropertyChanged("IsRefreshOverviewRunning");
        }
      }
    }

    public override string Header
    {
      get
      {
        if (this.Device == null)
        {
          return string.Empty;
        }

        return this.Device.Name;
      }
    }

    public override string ToolTip
    {
      get
      {
        if (this.Device == null)
        {
          return string.Empty;
        }

        // Yields just the device name, or the name followed by ": " and the hardware-setting
        // tooltip when the camera is connected to a hardware setting.
        return this.Device.Name + (this.IsConnectedToHardwareSetting ? ": " + this.ConnectedToHardwareSettingToolTip : string.Empty);
      }
    }

    /// <summary>
    /// Gets device's camera configuration.
    /// </summary>
    public CameraConfiguration Configuration
    {
      get
      {
        if (this.Device == null)
        {
          // A fresh configuration is returned on every read without a device, so nothing written
          // to it is kept.
          return new CameraConfiguration();
        }

        return this.Device.Configuration;
      }
    }

    /// <summary>
    /// Gets the device's name.
    /// </summary>
    public string Name
    {
      get { return this.Device == null ? "" : this.Device.Name; }
    }

    /// <summary>
    /// Gets the slave or master string
    /// </summary>
    public string SlaveOrMasterString
    {
      get
      {
        // Decided only by whether a master view model was assigned, so a standalone camera without
        // a slave also reports "Master".
        return this.MasterCameraViewModel != null ? "Slave" : "Master";
      }
    }

    /// <summary>
    /// Gets a value indictating if dual camera calibration is enabled.
    /// Enabled if there is camera system AND a proper dual camera calibration exists.
    /// </summary> 
    public bool IsDualCameraCalibrationEnabled
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        // Dual calibration needs the pair to be synchronized; otherwise the option is off
        // regardless of stored calibrations.
        if (!this.Device.IsSynchronized)
        {
          return false;
        }

        // As master (slave camera and its view model present), this needs the slave's flag and
        // stored calibrations for both cameras' component and configuration. Reading
        // SlaveCameraViewModel here may create that view model lazily. The lists are queried from
        // MultiCameraController on every evaluation.
        if (this.Device.SlaveCamera != null && this.SlaveCameraViewModel != null)
        {
          if (this.Device.SlaveCamera.IsDualCameraCalibrationEnabled
              && MultiCameraController.GetDualCameraCalibrations(this.Device.SlaveCamera.ComponentId, this.Device.SlaveCamera.Configuration).Any()
              && MultiCameraController.GetDualCameraCalibrations(this.Device.ComponentId, this.Device.Configuration).Any())
          {
            return true;
          }
        }
        else if (this.Device.MasterCamera != null && this.Device.MasterCamera.IsDualCameraCalibrationEnabled && MultiCameraController.GetDualCameraCalibrations(this.Device.ComponentId, this.Device.Configuration).Any())
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the dual cam calibration is active.
    /// This automatically defines whether a calibration set will be taken or not and returns true if the master or slave
    /// camera is a calibrated camera
    /// </summary>
    public bool IsDualCameraCalibration
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        // Because && binds tighter than ||, this is (slave present and slave flag set) or own flag
        // set. A master therefore reads true when either camera has the flag.
        return this.Device.SlaveCamera != null && this.Device.SlaveCamera.IsDualCameraCalibration || this.Device.IsDualCameraCalibration;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // Only this camera's flag is written. On a master whose slave still has the flag, the
        // getter can therefore keep returning true after false is assigned.
        this.Device.IsDualCameraCalibration = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the value holding the calibration option to use.
    /// </summary>
    public string DualCameraCalibrationId
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.DualCameraCalibrationId;
        }

        return string.Empty;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // An id is resolved only when it is non-empty and the field already holds options.
        // Otherwise only the id itself is stored, and frame and binning stay as they are.
        if (!string.IsNullOrEmpty(value) && this.availableCalibrations.Count > 0)
        {
          // Single() throws InvalidOperationException unless exactly one available calibration has
          // this file name. The AvailableCalibrations getter used here may refresh the list first
          // if the device changed.
          var parameters = this.AvailableCalibrations.Where(info => info.Filename == value).Select(info => new
          {
            info.Binning,
            info.Frame
          }).Single();

          // Same comparison as IsSameBinning: each run of non-digit text becomes the same
          // separator. For example, "2x2" and "2 x 2" compare equal, while "2x2" and "4x4" do not.
          bool isSameBinning(string binning, string otherBinning)
          {
            string cleanBinning = Regex.Replace(binning, @"[^0-9]*", ",");
            string cleanOtherBinning = Regex.Replace(otherBinning, @"[^0-9]*", ",");
            return cleanBinning == cleanOtherBinning;
          }

          if (this.IsBinningSupported())
          {
            // The device takes the Index of the one Binnings item whose identifier matches the
            // calibration's binning. Single() throws if none or several match.
            this.Device.BinningEntry = this.Binnings.Where(item => isSameBinning(parameters.Binning, item.Identifier)).Select(item => item.Index).Single();
          }

          // Rect.Parse reads the stored frame as four comma-separated numbers (x, y, width,
          // height) in invariant format and throws FormatException otherwise.
          this.Device.FrameRectangle = Rect.Parse(parameters.Frame);
        }

        this.Device.DualCameraCalibrationId = value;
        // Frame and binning were written before this call, so one ApplyDevice(true) sends the
        // calibration's geometry together with the new id.
        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    public bool IsCameraLinked
    {
      // True when this camera is linked in either direction: it has a slave, or it is itself a
      // slave.
      get { return this.Device != null && (this.Device.SlaveCamera != null || this.Device.MasterCamera != null); }
    }

    /// <summary>
    /// Get or sets the camera exposure time.
    /// </summary>
    public double ExposureTime
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        // Rounded to three decimals for display; for example, 12.34567 reads as 12.346.
        return Math.Round(this.Device.ExposureTime * 1000) / 1000;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // With a positive increment, the value snaps to the nearest step counted from
        // MinExposureTime, with halves rounding up. For example, with min 0.1, increment 0.5 and
        // input 1.3: (1.3-0.1)/0.5 = 2.4, plus 0.5 gives 2.9, floored to 2, so 0.5*2 + 0.1 = 1.1.
        if (this.Device.ExposureIncrement > 0)
        {
          this.Device.ExposureTime = (this.ExposureIncrement * Math.Floor((value - this.MinExposureTime) / this.ExposureIncrement + 0.5)) + this.MinExposureTime;
        }
        else
        {
          this.Device.ExposureTime = value;
        }

        // A manually entered time switches auto exposure off. That setter itself calls
        // ApplyDevice(false) and SetModifiedInternal before the ApplyDevice(true) below runs.
        if (this.IsAutoExposure)
        {
          this.IsAutoExposure = false;
        }

        // Setters that change exposure or image geometry (exposure time, frame, auto exposure
        // frame, white balance offset, calibration id) pass true to ApplyDevice; the others pass
        // false.
        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera shutter time.
    /// </summary>
    public int ShutterTime
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ShutterTime;
      }

      // Standard setter shape used by most properties below: do nothing without a device, write
      // the device, apply, then mark the active camera setting as modified.
      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ShutterTime = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera ISO speed.
    /// </summary>
    public int ISOSpeed
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ISOSpeed;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ISOSpeed = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera showed image adjust.
    /// </summary>
    public double Adjust
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.Adjust;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.Adjust = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether auto exposure is on or off.
    /// </summary>
    public bool IsAutoExposure
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsAutoExposure;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsAutoExposure = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera auto exposure frame.
    /// </summary>
    public Rect AutoExposureFrameRectangle
    {
      get
      {
        if (this.Device == null)
        {
          return new Rect();
        }

        return this.Device.AutoExposureFrameRectangle;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.AutoExposureFrameRectangle = value;
        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    public bool IsAutoExposureFrameRectangleAvailable
    {
      get { return this.Device != null && this.Device.IsAutoExposureFrameRectangleAvailable; }
    }

    public bool IsAutoExposureFrameRectangleEnabled
    {
      get { return this.Device != null && this.Device.IsAutoExposureFrameRectangleEnabled; }
    }

    public bool IsAutoExposureFrameRectangleUsed
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        // Rect.Empty is the marker for "no auto exposure rectangle". In WPF, new Rect() (all
        // zeros) is not Rect.Empty, so a zero-sized rectangle still counts as used.
        return this.Device.AutoExposureFrameRectangle != Rect.Empty;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // Returning early keeps an existing rectangle when the checkbox is set to the state it
        // already has.
        if (this.IsAutoExposureFrameRectangleUsed == value)
        {
          return;
        }

        if (value)
        {
          // Set rectangle into the middle of the current frame and make it 50% or its original size
          double halvedWidthDiff = this.Device.FrameRectangle.Width / 4;
          double halvedHeightDiff = this.Device.FrameRectangle.Height / 4;
          // Example: with a frame of (0, 0, 1000, 800) the quarters are 250 and 200, giving a
          // centered rectangle (250, 200, 500, 400).
          this.Device.AutoExposureFrameRectangle = new Rect(
              this.Device.FrameRectangle.Left + halvedWidthDiff,
              this.Device.FrameRectangle.Top + halvedHeightDiff,
              this.Device.FrameRectangle.Width - (2 * halvedWidthDiff),
              this.Device.FrameRectangle.Height - (2 * halvedHeightDiff));
        }
        else
        {
          // Unchecking stores the Rect.Empty marker, which is what the getter tests for.
          this.Device.AutoExposureFrameRectangle = Rect.Empty;
        }

        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera frame.
    /// </summary>
    public Rect FrameRectangle
    {
      get
      {
        if (this.Device == null)
        {
          return new Rect();
        }

        return this.Device.FrameRectangle;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.FrameRectangle = value;
        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera image size.
    /// </summary>
    public Size ImageSize
    {
      get
      {
        if (this.Device == null)
        {
          return new Size();
        }

        // The size is taken from ImageRectangle, not from FrameRectangle; Device_PropertyChanged
        // re-raises ImageSize when ImageRectangle changes.
        return this.Device.ImageRectangle.Size;
      }
    }

    public Size ImagePixelDistances
    {
      get
      {
        if (this.Device == null)
        {
          return new Size();
        }

        return this.Device.ImagePixelDistances;
      }
    }

    public Rect ScaledImageRectangle
    {
      get
      {
        if (this.Device == null)
        {
          return new Rect();
        }

        return this.Device.ScaledImageRectangle;
      }
    }

    public BitmapSource OverviewBitmapSource
    {
      get
      {
        if (this.Device == null)
        {
          // Without a device, a new 1x1 black image (one zero byte, stride 1) is returned on every
          // read. Freeze makes it immutable, so WPF can use it from any thread.
          BitmapSource bs = BitmapSource.Create(1, 1, 96, 96, PixelFormats.BlackWhite, null, new byte[1], 1);
          bs.Freeze();
          return bs;
        }

        return this.Device.OverviewBitmapSource;
      }
    }

    public double FrameRectangleWidth
    {
      get
      {
        return this.FrameRectangle.Width;
      }

      set
      {
        // Needs an attached device. If the new right edge would pass the sensor width, the frame
        // is moved left by the overflow; the width itself is never reduced. For example, with X =
        // 1500, width 1000 and max 2048, the overflow is 452, so X becomes 1048.
        double sourceX = this.FrameRectangle.X;
        double targetX = sourceX;
        double diffMax = (sourceX + value) - this.Device.MaxFrameSize.Width;
        if (diffMax > 0)
        {
          targetX = sourceX - diffMax;
        }

        // Goes through the FrameRectangle setter, which applies and marks the setting as modified,
        // so SetModifiedInternal runs twice on this path.
        this.FrameRectangle = new Rect(targetX, this.FrameRectangle.Y, value, this.FrameRectangle.Height);
        this.SetModifiedInternal();
      }
    }

    public double FrameRectangleHeight
    {
      get
      {
        return this.FrameRectangle.Height;
      }

      set
      {
        double sourceY = this.FrameRectangle.Y;
        double targetY = sourceY;
        // Same shift logic as the width setter, applied vertically against MaxFrameSize.Height.
        double diffMax = (sourceY + value) - this.Device.MaxFrameSize.Height;
        if (diffMax > 0)
        {
          targetY = sourceY - diffMax;
        }

        this.FrameRectangle = new Rect(this.FrameRectangle.X, targetY, this.FrameRectangle.Width, value);
        this.SetModifiedInternal();
      }
    }

    public ObservableCollection<string> PredefinedFrameSizes
    {
      get
      {
        if (this.Device == null)
        {
          return new ObservableCollection<string>();
        }

        var sizes = new ObservableCollection<string>();
        CameraItemCollection presetItems = this.Device.PredefinedFrameItems;
        // Device-defined presets take precedence, listed by their identifiers. Only when there are
        // none is the list generated from the sensor size.
        if (presetItems.Count > 0)
        {
          foreach (CameraItem ci in presetItems)
          {
            sizes.Add(ci.Identifier);
          }
        }
        else
        {
          Size maxFrameSize = this.Device.MaxFrameSize;
          sizes.Add(SizeToString(maxFrameSize));

          int squareEdge = 2048;
          double width = maxFrameSize.Width;
          double height = maxFrameSize.Height;
          // Offers the full sensor size, then the squares 2048, 1024, 512, 256 and 128 that are
          // strictly smaller than both sensor dimensions. For a 2448 x 2048 sensor the 2048 square
          // is skipped (not below 2048), leaving "1024 x 1024" down to "128 x 128".
          for (int idx = 0; idx < 5; idx++)
          {
            if (squareEdge < width && squareEdge < height)
            {
              sizes.Add(SizeToString(new Size(squareEdge, squareEdge)));
            }

            squareEdge /= 2;
          }
        }

        return sizes;
      }
    }

    public CameraWhiteBalanceValues WhiteBalance
    {
      get
      {
        if (this.Device == null)
        {
          return new CameraWhiteBalanceValues();
        }

        return this.Device.WhiteBalance;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.WhiteBalance = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double WhiteBalanceRed
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.WhiteBalance.Red;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // The whole white balance value is read, one channel changed and the value assigned back,
        // so the device's WhiteBalance setter runs. Device_PropertyChanged re-raises all three
        // channel properties on its change.
        var whiteBalance = this.Device.WhiteBalance;
        whiteBalance.Red = value;
        this.Device.WhiteBalance = whiteBalance;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double WhiteBalanceGreen
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.WhiteBalance.Green;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        var whiteBalance = this.Device.WhiteBalance;
        whiteBalance.Green = value;
        this.Device.WhiteBalance = whiteBalance;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double WhiteBalanceBlue
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.WhiteBalance.Blue;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        var whiteBalance = this.Device.WhiteBalance;
        whiteBalance.Blue = value;
        this.Device.WhiteBalance = whiteBalance;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera white balance offset.
    /// </summary>
    public double WhiteBalanceOffset
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.WhiteBalanceOffset;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.WhiteBalanceOffset = value;
        this.ApplyDevice(true);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets or sets the camera color saturation.
    /// </summary>
    public double ColorSaturation
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.ColorSaturation;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ColorSaturation = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int Resolution
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.Resolution;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // The remembered value goes to the slot of the current color mode. For a mode other than 0
        // or 1, the resolution is applied but nothing is remembered.
        this.Device.Resolution = value;

        // Store resolutions. Needed since the resolution is reset on switching colormode.
        if (this.ColorMode == 0)
        {
          this.resolutionColorMode0 = value;
        }

        if (this.ColorMode == 1)
        {
          this.resolutionColorMode1 = value;
        }

        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int ImageOrientation
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ImageOrientation;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ImageOrientation = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int LiveSpeed
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.LiveSpeed;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.LiveSpeed = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public Size BinningSize
    {
      get
      {
        if (this.Device == null)
        {
          return new Size();
        }

        return this.Device.BinningSize;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.BinningSize = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    /// <summary>
    /// Gets a value indicating whether the binning is not equal to 1x1.
    /// </summary>
    public bool IsNotBinning1x1
    {
      get
      {
        if (this.Device == null)
        {
          return true;
        }

        if (this.Device.IsBinningAvailable)
        {
          return this.Device.BinningSize.Height != 1 || this.Device.BinningSize.Width != 1;
        }

        return false;
      }
    }

    public int BinningEntry
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.BinningEntry;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.BinningEntry = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int ColorMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ColorMode;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        // After the mode switch, the resolution remembered for the new mode is written back.
        // Example: resolution 2 chosen in mode 0, switch to mode 1 and choose 5, switch back to
        // mode 0, and the device gets 2 again. Writing Device.Resolution directly leaves the
        // remembered values untouched.
        this.Device.ColorMode = value;

        // Reset resolution to special resolutions of colormode (only if valid)
        if ((value == 0) && this.resolutionColorMode0 != -1)
        {
          this.Device.Resolution = this.resolutionColorMode0;
        }

        if ((value == 1) && this.resolutionColorMode1 != -1)
        {
          this.Device.Resolution = this.resolutionColorMode1;
        }

        this.ApplyDevice(false);
        SetModifiedInternal();

        // Make sure resolution is updated when colormode change causes resolution change
        this.OnPropertyChanged("Resolution");
      }
    }

    public bool IsRgbColorMode
    {
      // True only when mode 1 is selected and the device lists more than one color mode. The
      // setter needs a device and changes the mode only when exactly two modes exist; otherwise it
      // just marks the setting as modified and notifies.
      get { return this.Device != null && this.Device.ColorModes.Count > this.ColorMode && this.ColorMode == 1; }

      set
      {
        if (this.Device.ColorModes.Count == 2)
        {
          this.ColorMode = value ? 1 : 0;
        }

        this.SetModifiedInternal();
        this.OnPropertyChanged("IsRgbColorMode");
      }
    }

    public bool IsBlackReference
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsBlackReference;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsBlackReference = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsBlackReferenceChecked
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        // The checkbox shows checked only while the reference is both on and enabled. Its setter
        // still writes the raw IsBlackReference flag, the same as IsBlackReference does.
        return this.Device.IsBlackReference && this.Device.IsBlackReferenceEnabled;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsBlackReference = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsShadingReference
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsShadingReference;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsShadingReference = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsShadingReferenceChecked
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        // Same display rule as IsBlackReferenceChecked, but for the shading reference.
        return this.Device.IsShadingReference && this.Device.IsShadingReferenceEnabled;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsShadingReference = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsSnapShutter
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsSnapShutter;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsSnapShutter = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsLiveShutter
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsLiveShutter;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsLiveShutter = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int ShutterMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ShutterMode;
      }

      set
      {
        // Assigning the current mode is ignored, so ApplyDevice and the modified mark run only on
        // a real change; TriggerMode follows the same rule.
        if (this.Device == null || this.Device.ShutterMode == value)
        {
          return;
        }

        this.Device.ShutterMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double ShutterOpenDelay
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ShutterOpenDelay;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ShutterOpenDelay = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double ShutterCloseDelay
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.ShutterCloseDelay;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.ShutterCloseDelay = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsTrigger
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsTrigger;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsTrigger = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int TriggerMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.TriggerMode;
      }

      set
      {
        if (this.Device == null || this.Device.TriggerMode == value)
        {
          return;
        }

        this.Device.TriggerMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public double EMGain
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.EMGain;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.EMGain = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool EMGainState
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.EMGainState;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.EMGainState = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool EMGainLock
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.EMGainLock;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.EMGainLock = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int PhotonImagingMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.PhotonImagingMode;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.PhotonImagingMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public CameraItemCollection PhotonImagingModes
    {
      get
      {
        if (this.Device == null)
        {
          // Placeholder for the combo box when no device is attached; the other item-list
          // properties below follow the same pattern.
          return this.emptyList;
        }

        return this.Device.PhotonImagingModes;
      }
    }

    public int OutputTriggerKind
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.OutputTriggerKind;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.OutputTriggerKind = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public CameraItemCollection OutputTriggerKindItems
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.OutputTriggerKindItems;
      }
    }

    /// <summary>
    /// Gets or sets the camera framegrabber analog gain.
    /// </summary>
    public double AnalogGain
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.AnalogGain;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.AnalogGain = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public int AnalogGainMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.AnalogGainMode;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.AnalogGainMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public CameraItemCollection AnalogGainModes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.AnalogGainModes;
      }
    }

    public double AnalogOffset
    {
      get
      {
        if (this.Device == null)
        {
          return 0.0;
        }

        return this.Device.AnalogOffset;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.AnalogOffset = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsEMGainProtection
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsEMGainProtection;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsEMGainProtection = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsDirectEMGain
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsDirectEMGain;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsDirectEMGain = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsNIRMode
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsNIRMode;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsNIRMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsExposureTimeEnabled
    {
      get { return this.Device != null && this.Device.IsExposureTimeEnabled; }
    }

    public bool IsExposureTimeAvailable
    {
      get { return this.Device != null && this.Device.IsExposureTimeAvailable; }
    }

    public double MinExposureTime
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.MinExposureTime;
      }
    }

    public double MaxExposureTime
    {
      get
      {
        if (this.Device != null)
        {
          // Upper slider limit is the larger of the device maximum and the current value, so a
          // current value above the reported maximum stays inside the range. For example, a
          // maximum of 1000 with a current value of 1200 gives 1200. The other Max properties that
          // use Math.Max work the same way.
          return Math.Max(this.Device.ExposureTime, this.Device.MaxExposureTime);
        }

        return 1e9;
      }
    }

    public double ExposureIncrement
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.ExposureIncrement;
      }
    }

    public bool IsShutterTimeEnabled
    {
      get { return this.Device != null && this.Device.IsShutterTimeEnabled; }
    }

    public bool IsShutterTimeAvailable
    {
      get { return this.Device != null && this.Device.IsShutterTimeAvailable; }
    }

    public CameraItemCollection ShutterTimes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.ShutterTimes;
      }
    }

    public bool IsISOSpeedEnabled
    {
      get { return this.Device != null && this.Device.IsISOSpeedEnabled; }
    }

    public bool IsISOSpeedAvailable
    {
      get { return this.Device != null && this.Device.IsISOSpeedAvailable; }
    }

    public CameraItemCollection ISOSpeedItems
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.ISOSpeedItems;
      }
    }

    public bool IsAdjustEnabled
    {
      get { return this.Device != null && this.Device.IsAdjustEnabled; }
    }

    public bool IsAdjustAvailable
    {
      // Gated by IsAutoExposureAllowed as well, so an external caller can hide adjust and auto
      // exposure without changing the device.
      get { return this.Device != null && this.Device.IsAdjustAvailable && this.IsAutoExposureAllowed; }
    }

    public double MinAdjust
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.MinAdjust;
      }
    }

    public double MaxAdjust
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.Adjust, this.Device.MaxAdjust);
        }

        return 1;
      }
    }

    public double AdjustIncrement
    {
      get
      {
        if (this.Device == null)
        {
          return 0.01;
        }

        return this.Device.AdjustIncrement;
      }
    }

    public bool IsAutoExposureAllowed
    {
      get
      {
        return this.isAutoExposureAllowed;
      }

      set
      {
        this.isAutoExposureAllowed = value;
      }
    }

    public bool IsAutoExposureEnabled
    {
      get { return this.Device != null && this.Device.IsAutoExposureEnabled; }
    }

    public bool IsAutoExposureAvailable
    {
      get { return this.Device != null && this.Device.IsAutoExposureAvailable && this.IsAutoExposureAllowed; }
    }

    public bool IsFrameAvailable
    {
      get { return this.Device != null && this.Device.IsFrameAvailable; }
    }

    public bool IsFrameEnabled
    {
      get { return this.Device != null && this.Device.IsFrameEnabled; }
    }

    public Size MaxFrameSize
    {
      get
      {
        if (this.Device == null)
        {
          return new Size();
        }

        return this.Device.MaxFrameSize;
      }
    }

    public Rect MaxFrameRect
    {
      get
      {
        if (this.Device == null)
        {
          return new Rect();
        }

        return this.Device.MaxFrameRect;
      }
    }

    public CameraItemCollection PredefinedFrameItems
    {
      get
      {
        if (this.Device == null)
        {
          return new CameraItemCollection();
        }

        return this.Device.PredefinedFrameItems;
      }
    }

    public Rect LiveFrame
    {
      get
      {
        if (this.Device == null)
        {
          return new Rect();
        }

        return this.Device.LiveFrame;
      }
    }

    public bool IsWhiteBalanceAvailable
    {
      get { return this.Device != null && this.Device.IsWhiteBalanceAvailable; }
    }

    public bool IsWhiteBalanceEnabled
    {
      get { return this.Device != null && this.Device.IsWhiteBalanceEnabled; }
    }

    public bool IsWhiteBalanceOffsetEnabled
    {
      get { return this.Device != null && this.Device.IsWhiteBalanceOffsetEnabled; }
    }

    public double DefaultWhiteBalanceOffset
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.DefaultWhiteBalanceOffset;
      }
    }

    public double MinWhiteBalanceOffset
    {
      get
      {
        if (this.Device == null)
        {
          return -3;
        }

        return this.Device.MinWhiteBalanceOffset;
      }
    }

    public double MaxWhiteBalanceOffset
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.WhiteBalanceOffset, this.Device.MaxWhiteBalanceOffset);
        }

        return 3;
      }
    }

    public bool IsColorSaturationEnabled
    {
      get { return this.Device != null && this.Device.IsColorSaturationEnabled; }
    }

    public double MinColorSaturation
    {
      get
      {
        if (this.Device == null)
        {
          return -1;
        }

        return this.Device.MinColorSaturation;
      }
    }

    public double MaxColorSaturation
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.MaxColorSaturation;
      }
    }

    public double ColorSaturationIncrement
    {
      get
      {
        if (this.Device == null)
        {
          return 0.1;
        }

        return this.Device.ColorSaturationIncrement;
      }
    }

    public bool IsResolutionEnabled
    {
      get { return this.Device != null && this.Device.IsResolutionEnabled; }
    }

    public bool IsResolutionAvailable
    {
      get { return this.Device != null && this.Device.IsResolutionAvailable; }
    }

    public string ResolutionLabel
    {
      get
      {
        if (this.Device == null)
        {
          return "Resolution";
        }

        return this.Device.ResolutionLabel;
      }
    }

    public bool IsImageOrientationEnabled
    {
      get { return this.Device != null && this.Device.IsImageOrientationEnabled; }
    }

    public bool IsBinningEnabled
    {
      get { return this.Device != null && this.Device.IsBinningEnabled; }
    }

    public bool IsBinningAvailable
    {
      get { return this.Device != null && this.Device.IsBinningAvailable; }
    }

    public bool IsColorModeAvailable
    {
      get { return this.Device != null && this.Device.IsColorModeAvailable; }
    }

    public bool IsColorModeEnabled
    {
      get { return this.Device != null && this.Device.IsColorModeEnabled; }
    }

    public CameraItemCollection Resolutions
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.Resolutions;
      }
    }

    public CameraItemCollection ImageOrientations
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.ImageOrientations;
      }
    }

    public CameraItemCollection Binnings
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.Binnings;
      }
    }

    public CameraItemCollection ColorModes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.ColorModes;
      }
    }

    public bool IsEMGainAvailable
    {
      get { return this.Device != null && this.Device.IsEMGainAvailable; }
    }

    public bool IsEMGainEnabled
    {
      get { return this.Device != null && this.Device.IsEMGainEnabled; }
    }

    public bool IsEMGainLockAvailable
    {
      get { return this.Device != null && this.Device.IsEMGainLockAvailable; }
    }

    public bool IsEMGainLockEnabled
    {
      get { return this.Device != null && this.Device.IsEMGainLockEnabled; }
    }

    public double MinEMGain
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.MinEMGain;
      }
    }

    public double MaxEMGain
    {
      get
      {
        if (this.Device == null)
        {
          return 10;
        }

        return Math.Max(this.Device.EMGain, this.Device.MaxEMGain);
      }
    }

    public bool IsEMGainStateAvailable
    {
      get { return this.Device != null && this.Device.IsEMGainStateAvailable; }
    }

    public bool IsEMGainStateEnabled
    {
      get { return this.Device != null && this.Device.IsEMGainStateEnabled; }
    }

    public bool IsAnalogGainAvailable
    {
      get { return this.Device != null && this.Device.IsAnalogGainAvailable; }
    }

    public bool IsAnalogGainEnabled
    {
      get { return this.Device != null && this.Device.IsAnalogGainEnabled; }
    }

    public bool IsAnalogGainModeAvailable
    {
      get { return this.Device != null && this.Device.IsAnalogGainModeAvailable; }
    }

    public bool IsAnalogGainModeEnabled
    {
      get { return this.Device != null && this.Device.IsAnalogGainModeEnabled; }
    }

    public double MinAnalogGain
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.MinAnalogGain;
      }
    }

    public double MaxAnalogGain
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.AnalogGain, this.Device.MaxAnalogGain);
        }

        return 10;
      }
    }

    public bool IsAnalogOffsetAvailable
    {
      get { return this.Device != null && this.Device.IsAnalogOffsetAvailable; }
    }

    public bool IsAnalogOffsetEnabled
    {
      get { return this.Device != null && this.Device.IsAnalogOffsetEnabled; }
    }

    public double MinAnalogOffset
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.MinAnalogOffset;
      }
    }

    public double MaxAnalogOffset
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.AnalogOffset, this.Device.MaxAnalogOffset);
        }

        return 1;
      }
    }

    public bool IsEMGainProtectionEnabled
    {
      get { return this.Device != null && this.Device.IsEMGainProtectionEnabled; }
    }

    public bool IsEMGainProtectionAvailable
    {
      get { return this.Device != null && this.Device.IsEMGainProtectionAvailable; }
    }

    public bool IsDirectEMGainEnabled
    {
      get { return this.Device != null && this.Device.IsDirectEMGainEnabled; }
    }

    public bool IsDirectEMGainAvailable
    {
      get { return this.Device != null && this.Device.IsDirectEMGainAvailable; }
    }

    public bool IsNIRModeEnabled
    {
      get { return this.Device != null && this.Device.IsNIRModeEnabled; }
    }

    public bool IsNIRModeAvailable
    {
      get { return this.Device != null && this.Device.IsNIRModeAvailable; }
    }

    public bool IsPhotonImagingModeAvailable
    {
      get { return this.Device != null && this.Device.IsPhotonImagingModeAvailable; }
    }

    public bool IsPhotonImagingModeEnabled
    {
      get { return this.Device != null && this.Device.IsPhotonImagingModeEnabled; }
    }

    public bool IsOutputTriggerKindAvailable
    {
      get { return this.Device != null && this.Device.IsOutputTriggerKindAvailable; }
    }

    public bool IsOutputTriggerKindEnabled
    {
      get { return this.Device != null && this.Device.IsOutputTriggerKindEnabled; }
    }

    public bool IsBlackReferenceEnabled
    {
      get { return this.Device != null && this.Device.IsBlackReferenceEnabled; }
    }

    public bool IsBlackReferenceAvailable
    {
      get { return this.Device != null && this.Device.IsBlackReferenceAvailable; }
    }

    public bool IsShadingReferenceEnabled
    {
      get { return this.Device != null && this.Device.IsShadingReferenceEnabled; }
    }

    public bool IsShadingReferenceAvailable
    {
      get { return this.Device != null && this.Device.IsShadingReferenceAvailable; }
    }

    public bool IsSnapShutterEnabled
    {
      get { return this.Device != null && this.Device.IsSnapShutterEnabled; }
    }

    public bool IsSnapShutterAvailable
    {
      get { return this.Device != null && this.Device.IsSnapShutterAvailable; }
    }

    public bool IsLiveShutterEnabled
    {
      get { return this.Device != null && this.Device.IsLiveShutterEnabled; }
    }

    public bool IsLiveShutterAvailable
    {
      get { return this.Device != null && this.Device.IsLiveShutterAvailable; }
    }

    public bool IsShutterModeAvailable
    {
      get { return this.Device != null && this.Device.IsShutterModeAvailable; }
    }

    public bool IsShutterModeEnabled
    {
      get { return this.Device != null && this.Device.IsShutterModeEnabled; }
    }

    public CameraItemCollection ShutterModes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.ShutterModes;
      }
    }

    public bool IsShutterOpenDelayAvailable
    {
      get { return this.Device != null && this.Device.IsShutterOpenDelayAvailable; }
    }

    public bool IsShutterOpenDelayEnabled
    {
      get { return this.Device != null && this.Device.IsShutterOpenDelayEnabled; }
    }

    public double MinShutterOpenDelay
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.MinShutterOpenDelay;
      }
    }

    public double MaxShutterOpenDelay
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.ShutterOpenDelay, this.Device.MaxShutterOpenDelay);
        }

        return 0;
      }
    }

    public bool IsShutterCloseDelayAvailable
    {
      get { return this.Device != null && this.Device.IsShutterCloseDelayAvailable; }
    }

    public bool IsShutterCloseDelayEnabled
    {
      get { return this.Device != null && this.Device.IsShutterCloseDelayEnabled; }
    }

    public double MinShutterCloseDelay
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.MinShutterCloseDelay;
      }
    }

    public double MaxShutterCloseDelay
    {
      get
      {
        if (this.Device != null)
        {
          return Math.Max(this.Device.ShutterCloseDelay, this.Device.MaxShutterCloseDelay);
        }

        return 0;
      }
    }

    public bool IsNoiseFilter
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsNoiseFilterEnabled && this.Device.IsNoiseFilter;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsNoiseFilter = value;
        this.ApplyDevice(false);
        this.SetModifiedInternal();
      }
    }

    public bool IsNoiseFilterAvailable
    {
      get { return this.Device != null && this.Device.IsNoiseFilterAvailable; }
    }

    public bool IsNoiseFilterEnabled
    {
      get { return this.Device != null && this.Device.IsNoiseFilterEnabled; }
    }

    public double NoiseFilterThreshold
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.NoiseFilterThreshold;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.NoiseFilterThreshold = value;
        this.ApplyDevice(false);
        this.SetModifiedInternal();
      }
    }

    public double NoiseFilterThresholdIncrement
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.NoiseFilterThresholdIncrement;
        }

        return 0.1;
      }
    }

    public double MaxNoiseFilterThreshold
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MaxNoiseFilterThreshold;
        }

        return 5;
      }
    }

    public double MinNoiseFilterThreshold
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MinNoiseFilterThreshold;
        }

        return 0;
      }
    }

    public bool IsUnsharpMaskClipToValidBits
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsUnsharpMaskClipToValidBits;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsUnsharpMaskClipToValidBits = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsUnsharpMaskAutoContrast
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsUnsharpMaskAutoContrast;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsUnsharpMaskAutoContrast = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public CameraItemCollection UnsharpMaskColorModes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.UnsharpMaskColorModes;
      }
    }

    public int UnsharpMaskColorMode
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.UnsharpMaskColorMode;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.UnsharpMaskColorMode = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsUnsharpMask
    {
      get
      {
        if (this.Device == null)
        {
          return false;
        }

        return this.Device.IsUnsharpMaskEnabled && this.Device.IsUnsharpMask;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.IsUnsharpMask = value;
        this.ApplyDevice(false);
        SetModifiedInternal();
      }
    }

    public bool IsUnsharpMaskAvailable
    {
      get { return this.Device != null && this.Device.IsUnsharpMaskAvailable; }
    }

    public bool IsUnsharpMaskEnabled
    {
      get { return this.Device != null && this.Device.IsUnsharpMaskEnabled; }
    }

    public double UnsharpMaskStrength
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.UnsharpMaskStrength;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.UnsharpMaskStrength = value;
        this.ApplyDevice(false);
        this.SetModifiedInternal();
      }
    }

    public double UnsharpMaskStrengthIncrement
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.UnsharpMaskStrengthIncrement;
        }

        return 0.1;
      }
    }

    public double MaxUnsharpMaskStrength
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MaxUnsharpMaskStrength;
        }

        return 5;
      }
    }

    public double MinUnsharpMaskStrength
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MinUnsharpMaskStrength;
        }

        return 0;
      }
    }

    public double UnsharpMaskTolerance
    {
      get
      {
        if (this.Device == null)
        {
          return 0;
        }

        return this.Device.UnsharpMaskTolerance;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.UnsharpMaskTolerance = value;
        this.ApplyDevice(false);
        this.SetModifiedInternal();
      }
    }

    public double UnsharpMaskToleranceIncrement
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.UnsharpMaskToleranceIncrement;
        }

        return 0.1;
      }
    }

    public double MaxUnsharpMaskTolerance
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MaxUnsharpMaskTolerance;
        }

        return 5;
      }
    }

    public double MinUnsharpMaskTolerance
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MinUnsharpMaskTolerance;
        }

        return 0;
      }
    }

    public int UnsharpMaskRadius
    {
      get
      {
        if (this.Device == null)
        {
          return 1;
        }

        return this.Device.UnsharpMaskRadius;
      }

      set
      {
        if (this.Device == null)
        {
          return;
        }

        this.Device.UnsharpMaskRadius = value;
        this.ApplyDevice(false);
        this.SetModifiedInternal();
      }
    }

    public int UnsharpMaskRadiusIncrement
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.UnsharpMaskRadiusIncrement;
        }

        return 1;
      }
    }

    public int MaxUnsharpMaskRadius
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MaxUnsharpMaskRadius;
        }

        return 51;
      }
    }

    public int MinUnsharpMaskRadius
    {
      get
      {
        if (this.Device != null)
        {
          return this.Device.MinUnsharpMaskRadius;
        }

        return 1;
      }
    }

    public bool IsTriggerEnabled
    {
      get { return this.Device != null && this.Device.IsTriggerEnabled; }
    }

    public bool IsTriggerAvailable
    {
      get { return this.Device != null && this.Device.IsTriggerAvailable; }
    }

    public bool IsTriggerModeAvailable
    {
      get { return this.Device != null && this.Device.IsTriggerModeAvailable; }
    }

    public bool IsTriggerModeEnabled
    {
      get { return this.Device != null && this.Device.IsTriggerModeEnabled; }
    }

    public CameraItemCollection TriggerModes
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.TriggerModes;
      }
    }

    public bool IsLiveSpeedAvailable
    {
      get { return this.Device != null && this.Device.IsLiveSpeedAvailable; }
    }

    public bool IsLiveSpeedEnabled
    {
      get { return this.Device != null && this.Device.IsLiveSpeedEnabled; }
    }

    public CameraItemCollection LiveSpeeds
    {
      get
      {
        if (this.Device == null)
        {
          return this.emptyList;
        }

        return this.Device.LiveSpeeds;
      }
    }

    public long ValidBits
    {
      // A default of 8 bits when no device is attached.
      get { return this.Device != null ? this.Device.ValidBits : 8; }
    }

    public bool HasSlaveCamera
    {
      get { return this.Device != null && this.Device.SlaveCamera != null; }
    }

    /// <summary>
    /// Gets a value indicating whether the device has post processing controls.
    /// </summary>
    public bool HasPostProcessingOptions
    {
      get
      {
        // Also true when the slave view model itself has a slave. Reading SlaveCameraViewModel
        // here may create it lazily.
        return this.HasSlaveCamera || (this.SlaveCameraViewModel != null && this.SlaveCameraViewModel.HasSlaveCamera) || this.IsBlackReferenceAvailable || this.IsShadingReferenceAvailable || this.IsNoiseFilterAvailable || this.IsUnsharpMaskAvailable;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the device can be synchronized. This means there is a master/slave system with two cameras connected..
    /// </summary>
    public bool CanSynchronize
    {
      // Synchronization is offered only for a master with a slave of the same configuration Model.
      get { return this.Device != null && this.Device.SlaveCamera != null && this.Device.Configuration.Model == this.Device.SlaveCamera.Configuration.Model; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the device is synchronized.
    /// </summary>
    public bool IsSynchronized
    {
      get { return this.CanSynchronize && this.Device != null && this.Device.IsSynchronized; }

      set
      {
        // Assignments are ignored while CanSynchronize is false, so the getter keeps reporting
        // false.
        if (this.Device != null && this.CanSynchronize)
        {
          this.Device.IsSynchronized = value;
        }
      }
    }

    public bool HasResetWhiteBalance1
    {
      // The first and second reset buttons exist only when the device has at least one or at least
      // two white balance calibrations. They pair with Descriptions[0] and [1] and with
      // ResetWhiteBalance(0) and (1).
      get { return this.Device != null && this.Device.WhiteBalanceCalibrationCount > 0; }
    }

    public string WhiteBalanceTitle1
    {
      get
      {
        if (this.Device != null)
        {
          var whiteBalanceCalibrations = this.Device.WhiteBalanceCalibrations;
          if (whiteBalanceCalibrations.Descriptions.Count > 0)
          {
            return whiteBalanceCalibrations.Descriptions[0];
          }
        }

        return string.Empty;
      }
    }

    public bool HasResetWhiteBalance2
    {
      get { return this.Device != null && this.Device.WhiteBalanceCalibrationCount > 1; }
    }

    public string WhiteBalanceTitle2
    {
      get
      {
        if (this.Device != null)
        {
          var whiteBalanceCalibrations = this.Device.WhiteBalanceCalibrations;
          if (whiteBalanceCalibrations.Descriptions.Count > 1)
          {
            return whiteBalanceCalibrations.Descriptions[1];
          }
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets camera device's slave camera.
    /// </summary>
    public CameraViewModel SlaveCameraViewModel
    {
      get
      {
        // Lazy path for when the Device setter did not create a slave view model. It raises
        // IsCameraLinked from inside the getter because the device does not report that property.
        if (this.slaveCameraViewModel == null && this.Device != null && this.Device.SlaveCamera != null)
        {
          this.slaveCameraViewModel = new CameraViewModel();
          this.slaveCameraViewModel.masterCameraViewModel = this; // for reference,
          this.slaveCameraViewModel.Device = this.Device.SlaveCamera;

          // This event handling will take care of IsCameraLinked => is not updated by device. Uses an additional vm instead a device.
          this.OnPropertyChanged("IsCameraLinked");
        }

        return this.slaveCameraViewModel;
      }
    }

    /// <summary>
    /// Gets or sets camera device's master camera view model.
    /// </summary>
    public CameraViewModel MasterCameraViewModel
    {
      get
      {
        return this.masterCameraViewModel;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether is modification raised.
    /// </summary>
    public bool IsModificationRaised
    {
      get
      {
        return this.isModificationRaised;
      }

      set
      {
        this.isModificationRaised = value;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Needs a device, since CameraSettingCollection is null without one. The file list is reloaded
    /// first, so a file saved elsewhere is found; the match is an exact, case-sensitive comparison
    /// of full paths.
    /// </summary>
    public void ApplyCameraSetting(string fullFilename)
    {
      IDocumentCollection cameraSettingDocumentCollectionItf = this.CameraSettingCollection;

      // Make sure camera settings are newly (up-to-date) loaded
      DocumentInfoCollection businessFileInfos = cameraSettingDocumentCollectionItf.FindDataFiles(FindFileModes.SortByFileNameAscending);
      this.CameraSettingCollection.RefreshFromFileInfos(businessFileInfos);

      foreach (CameraSetting cameraSetting in this.CameraSettingCollection)
      {
        if (cameraSetting.FileInfo.FullName == fullFilename)
        {
          // Going through ActiveCameraSetting opens the file and applies it to the camera. When no
          // file matches, nothing changes.
          this.ActiveCameraSetting = cameraSetting;
          this.OnPropertyChanged("ActiveCameraSetting");
          break;
        }
      }
    }

    public void CalculateExposureTime()
    {
      if (this.Device != null)
      {
        // Starts only when no calculation is pending, the device allows adjusting and the device
        // is alive; otherwise the call does nothing, and PreExecution is not called.
        if (this.activeCameraAutoExposureFunction == null && !this.isAutoExposureRunning && this.Device.IsAdjustEnabled && this.Device.IsAlive)
        {
          this.PreExecution();
          if (this.IsAutoExposure == true)
          {
            this.IsAutoExposure = false;
          }

          this.Device.CalculateExposureTimeCompleted -= this.Device_CalculateExposureTimeCompleted;
          // The completion handler is hooked before ExecuteAsync, so an early completion is not
          // missed, and it is removed before being added, so it never runs twice.
          this.Device.CalculateExposureTimeCompleted += this.Device_CalculateExposureTimeCompleted;

          // Set before execution so bound controls show the running state at once. It is reset
          // only by the completion handler.
          this.IsAutoExposureRunning = true;

          // Execute calculate exposure function
          this.activeCameraAutoExposureFunction = this.Device.CalculateExposureTimeFunction();
          this.activeCameraAutoExposureFunction.ExecuteAsync();
        }
      }
    }

    public void StopCalculateExposureTime()
    {
      if (this.activeCameraAutoExposureFunction != null)
      {
        // Only requests cancellation; the flag, the PostExecution call and the unhook all happen
        // in Device_CalculateExposureTimeCompleted.
        this.activeCameraAutoExposureFunction.Cancel();
      }
    }

    public void StopRefreshOverview()
    {
      if (this.activeCameraRefreshOverviewFunction != null)
      {
        // As with auto exposure, cleanup is left to RefreshFunction_Completed.
        this.activeCameraRefreshOverviewFunction.Cancel();
      }
    }

    public void DefineBlackReference()
    {
      if (this.Device != null)
      {
        this.Device.DefineBlackReferenceFunction().ExecuteAsync();
      }
    }

    public void DefineShadingReference()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        // The two shading entry points differ only in this device flag, which is set before the
        // function is created and started.
        this.Device.ShadingWithReflector = false;
        this.Device.DefineShadingReferenceFunction().ExecuteAsync();
      }
    }

    public void DefineShadingReferenceReflector()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.ShadingWithReflector = true;
        this.Device.DefineShadingReferenceFunction().ExecuteAsync();
      }
    }

    /// <summary>
    /// Sets the active new dual camera calibration based on the supplied master calibration id.
    /// If there is no proper calibration available an empty calibration is set.
    /// </summary>
    public void SetDualCameraCalibration(string masterCalibrationId)
    {
      // Does nothing for an unlinked camera. Otherwise it finds the slave calibration that matches
      // the chosen master calibration and, while dual calibration is active, sends both through
      // one service request.
      if (!IsCameraLinked)
      {
        return;
      }

      // Per default no calibration data can be provided
      string binningIndex = string.Empty;
      string frame = string.Empty;
      // Single() throws unless exactly one available calibration has this file name. With an empty
      // id, frame and binning stay empty strings.
      if (!string.IsNullOrEmpty(masterCalibrationId) && this.availableCalibrations.Count > 0)
      {
        var parameters = this.AvailableCalibrations.Where(info => info.Filename == masterCalibrationId).Select(info => new
        {
          info.Binning,
          info.Frame
        }).Single();

        if (this.IsBinningSupported())
        {
          // Kept as a string because it is sent later as the BinningList parameter value and is
          // parsed back to look up the master's binning identifier.
          binningIndex = this.Binnings.Where(item => this.IsSameBinning(parameters.Binning, item.Identifier)).Select(item => item.Index).Single().ToString();
        }

        frame = parameters.Frame;
      }

      string settingsFilename = string.Empty;
      if (this.Device.SlaveCamera != null)
      {
        // Helper function for proper access to both devices parameters
        string getParameterValue(Zenlelio.Micro.Cameras.Primitives.DualCameraCalibration calibration, string name) => calibration.GetComponentIdAndPropertyValue(this.Device.SlaveCamera.ComponentId.Id + ':' + name);

        // For the set camera id find the first fitting setting (match of frame and binning, if needed)
        var availableSettingsForSlaveCamera = MultiCameraController.GetDualCameraCalibrations(this.Device.SlaveCamera.ComponentId, this.Device.SlaveCamera.Configuration);
        if (this.IsBinningSupported())
        {
          // A slave calibration qualifies when its stored "<slaveId>:Frame" value equals the
          // master's frame text exactly and its stored binning matches the master's binning
          // identifier.
          var whatsLeft = availableSettingsForSlaveCamera.Where(calibration => getParameterValue(calibration, "Frame") == frame && this.IsSameBinning(this.Binnings[int.Parse(binningIndex)].Identifier, getParameterValue(calibration, "Binning"))).Select(calibration => calibration.FileName).ToArray();
          if (whatsLeft.Any())
          {
            // The first match in enumeration order wins. Without a match, the slave gets an empty
            // calibration id.
            settingsFilename = whatsLeft.First();
          }
        }
        else
        {
          var whatsLeft = availableSettingsForSlaveCamera.Where(calibration => getParameterValue(calibration, "Frame") == frame).Select(calibration => calibration.FileName).ToArray();
          if (whatsLeft.Any())
          {
            settingsFilename = whatsLeft.First();
          }
        }
      }

      if (this.IsDualCameraCalibration)
      {
        // There is a master camera, therefor the device information will be sent to the camera directly via service request. Otherwise apply to this vm synchronously via activate function
        var commands = new ParameterCollectionGroup();

        // Only add if binning is available
        if (this.IsBinningSupported())
        {
          // Without binning support, the BinningList parameter is left out for both cameras.
          commands.Add(new ParameterCollection(this.Device.ComponentId)
                       {
                         new Parameter("Frame", frame),
                         new Parameter("BinningList", binningIndex),
                         new Parameter("DualCameraCalibrationId", masterCalibrationId)
                       });
        }
        else
        {
          commands.Add(new ParameterCollection(this.Device.ComponentId)
                       {
                         new Parameter("Frame", frame),
                         new Parameter("DualCameraCalibrationId", masterCalibrationId),
                       });
        }

        if (this.Device.SlaveCamera != null)
        {
          // Only add if binning is available
          if (this.IsBinningSupported())
          {
            commands.Add(new ParameterCollection(this.Device.SlaveCamera.ComponentId)
                         {
                           new Parameter("Frame", frame),
                           new Parameter("BinningList", binningIndex),
                           new Parameter("DualCameraCalibrationId", settingsFilename)
                         });
          }
          else
          {
            commands.Add(new ParameterCollection(this.Device.SlaveCamera.ComponentId)
                         {
                           new Parameter("Frame", frame),
                           new Parameter("DualCameraCalibrationId", settingsFilename),
                         });
          }
        }

        ServiceRequest applySettingsRequest = null;
        // The master's collection is always added above, so Count is positive here and the request
        // is always built.
        if (commands.Count > 0)
        {
          applySettingsRequest = new ServiceRequest(this.Name, "ApplyParameterCollectionsAsync", commands);
        }

        // The request is queued for the device manager. This method changes no property of the
        // view model directly; updates arrive through device notifications.
        DeviceManager.Instance.EnqueueServiceRequest(applySettingsRequest);
      }
    }

    public void SetWhiteBalanceAutomatic()
    {
      // Execute calculate white balance function
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.SetWhiteBalanceAutomaticCompleted -= this.Device_WhiteBalanceAutomaticCompleted;
        this.Device.SetWhiteBalanceAutomaticCompleted += this.Device_WhiteBalanceAutomaticCompleted;

        this.PreExecution();
        this.activeCameraWhiteBalanceAutomaticFunction = this.Device.SetWhiteBalanceAutomaticFunction();
        this.activeCameraWhiteBalanceAutomaticFunction.ExecuteAsync();
      }
    }

    public void SetWhiteBalanceInteractive()
    {
      bool success = false;

      if (this.Device != null && this.Device.IsAlive)
      {
        if (this.Device.LiveImageDocument != null)
        {
          DocumentContainer container = TryFindCurrentDocumentContainer();
          if (container != null)
          {
            var document = container.Document as LiveImageDocument;
            // Only the live document owned by this camera qualifies, compared by component id.
            if (document?.OwnerCameraId == this.Device.ComponentId)
            {
              ViewInfo viewInfo = container.ViewInfos.CurrentItem;
              if (viewInfo != null)
              {
                if (viewInfo.Viewer is Image2dViewModel image2dView)
                {
                  // Switching to Navigate first means a handler left from an earlier pick sees the
                  // mode leave PickPixel and detaches itself, if the view raises the change. The
                  // -= and += pair then leaves exactly one subscription.
                  image2dView.OperationMode = ViewOperationModes.Navigate;

                  image2dView.OperationMode = ViewOperationModes.PickPixel;
                  image2dView.PropertyChanged -= this.Image2dView_PropertyChanged;
                  image2dView.PropertyChanged += this.Image2dView_PropertyChanged;

                  success = true;
                }
              }
            }
          }
        }

        if (!success)
        {
          // Any failed condition, such as no live document, another camera's document or a view
          // that is not a 2D image, leads to this localized warning. It is not shown when the
          // device is missing or not alive.
          LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("CameraControl_PickWhiteBalanceOnlyInLive", "Pick white balance can only run in a live document.")));
        }
      }
    }

    /// <summary>
    /// Refreshes the calibration options depending on the currently defined device setup.
    /// </summary>
    /// <param name="doUpdateOnDeviceChangeOnly">Indicates whether the list shall be refreshed on device change only.</param>
    /// <param name="sendPropertyChange">Indicates whether property change shall be send.</param>
    public void RefreshDualCameraCalibrationIfNecessary(bool doUpdateOnDeviceChangeOnly = true, bool sendPropertyChange = true)
    {
      if (!this.IsCameraLinked)
      {
        return;
      }

      // The component id is cached in calibrationDeviceId, so with doUpdateOnDeviceChangeOnly set,
      // the list is rebuilt only after the camera is replaced. Passing false forces a rebuild.
      string deviceId = this.Device == null ? null : this.Device.ComponentId.Id;

      // Check if device was changed or update on device change was deactivated
      if (deviceId != this.calibrationDeviceId || !doUpdateOnDeviceChangeOnly)
      {
        // Updated before the lock is taken, so a concurrent caller with the same id skips the
        // rebuild.
        this.calibrationDeviceId = deviceId;

        lock (this.availableCalibrationsLock)
        {
          if (this.Device == null)
          {
            this.availableCalibrations.Clear();
            return;
          }

          // Create filtered and concentrated list of calibration options
          var calibrationOptions = MultiCameraController.GetDualCameraCalibrations(this.Device.ComponentId, this.Device.Configuration).Select(dualCameraCalibration => new DualCameraCalibrationInfo(
            dualCameraCalibration.FileInfo.Name,
            dualCameraCalibration.FileName,
            dualCameraCalibration.GetComponentIdAndPropertyValue(this.Device.ComponentId.Id + ':' + "Binning"),
            dualCameraCalibration.GetComponentIdAndPropertyValue(this.Device.ComponentId.Id + ':' + "Frame"))).ToList();

          // Compare options against list of available calibrations
          var removeCalibrations = this.availableCalibrations.Where(info => !calibrationOptions.Any(actualOption => actualOption.ToString() == info.ToString())).ToList();
          // The bound list is synchronized rather than replaced, keyed by each entry's ToString(),
          // so unchanged entries keep their identity. Example: current {A, B} and new {B, C}
          // removes A and appends C, giving {B, C}.
          foreach (var info in removeCalibrations)
          {
            this.availableCalibrations.Remove(info);
          }

          // Only options whose ToString() is not already present are appended, so duplicates in
          // the new list are added once per distinct text at most while they differ from existing
          // entries.
          var addCalibrations = calibrationOptions.Where(info => this.availableCalibrations.All(actualOption => actualOption.ToString() != info.ToString())).ToList();
          foreach (var info in addCalibrations)
          {
            this.availableCalibrations.Add(info);
          }

          // These three are raised on every rebuild; only the list notification itself depends on
          // sendPropertyChange.
          this.OnPropertyChanged("DualCameraCalibrationId");
          this.OnPropertyChanged("IsDualCameraCalibration");
          this.OnPropertyChanged("IsDualCameraCalibrationEnabled");
          if (sendPropertyChange)
          {
            this.OnPropertyChanged("AvailableCalibrations");
          }
        }
      }
    }

    public void ResetWhiteBalance()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        // The overload without an index resets to the default; ResetWhiteBalance1 and
        // ResetWhiteBalance2 use calibration slots 0 and 1.
        this.Device.ResetWhiteBalance();
        this.SetModifiedInternal();
      }
    }

    public void ResetWhiteBalance1()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.ResetWhiteBalance(0);
        this.SetModifiedInternal();
      }
    }

    public void ResetWhiteBalance2()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.ResetWhiteBalance(1);
        this.SetModifiedInternal();
      }
    }

    public void ResetColorSaturation()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.ResetColorSaturation();
        this.SetModifiedInternal();
      }
    }

    public void ResetWhiteBalanceOffset()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.Device.ResetWhiteBalanceOffset();
        this.SetModifiedInternal();
      }
    }

    public void ResetCameraParameters()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        // Both resets run asynchronously. The setting is marked as modified right away, before
        // either function has finished.
        this.Device.ResetParametersFunction().ExecuteAsync();

        if (this.Device.slaveCamera != null)
        {
          // Reset slave camera as well
          this.Device.slaveCamera.ResetParametersFunction().ExecuteAsync();
        }

        this.SetModifiedInternal();

        // Record property changes
        if (Recorder.Instance.IsRecording)
        {
          // Recorded as a modification that carries the device, so replay can repeat the reset.
          var recordedAction = new RecordedAction("ResetCameraParameters", RecordedActionType.RecordAsModification, this.Device);
          Recorder.Instance.TryRecordAction(recordedAction);
        }
      }
    }

    public void ResetCameraExtraParameters()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        // Unlike ResetCameraParameters, this runs synchronously and records nothing.
        this.Device.SetExtraParametersToDefaultValue();
        if (this.Device.slaveCamera != null)
        {
          // Reset slave camera as well
          this.Device.slaveCamera.SetExtraParametersToDefaultValue();
        }

        this.SetModifiedInternal();
      }
    }

    /// <summary>
    /// Reset the camera setting property in member variable instead of to set a new chameralisetting(from outside) is worked around, as problems occured
    /// </summary>
    public void ResetCameraSetting()
    {
      if (this.Device != null && this.Device.IsAlive && this.ActiveCameraSetting != null && this.ActiveCameraSetting.FileInfo != null && this.ActiveCameraSetting.FileInfo.Exists)
      {
        // Assigning the current setting back clears its modified mark, re-reads its file and
        // applies it, which reverts the camera to the saved state. This runs only when the file
        // still exists on disk.
        this.ActiveCameraSetting = this.Device.cameraSetting;
      }
    }

    /// <summary>
    /// Maximize AutoExposure Frame.
    /// </summary>
    public void MaximizeAutoExposureFrame()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        // Rect(Size) places the rectangle at the origin, covering the whole sensor.
        this.AutoExposureFrameRectangle = new Rect(this.Device.MaxFrameSize);
      }
    }

    /// <summary>
    /// Maximize Live Frame.
    /// </summary>
    public void MaximizeFrame()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.FrameRectangle = new Rect(this.Device.MaxFrameSize);
      }
    }

    /// <summary>
    /// Refresh overview (overview bitmap and overview frame)
    /// </summary>
    public void RefreshOverviewFrame()
    {
      if (this.Device != null && this.Device.IsAlive)
      {
        this.IsRefreshOverviewRunning = true;
        this.PreExecution();
        // Completed is hooked on this function object; RefreshFunction_Completed removes it again.
        // Dispose also removes it if the function is still stored.
        this.activeCameraRefreshOverviewFunction = this.Device.RefreshOverviewFrame();
        this.activeCameraRefreshOverviewFunction.Completed += this.RefreshFunction_Completed;
        this.activeCameraRefreshOverviewFunction.ExecuteAsync();
      }
    }

    public void SetRGBColorMode()
    {
      // Takes effect only for devices with exactly two color modes; see IsRgbColorMode.
      this.IsRgbColorMode = true;
    }

    public void SetBWColorMode()
    {
      this.IsRgbColorMode = false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Compares binning texts by digit layout only. Every run of non-digit characters is replaced
    /// the same way, so "2x2" equals "2 x 2" but differs from "4x4" or "22x2".
    /// </summary>
    private bool IsSameBinning(string firstBinning, string secondBinning)
    {
      string cleanBinning = Regex.Replace(firstBinning, @"[^0-9]*", ",");
      string cleanOtherBinning = Regex.Replace(secondBinning, @"[^0-9]*", ",");
      return cleanBinning == cleanOtherBinning;
    }

    public override void DoCustomNonPopupLogic()
    {
      LightPathHelper.RecursiveLightPathSetter(this.Device, string.Empty, null);

      // The imaging device is switched only when this camera belongs to the current device manager
      // and is not already the active imaging device.
      if (DeviceManager.Instance != null && Microscope.Instance != null
                                         && this.Device != null
                                         && this.Device.DeviceManagerObject == DeviceManager.Instance)
      {
        if (AcquisitionDeviceManager.Instance.ActiveImagingDevice == null || AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId != this.Device.ComponentId)
        {
          foreach (ImagingDevice availableImagingDevice in AcquisitionDeviceManager.Instance.ImagingDevices)
          {
            // The loop does not stop at the first match, so if several imaging devices share the
            // component id, the last one becomes active.
            if (availableImagingDevice.ComponentId == this.Device.ComponentId)
            {
              AcquisitionDeviceManager.Instance.ActiveImagingDevice = availableImagingDevice;
            }
          }
        }
      }
    }

    protected override void InitializeLightPathButtonInformation()
    {
      this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
      this.LightPathButtonInformation.IsDisabledInSettingsEditor = true;
      this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Cameras.Controls.CameraControl";
      this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightCamera");
      this.LightPathButtonInformation.PopupHeadline = "Camera";
    }

    protected void SlaveCamera_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Forwards the slave's two dual-calibration properties under the same names. The master's
      // getters read the slave's flags, so its bindings must re-evaluate.
      if (e.PropertyName == "IsDualCameraCalibration" || e.PropertyName == "IsDualCameraCalibrationEnabled")
      {
        this.OnPropertyChanged(e.PropertyName);
      }
    }

    protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Check for black reference calibration update to enable the dual camera option
      if (e.PropertyName == "IsDualCameraCalibration" || e.PropertyName == "IsDualCameraCalibrationEnabled")
      {
        // Handled before the base call and returned from, so these two names never reach the base
        // handler or the calibration refresh at the end.
        this.OnPropertyChanged(e.PropertyName);
        this.OnPropertyChanged("DualCameraCalibrationId");
        return;
      }

      base.Device_PropertyChanged(sender, e);
      if (e.PropertyName == "Name")
      {
        this.OnPropertyChanged("Header");
        this.OnPropertyChanged("ToolTip");
      }
      else if (e.PropertyName == "CameraSetting")
      {
        this.OnPropertyChanged("ActiveCameraSetting");
      }
      else if (e.PropertyName == "EMGainLock" || e.PropertyName == "EMGainLockGain")
      {
        // EMGain is re-read after the lock state or lock gain changes, since either can alter the
        // value the device reports.
        this.OnPropertyChanged("EMGain");
      }
      else if (e.PropertyName == "EMGainState")
      {
        this.OnPropertyChanged("IsBlackReferenceEnabled"); // dark ref needed to activate em gain
      }
      else if (e.PropertyName == "IsBlackReference" || e.PropertyName == "IsBlackReferenceEnabled")
      {
        this.OnPropertyChanged("IsBlackReferenceChecked");
      }
      else if (e.PropertyName == "IsShadingReference" || e.PropertyName == "IsShadingReferenceEnabled")
      {
        this.OnPropertyChanged("IsShadingReferenceChecked");
      }
      else if (e.PropertyName == "SlaveCamera")
      {
        if (this.Device != null && this.Device.SlaveCamera != null)
        {
          // The next properties are reset on camera changes and need an update of the component ID, too
          if (this.slaveCameraViewModel == null || this.slaveCameraViewModel.Device.ComponentId != this.Device.SlaveCamera.ComponentId)
          {
            this.DisposeSlaveCameraViewModel();
            this.slaveCameraViewModel = new CameraViewModel();
            this.slaveCameraViewModel.masterCameraViewModel = this; // for reference,
            this.slaveCameraViewModel.Device = this.Device.SlaveCamera;
            this.slaveCameraViewModel.Device.PropertyChanged -= this.SlaveCamera_PropertyChanged;
            this.slaveCameraViewModel.Device.PropertyChanged += this.SlaveCamera_PropertyChanged;
          }
        }
        else
        {
          // The next properties are reset on camera changes and need an update of the component ID, too
          this.DisposeSlaveCameraViewModel();
          this.slaveCameraViewModel = null;
        }

        this.OnPropertyChanged("IsDualCameraCalibrationEnabled"); // do it before SlaveCameraViewModel is changed to update the proper active calibration path
        this.OnPropertyChanged("SlaveCameraViewModel");
        this.OnPropertyChanged("HasSlaveCamera");
        this.OnPropertyChanged("CanSynchronize");
        this.OnPropertyChanged("IsSynchronized");
        this.OnPropertyChanged("IsCameraLinked");
      }
      else if (e.PropertyName == "MasterCamera")
      {
        this.OnPropertyChanged("IsDualCameraCalibrationEnabled"); // do it before SlaveCameraViewModel is changed to update the proper active calibration path
        this.OnPropertyChanged("IsCameraLinked");
      }
      else if (e.PropertyName == "IsSynchronized")
      {
        this.OnPropertyChanged("IsDualCameraCalibrationEnabled");
        this.OnPropertyChanged("IsDualCameraCalibration");
        this.OnPropertyChanged("SlaveCameraViewModel");
        this.OnPropertyChanged("SlaveCameraIndex");
        this.OnPropertyChanged("CanSynchronize");
        this.OnPropertyChanged("IsSynchronized");
        this.OnPropertyChanged("HasExposureSubControl"); // needed for GUI
        this.OnPropertyChanged("DualCameraCalibrationId"); // needed for GUI
      }
      else if (e.PropertyName == "WhiteBalance")
      {
        this.OnPropertyChanged("WhiteBalanceRed");
        this.OnPropertyChanged("WhiteBalanceGreen");
        this.OnPropertyChanged("WhiteBalanceBlue");
      }
      else if (e.PropertyName == "FrameRectangle")
      {
        this.OnPropertyChanged("FrameRectangleWidth");
        this.OnPropertyChanged("FrameRectangleHeight");
      }
      else if (e.PropertyName == "AutoExposureFrameRectangle")
      {
        this.OnPropertyChanged("IsAutoExposureFrameRectangleUsed");
      }
      else if (e.PropertyName == "MaxFrameSize")
      {
        this.OnPropertyChanged("MaxFrameRect");
      }
      else if (e.PropertyName == "IsUnsharpMaskEnabled")
      {
        this.OnPropertyChanged("IsUnsharpMask");
      }
      else if (e.PropertyName == "IsNoiseFilterEnabled")
      {
        this.OnPropertyChanged("IsNoiseFilter");
      }
      else if (e.PropertyName == "ColorMode")
      {
        this.OnPropertyChanged("IsRgbColorMode");
        this.OnPropertyChanged("IsUnsharpMaskEnabled");
        this.OnPropertyChanged("IsNoiseFilterEnabled");
      }
      else if (e.PropertyName == "ImageRectangle")
      {
        this.OnPropertyChanged("ImageSize");
      }
      else if (e.PropertyName == "Binnings")
      {
        this.OnPropertyChanged("BinningEntry");
      }
      else if (e.PropertyName == "ColorModes")
      {
        this.OnPropertyChanged("ColorMode");
        this.OnPropertyChanged("IsRgbColorMode");
      }
      else if (e.PropertyName == "ShutterModes")
      {
        this.OnPropertyChanged("ShutterMode");
      }
      else if (e.PropertyName == "TriggerModes")
      {
        this.OnPropertyChanged("TriggerMode");
      }
      else if (e.PropertyName == "LiveSpeeds")
      {
        this.OnPropertyChanged("LiveSpeed");
      }
      else if (e.PropertyName == "Resolutions")
      {
        this.OnPropertyChanged("Resolution");
      }
      else if (e.PropertyName == "ImageOrientations")
      {
        this.OnPropertyChanged("ImageOrientation");
      }
      else if (e.PropertyName == "ImageOrientation")
      {
        // Switching flip while dual camera calibration is active will crash the application. This handles that case.
        this.IsDualCameraCalibration = false;
        this.OnPropertyChanged("IsDualCameraCalibration");
        this.OnPropertyChanged("IsDualCameraCalibrationEnabled"); // will disable the dual camera calibration feature if there is no default setting for the new image orientation
        this.OnPropertyChanged("DualCameraCalibrationId");

        // Make sure both dual camera calibration assignments are updated for proper synchronisation
        if (this.MasterCameraViewModel != null)
        {
          MasterCameraViewModel.OnPropertyChanged("IsDualCameraCalibrationEnabled");
        }
        else if (this.SlaveCameraViewModel != null)
        {
          SlaveCameraViewModel.OnPropertyChanged("IsDualCameraCalibrationEnabled");
        }
      }
      else if (e.PropertyName == "UnsharpMaskState")
      {
        this.OnPropertyChanged("UnsharpMaskColorModes");
        this.OnPropertyChanged("UnsharpMaskColorMode");
        this.OnPropertyChanged("UnsharpMaskStrength");
        this.OnPropertyChanged("UnsharpMaskRadius");
        this.OnPropertyChanged("IsUnsharpMaskAutoContrast");
        this.OnPropertyChanged("UnsharpMaskTolerance");
        this.OnPropertyChanged("IsUnsharpMaskClipToValidBits");
      }
      else if (e.PropertyName == "BinningSize")
      {
        this.OnPropertyChanged("IsNotBinning1x1");
      }
      else if (e.PropertyName == string.Empty)
      {
        this.OnPropertyChanged("Binnings");
        this.OnPropertyChanged("BinningEntry");
        this.OnPropertyChanged("ColorModes");
        this.OnPropertyChanged("ColorMode");
        this.OnPropertyChanged("ImageOrientations");
        this.OnPropertyChanged("ImageOrientation");
        this.OnPropertyChanged("LiveSpeeds");
        this.OnPropertyChanged("LiveSpeed");
        this.OnPropertyChanged("Resolutions");
        this.OnPropertyChanged("Resolution");
        this.OnPropertyChanged("ShutterModes");
        this.OnPropertyChanged("ShutterMode");
        this.OnPropertyChanged("TriggerModes");
        this.OnPropertyChanged("TriggerMode");
        this.OnPropertyChanged("UnsharpMaskColorModes");
        this.OnPropertyChanged("UnsharpMaskColorMode");
      }

      string[] refreshRelevantValues =
      {
        "ImageOrientation",
        "ActualImageOrientation",
        "FrameRectangle",
        "Binnings",
        "BinningEntry"
      };
      // Changes to orientation, frame or binning alter which calibrations fit, so the list is
      // rebuilt even without a device change.
      if (refreshRelevantValues.Contains(e.PropertyName))
      {
        this.RefreshDualCameraCalibrationIfNecessary(false, true);
      }
    }

    protected override void Dispose(bool disposing)
    {
      // The base is disposed first. Afterwards every handler this class attached in its
      // constructor, in the Device setter and in the start methods is removed, so the options,
      // application, slave and device no longer reference this instance.
      base.Dispose(disposing);

      if (disposing)
      {
        Options.Instance.PropertyChanged -= this.Options_PropertyChanged;

        ApplicationContext.Current.BeginExit -= this.Application_BeginExit;

        if (this.activeCameraRefreshOverviewFunction != null)
        {
          this.activeCameraRefreshOverviewFunction.Completed -= this.RefreshFunction_Completed;
        }

        this.DisposeSlaveCameraViewModel();

        if (this.Device != null)
        {
          this.Device.CalculateExposureTimeCompleted -= this.Device_CalculateExposureTimeCompleted;
          this.Device.SetWhiteBalanceAutomaticCompleted -= this.Device_WhiteBalanceAutomaticCompleted;
        }
      }
    }

    /// <summary>
    /// Unhooks this view model from the slave device and disposes the slave view model, if there
    /// is one. The field is left as it is; callers that replace or drop the slave set it.
    /// </summary>
    private void DisposeSlaveCameraViewModel()
    {
      if (this.slaveCameraViewModel != null)
      {
        if (this.slaveCameraViewModel.Device != null)
        {
          this.slaveCameraViewModel.Device.PropertyChanged -= this.SlaveCamera_PropertyChanged;
        }

        this.slaveCameraViewModel.Dispose(true);
      }
    }

    /// <summary>
    /// Case-insensitive identifier lookup; returns null when no item matches.
    /// </summary>
    private static CameraItem GetItemWithIdentifier(string identifier, CameraItemCollection cameraItems)
    {
      foreach (CameraItem item in cameraItems)
      {
        if (item.Identifier.Equals(identifier, StringComparison.OrdinalIgnoreCase))
        {
          return item;
        }
      }

      return null;
    }

    private static string SizeToString(Size size)
    {
      // Formats as "width x height", for example "1024 x 1024", the form used by
      // PredefinedFrameSizes.
      return size.Width + " x " + size.Height;
    }

    private static DocumentContainer TryFindCurrentDocumentContainer()
    {
      DocumentContainer result = null;

      // Get document control
      var controlWizard = ExtendedVisualTreeHelper.FindVisualChild(System.Windows.Application.Current.MainWindow, "thisWizardContainerControl") as ExtendedUserControl;
      // While the wizard container is visible, the document is taken from its options-area control
      // (null if that control is not found). Otherwise the main document area's current container
      // is used.
      if (controlWizard != null && controlWizard.IsVisible)
      {
        var documentControlWithOptions = ExtendedVisualTreeHelper.FindVisualChild(controlWizard, typeof(DocumentControlWithOptionsArea)) as DocumentControlWithOptionsArea;
        if (documentControlWithOptions != null)
        {
          result = documentControlWithOptions.DocumentContainer;
        }
      }
      else
      {
        result = DocumentContainerArea.Instance.CurrentDocumentContainer;
      }

      return result;
    }

    /// <summary>
    /// Event "BeginExit" method. Stop live in order to cleanup before app is going to exit.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event arguments.</param>
    private void Application_BeginExit(object sender, EventArgs e)
    {
      if (this.Device == null)
      {
        return;
      }

      // Live is stopped and running functions are cancelled before exit, then the handler unhooks
      // itself so it runs only once.
      if (this.Device.IsLiveRunning)
      {
        this.Device.StopLive();
      }

      this.Device.CancelRunningFunctions();

      // Unhook
      ApplicationContext.Current.BeginExit -= this.Application_BeginExit;
    }

    /// <summary>
    /// Set camera setting initial
    /// </summary>
    private void SetCameraSettingInitial()
    {
      bool wasFound = false;

      // Looks for the setting stored under CameraSetting.InitialFullFilename. If found, it is
      // saved and activated, which opens and applies it. Otherwise a new setting with an empty
      // parameter collection is saved under that name, added and activated. Needs an attached
      // device.
      if (this.CameraSettingCollection.Count > 0)
      {
        foreach (var cameraSetting in this.CameraSettingCollection)
        {
          if (cameraSetting.FileName == CameraSetting.InitialFullFilename)
          {
            // This describes the first acquired camera setting, the camera supports.
            cameraSetting.Save();

            this.ActiveCameraSetting = cameraSetting;
            wasFound = true;
            // Raised explicitly because the ActiveCameraSetting setter raises no notification of
            // its own.
            this.OnPropertyChanged("ActiveCameraSetting");
            break;
          }
        }
      }

      if (!wasFound)
      {
        var cameraSetting = new CameraSetting();
        cameraSetting.CameraDevice = this.Device;
        cameraSetting.SetParameters(new ParameterCollection()); // empty without content

        // This describes the first acquired camera setting, the camera supports.
        cameraSetting.SaveAs(CameraSetting.InitialFullFilename);
        this.CameraSettingCollection.Add(cameraSetting);
        this.ActiveCameraSetting = cameraSetting;
        this.OnPropertyChanged("ActiveCameraSetting");
      }
    }

    /// <summary>
    /// Creates a camera setting default.
    /// </summary>
    private void CreateCameraSettingDefault()
    {
      bool wasFound = false;

      if (this.CameraSettingCollection.Count > 0)
      {
        foreach (var cameraSetting in this.CameraSettingCollection)
        {
          if (cameraSetting.FileName == CameraSetting.InitialFullFilename)
          {
            // Unlike SetCameraSettingInitial, the setting is assigned directly to the device
            // without Open or Apply, so the camera's current parameters are not changed.
            this.Device.cameraSetting = cameraSetting;
            this.Device.cameraSetting.CameraDevice = this.Device;

            cameraSetting.Save();
            wasFound = true;
            this.OnPropertyChanged("ActiveCameraSetting");
            break;
          }
        }
      }

      if (!wasFound)
      {
        // A new setting bound to this camera is saved under the initial file name without
        // SetParameters, then added and assigned directly to the device.
        var cameraSetting = new CameraSetting();
        cameraSetting.CameraDevice = this.Device;

        cameraSetting.SaveAs(CameraSetting.InitialFullFilename);
        this.CameraSettingCollection.Add(cameraSetting);
        this.Device.cameraSetting = cameraSetting;
        this.OnPropertyChanged("ActiveCameraSetting");
      }
    }

    private void PreExecution()
    {
      if (this.preExecutionDelegate != null)
      {
        // Null-checked, so running without a delegate is allowed.
        this.preExecutionDelegate();
      }
    }

    private void PostExecution()
    {
      if (this.postExecutionDelegate != null)
      {
        this.postExecutionDelegate();
      }
    }

    private void Device_CalculateExposureTimeCompleted(object sender, FunctionCompletedEventArgs e)
    {
      // Completions of any other function are ignored. The reference is cleared before the flag,
      // so CalculateExposureTime can start again once both are reset.
      if (e.Function == this.activeCameraAutoExposureFunction)
      {
        this.activeCameraAutoExposureFunction = null;
        this.IsAutoExposureRunning = false;
        this.PostExecution();

        if (this.Device != null)
        {
          this.Device.CalculateExposureTimeCompleted -= this.Device_CalculateExposureTimeCompleted;
        }

        this.SetModifiedInternal();

        // Stop recording
        if (Recorder.Instance.IsRecording)
        {
          // The recorder is unlocked whenever recording is active, regardless of its lock state
          // before the calculation.
          Recorder.Instance.IsLocked = false;
        }
      }
    }

    private void Device_WhiteBalanceAutomaticCompleted(object sender, FunctionCompletedEventArgs e)
    {
      // Matches only the function started by SetWhiteBalanceAutomatic and removes its own hook so
      // the next run re-attaches exactly once.
      if (e.Function == this.activeCameraWhiteBalanceAutomaticFunction)
      {
        this.activeCameraWhiteBalanceAutomaticFunction = null;
        this.PostExecution();

        if (this.Device != null)
        {
          this.Device.SetWhiteBalanceAutomaticCompleted -= this.Device_WhiteBalanceAutomaticCompleted;
        }

        this.SetModifiedInternal();
      }
    }

    private void RefreshFunction_Completed(object sender, FunctionCompletedEventArgs e)
    {
      if (e.Function == this.activeCameraRefreshOverviewFunction)
      {
        // The Completed hook is removed before the reference is cleared, because it is removed
        // through that same reference.
        this.IsRefreshOverviewRunning = false;
        this.PostExecution();
        this.activeCameraRefreshOverviewFunction.Completed -= this.RefreshFunction_Completed;
        this.activeCameraRefreshOverviewFunction = null;
      }
    }

    private void Image2dView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (sender is Image2dViewModel image2dView)
      {
        if (e.PropertyName == nameof(Image2dViewModel.PickedPixelInfo))
        {
          double normalizedX = image2dView.PickedPixelInfo.X;
          double normalizedY = image2dView.PickedPixelInfo.Y;

          SubsetBounds imageBounds = image2dView.CurrentImageAccessor.Bounds;
          // The picked pixel is normalized to 0..1 within the displayed image bounds, then mapped
          // into the camera frame and rounded half up. Example: bounds starting at 0 with size
          // 1000 and a pick at 250 give 0.25; a frame left of 100 and width 2000 give sensor x
          // 600.
          normalizedX = (normalizedX - imageBounds.StartX) / imageBounds.SizeX;
          normalizedY = (normalizedY - imageBounds.StartY) / imageBounds.SizeY;
          // Picks outside the image are ignored, but the view still returns to Navigate below.
          if (normalizedX >= 0 && normalizedX <= 1 && normalizedY >= 0 && normalizedY <= 1)
          {
            Rect cameraFrameRect = this.Device.FrameRectangle;

            normalizedX = cameraFrameRect.Left + (cameraFrameRect.Width * normalizedX);
            normalizedY = cameraFrameRect.Top + (cameraFrameRect.Height * normalizedY);

            this.Device.SetWhiteBalanceInteractiveFunction((int)Math.Floor(normalizedX + 0.5), (int)Math.Floor(normalizedY + 0.5)).ExecuteAsync();
            this.SetModifiedInternal();
          }

          // Leaving PickPixel ends the pick. If the view raises this mode change, the
          // OperationMode branch then detaches the handler.
          image2dView.OperationMode = ViewOperationModes.Navigate;

          return;
        }

        if (e.PropertyName == nameof(Image2dViewModel.OperationMode))
        {
          // Any mode other than PickPixel ends the interactive white balance.
          if (image2dView.OperationMode != ViewOperationModes.PickPixel)
          {
            // No white balance initialization shall be done, so remove event again
            image2dView.PropertyChanged -= this.Image2dView_PropertyChanged;
          }
        }
        else if (e.PropertyName == nameof(image2dView.IsActive) && !image2dView.IsActive)
        {
          // View was deactivated, so white balance will not work anymore so better remove the event hook
          image2dView.PropertyChanged -= this.Image2dView_PropertyChanged;
          image2dView.OperationMode = ViewOperationModes.Navigate;
        }
      }
    }

    private bool IsBinningSupported()
    {
      // Without a device, Binnings returns the one-item placeholder, so this reports true.
      return this.Binnings != null && this.Binnings.Count > 0;
    }

    /// <summary>
    /// Sets parameters modified based on camera settings modified state.
    /// </summary>
    private void SetModifiedInternal()
    {
      // do set modify camera setting and ModificationRaised before device set modify fires ApplyDevice
      if (this.ActiveCameraSetting != null && this.ActiveCameraSetting.FileInfo != null)
      {
        // Device.cameraSetting is the same object ActiveCameraSetting returns. Raising
        // ActiveCameraSetting lets bindings show the modified state.
        this.Device.cameraSetting.SetModified();
        this.OnPropertyChanged("ActiveCameraSetting");
      }

      // Prevent drop of checked dialog
      if (this.isModificationRaised)
      {
        this.SetModified();
      }
    }

    /// <summary>
    /// Event handler for properties of global options.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event data.</param>
    private void Options_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsCameraExpertOptionsShown")
      {
        // Mirrors the global option so the expert-option visibility follows changes made
        // elsewhere.
        this.IsExpertOptionsShown = ApplicationOptions.IsCameraExpertOptionsShown;
      }
    }

    private void AddCalibrationData(CalibrationBase calibration)
    {
      // Installed as the device's AddCalibrationMethod in the Device setter. An all-channel
      // shading reference replaces earlier all-channel ones for the same camera, configuration and
      // current changer positions.
      if (calibration is ShadingReference shadingReference && shadingReference.IsshadingForAllChannels)
      {
        string keyReflectorChanger = ComponentIds.ReflectorChanger.Id + ':' + "PositionName";
        string keyBeamSplitterChanger = ComponentIds.BeamsplitterChanger.Id + ':' + "PositionName";
        string keyEmissionFilterChanger = ComponentIds.EmissionFilterChanger.Id + ':' + "PositionName";
        string keyExcitationFilterChanger = ComponentIds.ExcitationFilterChanger.Id + ':' + "PositionName";
        string keyCsuFilterChangerLeft = ComponentIds.CSUFilterChangerLeft.Id + ':' + "PositionName";
        string keyCsuFilterChangerTop = ComponentIds.CSUFilterChangerTop.Id + ':' + "PositionName";
        string keyCsuDichroicChanger = ComponentIds.CSUDichroicChanger.Id + ':' + "PositionName";

        // Matching uses the "<componentId>:PositionName" keys of seven changers, so a stored
        // shading reference is looked up by its filter and reflector positions.
        var keys = new List<string> { keyReflectorChanger, keyBeamSplitterChanger, keyEmissionFilterChanger, keyExcitationFilterChanger, keyCsuFilterChangerLeft, keyCsuFilterChangerTop, keyCsuDichroicChanger };
        var shadingCollection = CalibrationManager.Instance.GetDocumentCollection<ShadingReference>();
        // The shading document collection is refreshed from storage before the lookup.
        shadingCollection.Update();
        var foundCalibrations = CalibrationManager.Instance.GetCalibrationsFor<ShadingReference>(DeviceManager.Instance.ActualParameterGroup, keys, true, false, this.Device.ComponentId.Id, this.Device.Configuration.UniqueName, null);
        // The new calibration is added after the lookup call. Files are then deleted only for
        // found references that are themselves all-channel ones.
        CalibrationManager.Instance.AddCalibration(calibration, true);
        foreach (var foundCalib in foundCalibrations)
        {
          if (foundCalib.IsshadingForAllChannels)
          {
            foundCalib.DeleteFile();
          }
        }
      }
      else
      {
        // Any other calibration is added without removing existing ones.
        CalibrationManager.Instance.AddCalibration(calibration, true);
      }
    }

    #endregion
  }
}
