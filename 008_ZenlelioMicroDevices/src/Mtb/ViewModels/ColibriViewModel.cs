/*
 * Wraps a Colibri device so the UI can switch its four LEDs, set their intensities, choose LED,
 * external or gated mode and work an external shutter. Each setter writes a requested value to the
 * device and then calls ApplyDevice, while the Actual getters read back what the device reports.
 * Device_PropertyChanged turns device notifications into notifications for the derived properties
 * and keeps the four radio-button flags in step with ActualLampMode. DeactivateAllLEDs and
 * ReactivateLEDs share static state, so a switch-off recorded by one instance can be undone by
 * another. As a direct device it is activated by ActivateDirectDevice, listed by
 * AddToDirectDevices and then steered by AdaptDeviceManager, while its own LampMode changes are
 * passed back through a stored callback. Once all lamps are initialized, it also copies the
 * IsClosed state of the HXP120 shutter into its own shutter parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  /// Colibri Device ViewModel
  /// </summary>
  [DeviceViewModel("MTBFLLEDController"), PlugIn("DirectDevice", "MTBFLLEDController")]
  public class ColibriViewModel : SubsettableDeviceViewModel, IDirectDevice
  {
    #region fields

    /// <summary>
    /// Names ("LED1" to "LED4") of the LEDs that DeactivateAllLEDs switched off. The field is
    /// static, so every instance shares it. It stays null until the first deactivation and is
    /// emptied by ReactivateLEDs or when the device reports an LED switched on.
    /// </summary>
    private static List<string> deactivatedLEDs;
    /// <summary>
    /// Static flag behind WereLEDsDeactivated. DeactivateAllLEDs sets it once at least one LED name
    /// is recorded; it is cleared on reactivation or when an LED reports itself on.
    /// </summary>
    private static bool wereLEDsDeactivated;

    /// <summary>
    /// Backing flags for the radio buttons. The setters keep LED/External opposite and
    /// Gated/Continuous opposite, and Device_PropertyChanged overwrites all four from
    /// ActualLampMode.
    /// </summary>
    private bool isLEDChecked;
    private bool isExternalChecked;
    private bool isGatedChecked;
    private bool isContinuousChecked;

    /// <summary>
    /// Cached template, built on the first read of ControlTemplate and reused afterwards.
    /// </summary>
    private DataTemplate controlTemplate;

    /// <summary>
    /// Callback received in ActivateDirectDevice. ColibriViewModel_PropertyChanged uses it to
    /// switch the track's selected direct device when a LampMode change belongs to the other entry.
    /// </summary>
    private System.Action<ComponentId> setSelectedDirectDevice;
    /// <summary>
    /// Last selection passed to FillForcedActivatedDevices, which ColibriViewModel_PropertyChanged
    /// compares against.
    /// </summary>
    private ComponentId currentlySelectedDirectDevice;
    /// <summary>
    /// True while AdaptDeviceManager or the connect sequence sets the mode itself, so that
    /// ColibriViewModel_PropertyChanged does not feed those changes back through the selection
    /// callback.
    /// </summary>
    private bool isColibriViewModelPropertyChangedHandlerBlocked = false;

    #endregion fields

    #region constructor

    /// <summary>
    /// Creates a new instance of this type.
    /// </summary>
    public ColibriViewModel()
    {
      // Lamp initialization may finish before or after construction. If it is already done, the
      // completion work runs at once; otherwise it waits for the event. IsExternalSwitchAvailable
      // depends on LampHelper.ColibriAttachedLamp, which is only meaningful after initialization.
      if (LampHelper.Instance.AllLampsInitialized)
      {
        OnPropertyChanged("IsExternalSwitchAvailable");
        EstablishHXP120ShutterConnection();
      }
      else
      {
        LampHelper.Instance.AllLampInitializationsCompleted += LampHelper_AllLampInitializationsCompleted;
      }
    }

    #endregion constructor

    #region properties

    #region DeviceWrapper properties

    /// <summary>
    /// Used to inform the user about LEDs, which were deactivated in ForcedColibri configuration.
    /// </summary>
    public bool WereLEDsDeactivated
    {
      // Reads the static flag, so every instance reports the same value.
      get { return ColibriViewModel.wereLEDsDeactivated; }
    }

    /// <summary>
    /// The actual hardware device instance associated to this instance.
    /// </summary>
    public new Colibri Device
    {
      // The cast requires base.Device to hold a Colibri or null; any other device type throws
      // InvalidCastException here.
      get { return (Colibri)base.Device; }
      set { base.Device = value; }
    }

    /// <summary>
    /// The Colibri configuration
    /// </summary>
    public ColibriConfiguration Configuration
    {
      // Dereferences Device without a check. Header and IsShutterAvailable test Device for null
      // before reaching this getter.
      get { return Device.Configuration; }
    }

    /// <summary>
    /// The colibri name taken from its configuration.
    /// </summary>
    public override string Header
    {
      get 
      { 
        // Returns the fixed name "Colibri" while no device is assigned.
        if (Device != null)
        {
          return Device.Configuration.Name;
        }
        return "Colibri";
      }
    }

    /// <summary>
    /// Whether LED one is considered to emit light or not.
    /// This is true if the LED one is set to be on
    /// and its intensity is greater than zero percent and the Colibri is set to LED or gated mode.
    /// </summary>
    public bool IsLED1LightEmitting
    {
      get
      {
        // Uses the Actual values, so the result reflects what the device reports rather than what
        // was requested. For example, enabled at intensity 0 gives false, and enabled at intensity
        // 0.5 in external mode also gives false.
        if (ActualIsLED1Enabled && ActualLED1Intensity > 0 && (ActualLampMode == ColibriMode.LampMode || ActualLampMode == ColibriMode.GatedMode))
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Whether LED one is enabled or not.
    /// </summary>
    public bool IsLED1Enabled
    {
      get { return Device.IsLED1Enabled; }
      // Writes the requested state and sends it with ApplyDevice. It does this on every
      // assignment, including one that does not change the value.
      set
      {
        Device.IsLED1Enabled = value;
        ApplyDevice();
      }
    }

    /// <summary>
    /// Whether LED one is enabled or not.
    /// </summary>
    public bool ActualIsLED1Enabled
    {
      // Read-back value. Its changes reach the UI through Device_PropertyChanged, which also
      // refreshes IsLED1LightEmitting and IsOn.
      get { return Device.ActualIsLED1Enabled; }
    }

    /// <summary>
    /// Whether LED two is considered to emit light or not.
    /// This is true if the LED two is set to be on
    /// and its intensity is greater than zero percent and the Colibri is set to LED or gated mode.
    /// </summary>
    public bool IsLED2LightEmitting
    {
      get
      {
        if (ActualIsLED2Enabled && ActualLED2Intensity > 0 && (ActualLampMode == ColibriMode.LampMode || ActualLampMode == ColibriMode.GatedMode))
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Whether LED two is enabled or not.
    /// </summary>
    public bool IsLED2Enabled
    {
      get { return Device.IsLED2Enabled; }
      set
      {
        // The guard skips ApplyDevice when the requested state already equals the value being set.
        // LED3 and LED4 below follow the same pattern.
        if (Device.IsLED2Enabled != value)
        {
          Device.IsLED2Enabled = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Whether LED two is enabled or not.
    /// </summary>
    public bool ActualIsLED2Enabled
    {
      get { return Device.ActualIsLED2Enabled; }
    }

    /// <summary>
    /// Whether LED three is considered to emit light or not.
    /// This is true if the LED three is set to be on
    /// and its intensity is greater than zero percent and the Colibri is set to LED or gated mode.
    /// </summary>
    public bool IsLED3LightEmitting
    {
      get
      {
        if (ActualIsLED3Enabled && ActualLED3Intensity > 0 && (ActualLampMode == ColibriMode.LampMode || ActualLampMode == ColibriMode.GatedMode))
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Whether LED three is enabled or not.
    /// </summary>
    public bool IsLED3Enabled
    {
      get { return Device.IsLED3Enabled; }
      set
      {
        if (Device.IsLED3Enabled != value)
        {
          Device.IsLED3Enabled = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Whether LED three is enabled or not.
    /// </summary>
    public bool ActualIsLED3Enabled
    {
      get { return Device.ActualIsLED3Enabled; }
    }

    /// <summary>
    /// Whether LED four is considered to emit light or not.
    /// This is true if the LED four is set to be on
    /// and its intensity is greater than zero percent and the Colibri is set to LED or gated mode.
    /// </summary>
    public bool IsLED4LightEmitting
    {
      get
      {
        if (ActualIsLED4Enabled && ActualLED4Intensity > 0 && (ActualLampMode == ColibriMode.LampMode || ActualLampMode == ColibriMode.GatedMode))
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Whether LED four is enabled or not.
    /// </summary>
    public bool IsLED4Enabled
    {
      get { return Device.IsLED4Enabled; }
      set
      {
        if (Device.IsLED4Enabled != value)
        {
          Device.IsLED4Enabled = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Whether LED four is enabled or not.
    /// </summary>
    public bool ActualIsLED4Enabled
    {
      get { return Device.ActualIsLED4Enabled; }
    }

    /// <summary>
    /// Property for the factor to which the LED one intensity is up to the maximum
    /// of the parameter value of ActualLED1Intensity.
    /// </summary>
    public double LED1Intensity
    {
      get { return Device.LED1Intensity; }
      set
      {
        // Intensity setters pass true to ApplyDevice, unlike the switch, mode and shutter setters.
        // The value is a factor of the maximum intensity, and the device's actual intensity counts
        // as emitting when above 0.
        if (Device.LED1Intensity != value)
        {
          Device.LED1Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    /// <summary>
    /// Property for the factor to which the LED two intensity is up to the maximum
    /// of the parameter value of ActualLED2Intensity.
    /// </summary>
    public double LED2Intensity
    {
      get { return Device.LED2Intensity; }
      set
      {
        if (Device.LED2Intensity != value)
        {
          Device.LED2Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    /// <summary>
    /// Property for the factor to which the LED three intensity is up to the maximum
    /// of the parameter value of ActualLED3Intensity.
    /// </summary>
    public double LED3Intensity
    {
      get { return Device.LED3Intensity; }
      set
      {
        if (Device.LED3Intensity != value)
        {
          Device.LED3Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    /// <summary>
    /// Property for the factor to which the LED four intensity is up to the maximum
    /// of the parameter value of ActualLED4Intensity.
    /// </summary>
    public double LED4Intensity
    {
      get { return Device.LED4Intensity; }
      set
      {
        if (Device.LED4Intensity != value)
        {
          Device.LED4Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    /// <summary>
    /// The actual factor, to which the LED one intensity is up to the
    /// maxmimum.
    /// </summary>
    public double ActualLED1Intensity
    {
      // Read by IsLED1LightEmitting, where any value above 0 counts as light.
      get { return Device.ActualLED1Intensity; }
    }

    /// <summary>
    /// The actual factor, to which the LED two intensity is up to the
    /// maxmimum.
    /// </summary>
    public double ActualLED2Intensity
    {
      get { return Device.ActualLED2Intensity; }
    }

    /// <summary>
    /// The actual factor, to which the LED three intensity is up to the
    /// maxmimum.
    /// </summary>
    public double ActualLED3Intensity
    {
      get { return Device.ActualLED3Intensity; }
    }

    /// <summary>
    /// The actual factor, to which the LED four intensity is up to the
    /// maxmimum.
    /// </summary>
    public double ActualLED4Intensity
    {
      get { return Device.ActualLED4Intensity; }
    }

    /// <summary>
    /// The lamp mode of the Colibri. It can be LED, external or gated.
    /// </summary>
    public ColibriMode LampMode
    {
      get { return Device.LampMode; }
      set
      {
        // Writes and applies only on a real change. ColibriViewModel_PropertyChanged reacts to a
        // "LampMode" notification of this view model by possibly switching the selected direct
        // device.
        if (Device.LampMode != value)
        {
          Device.LampMode = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// The actual lamp mode of the Colibri. It can be LED, external or gated.
    /// </summary>
    public ColibriMode ActualLampMode
    {
      get { return Device.ActualLampMode; }
    }

    /// <summary>
    /// Whether the external shutter is available or not.
    /// </summary>
    public bool IsShutterAvailable
    {
      get
      {
        // The short-circuit order matters, because the Configuration getter dereferences Device
        // and would throw when it is null.
        return Device != null && Configuration != null && Configuration.Shutter != null && Configuration.Shutter.IsAvailable;
      }
    }

    /// <summary>
    /// True if the external switch is available or false if not
    /// </summary>
    public bool IsExternalSwitchAvailable
    {
      get
      {
        // True once LampHelper names a lamp attached to the Colibri; it stays false until lamp
        // initialization provides one.
        return !ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp);
      }
    }

    /// <summary>
    /// States the header for the external shutter button.
    /// </summary>
    public string ExternalShutterHeader
    {
      get
      {
        // Text follows ActualIsClosed and is refreshed when the device reports "ActualIsClosed".
        if (ActualIsClosed)
        {
          return "Closed";
        }
        return "Open";
      }
    }

    /// <summary>
    /// Whether the external shutter is opened or closed.
    /// </summary>
    public bool IsClosed
    {
      get { return Device.IsClosed; }
      set
      {
        if (Device.IsClosed != value)
        {
          Device.IsClosed = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Whether the external shutter is actually opened or closed.
    /// </summary>
    public bool ActualIsClosed
    {
      get { return Device.ActualIsClosed; }
    }

    /// <summary>
    /// Whether the LED radio button is checked or not.
    /// </summary>
    public bool IsLEDChecked
    {
      get
      {
        return isLEDChecked;
      }
      set
      {
        // The change guard, together with writing the opposite flag through its field rather than
        // its property, prevents the two setters from calling each other endlessly. Only the flag
        // that becomes true sets LampMode. For example, IsLEDChecked = false only marks External
        // as checked and leaves the mode unchanged.
        if (isLEDChecked != value)
        {
          isLEDChecked = value;
          OnPropertyChanged("IsLEDChecked");

          isExternalChecked = !isLEDChecked;
          OnPropertyChanged("IsExternalChecked");

          if (isLEDChecked)
          {
            LampMode = ColibriMode.LampMode;
          }
        }
      }
    }

    /// <summary>
    /// Whether the actual LED radio button is checked or not.
    /// </summary>
    public bool ActualIsLEDChecked
    {
      // True only when both the requested and the device-reported mode are LampMode, so a request
      // the device has not yet confirmed gives false.
      get { return ActualLampMode == ColibriMode.LampMode && LampMode == ColibriMode.LampMode; }
    }

    /// <summary>
    /// Whether the external radio button is checked or not.
    /// </summary>
    public bool IsExternalChecked
    {
      get
      {
        return isExternalChecked;
      }
      set
      {
        if (isExternalChecked != value)
        {
          isExternalChecked = value;
          OnPropertyChanged("IsExternalChecked");

          isLEDChecked = !isExternalChecked;
          OnPropertyChanged("IsLEDChecked");

          if (isExternalChecked)
          {
            LampMode = ColibriMode.ExternalMode;
          }
        }
      }
    }
    
    /// <summary>
    /// Whether the gated radio button is checked or not.
    /// </summary>
    public bool IsGatedChecked
    {
      get { return isGatedChecked; }
      set
      {
        // Same pairing as the LED/External setters. Only becoming true selects GatedMode.
        if (isGatedChecked != value)
        {
          isGatedChecked = value;
          OnPropertyChanged("IsGatedChecked");

          isContinuousChecked = !isGatedChecked;
          OnPropertyChanged("IsContinuousChecked");

          if (isGatedChecked)
          {
            LampMode = ColibriMode.GatedMode;
          }
        }
      }
    }
    
    /// <summary>
    /// Whether the continuous radio button is checked or not.
    /// </summary>
    public bool IsContinuousChecked
    {
      get { return isContinuousChecked; }
      set
      {
        // This setter has no change guard, so every assignment raises both notifications.
        // Assigning true also requests LampMode, and the LampMode setter skips applying when the
        // mode is already set.
        isContinuousChecked = value;
        OnPropertyChanged("IsContinuousChecked");

        isGatedChecked = !isContinuousChecked;
        OnPropertyChanged("IsGatedChecked");

        if (isContinuousChecked)
        {
          LampMode = ColibriMode.LampMode;
        }
      }
    }
    #region Colibri Lightpath Button


    /// <summary>
    /// True if the Colibri is on
    /// </summary>
    public bool IsOn
    {
      // True as soon as any one LED emits. Device_PropertyChanged raises IsOn whenever a single
      // LED's actual state or intensity changes.
      get { return IsLED1LightEmitting || IsLED2LightEmitting || IsLED3LightEmitting || IsLED4LightEmitting; }
    }

    #endregion Colibri Lightpath Button

    #region IDirect Device 
    
    /// <summary>
    /// This property returns the name of this DirectDevice.
    /// </summary>
    public string DirectDeviceDisplayName { get { return Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceColibri", "Colibri"); } }

    /// <summary>
    /// This property returns the componend id for this DirectDevice.
    /// </summary>
    public ComponentId DirectDeviceId { get { return ComponentIds.Colibri; } }

    /// <summary>
    /// This DataTemplate represents the UI for the DirectDevice in a TrackControl.
    /// </summary>
    public DataTemplate ControlTemplate
    {
        get
        {
          // Built lazily once per instance; later reads return the same template.
          if (controlTemplate == null)
          {
            controlTemplate = CreateControlTemplate();
          }
          
          return controlTemplate;
        }
    }

    #endregion IDirect Device 

    #endregion DeviceWrapper properties
    #endregion properties

    #region public methods

    /// <summary>
    /// Deactivates all LEDs of the Colibri device.
    /// </summary>
    public void DeactivateAllLEDs()
    {
      // The shared list is created lazily on the first call.
      if (ColibriViewModel.deactivatedLEDs == null)
      {
        ColibriViewModel.deactivatedLEDs = new List<string>();
      }

      // Only LEDs the device reports as on are recorded and switched off, and each name is added
      // at most once. Example: with LED1 and LED3 on, the list becomes {"LED1","LED3"} and both
      // are set off.
      if (Device.ActualIsLED1Enabled)
      {
        if (!ColibriViewModel.deactivatedLEDs.Contains("LED1"))
        {
          ColibriViewModel.deactivatedLEDs.Add("LED1");
        }
        Device.IsLED1Enabled = false;
      }
      if (Device.ActualIsLED2Enabled)
      {
        if (!ColibriViewModel.deactivatedLEDs.Contains("LED2"))
        {
          ColibriViewModel.deactivatedLEDs.Add("LED2");
        }
        Device.IsLED2Enabled = false;
      }
      if (Device.ActualIsLED3Enabled)
      {
        if (!ColibriViewModel.deactivatedLEDs.Contains("LED3"))
        {
          ColibriViewModel.deactivatedLEDs.Add("LED3");
        }
        Device.IsLED3Enabled = false;
      }
      if (Device.ActualIsLED4Enabled)
      {
        if (!ColibriViewModel.deactivatedLEDs.Contains("LED4"))
        {
          ColibriViewModel.deactivatedLEDs.Add("LED4");
        }
        Device.IsLED4Enabled = false;
      }
      // The count refers to the shared list. A second call with every LED already off still
      // continues if names from an earlier, not yet reactivated call remain.
      if (ColibriViewModel.deactivatedLEDs.Count == 0)
      {
        return;
      }
      // Sends all disabled states in one ApplyDevice before the parameter subsets are marked.
      ApplyDevice();

      // Sets IsActivated on the four LED parameter collections of the target group and leaves
      // every other collection as it is.
      foreach (ParameterCollection subset in (Device).TargetParameterGroup)
      {
        if (subset.Id == ComponentIds.LED1 || subset.Id == ComponentIds.LED2 || subset.Id == ComponentIds.LED3 || subset.Id == ComponentIds.LED4)
        {
          subset.IsActivated = true;
        }
      }
      // The static flag lets every instance's notice show that LEDs were switched off.
      ColibriViewModel.wereLEDsDeactivated = true;
      OnPropertyChanged("WereLEDsDeactivated");
    }

    /// <summary>
    /// Reactivates the LEDs of the Colibri device which were activated at the
    /// moment of the last call of DeactivateAllLEDs().
    /// </summary>
    public void ReactivateLEDs()
    {
      // Restores only when names are recorded and the device reports all four LEDs off. If any LED
      // is already on, nothing is restored and the list is kept, although Device_PropertyChanged
      // clears it when an LED reports on.
      if (ColibriViewModel.deactivatedLEDs == null || ColibriViewModel.deactivatedLEDs.Count == 0 || Device.ActualIsLED1Enabled || Device.ActualIsLED2Enabled || Device.ActualIsLED3Enabled || Device.ActualIsLED4Enabled)
      {
        return;
      }

      // Each recorded name maps to its LED setter; an unrecognized name is ignored.
      foreach (string led in ColibriViewModel.deactivatedLEDs)
      {
        if (led == "LED1")
        {
          Device.IsLED1Enabled = true;
        }
        else
        {
          if (led == "LED2")
          {
            Device.IsLED2Enabled = true;
          }
          else
          {
            if (led == "LED3")
            {
              Device.IsLED3Enabled = true;
            }
            else
            {
              if (led == "LED4")
              {
                Device.IsLED4Enabled = true;
              }
            }
          }
        }
      }
      // A single ApplyDevice sends all restored LEDs at once.
      ApplyDevice();

      // Emptied so that the next DeactivateAllLEDs records only the LEDs that are on at that
      // moment.
      ColibriViewModel.deactivatedLEDs.Clear();
      ColibriViewModel.wereLEDsDeactivated = false;
      OnPropertyChanged("WereLEDsDeactivated");
    }

    #region IDirect Device

    /// <summary>
    /// This method activates this DirectDevice
    /// </summary>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, System.Action<ComponentId> setSelectedDirectDevice)
    { 
      // Stored before any check, so the callback is kept even when activation returns false.
      this.setSelectedDirectDevice = setSelectedDirectDevice;

      if (Device == null)
      {
        Device = new Colibri();
      }
      Device.IsActivated = true;

      // Disconnects and resets the parameters before reconnecting through the given manager.
      Device.Disconnect();
      Device.ResetParameters();

      bool result = false;
      // Connects only when a microscope exists, it has the device's primary component and a
      // manager was given. Otherwise Device is cleared and false is returned.
      if (Microscope.Instance != null && Microscope.Instance.HasDevice(Device.ComponentId.Primary) && deviceManager != null)
      {
        result = true;
        // The order matters. BeforeConnectLogic detaches and blocks
        // ColibriViewModel_PropertyChanged, ConnectComplete connects, and AfterConnectLogic
        // re-attaches it, so mode notifications raised while connecting never trigger the
        // selection callback. RaiseAllPropertiesChanged then refreshes every binding.
        BeforeConnectLogic(deviceManager);
        Device.ConnectComplete(deviceManager);
        AfterConnectLogic(deviceManager);
        RaiseAllPropertiesChanged();
      }
      else
      {
        Device = null;
      }

      return result;
    }

    /// <summary>
    /// This method adds this DirectDevice to the directDevices List.
    /// </summary>
    public void AddToDirectDevices(MetadataListItemCollection directDevices)
    {
      // Adds the Colibri entry only if it is missing, so repeated calls do not duplicate it.
      if (directDevices.GetAtValue(DirectDeviceId) == null)
      {
        directDevices.Add(new MetadataListItem(DirectDeviceId, DirectDeviceDisplayName) );
      }
      // Adds a second, "Colibri External" entry for the attached lamp, but only when a lamp is
      // attached, the HXP120 shutter is not configured after the Colibri, and the lamp is not
      // already listed.
      if (!ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp) && !LampHelper.Instance.IsHXP120ShutterAfterColibri && directDevices.GetAtValue(LampHelper.Instance.ColibriAttachedLamp) == null)
      {
        directDevices.Add(new MetadataListItem(LampHelper.Instance.ColibriAttachedLamp, Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceColibriExternal", "Colibri External")));
      }
    }

    /// <summary>
    /// Adds forced activated devices to ForcedActivatedDevices list.
    /// </summary>
    /// <param name="selectedDirectDevice">The currently selected DirectDevice, represented by its componentId.</param>
    /// <param name="deviceManager">The device manager.</param>
    /// <param name="otherDirectDevices">The list of the other direct devices.</param>
    public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      // Stored even when the manager is not a HardwareSetting.
      this.currentlySelectedDirectDevice = selectedDirectDevice;
      
      HardwareSetting hardwareSetting = deviceManager as HardwareSetting;
      // Only a HardwareSetting carries ForcedActivatedDevices; any other manager is left
      // untouched.
      if (hardwareSetting == null)
      {
        return;
      }

      // Both the Colibri entry and the attached-lamp entry put the Colibri's own id into the list,
      // and they add it only once.
      if (selectedDirectDevice == DirectDeviceId || selectedDirectDevice == LampHelper.Instance.ColibriAttachedLamp)
      {
        if (!hardwareSetting.ForcedActivatedDevices.Contains(DirectDeviceId))
        {
          hardwareSetting.ForcedActivatedDevices.Add(DirectDeviceId);
        }
      }
    }

    /// <summary>
    /// This method is used to adapt devicemanager (for example unselect activated by user devices, set selected device IsActivated, ...).
    /// </summary>
    /// <param name="selectedDirectDevice">The selected DirectDevice</param>
    /// <param name="deviceManager">The DeviceManager</param>
    /// <param name="otherDirectDevices">The other DirectDevices</param>
    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      // The "Standard" selection leaves activation and device state unchanged.
      if (selectedDirectDevice.Id == "Standard")
      {
        return;
      }

      // Colibri selected: the device is forced active, set to LED mode, has previously
      // switched-off LEDs restored (ReactivateLEDs applies those itself) and has its shutter
      // closed if available. The mode and shutter are written to Device directly, and the single
      // Device.Apply sends them. The block flag keeps the resulting mode change from calling the
      // selection callback.
      if (selectedDirectDevice == DirectDeviceId)
      {
        IsActivationForced = true;
        IsActivated = true;
        isColibriViewModelPropertyChangedHandlerBlocked = true;
        Device.LampMode = ColibriMode.LampMode;
        ReactivateLEDs();
        if (Configuration.Shutter.IsAvailable)
        {
          Device.IsClosed = true;
        }
        Device.Apply();
        isColibriViewModelPropertyChangedHandlerBlocked = false;
      }
      else
      {
        // Attached lamp selected: the LEDs are switched off and recorded for later reactivation,
        // the device goes to external mode, the shutter opens if available, and Device.Apply sends
        // the changes, again with the callback blocked.
        if (selectedDirectDevice == LampHelper.Instance.ColibriAttachedLamp)
        {
          IsActivationForced = true;
          IsActivated = true;
          isColibriViewModelPropertyChangedHandlerBlocked = true;
          DeactivateAllLEDs();
          Device.LampMode = ColibriMode.ExternalMode;
          if (Configuration.Shutter.IsAvailable)
          {
            Device.IsClosed = false;
          }
          Device.Apply();
          isColibriViewModelPropertyChangedHandlerBlocked = false;
        }
        else
        {
          // Any other selection releases the forced activation and deactivates the device.
          IsActivationForced = false;
          IsActivated = false;
        }
      }
    }

    #endregion IDirect Device

    #endregion public methods

    #region protected methods

    /// <summary>
    /// Occurs, when a new hardware device has been assigned to this view model.
    /// </summary>
    protected override void OnDeviceChanged()
    {
      base.OnDeviceChanged();

      // Without an attached lamp there is no external option, so the LED radio is selected by
      // default. Going through the property setter also requests LampMode.
      if (!isLEDChecked && ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp))
      {
        IsLEDChecked = true;
      }

      OnPropertyChanged("IsShutterAvailable");
      OnPropertyChanged("IsExternalSwitchAvailable");
      // Repeated for each newly assigned device. The remove-then-add subscription inside
      // EstablishHXP120ShutterConnection keeps a single handler.
      EstablishHXP120ShutterConnection();
    }

    /// <summary>
    /// Called when a property on Device PropertyChanged.
    /// Update the ViewModel because they may have a new value.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Device_PropertyChanged(sender, e);

      // An LED reported as switched on invalidates the recorded deactivation. Clearing it stops
      // ReactivateLEDs from later restoring an outdated set and hides the notice.
      if ((e.PropertyName.Equals("ActualIsLED1Enabled", StringComparison.Ordinal) && Device.ActualIsLED1Enabled) ||
        (e.PropertyName.Equals("ActualIsLED2Enabled", StringComparison.Ordinal) && Device.ActualIsLED2Enabled) ||
        (e.PropertyName.Equals("ActualIsLED3Enabled", StringComparison.Ordinal) && Device.ActualIsLED3Enabled) ||
        (e.PropertyName.Equals("ActualIsLED4Enabled", StringComparison.Ordinal) && Device.ActualIsLED4Enabled))
      {
        if (ColibriViewModel.deactivatedLEDs != null)
        {
          ColibriViewModel.deactivatedLEDs.Clear();
        }
        ColibriViewModel.wereLEDsDeactivated = false;
        OnPropertyChanged("WereLEDsDeactivated");
      }

      // An empty property name is treated as "everything changed" and triggers a resync. Writing
      // the fields directly, not through the setters, keeps this sync from sending a LampMode
      // request back to the device. Mapping: LampMode gives LED+Continuous, ExternalMode gives
      // External+Continuous, and GatedMode gives LED+Gated; any other value leaves the flags
      // unchanged.
      if (e.PropertyName.Equals("ActualLampMode", StringComparison.Ordinal) || e.PropertyName.Equals(string.Empty, StringComparison.Ordinal))
      {
        if (ActualLampMode == ColibriMode.LampMode)
        {
          isLEDChecked = true;
          OnPropertyChanged("IsLEDChecked");

          isExternalChecked = false;
          OnPropertyChanged("IsExternalChecked");

          isContinuousChecked = true;
          OnPropertyChanged("IsContinuousChecked");

          isGatedChecked = false;
          OnPropertyChanged("IsGatedChecked");
        }
        else
        {
          if (ActualLampMode == ColibriMode.ExternalMode)
          {
            isLEDChecked = false;
            OnPropertyChanged("IsLEDChecked");

            isExternalChecked = true;
            OnPropertyChanged("IsExternalChecked");

            isContinuousChecked = true;
            OnPropertyChanged("IsContinuousChecked");

            isGatedChecked = false;
            OnPropertyChanged("IsGatedChecked");
          }
          else
          {
            if (ActualLampMode == ColibriMode.GatedMode)
            {
              isGatedChecked = true;
              OnPropertyChanged("IsGatedChecked");

              isContinuousChecked = false;
              OnPropertyChanged("IsContinuousChecked");

              isLEDChecked = true;
              OnPropertyChanged("IsLEDChecked");

              isExternalChecked = false;
              OnPropertyChanged("IsExternalChecked");
            }
          }
        }

        OnPropertyChanged("ActualIsLEDChecked");
        OnPropertyChanged("IsLED1LightEmitting");
        OnPropertyChanged("IsLED2LightEmitting");
        OnPropertyChanged("IsLED3LightEmitting");
        OnPropertyChanged("IsLED4LightEmitting");
        OnPropertyChanged("IsOn");

        // Returns here, so the later checks are skipped for a mode or empty-name notification. The
        // emitting flags are already raised above.
        return;
      }

      // Enabled or intensity changes of one LED refresh that LED's emitting flag and IsOn. The
      // first matching block returns.
      if (e.PropertyName.Equals("ActualIsLED1Enabled", StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED1Intensity", StringComparison.Ordinal))
      {
        OnPropertyChanged("IsLED1LightEmitting");
        OnPropertyChanged("IsOn");
        return;
      }

      if (e.PropertyName.Equals("ActualIsLED2Enabled", StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED2Intensity", StringComparison.Ordinal))
      {
        OnPropertyChanged("IsLED2LightEmitting");
        OnPropertyChanged("IsOn");
        return;
      }

      if (e.PropertyName.Equals("ActualIsLED3Enabled", StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED3Intensity", StringComparison.Ordinal))
      {
        OnPropertyChanged("IsLED3LightEmitting");
        OnPropertyChanged("IsOn");
        return;
      }

      if (e.PropertyName.Equals("ActualIsLED4Enabled", StringComparison.Ordinal) || e.PropertyName.Equals("ActualLED4Intensity", StringComparison.Ordinal))
      {
        OnPropertyChanged("IsLED4LightEmitting");
        OnPropertyChanged("IsOn");
        return;
      }

      // Only the header text depends on the shutter's actual state.
      if (e.PropertyName.Equals("ActualIsClosed", StringComparison.Ordinal))
      {
        OnPropertyChanged("ExternalShutterHeader");
        return;
      }

      if (e.PropertyName.Equals("Configuration"))
      {
        // A new configuration without a shutter and without an attached lamp leaves only LED mode,
        // so the LED radio is selected, which also requests LampMode.
        if (!IsShutterAvailable && !isLEDChecked && ComponentId.IsNullOrEmpty(LampHelper.Instance.ColibriAttachedLamp))
        {
          IsLEDChecked = true;
        }

        OnPropertyChanged("IsShutterAvailable");
        OnPropertyChanged("IsExternalSwitchAvailable");
      }
    }

    /// <summary>
    /// Configures data for LightPathButtonBehaviour.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.AdvancedPopup;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ColibriControl";
      // Remove-then-add keeps exactly one handler when this initialization runs more than once.
      LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
      LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightColibri");
      LightPathButtonInformation.PopupHeadline = "Colibri";
    }

    /// <summary>
    /// Fills into this SubsettableDeviceViewModels collection of ParameterCollections all
    /// ParameterCollections of its SubDeviceViewModels and the implemented device.
    /// </summary>
    protected override void FillSubsettableParameters()
    {
      // The base entries are filled first, and the entries below are added to the same collection.
      base.FillSubsettableParameters();

      // Without a device or configuration, nothing is added beyond what the base filled.
      if (Device == null || Configuration == null)
      {
        return;
      }

      // Keys are built from the wavelength, so a wavelength of 470 gives "LED 470". Two LEDs with
      // the same wavelength share a key, and the later one replaces the earlier entry.
      if (Configuration.LED1 != null && Configuration.LED1.IsAvailable)
      {
        // A subset is added only when the target group actually contains the LED's collection.
        ParameterCollection LED1 = Device.TargetParameterGroup.Find(ComponentIds.LED1);
        if (LED1 != null)
        {
          SubsettableParameters["LED " + Configuration.LED1.Wavelength] = new ParametersSubset(LED1);
        }
      }

      if (Configuration.LED2 != null && Configuration.LED2.IsAvailable)
      {
        ParameterCollection LED2 = Device.TargetParameterGroup.Find(ComponentIds.LED2);
        if (LED2 != null)
        {
          SubsettableParameters["LED " + Configuration.LED2.Wavelength] = new ParametersSubset(LED2);
        }
      }

      if (Configuration.LED3 != null && Configuration.LED3.IsAvailable)
      {
        ParameterCollection LED3 = Device.TargetParameterGroup.Find(ComponentIds.LED3);
        if (LED3 != null)
        {
          SubsettableParameters["LED " + Configuration.LED3.Wavelength] = new ParametersSubset(LED3);
        }
      }

      if (Configuration.LED4 != null && Configuration.LED4.IsAvailable)
      {
        ParameterCollection LED4 = Device.TargetParameterGroup.Find(ComponentIds.LED4);
        if (LED4 != null)
        {
          SubsettableParameters["LED " + Configuration.LED4.Wavelength] = new ParametersSubset(LED4);
        }
      }

      // The device's own collection is listed under "Mode" and the shutter collection under "Ext.
      // Shutter".
      if (Configuration.IsAvailable)
      {
        ParameterCollection Colibri = Device.TargetParameterGroup.Find(ComponentIds.Colibri);
        if (Colibri != null)
        {
          SubsettableParameters["Mode"] = new ParametersSubset(Colibri);
        }
      }

      if (Configuration.Shutter != null && Configuration.Shutter.IsAvailable)
      {
        ParameterCollection Shutter = Device.TargetParameterGroup.Find(ComponentIds.FLLEDShutter);
        if (Shutter != null)
        {
          SubsettableParameters["Ext. Shutter"] = new ParametersSubset(Shutter);
        }
      }

      // Called only after every entry above has been added.
      CompleteFillSubsettableParameters(); 
    }

    /// <summary>
    /// Sets up bindings, visibility and resources of IconCreated.
    /// </summary>
    /// <param name="sender">Not relevant.</param>
    /// <param name="e">Not relevant</param>
    private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
    {
      // Only PathOfLightColibri icons are handled; any other sender is ignored.
      PathOfLightColibri icon = sender as PathOfLightColibri;
      if (icon == null)
      {
        return;
      }

      // All bindings use this view model as their source. IsOn drives the icon's on state.
      Binding binding = new Binding();
      binding.Source = this;
      binding.Path = new PropertyPath("IsOn");
      icon.SetBinding(PathOfLightColibri.IsOnProperty, binding);

      // LED colours come from the configured wavelengths through WavelengthToBrush. The paths pass
      // through Configuration, so they update when Configuration is notified.
      Binding binding1 = new Binding();
      binding1.Source = this;
      binding1.Converter = ValueConverters.WavelengthToBrush;
      binding1.Path = new PropertyPath("Configuration.LED1.Wavelength");
      icon.SetBinding(PathOfLightColibri.Color1Property, binding1);

      Binding binding2 = new Binding();
      binding2.Source = this;
      binding2.Converter = ValueConverters.WavelengthToBrush;
      binding2.Path = new PropertyPath("Configuration.LED2.Wavelength");
      icon.SetBinding(PathOfLightColibri.Color2Property, binding2);

      Binding binding3 = new Binding();
      binding3.Source = this;
      binding3.Converter = ValueConverters.WavelengthToBrush;
      binding3.Path = new PropertyPath("Configuration.LED3.Wavelength");
      icon.SetBinding(PathOfLightColibri.Color3Property, binding3);

      Binding binding4 = new Binding();
      binding4.Source = this;
      binding4.Converter = ValueConverters.WavelengthToBrush;
      binding4.Path = new PropertyPath("Configuration.LED4.Wavelength");
      icon.SetBinding(PathOfLightColibri.Color4Property, binding4);


      // The external and off colours are resource references, so they follow whatever resources
      // are in effect rather than fixed values.
      icon.SetResourceReference(PathOfLightColibri.Color5Property, "PathOfLightColibri_ExternalColor");
      icon.SetResourceReference(PathOfLightColibri.ColorOffProperty, "PathOfLightColibri_LEDOff");

      // Each LED's colour is visible only while that LED emits, and collapsed otherwise.
      Binding binding5 = new Binding();
      binding5.Source = this;
      binding5.Converter = ValueConverters.BoolToVisibilityCollapsed;
      binding5.Path = new PropertyPath("IsLED1LightEmitting");
      icon.SetBinding(PathOfLightColibri.Color1VisibilityProperty, binding5);

      Binding binding6 = new Binding();
      binding6.Source = this;
      binding6.Converter = ValueConverters.BoolToVisibilityCollapsed;
      binding6.Path = new PropertyPath("IsLED2LightEmitting");
      icon.SetBinding(PathOfLightColibri.Color2VisibilityProperty, binding6);

      Binding binding7 = new Binding();
      binding7.Source = this;
      binding7.Converter = ValueConverters.BoolToVisibilityCollapsed;
      binding7.Path = new PropertyPath("IsLED3LightEmitting");
      icon.SetBinding(PathOfLightColibri.Color3VisibilityProperty, binding7);

      Binding binding8 = new Binding();
      binding8.Source = this;
      binding8.Converter = ValueConverters.BoolToVisibilityCollapsed;
      binding8.Path = new PropertyPath("IsLED4LightEmitting");
      icon.SetBinding(PathOfLightColibri.Color4VisibilityProperty, binding8);

      // The external colour follows the External radio flag, not the device-reported mode.
      Binding binding9 = new Binding();
      binding9.Source = this;
      binding9.Converter = ValueConverters.BoolToVisibilityCollapsed;
      binding9.Path = new PropertyPath("IsExternalChecked");
      icon.SetBinding(PathOfLightColibri.Color5VisibilityProperty, binding9);
    }

    /// <summary>
    /// Called when all lamps have been initialized.
    /// </summary>
    /// <param name="sender">Not relevant.</param>
    /// <param name="e">Not relevant</param>
    private void LampHelper_AllLampInitializationsCompleted(object sender, EventArgs e)
    {
      // Runs the same work the constructor does when the lamps are already initialized.
      LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;
      OnPropertyChanged("IsExternalSwitchAvailable");
      EstablishHXP120ShutterConnection();
    }

    /// <summary>
    /// Establishes the connection between the Colibri shutter and the HXP120shutter if it is configured as a shutter after the Colibri.
    /// </summary>
    private void EstablishHXP120ShutterConnection()
    {
      // Looked up by location name. The variable stays null when there is no microscope or no such
      // device.
      Device hXp120Shutter = null;
      if (Microscope.Instance != null)
      {
        hXp120Shutter = Microscope.Instance.GetDeviceByLocation("MTBHXP120Shutter");
      }

      // Subscribes only when the shutter is configured after the Colibri. Remove-before-add keeps
      // one handler across the constructor, the completion event and OnDeviceChanged.
      if (hXp120Shutter != null && LampHelper.Instance.IsHXP120ShutterAfterColibri)
      {
        hXp120Shutter.ActualParametersChangedDelegate -= OnHXP120ShutterActualParametersChanged;
        hXp120Shutter.ActualParametersChangedDelegate += OnHXP120ShutterActualParametersChanged;
      }
    }

    /// <summary>
    /// Called when the HXPshutter actual parameter has changed.
    /// </summary>
    /// <param name="device">The changed device.</param>
    void OnHXP120ShutterActualParametersChanged(Device device)
    {
      // Ignores the call when there is no device, the sender is another component, either device
      // is not managed by DeviceManager.Instance, or the Colibri has no shutter.
      if (Device == null || device == null || device.ComponentId != ComponentIds.HXP120Shutter || Device.DeviceManagerObject != DeviceManager.Instance ||
        device.DeviceManagerObject != DeviceManager.Instance || !Configuration.Shutter.IsAvailable)
      {
        return;
      }

      Parameter hWp120ShutterParameter = device.FindParameter(ComponentIds.HXP120Shutter, "IsClosed", true);
      Parameter colibriShutterParameter = Device.FindParameter(ComponentIds.FLLEDShutter, "IsClosed", true);

      // Copies value and status only when the values differ, then raises ActualIsClosed on the
      // Colibri so Device_PropertyChanged refreshes ExternalShutterHeader. Example: when the
      // HXP120 shutter closes, the Colibri shutter parameter becomes closed and the header reads
      // "Closed".
      if (hWp120ShutterParameter != null && colibriShutterParameter != null && colibriShutterParameter.Value != hWp120ShutterParameter.Value)
      {
        colibriShutterParameter.Value = hWp120ShutterParameter.Value;
        colibriShutterParameter.Status = hWp120ShutterParameter.Status;

        Device.RaisePropertyChanged("ActualIsClosed");
      }
    }

    /// <summary>
    /// Every code which has to be executed before the device gets connected is placed here.
    /// </summary>
    /// <param name="deviceManager">The device of the device manager, which will be connected.</param>
    private void BeforeConnectLogic(IDeviceManager deviceManager)
    {
      // Blocks the handler and detaches it for the duration of the connect.
      isColibriViewModelPropertyChangedHandlerBlocked = true;
      this.PropertyChanged -= ColibriViewModel_PropertyChanged;
    }

    /// <summary>
    /// Every code which has to be executed after the device is connected is placed here.
    /// </summary>
    /// <param name="deviceManager">The device of the device manager, which will be connected.</param>
    private void AfterConnectLogic(IDeviceManager deviceManager)
    {     
      // Remove-before-add prevents a double subscription when activation runs more than once.
      this.PropertyChanged -= ColibriViewModel_PropertyChanged;
      this.PropertyChanged += ColibriViewModel_PropertyChanged;

      isColibriViewModelPropertyChangedHandlerBlocked = false;
    }

    /// <summary>
    /// Called when a property of this view model has been changed.
    /// </summary>
    /// <param name="sender">Not relevant.</param>
    /// <param name="e">Not relevant.</param>
    private void ColibriViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Skipped while AdaptDeviceManager or the connect sequence changes the mode itself.
      if (isColibriViewModelPropertyChangedHandlerBlocked)
      {
        return;
      }

      // Keeps the track's selection in step with a mode chosen in the control. With the Colibri
      // entry selected, switching to ExternalMode selects the attached lamp; with the lamp
      // selected, switching back to LampMode selects the Colibri. GatedMode switches nothing.
      if (e.PropertyName == "LampMode" && setSelectedDirectDevice != null)
      {
        if (currentlySelectedDirectDevice == ComponentIds.Colibri && LampMode == ColibriMode.ExternalMode)
        {
          setSelectedDirectDevice.Invoke(LampHelper.Instance.ColibriAttachedLamp);
        }
        else
        {
          if (currentlySelectedDirectDevice == LampHelper.Instance.ColibriAttachedLamp && LampMode == ColibriMode.LampMode)
          {
            setSelectedDirectDevice.Invoke(ComponentIds.Colibri);
          }
        }
      }
    }
    
    /// <summary>
    /// Creates a new DataTemplate for the DirectDevice in a TrackControl.
    /// </summary>
    /// <returns>A DataTemplate, which represents the UI for the ColibriDevice.</returns>
    private DataTemplate CreateControlTemplate()
    {     
      // Every use of the template builds a ColibriLEDControl whose DataContext is fixed to this
      // view model, whatever item the template is applied to. IsEnabled therefore binds to this
      // view model's IsAlive.
      FrameworkElementFactory colibriControlFactory = new FrameworkElementFactory(typeof(ColibriLEDControl));
      colibriControlFactory.SetValue(FrameworkElement.DataContextProperty, this);
      colibriControlFactory.SetBinding(FrameworkElement.IsEnabledProperty, new Binding("IsAlive"));
      colibriControlFactory.SetValue(ToolTipService.ShowOnDisabledProperty, true);
      // The warning tooltip is enabled only while IsAlive is false, through the inverted binding.
      // ShowOnDisabled lets it appear on the disabled control.
      colibriControlFactory.SetValue(FrameworkElement.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoColibriWarning", "No Colibri device available!"));
      Binding binding = new Binding("IsAlive");
      binding.Converter = ValueConverters.InvertBool;
      colibriControlFactory.SetBinding(ToolTipService.IsEnabledProperty, binding);

      // The template's DataType is this view model's type, and its visual tree is the factory
      // built above.
      DataTemplate dataTemplate = new DataTemplate {DataType = typeof(ColibriViewModel), VisualTree = colibriControlFactory};

      return dataTemplate;
    }

    #endregion protected methods
  }
}
