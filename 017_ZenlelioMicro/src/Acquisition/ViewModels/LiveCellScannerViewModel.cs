/*
 * Drives a live cell scanner's stage, focus, loader door and sterilization LEDs from the UI. The
 * view model creates its own three device objects and listens to their PropertyChanged events. It
 * completes their connection immediately if the microscope is already initialized, and again
 * whenever the device manager reports an initialization state change. The boolean properties act
 * as mutually exclusive choices. Each getter compares the device's actual position with one value,
 * and each setter acts only on true, requesting that position and applying it. The update helpers
 * raise every property of a group, because one move changes all of them.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// The ViewModel for the LiveCellScannerView
  /// </summary>
  [DataContextEntry("LiveCellScannerViewModel")]
  public class LiveCellScannerViewModel : ExtendedViewModelBase
  {
    /// <summary>
    /// Device holding the live cell scanner system.
    /// </summary>
    private LiveCellScanner liveCellScanner;

    /// <summary>
    /// Device representing the LoaderDoor used by the preScan.
    /// </summary>
    private LoaderDoor loaderDoor;

    /// <summary>
    /// Device representing the sterilization LEDs.
    /// </summary>
    private SterilizationOnOffChanger sterilizationOnOffChanger;

    /// <summary>
    /// Initializes a new instance of the <see cref="LiveCellScannerViewModel"/> class.
    /// </summary>
    public LiveCellScannerViewModel()
    {
      // create the device
      this.liveCellScanner = new LiveCellScanner();

      // register the event on the device
      this.liveCellScanner.PropertyChanged += this.LiveCellScanner_PropertyChanged;

      // create the Loader Door device
      this.loaderDoor = new LoaderDoor();

      // register the event on the device
      this.loaderDoor.PropertyChanged += this.LoaderDoor_PropertyChanged;

      // create the Sterilization device and register event
      this.sterilizationOnOffChanger = new SterilizationOnOffChanger();
      // Handlers are attached before any ConnectComplete call below, so notifications raised from
      // then on reach this view model.
      this.sterilizationOnOffChanger.PropertyChanged += this.SterilizationOnOffChanger_PropertyChanged;

      // This subscription is never removed, so ConnectComplete runs again on every later state
      // change, not only the first.
      Zenlelio.Micro.Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;

      if (Zenlelio.Micro.Devices.DeviceManager.Instance.IsMicroscopeInitialized)
      {
        // If the microscope is already initialized, the devices are connected right away instead
        // of waiting for a state change.
        this.liveCellScanner.ConnectComplete();
        this.loaderDoor.ConnectComplete();
        this.sterilizationOnOffChanger.ConnectComplete();
      }
    }

    /// <summary>
    /// Takes care of initialization and property changes after CompleteConnect was called.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
    {
      this.liveCellScanner.ConnectComplete();
      this.loaderDoor.ConnectComplete();
      this.sterilizationOnOffChanger.ConnectComplete();
      // Only IsAlive is raised here. Stage, focus, door and sterilization bindings update when the
      // devices send their own notifications.
      this.OnPropertyChanged("IsAlive");
    }

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the Live Cell Scanner is currently online.
    /// </summary>
    public bool IsAlive
    {
      get
      {
        return this.liveCellScanner.IsAlive;
      }
    }

    /// <summary>
    /// Gets the LoaderDoorState.
    /// </summary>
    public string LoaderDoorState
    {
      get
      {
        // The display text is the fixed label plus the door's actual position name, for example
        // "Loader Door State: X" for a position named X.
        return "Loader Door State: " + this.loaderDoor.ActualPositionName;
      }
    }

    /// <summary>
    /// Gets the current working state.
    /// </summary>
    public string SystemWorkingState
    {
      get
      {
        // The working state's ToString text is appended to the label.
        return "Working State: " + this.liveCellScanner.ActualSystemWorkingState.ToString();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the sterilization LEDs are switched on.
    /// </summary>
    public bool IsSterilizationOn
    {
      get
      {
        // An ActualPosition of 2 reads as on and 1 as off. Any other value makes both
        // IsSterilizationOn and IsSterilizationOff false.
        return this.sterilizationOnOffChanger.ActualPosition == 2;
      }

      set
      {
        // Assigning false does nothing. Switching off happens only by setting IsSterilizationOff
        // to true, so the two properties never send opposing commands.
        if (value == true)
        {
          // Position holds the requested value and Apply sends it. The getter keeps reading
          // ActualPosition, so the bound state follows what the device reports.
          this.sterilizationOnOffChanger.Position = 2;
          this.sterilizationOnOffChanger.Apply();
          // Both sterilization properties are raised, because a position change flips both of
          // them.
          this.UpdateSterilizationPosition();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the sterilization LEDs are switched off.
    /// </summary>
    public bool IsSterilizationOff
    {
      get
      {
        return this.sterilizationOnOffChanger.ActualPosition == 1;
      }

      set
      {
        if (value == true)
        {
          this.sterilizationOnOffChanger.Position = 1;
          this.sterilizationOnOffChanger.Apply();
          this.UpdateSterilizationPosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner stage is currently in PreScanPosition.
    /// </summary>
    public bool IsInStagePrescanPosition
    {
      get
      {
        // The prescan choice is backed by PosInitialPosition. With the stage at PosScanPosition,
        // only IsInStageScanPosition is true. Any position other than the three listed makes all
        // three stage properties false.
        return this.liveCellScanner.ActualStagePosition == LiveCellScannerStagePosition.PosInitialPosition;
      }

      set
      {
        // As with the sterilization setters, only true moves the stage. The position is assigned
        // first and then applied.
        if (value == true)
        {
          this.liveCellScanner.StagePosition = LiveCellScannerStagePosition.PosInitialPosition;
          this.liveCellScanner.Apply();
          this.UpdateStagePosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner stage is currently in LoadUnloadPosition.
    /// </summary>
    public bool IsInStageLoadPosition
    {
      get
      {
        return this.liveCellScanner.ActualStagePosition == LiveCellScannerStagePosition.PosLoadUnloadPosition;
      }

      set
      {
        if (value == true)
        {
          this.liveCellScanner.StagePosition = LiveCellScannerStagePosition.PosLoadUnloadPosition;
          this.liveCellScanner.Apply();
          this.UpdateStagePosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner stage is currently in ScanPosition.
    /// </summary>
    public bool IsInStageScanPosition
    {
      get
      {
        return this.liveCellScanner.ActualStagePosition == LiveCellScannerStagePosition.PosScanPosition;
      }
      set
      {
        if (value == true)
        {
          this.liveCellScanner.StagePosition = LiveCellScannerStagePosition.PosScanPosition;
          this.liveCellScanner.Apply();
          this.UpdateStagePosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner focus is currently in ObjectiveChangePosition.
    /// </summary>
    public bool IsInFocusObjectiveChangePosition
    {
      get
      {
        // Focus follows the same scheme, with three positions read from ActualFocusPosition.
        return this.liveCellScanner.ActualFocusPosition == LiveCellScannerFocusPosition.ObjectiveChangePosition;
      }

      set
      {
        if (value == true)
        {
          // Stage and focus moves share one device object and the same Apply call.
          this.liveCellScanner.FocusPosition = LiveCellScannerFocusPosition.ObjectiveChangePosition;
          this.liveCellScanner.Apply();
          this.UpdateFocusPosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner focus is currently in TubelensChangePosition.
    /// </summary>
    public bool IsInFocusTubelensChangePosition
    {
      get
      {
        return this.liveCellScanner.ActualFocusPosition == LiveCellScannerFocusPosition.TubelensChangePosition;
      }

      set
      {
        if (value == true)
        {
          this.liveCellScanner.FocusPosition = LiveCellScannerFocusPosition.TubelensChangePosition;
          this.liveCellScanner.Apply();
          this.UpdateFocusPosition();
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the live cell scanner focus is currently in ScanPosition.
    /// </summary>
    public bool IsInFocusScanPosition
    {
      get
      {
        return this.liveCellScanner.ActualFocusPosition == LiveCellScannerFocusPosition.ScanPosition;
      }

      set
      {
        if (value == true)
        {
          this.liveCellScanner.FocusPosition = LiveCellScannerFocusPosition.ScanPosition;
          this.liveCellScanner.Apply();
          this.UpdateFocusPosition();
        }
      }
    }

    #endregion

    #region EventHandling

    /// <summary>
    /// Called when the device changes a property.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected void LiveCellScanner_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // is called when the propery is changed on device
      if (e.PropertyName.Equals("ActualStagePosition", StringComparison.Ordinal))
      {
        // Each device property name maps to the view model property or group that depends on it.
        // The comparison is ordinal and case-sensitive, and names not listed are ignored.
        this.UpdateStagePosition();
      }
      else if (e.PropertyName.Equals("ActualFocusPosition", StringComparison.Ordinal))
      {
        this.UpdateFocusPosition();
      }
      else if (e.PropertyName.Equals("ActualSystemWorkingState", StringComparison.Ordinal))
      {
        // The device's ActualSystemWorkingState feeds the SystemWorkingState text.
        this.OnPropertyChanged("SystemWorkingState");
      }
      else if (e.PropertyName.Equals("IsAlive", StringComparison.Ordinal))
      {
        // IsAlive is passed through under the same name.
        this.OnPropertyChanged("IsAlive");
      }
    }

    /// <summary>
    /// Called when the <see cref="Zenlelio.Micro.Devices.Mtb.LoaderDoor" /> device changes a property.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
    protected void LoaderDoor_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // is called when the property is changed on device
      if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
      {
        // A door move changes the LoaderDoorState text, so that property is raised.
        this.OnPropertyChanged("LoaderDoorState");
      }
    }

    /// <summary>
    /// Called when the <see cref="Zenlelio.Micro.Devices.Mtb.SterilizationOnOffChanger" /> device changes a property.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
    protected void SterilizationOnOffChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // is called when the property is changed on device
      if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
      {
        // A reported sterilization position change refreshes both flags, so the setters and device
        // reports end in the same notifications.
        this.UpdateSterilizationPosition();
      }
    }

    #endregion

    #region Helper

    /// <summary>
    /// All three stage flags are raised, because one stage move turns one flag true and the others
    /// false. Raising only one would leave bindings showing two positions at once.
    /// </summary>
    private void UpdateStagePosition()
    {
      this.OnPropertyChanged("IsInStagePrescanPosition");
      this.OnPropertyChanged("IsInStageLoadPosition");
      this.OnPropertyChanged("IsInStageScanPosition");
    }

    /// <summary>
    /// The same applies to the three focus flags.
    /// </summary>
    private void UpdateFocusPosition()
    {
      this.OnPropertyChanged("IsInFocusObjectiveChangePosition");
      this.OnPropertyChanged("IsInFocusTubelensChangePosition");
      this.OnPropertyChanged("IsInFocusScanPosition");
    }

    /// <summary>
    /// Both sterilization flags are raised for the same reason.
    /// </summary>
    private void UpdateSterilizationPosition()
    {
      this.OnPropertyChanged("IsSterilizationOn");
      this.OnPropertyChanged("IsSterilizationOff");
    }

    #endregion
  }
}
