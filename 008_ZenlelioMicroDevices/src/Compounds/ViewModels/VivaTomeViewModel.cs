/*
 * Presents one optical-sectioning unit's settings to a WPF view and writes the user's choices back
 * to the hardware object. Each setter that changes a setting writes the requested value to Device
 * and calls ApplyDevice. The device then reports Actual* properties, which Device_PropertyChanged
 * maps back to selected list items and change notifications. Neighbouring shutter, grid-changer
 * and filter-changer view models are attached through PerformDependentViewModelsAction and watched
 * for changes that affect the header and the lamp-shutter flag. Status and grid checks drive a
 * warning flag and a tooltip suffix, and both are suppressed while connected to a hardware
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Devices.VivaTome;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
  /// <summary>
  /// The device name string given here is also the one passed to HasDevice in the calibration
  /// checks and used as a key in the light-path mapping.
  /// </summary>
  [DeviceViewModel("VivaTome")]
  public class VivaTomeViewModel : SubsettableDeviceViewModel
  {
    #region Members

    /// <summary>
    /// Both commands are created once in the constructor and never replaced, so bindings to
    /// ToggleShutterCommand and ToggleHXPShutterCommand stay valid for the object's lifetime.
    /// </summary>
    private RelayCommand toggleShutterCommand;
    private RelayCommand toggleHxp120ShutterCommand;
    /// <summary>
    /// A fixed three-item list (On, Off, Auto) built once per instance. Nothing here replaces it,
    /// so IsButtonIlluminationModeAvailable changes only with microscope initialization.
    /// </summary>
    private ObservableCollection<GenericMetaDataModeHelper<VivaTomeLedMode>> buttonIlluminationModes = UpdateButtonIlluminationModes();
    private GenericMetaDataModeHelper<VivaTomeLedMode> selectedButtonIlluminationMode;
    /// <summary>
    /// Live and acquisition get separate instances of the same four-entry list, so each selector
    /// binds to its own items and the selected item of one never belongs to the other list.
    /// </summary>
    private ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>> liveProcessingModes = UpdateImageProcessingModes();
    private GenericMetaDataModeHelper<VivaTomeImageProcessingMode> selectedLiveProcessingMode;
    private ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>> acquisitionProcessingModes = UpdateImageProcessingModes();
    private GenericMetaDataModeHelper<VivaTomeImageProcessingMode> selectedAcquisitionProcessingMode;
    /// <summary>
    /// Starts with only the single "None" entry (value 1). OnDeviceChanged and a Configuration
    /// change rebuild it from the configured maximum.
    /// </summary>
    private ObservableCollection<GenericMetaDataModeHelper<int>> imageAveragingModes = UpdateImageAveragingModes(1);
    private GenericMetaDataModeHelper<int> selectedImageAveragingMode;
    /// <summary>
    /// This instance is kept for the object's lifetime. UpdateOpticalSectionInformation clears and
    /// refills it in place, so views bound to the collection see the new elements without a new
    /// binding.
    /// </summary>
    private ObservableCollection<VivaTomeOpticalSectionInformationElement> opticalSectionInformation = new ObservableCollection<VivaTomeOpticalSectionInformationElement>();
    /// <summary>
    /// Backing flags for the three button-lighting toggles. They are all false until
    /// CheckButtonIlluminationModeDependencies runs; after that, the toggle setters keep exactly
    /// one of them true.
    /// </summary>
    private bool isOnChecked;
    private bool isOffChecked;
    private bool isAutoChecked;
    /// <summary>
    /// A status-to-text lookup with one entry for every declared VivaTomeStatus value, read by
    /// DeviceStatus.
    /// </summary>
    private Dictionary<VivaTomeStatus, GenericMetaDataModeHelper<VivaTomeStatus>> deviceStatuses = UpdateDeviceStatuses();
    private HXP120ShutterViewModel hxp120shutter;
    /// <summary>
    /// The mapping is built per instance by CreateLightPathMapping and exposed unchanged through
    /// LightPathMapping.
    /// </summary>
    private LightPathMapping lightPathMapping = CreateLightPathMapping();
    private VivaTomeShutterViewModel shutter;
    private VivaTomeGridChangerViewModel gridChanger;
    private VivaTomeFilterChangerViewModel filterChanger;
    /// <summary>
    /// Set only by UpdateTooltipSuffix and read by ToolTip. None maps to empty text, so the tooltip
    /// shows the bare device name.
    /// </summary>
    private VivaTomeViewModel.ToolTipMessage tooltipSuffix = VivaTomeViewModel.ToolTipMessage.None;
    private Dictionary<VivaTomeViewModel.ToolTipMessage, GenericMetaDataModeHelper<VivaTomeViewModel.ToolTipMessage>> tooltipMessages = UpdateTooltipMessages();
    /// <summary>
    /// Looked up once in the constructor. ToolTip and Header return it whenever no more specific
    /// text applies.
    /// </summary>
    private string localizedDeviceName;

    #endregion

    #region Constructor

    public VivaTomeViewModel()
    {
      // The commands always run; the toggle methods themselves do nothing while no matching
      // shutter view model is attached.
      toggleShutterCommand = new RelayCommand( c => ToggleShutter() );
      toggleHxp120ShutterCommand = new RelayCommand( c => ToggleHXP120Shutter() );

      localizedDeviceName = Localizer.Instance.GetString( "VivaTomeControl_DeviceName", "VivaTome" );

      // Keeps DataXml, IsMicroscopeInitialized and IsButtonIlluminationModeAvailable current when
      // the microscope initialization state changes after construction.
      Zenlelio.Micro.Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;

      // In case the view model is loaded AFTER the microscope has been initialized already.
      if (Zenlelio.Micro.Devices.DeviceManager.Instance.IsMicroscopeInitialized)
      {
        OnPropertyChanged( "DataXml" );
        OnPropertyChanged( "IsMicroscopeInitialized" );
        OnPropertyChanged( "IsButtonIlluminationModeAvailable" );
      }

      // In case the view model is loaded AFTER the lamps property has been initialized already.
      if (LampHelper.Instance.AllLampsInitialized)
      {
        // Lamp initialization already finished, so the flag is announced at once instead of
        // waiting for an event that has already fired.
        OnPropertyChanged( "IsHXP120ShutterAvailable" );
      }
      else
      {
        // Subscribed only while lamps are still initializing; the handler re-raises
        // IsHXP120ShutterAvailable once all lamps are done.
        LampHelper.Instance.AllLampInitializationsCompleted += LampHelper_AllLampInitializationsCompleted;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Specifies, if the quick calibration window is allowed to be opened.
    /// </summary>
    public static bool CanShowWindowVivaTomeQuickCalibration
    {
      get
      {
        // The quick calibration window has exactly the same preconditions as the full calibration
        // wizard.
        return CanShowVivaTomeCalibrationWizard;
      }
    }

    /// <summary>
    ///   Checks whether the calibration wizard for the VivaTome can be opened or not.
    /// </summary>
    public static bool CanShowVivaTomeCalibrationWizard
    {
      get
      {
        // The && chain short-circuits, so HasDevice is asked only once initialization is reported
        // and a microscope instance exists.
        var deviceManager = Zenlelio.Micro.Devices.DeviceManager.Instance;
        var microscope = Microscope.Instance;
        return deviceManager.IsMicroscopeInitialized && microscope != null && microscope.HasDevice( "VivaTome" );
      }
    }

    /// <summary>
    /// Gets or sets the Device represented by this ViewModel - should only be used as reference type.
    /// </summary>
    public new VivaTomeHardware Device
    {
      // An explicit cast: null passes through, while a device of any other type assigned through
      // the base class throws InvalidCastException here.
      get { return (VivaTomeHardware)base.Device; }
      set { base.Device = value; }
    }

    /// <summary>
    /// Returns the VivaTome configuration object of the device.
    /// </summary>
    public VivaTomeConfiguration Configuration
    {
      // Requires Device to be set; it reads the configuration straight from the hardware object,
      // with no caching.
      get { return Device.Configuration; }
    }

    /// <summary>
    /// Returns the device manager
    /// </summary>
    public IDeviceManager DeviceManager
    {
      get
      {
        // A device-specific manager object takes precedence; without one, the global singleton is
        // used.
        if (Device.DeviceManagerObject == null)
          return Zenlelio.Micro.Devices.DeviceManager.Instance;
        else return Device.DeviceManagerObject;
      }
    }

    /// <summary>
    ///   Stores the complete microscope configuration xml backup
    /// </summary>
    public string DataXml
    {
      get
      {
        // Returns null while either singleton is missing. Otherwise it returns the merged
        // configuration XML, which is built anew on every read.
        if (Zenlelio.Micro.Devices.DeviceManager.Instance == null || Microscope.Instance == null)
          return null;


        return Zenlelio.Micro.Devices.DeviceManager.Instance.GetMergedConfigurationXml();
      }
    }

    /// <summary>
    /// Gets the light path mapping of the VivaTome.
    /// </summary>
    public LightPathMapping LightPathMapping
    {
      get { return lightPathMapping; }
    }

    /// <summary>
    /// Defines the root device ID of the light path control.
    /// </summary>
    public ComponentId RootDeviceId
    {
      get { return ComponentIds.VivaTome; }
    }

    /// <summary>
    /// Returns whether the DeviceManager is already initialized with the microscope type or not.
    /// </summary>
    public bool IsMicroscopeInitialized
    {
      get { return Zenlelio.Micro.Devices.DeviceManager.Instance.IsMicroscopeInitialized; }
    }

    /// <summary>
    /// ICommand to toggle the shutter.
    /// </summary>
    public ICommand ToggleShutterCommand
    {
      get { return toggleShutterCommand; }
    }

    /// <summary>
    /// ICommand to toggle the HXP 120 shutter.
    /// </summary>
    public ICommand ToggleHXPShutterCommand
    {
      get { return toggleHxp120ShutterCommand; }
    }

    /// <summary>
    ///   Gets the view model's tool tip.
    /// </summary>
    public override string ToolTip
    {
      get
      {
        // The suffix is added only when not connected to a hardware setting. Example: with
        // tooltipSuffix CheckGrid, the result is the device name, " - ", then the localized
        // CheckGrid text. With None, the text is empty and only the name is returned.
        string toolTipSuffix = tooltipMessages.ContainsKey( tooltipSuffix ) && !IsConnectedToHardwareSetting
                               ? tooltipMessages[ tooltipSuffix ].MetaData.Text
                               : string.Empty;

        if (string.IsNullOrEmpty( toolTipSuffix ))
          return localizedDeviceName;

        return string.Format( "{0} - {1}", localizedDeviceName, toolTipSuffix );
      }
    }

    /// <summary>
    ///   Gets the header.
    /// </summary>
    public override string Header
    {
      get
      {
        // Falls back to the device name when no filter changer is attached, when there is no
        // configuration, or when the configuration is marked broken.
        if (this.filterChanger == null || Device.Configuration == null || Device.Configuration.IsBroken)
          return localizedDeviceName;

        // The `as` cast turns a selected item that is not a ReflectorConfiguration, or no
        // selection at all, into null, which also yields the device name.
        var filterConfig = filterChanger.SelectedChangerItem as ReflectorConfiguration;

        if (filterConfig == null)
          return localizedDeviceName;

        return filterConfig.Name;
      }
    }

    /// <summary>
    ///   Gets or sets the added hxp 120 shutter.
    /// </summary>
    public HXP120ShutterViewModel HXP120Shutter
    {
      get { return this.hxp120shutter; }
      set
      {
        // Stops listening to the old instance before replacing it, so its property changes no
        // longer reach OnObservedObjectPropertyChanged.
        if (this.hxp120shutter != null)
          StopListening( this.hxp120shutter );

        this.hxp120shutter = value;

        if (this.hxp120shutter != null)
          StartListening( this.hxp120shutter );

        OnPropertyChanged( "HXP120Shutter" );
        // The availability flag is raised as well, because views show the shutter depending on
        // both values.
        OnPropertyChanged( "IsHXP120ShutterAvailable" );
      }
    }

    /// <summary>
    ///   Gets a value indicating whether the hxp 120 shutter is available.
    /// </summary>
    public bool IsHXP120ShutterAvailable
    {
      // Depends only on LampHelper's view of the lamp order, not on whether a shutter view model
      // has been attached.
      get { return LampHelper.Instance.IsHXP120ShutterAfterVivaTome; }
    }

    /// <summary>
    ///   Gets or sets the added parent shutter.
    /// </summary>
    public VivaTomeShutterViewModel Shutter
    {
      get
      {
        return this.shutter;
      }

      set
      {
        // Unlike the lamp shutter and the filter changer, this shutter is stored without
        // subscribing to its changes; only ToggleShutter uses it.
        this.shutter = value;
        OnPropertyChanged( "Shutter" );
      }
    }

    /// <summary>
    ///   Gets or sets the added grid changer.
    /// </summary>
    public VivaTomeGridChangerViewModel GridChanger
    {
      get
      {
        // On first read without an attached grid changer, a standalone view model is created with
        // its own new device, connected, and given the current grid warning.
        if (this.gridChanger == null)
        {
          this.gridChanger = new VivaTomeGridChangerViewModel();
          this.gridChanger.Device = new VivaTomeGridChanger();
          this.gridChanger.Device.ConnectComplete();
          GridChanger.IsWarningShown = !IsGridRecommended;
        }

        return this.gridChanger;
      }
      set
      {
        this.gridChanger = value;
        OnPropertyChanged( "GridChanger" );
      }
    }

    /// <summary> 
    ///   Gets or sets the added changer.
    /// </summary>
    public VivaTomeFilterChangerViewModel FilterChanger
    {
      // Header is derived from the selected filter item, so it is re-raised whenever the changer
      // instance changes.
      get { return this.filterChanger; }
      set
      {
        // Listening is moved from the old changer to the new one, so that changes to
        // SelectedChangerItem or Configuration refresh Header.
        if (this.filterChanger != null)
        {
          StopListening( this.filterChanger );
        }

        this.filterChanger = value;

        if (this.filterChanger != null)
        {
          StartListening( this.filterChanger );
        }

        OnPropertyChanged( "FilterChanger" );
        OnPropertyChanged( "Header" );
      }
    }

    /// <summary>
    ///   Gets a value indicating whether Live Processing mode is available.
    /// </summary>
    public bool IsLiveProcessingModeAvailable
    {
      // The processing-mode lists are fixed four-item lists, so the two availability flags reflect
      // whether those lists hold any entries.
      get { return this.liveProcessingModes.Count > 0; }
    }

    /// <summary>
    ///   Gets a value indicating whether Acquisition Processing mode is available.
    /// </summary>
    public bool IsAcquisitionProcessingModeAvailable
    {
      get { return this.acquisitionProcessingModes.Count > 0; }
    }

    /// <summary>
    ///   Gets a value indicating whether button illumination mode is available or not.
    /// </summary>
    public bool IsButtonIlluminationModeAvailable
    {
      get
      {
        // The list is fixed at three items, so in practice this follows IsMicroscopeInitialized.
        // That is why the constructor and the initialization handler raise both names.
        return this.buttonIlluminationModes.Count > 0 && IsMicroscopeInitialized;
      }
    }

    /// <summary>
    ///   Gets a value indicating whether image averaging mode is available.
    /// </summary>
    public bool IsImageAveragingAvailable
    {
      // UpdateImageAveragingModes always adds the "None" entry, so every list it builds has at
      // least one item.
      get { return this.imageAveragingModes.Count > 0; }
    }

    /// <summary>
    ///   Gets a value indicating whether the optical section information should be shown or not.
    /// </summary>
    public bool IsOpticalSectionInformationAvailable
    {
      // Hidden while connected to a hardware setting, even when the device reports section data.
      get { return this.opticalSectionInformation.Count > 0 && !IsConnectedToHardwareSetting; }
    }

    /// <summary>
    ///   Gets or sets a value indicating whether the device is turned off or not.
    /// </summary>
    public bool IsDeviceOff
    {
      get { return Device.IsDeviceOff; }
      set
      {
        // The change is announced before ApplyDevice, so the view reflects the request before the
        // device confirms it through ActualIsDeviceOff.
        if (Device.IsDeviceOff != value)
        {
          Device.IsDeviceOff = value;
          OnPropertyChanged( "IsDeviceOff" );
          ApplyDevice();
        }
      }
    }

    /// <summary>
    ///   Gets or sets the button illumination modes.
    /// </summary>
    public ObservableCollection<GenericMetaDataModeHelper<VivaTomeLedMode>> ButtonIlluminationModes
    {
      get { return this.buttonIlluminationModes; }
      private set
      {
        // The reference comparison skips the notification when the same collection is assigned
        // again.
        if (this.buttonIlluminationModes != value)
        {
          this.buttonIlluminationModes = value;
          OnPropertyChanged( "ButtonIlluminationModes" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the value of button illumination mode.
    /// </summary>
    public VivaTomeLedMode ButtonIlluminationMode
    {
      get { return Device.ButtonIlluminationMode; }
      set
      {
        // No notification is raised here. The toggles refresh when the device reports
        // ActualButtonIlluminationMode and Device_PropertyChanged re-syncs them.
        if (Device.ButtonIlluminationMode != value)
        {
          Device.ButtonIlluminationMode = value;
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value of boolean toggle mode to On.
    /// </summary>
    public bool IsOnChecked
    {
      get { return isOnChecked; }

      set
      {
        // Checking always wins. Unchecking is refused when the other two are both unchecked (their
        // XOR is false), so one toggle stays selected. Example: only On is checked and the user
        // clicks On again; Auto^Off is false, so On is re-applied. Unchecking goes through only
        // when exactly one of the others is already checked.
        if (isOnChecked != value)
        {
          // If on attempts to toggle On or auto and off are both toggled, then turn isOnChecked On and other two mode to Off
          if (value || !(isAutoChecked ^ isOffChecked))
          {
            ButtonIlluminationMode = VivaTomeLedMode.On;
            isOnChecked = true;
            // isOnChecked is set before the others are cleared. Clearing Auto or Off then sees On
            // checked, their XOR with it is true, and they simply clear instead of forcing their
            // own mode back on.
            IsAutoChecked = IsOffChecked = false;
          }
          else // Attempts to toggle it Off
          {
            isOnChecked = false;
          }
          OnPropertyChanged( "IsOnChecked" );
        }
      }
    }

    /// <summary>
    /// Gets or sets a value of boolean toggle mode to Off.
    /// </summary>
    public bool IsOffChecked
    {
      get { return isOffChecked; }

      set
      {
        // Mirrors IsOnChecked: checking Off writes the Off mode to the device; unchecking is
        // refused when neither On nor Auto is checked.
        if (isOffChecked != value)
        {
          // If off attempts to toggle On or Auto and ON are both toggled, then turn isOffChecked On and other two mode to Off
          if (value || !(isAutoChecked ^ isOnChecked))
          {
            ButtonIlluminationMode = VivaTomeLedMode.Off;
            isOffChecked = true;
            // isOffChecked is already true here, so the nested setters for Auto and On take their
            // plain clearing branch.
            IsAutoChecked = IsOnChecked = false;
          }
          else // Attempts to toggle it Off
          {
            isOffChecked = false;
          }
          OnPropertyChanged( "IsOffChecked" );
        }
      }
    }

    /// <summary>
    /// Gets or sets a value of boolean toggle mode to Auto.
    /// </summary>
    public bool IsAutoChecked
    {
      get { return isAutoChecked; }

      set
      {
        // Mirrors IsOnChecked for Auto: checking it writes the Auto mode; unchecking is refused
        // when On and Off are both unchecked.
        if (isAutoChecked != value)
        {
          // If auto attempts to toggle On or Off and ON are both toggled, then turn isAutoChecked On and other two mode to Off
          if (value || !(isOffChecked ^ isOnChecked))
          {
            ButtonIlluminationMode = VivaTomeLedMode.Auto;
            isAutoChecked = true;
            // Setting isAutoChecked first keeps the nested setters for Off and On from forcing
            // their own mode back on.
            IsOffChecked = IsOnChecked = false;
          }
          else // Attempts to toggle it Off
          {
            isAutoChecked = false;
          }
          OnPropertyChanged( "IsAutoChecked" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the selected button illumination mode.
    /// </summary>
    public GenericMetaDataModeHelper<VivaTomeLedMode> SelectedButtonIlluminationMode
    {
      get
      {
        return this.selectedButtonIlluminationMode;
      }

      set
      {
        // A null selection is stored without touching the device. Otherwise the device is written
        // and applied only when its requested mode differs from the chosen value.
        if (this.selectedButtonIlluminationMode != value)
        {
          if (value != null && Device.ButtonIlluminationMode != value.Value)
          {
            Device.ButtonIlluminationMode = value.Value;
            ApplyDevice();
          }

          this.selectedButtonIlluminationMode = value;
          OnPropertyChanged( "SelectedButtonIlluminationMode" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the live processing modes.
    /// </summary>
    public ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>> LiveProcessingModes
    {
      get
      {
        return this.liveProcessingModes;
      }

      private set
      {
        if (this.liveProcessingModes != value)
        {
          this.liveProcessingModes = value;
          OnPropertyChanged( "LiveProcessingModes" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the selected Live Processing mode.
    /// </summary>
    public GenericMetaDataModeHelper<VivaTomeImageProcessingMode> SelectedLiveProcessingMode
    {
      get
      {
        return this.selectedLiveProcessingMode;
      }
      set
      {
        // As with the other selectors, null is stored without a device write, and ApplyDevice runs
        // only for a real change. The device's ActualLiveProcessingMode later replaces this field
        // with the matching list item.
        if (this.selectedLiveProcessingMode != value)
        {
          if (value != null)
          {
            if (Device.LiveProcessingMode != value.Value)
            {
              Device.LiveProcessingMode = value.Value;
              ApplyDevice();
            }
          }

          this.selectedLiveProcessingMode = value;
          OnPropertyChanged( "SelectedLiveProcessingMode" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the acquisition processing modes.
    /// </summary>
    public ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>> AcquisitionProcessingModes
    {
      get
      {
        return this.acquisitionProcessingModes;
      }

      private set
      {
        if (this.acquisitionProcessingModes != value)
        {
          this.acquisitionProcessingModes = value;
          OnPropertyChanged( "AcquisitionProcessingModes" );
        }
      }
    }

    /// <summary> 
    ///   Gets or sets the selected Acquisition Processing mode.
    /// </summary>
    public GenericMetaDataModeHelper<VivaTomeImageProcessingMode> SelectedAcquisitionProcessingMode
    {
      get
      {
        return this.selectedAcquisitionProcessingMode;
      }
      set
      {
        // Same flow as the live selector, but writing AcquisitionProcessingMode. A device echo of
        // ActualAcquisitionProcessingMode re-selects the item from the list.
        if (this.selectedAcquisitionProcessingMode != value)
        {
          if (value != null)
          {
            if (Device.AcquisitionProcessingMode != value.Value)
            {
              Device.AcquisitionProcessingMode = value.Value;
              ApplyDevice();
            }
          }

          this.selectedAcquisitionProcessingMode = value;
          OnPropertyChanged( "SelectedAcquisitionProcessingMode" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the image averaging modes.
    /// </summary>
    public ObservableCollection<GenericMetaDataModeHelper<int>> ImageAveragingModes
    {
      get
      {
        return this.imageAveragingModes;
      }

      private set
      {
        if (this.imageAveragingModes != value)
        {
          this.imageAveragingModes = value;
          OnPropertyChanged( "ImageAveragingModes" );
        }
      }
    }

    /// <summary>
    ///   Gets or sets the selected image averaging mode.
    /// </summary>
    public GenericMetaDataModeHelper<int> SelectedImageAveragingMode
    {
      get
      {
        return this.selectedImageAveragingMode;
      }
      set
      {
        // Writes the same Device.ImageAveraging as ImageAveragingCount. When the device reports
        // ActualImageAveraging, both this selection and the count are re-raised.
        if (this.selectedImageAveragingMode != value)
        {
          if (value != null)
          {
            if (Device.ImageAveraging != value.Value)
            {
              Device.ImageAveraging = value.Value;
              ApplyDevice();
            }
          }

          this.selectedImageAveragingMode = value;
          OnPropertyChanged( "SelectedImageAveragingMode" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the image averaging count.
    /// </summary>
    public int ImageAveragingCount
    {
      get { return Device.ImageAveraging; }
      set
      {
        // The numeric entry path for averaging. It writes the count directly without checking
        // MaximumImageAveragingCount.
        if (Device.ImageAveraging != value)
        {
          Device.ImageAveraging = value;
          OnPropertyChanged( "ImageAveragingCount" );
          ApplyDevice();
        }
      }
    }

    ///<summary>
    /// Gets the maximum image averaging count
    /// </summary>
    public int MaximumImageAveragingCount
    {
      // Read straight from the configuration. It is re-announced when the device raises a
      // Configuration change.
      get { return Device.Configuration.MaximumImageAveraging; }
    }

    /// <summary>
    ///   Gets or sets the optical section information.
    /// </summary>
    public ObservableCollection<VivaTomeOpticalSectionInformationElement> OpticalSectionInformation
    {
      get
      {
        return this.opticalSectionInformation;
      }

      private set
      {
        if (this.opticalSectionInformation != value)
        {
          this.opticalSectionInformation = value;
          OnPropertyChanged( "OpticalSectionInformation" );
        }
      }
    }

    /// <summary>
    ///   Gets the VivaTome status.
    /// </summary>
    public string DeviceStatus
    {
      get
      {
        // The fallback text appears only for a status value that is not one of the enum's declared
        // names, since the lookup holds every declared value.
        VivaTomeStatus dataContext = Device.ActualDeviceStatus;
        return deviceStatuses.ContainsKey( dataContext ) ? deviceStatuses[ dataContext ].MetaData.Text : "Status ID unknown";
      }
      private set
      {
      }
    }

    /// <summary>
    /// Gets or sets the IsCalibrationPatternOff property.
    /// </summary>
    public bool IsCalibrationPatternOff
    {
      get { return Device.IsCalibrationPatternOff; }
      set
      {
        // Writes the requested pattern state and applies it. The view is re-notified when the
        // device later reports ActualIsCalibrationPatternOff.
        if (Device.IsCalibrationPatternOff != value)
        {
          Device.IsCalibrationPatternOff = value;
          OnPropertyChanged( "IsCalibrationPatternOff" );
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets or sets the is shading correction selected property.
    /// </summary>
    public bool IsShadingCorrectionSelected
    {
      get { return Device.IsShadingCorrectionActive; }
      set
      {
        // Shading correction and image normalization follow the same write, notify and apply
        // sequence; their Actual* echoes only re-raise these names.
        if (Device.IsShadingCorrectionActive != value)
        {
          Device.IsShadingCorrectionActive = value;
          OnPropertyChanged( "IsShadingCorrectionSelected" );
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets or sets the is image normalization selected property.
    /// </summary>
    public bool IsImageNormalizationSelected
    {
      get { return Device.IsImageNormalizationActive; }
      set
      {
        if (Device.IsImageNormalizationActive != value)
        {
          Device.IsImageNormalizationActive = value;
          OnPropertyChanged( "IsImageNormalizationSelected" );
          ApplyDevice();
        }
      }
    }

    /// <summary>
    /// Gets the is actual image normalization selected property.
    /// </summary>
    public bool ActualIsImageNormalizationSelected
    {
      // The state the device reports, as opposed to IsImageNormalizationSelected, which reads the
      // requested state.
      get { return Device.ActualIsImageNormalizationActive; }
    }

    /// <summary>
    /// Gets whether the actually selected grid is the recommended one.
    /// </summary>
    public bool IsGridRecommended
    {
      // Always true while connected to a hardware setting, which clears the grid warning and the
      // CheckGrid tooltip in that mode.
      get { return Device.ActualIsRecommendedGridSelected || IsConnectedToHardwareSetting; }
    }

    /// <summary>
    ///   Gets a value indicating whether the device is in an operational state or not.
    /// </summary>
    public bool IsNotOperational
    {
      get
      {
        // Only the calibrated status counts as operational, and the flag is never set while
        // connected to a hardware setting.
        return !IsDeviceCalibrated && !IsConnectedToHardwareSetting;
      }
    }

    /// <summary>
    ///   Gets a value indicating whether the VivaTome should be in a warning state or not.
    /// </summary>
    private bool IsWarningState
    {
      get
      {
        // Reads the device's grid flag directly, so it is not relaxed by the hardware-setting
        // mode; UpdateWarningState applies that suppression.
        return !Device.ActualIsRecommendedGridSelected || !IsDeviceCalibrated;
      }
    }

    /// <summary>
    ///   Checks whether the device is calibrated or not.
    /// </summary>
    private bool IsDeviceCalibrated
    {
      get
      {
        // Only this one status counts as calibrated. Every other status makes IsWarningState and
        // IsNotOperational true.
        return Device.ActualDeviceStatus == VivaTomeStatus.WheelsCalibratedAndDisalignedAfterCalibration;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Shows the quick calibration window.
    /// </summary> 
    public static void ShowWindowVivaTomeQuickCalibration()
    {
      // Opens the window by its registered name through the static application context; no check
      // is made here, so callers use CanShowWindowVivaTomeQuickCalibration first.
      ApplicationContext.ShowWindow( "VivaTomeQuickCalibration" );
    }

    /// <summary>
    ///   Shows the calibration wizard for the VivaTome.
    /// </summary>
    public static void ShowVivaTomeCalibrationWizard()
    {
      // Opens the wizard through the current application context; CanShowVivaTomeCalibrationWizard
      // holds its precondition.
      ApplicationContext.Current.ShowWizard( "VivaTomeCalibration" );
    }

    /// <summary>
    /// Notification method to inform this view model that other dependent view models are or becomes visible in this view.
    /// </summary>
    /// <param name="viewModels">The viewmodels.</param>
    public override void PerformDependentViewModelsAction( ObservableCollection<DeviceViewModelBase> viewModels )
    {
      // Each visible view model is matched by type and attached. If several of the same type are
      // visible, the last one assigned wins, because each assignment replaces the previous one.
      foreach (DeviceViewModelBase visible in viewModels)
      {
        HXP120ShutterViewModel hxp120Shutter = visible as HXP120ShutterViewModel;
        if (hxp120Shutter != null)
        {
          HXP120Shutter = hxp120Shutter;
          continue;
        }

        VivaTomeShutterViewModel shutter = visible as VivaTomeShutterViewModel;

        if (shutter != null)
        {
          Shutter = shutter;
          continue;
        }

        VivaTomeGridChangerViewModel gridChanger = visible as VivaTomeGridChangerViewModel;

        if (gridChanger != null)
        {
          GridChanger = gridChanger;
          // An externally supplied grid changer receives the current grid warning at once, instead
          // of waiting for the next status change.
          GridChanger.IsWarningShown = !IsGridRecommended;
          continue;
        }

        VivaTomeFilterChangerViewModel changerViewModel = visible as VivaTomeFilterChangerViewModel;

        if (changerViewModel != null)
        {
          this.FilterChanger = changerViewModel;
        }
      }
    }

    protected override void InitializeLightPathButtonInformation()
    {
      // Sets how the light-path button opens this device: an advanced mode is visible, a new
      // window opens on every press, and the control and icon are named by assembly-qualified
      // resource strings.
      LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.AlwaysCreateNewWindow;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.VivaTomeControl";
      LightPathButtonInformation.AddIconSource( "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTome" );
      LightPathButtonInformation.PopupHeadline = "VivaTome";
    }

    /// <summary>
    /// Called when a device is attached or replaced. It returns early for null because everything
    /// below reads the device.
    /// </summary>
    protected override void OnDeviceChanged()
    {
      base.OnDeviceChanged();

      if (Device == null)
        return;

      // A stored averaging value outside the valid range is reset to 1. Since && binds tighter
      // than ||, a maximum of 0 disables the upper check. Example: with a maximum of 8, a stored
      // 10 becomes 1; a stored -2 becomes 1 whatever the maximum.
      Parameter averagingParameter = Device.FindParameter( Device.ComponentId, "ImageAveraging", false );
      if (averagingParameter != null)
      {
        int actualValue = averagingParameter.ToInt32Value( 0 );
        int maximumValue = Device.Configuration.MaximumImageAveraging;
        if (actualValue < 1 || maximumValue > 0 && actualValue > maximumValue)
          Device.ImageAveraging = 1;
      }

      // The backing fields are assigned directly instead of through the Selected* setters, which
      // would write the reported value back to the device and call ApplyDevice.
      selectedButtonIlluminationMode = GetMetaDataByMode( this.buttonIlluminationModes, Device.ActualButtonIlluminationMode );
      selectedLiveProcessingMode = GetMetaDataByMode( this.liveProcessingModes, Device.ActualLiveProcessingMode );
      selectedAcquisitionProcessingMode = GetMetaDataByMode( this.acquisitionProcessingModes, Device.ActualAcquisitionProcessingMode );

      // The averaging list must be rebuilt from the configured maximum before the selection is
      // looked up in it. Otherwise only the initial "None" entry could match.
      ImageAveragingModes = UpdateImageAveragingModes( Device.Configuration.MaximumImageAveraging );
      selectedImageAveragingMode = GetMetaDataByMode( ImageAveragingModes, Device.ActualImageAveraging );

      UpdateOpticalSectionInformation();

      // Syncs the three toggle flags from the device's requested mode. The flags are written
      // without change notifications.
      CheckButtonIlluminationModeDependencies();

      UpdateWarningState();
      UpdateTooltipSuffix();
    }

    protected override void Device_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      base.Device_PropertyChanged( sender, e );

      // Translates device property changes into view-model notifications. Each Actual* branch
      // re-selects the matching list item or re-raises the bound property; names with no branch
      // are left to the base class.
      if (e.PropertyName.Equals( "Configuration", StringComparison.Ordinal ))
      {
        // A new configuration can change the maximum, so the list is rebuilt first and the
        // selection is then looked up again in the new list.
        ImageAveragingModes = UpdateImageAveragingModes( Device.Configuration.MaximumImageAveraging );
        selectedImageAveragingMode = GetMetaDataByMode( this.imageAveragingModes, Device.ActualImageAveraging );
        UpdateOpticalSectionInformation();

        OnPropertyChanged( "MaximumImageAveragingCount" );
        OnPropertyChanged( "SelectedImageAveragingMode" );
        OnPropertyChanged( "IsImageAveragingAvailable" );
        OnPropertyChanged( "OpticalSectionInformation" );
        OnPropertyChanged( "IsOpticalSectionInformationAvailable" );
        OnPropertyChanged( "IsButtonIlluminationModeAvailable" );
      }
      else if (e.PropertyName.Equals( "DeviceManagerObject", StringComparison.Ordinal ))
      {
        // The hardware-setting connection affects the warning, the tooltip suffix,
        // IsNotOperational and IsGridRecommended, so all of them are recomputed or re-raised
        // together.
        UpdateWarningState();
        UpdateTooltipSuffix();

        OnPropertyChanged( "IsOpticalSectionInformationAvailable" );
        OnPropertyChanged( "IsNotOperational" );
        OnPropertyChanged( "ToolTip" );
        OnPropertyChanged( "IsGridRecommended" );
      }
      else if (e.PropertyName.Equals( "ActualButtonIlluminationMode", StringComparison.Ordinal ))
      {
        // Unlike CheckButtonIlluminationModeDependencies, this lookup uses the reported mode. The
        // toggle flags then follow the requested mode on Device.
        this.selectedButtonIlluminationMode = GetMetaDataByMode( this.buttonIlluminationModes, Device.ActualButtonIlluminationMode );
        CheckButtonIlluminationModeDependencies();

        OnPropertyChanged( "SelectedButtonIlluminationMode" );
        OnPropertyChanged( "IsOnChecked" );
        OnPropertyChanged( "IsOffChecked" );
        OnPropertyChanged( "IsAutoChecked" );
      }
      else if (e.PropertyName.Equals( "ActualLiveProcessingMode", StringComparison.Ordinal ))
      {
        this.selectedLiveProcessingMode = GetMetaDataByMode( this.liveProcessingModes, Device.ActualLiveProcessingMode );
        OnPropertyChanged( "SelectedLiveProcessingMode" );
      }
      else if (e.PropertyName.Equals( "ActualAcquisitionProcessingMode", StringComparison.Ordinal ))
      {
        this.selectedAcquisitionProcessingMode = GetMetaDataByMode( this.acquisitionProcessingModes, Device.ActualAcquisitionProcessingMode );
        OnPropertyChanged( "SelectedAcquisitionProcessingMode" );
      }
      else if (e.PropertyName.Equals( "ActualImageAveraging", StringComparison.Ordinal ))
      {
        this.selectedImageAveragingMode = GetMetaDataByMode( this.imageAveragingModes, Device.ActualImageAveraging );
        OnPropertyChanged( "SelectedImageAveragingMode" );
        OnPropertyChanged( "ImageAveragingCount" );
      }
      else if (e.PropertyName.Equals( "ActualOpticalSectionInformation", StringComparison.Ordinal ))
      {
        UpdateOpticalSectionInformation();
        OnPropertyChanged( "OpticalSectionInformation" );
        OnPropertyChanged( "IsOpticalSectionInformationAvailable" );
      }
      else if (e.PropertyName.Equals( "ActualDeviceStatus", StringComparison.Ordinal ))
      {
        // A status change can move between calibrated and uncalibrated, so the warning, the
        // tooltip suffix and both state flags are refreshed.
        UpdateWarningState();
        UpdateTooltipSuffix();

        OnPropertyChanged( "ToolTip" );
        OnPropertyChanged( "DeviceStatus" );
        OnPropertyChanged( "IsNotOperational" );
        OnPropertyChanged( "IsWarningState" );
      }
      else if (e.PropertyName.Equals( "ActualIsShadingCorrectionActive", StringComparison.Ordinal ))
      {
        OnPropertyChanged( "IsShadingCorrectionSelected" );
      }
      else if (e.PropertyName.Equals( "ActualIsImageNormalizationActive", StringComparison.Ordinal ))
      {
        OnPropertyChanged( "IsImageNormalizationSelected" );
      }
      else if (e.PropertyName.Equals( "ActualIsDeviceOff", StringComparison.Ordinal ))
      {
        OnPropertyChanged( "IsDeviceOff" );
      }
      else if (e.PropertyName.Equals( "ActualIsCalibrationPatternOff" ))
      {
        OnPropertyChanged( "IsCalibrationPatternOff" );
      }
      else if (e.PropertyName.Equals("ActualIsRecommendedGridSelected"))
      {
        // The grid flag affects the grid changer's warning, the CheckGrid tooltip and
        // IsWarningState, so all three paths are refreshed.
        UpdateWarningState();
        UpdateTooltipSuffix();

        OnPropertyChanged( "ToolTip" );
        OnPropertyChanged( "IsGridRecommended" );
        OnPropertyChanged( "IsWarningState" );
      }

    }

    protected override void OnObservedObjectPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      base.OnObservedObjectPropertyChanged( sender, e );

      // Handles changes from objects registered with StartListening, which are the lamp shutter
      // and the filter changer.
      HXP120ShutterViewModel shutter = sender as HXP120ShutterViewModel;

      if (shutter != null)
      {
        if (e.PropertyName.Equals( "Configuration", StringComparison.Ordinal ))
        {
          OnPropertyChanged( "IsHXP120ShutterAvailable" );
        }
        // Returns after the lamp-shutter case so the filter-changer check does not run for the
        // same sender.
        return;
      }

      VivaTomeFilterChangerViewModel changer = sender as VivaTomeFilterChangerViewModel;

      if (changer != null)
      {
        // The selected item and the configuration both feed Header, so either change re-raises it.
        if (e.PropertyName.Equals( "SelectedChangerItem", StringComparison.Ordinal ) || e.PropertyName.Equals( "Configuration", StringComparison.Ordinal ))
        {
          OnPropertyChanged( "Header" );
        }
      }

    }

    protected override void FillSubsettableParameters()
    {
      base.FillSubsettableParameters();

      // No subsets are added for a missing or dead device, but the base class has already run.
      if (Device == null || !Device.IsAlive)
        return;

      // Each subset is added only when its component is configured as available and its parameter
      // group exists. Keys "Grid", "Filter", "Mode" and "Shutter" name the subsets.
      if (Configuration.SpinningDiskGridConfiguration != null && Configuration.SpinningDiskGridConfiguration.IsAvailable)
      {
        ParameterCollection gridParameters = Device.TargetParameterGroup.Find( ComponentIds.VivaTomeGridChanger );
        if (gridParameters != null)
          SubsettableParameters["Grid"] = new ParametersSubset( gridParameters );
      }

      if (Configuration.FilterWheelConfiguration != null && Configuration.FilterWheelConfiguration.IsAvailable)
      {
        ParameterCollection filterParameters = Device.TargetParameterGroup.Find( ComponentIds.VivaTomeFilterChanger );
        if (filterParameters != null)
          SubsettableParameters["Filter"] = new ParametersSubset( filterParameters );
      }

      if (Configuration.IsAvailable)
      {
        ParameterCollection vivaTomeParameters = Device.TargetParameterGroup.Find( ComponentIds.VivaTome );
        if (vivaTomeParameters != null)
        {
          // The "Mode" subset collects only the six named processing parameters that exist, not
          // the whole device group. It is still added when none of them is found.
          ParameterCollection parameters = new ParameterCollection( ComponentIds.VivaTome );
          Parameter parameter;
          if ((parameter = vivaTomeParameters.Find( "ButtonIlluminationMode" )) != null)
            parameters.Add( parameter );
          if ((parameter = vivaTomeParameters.Find( "LiveProcessingMode" )) != null)
            parameters.Add( parameter );
          if ((parameter = vivaTomeParameters.Find( "AcquisitionProcessingMode" )) != null)
            parameters.Add( parameter );
          if ((parameter = vivaTomeParameters.Find( "ImageAveraging" )) != null)
            parameters.Add( parameter );
          if ((parameter = vivaTomeParameters.Find( "IsShadingCorrectionActive" )) != null)
            parameters.Add( parameter );
          if ((parameter = vivaTomeParameters.Find( "IsImageNormalizationActive" )) != null)
            parameters.Add( parameter );
          SubsettableParameters["Mode"] = new ParametersSubset(parameters);
        }
      }
      if (Configuration.ShutterConfiguration != null && Configuration.ShutterConfiguration.IsAvailable)
      {
        ParameterCollection shutterParameters = Device.TargetParameterGroup.Find( ComponentIds.VivaTomeShutter );
        if (shutterParameters != null)
          SubsettableParameters["Shutter"] = new ParametersSubset( shutterParameters );
      }

      // Called after all subsets are in place, so it sees the full set.
      CompleteFillSubsettableParameters();
    }

    /// <summary>
    /// Each entry pairs an enum value with a default text and a resource key for localization.
    /// </summary>
    private static ObservableCollection<GenericMetaDataModeHelper<VivaTomeLedMode>> UpdateButtonIlluminationModes()
    {
      return new ObservableCollection<GenericMetaDataModeHelper<VivaTomeLedMode>>()
      {
        new GenericMetaDataModeHelper<VivaTomeLedMode>( new MetadataListItem( VivaTomeLedMode.On, "On", "VivaTomeButtonIlluminationControl_ListItemOn" ), VivaTomeLedMode.On ),
        new GenericMetaDataModeHelper<VivaTomeLedMode>( new MetadataListItem( VivaTomeLedMode.Off, "Off", "VivaTomeButtonIlluminationControl_ListItemOff" ), VivaTomeLedMode.Off ),
        new GenericMetaDataModeHelper<VivaTomeLedMode>( new MetadataListItem( VivaTomeLedMode.Auto, "Auto", "VivaTomeButtonIlluminationControl_ListItemAuto" ), VivaTomeLedMode.Auto )
      };
    }

    /// <summary>
    /// Entry 1 is labelled "None", and entries 2 through the maximum use their number as text.
    /// Example: a maximum of 4 gives 1 (None), 2, 3, 4. A maximum of 0 or 1 gives only the "None"
    /// entry.
    /// </summary>
    private static ObservableCollection<GenericMetaDataModeHelper<int>> UpdateImageAveragingModes( int maximumNumberOfImages )
    {
      ObservableCollection<GenericMetaDataModeHelper<int>> items = new ObservableCollection<GenericMetaDataModeHelper<int>>();

      items.Add( new GenericMetaDataModeHelper<int>(
                   new MetadataListItem( 1, "None", "VivaTomeImageProcessingControl_ListItemNoImageAveraging" ), 1 ) );

      for (int i = 2; i <= maximumNumberOfImages; i++)
      {
        items.Add( new GenericMetaDataModeHelper<int>( new MetadataListItem( i, i.ToString() ), i ) );
      }

      return items;
    }

    /// <summary>
    /// Four fixed choices from raw images to side-by-side display; both processing selectors use
    /// this list.
    /// </summary>
    private static ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>> UpdateImageProcessingModes()
    {
      return new ObservableCollection<GenericMetaDataModeHelper<VivaTomeImageProcessingMode>>()
      {
        new GenericMetaDataModeHelper<VivaTomeImageProcessingMode>( new MetadataListItem( VivaTomeImageProcessingMode.Raw, "No processing", "VivaTomeImageProcessingControl_ListItemNoProcessing" ), VivaTomeImageProcessingMode.Raw ),
        new GenericMetaDataModeHelper<VivaTomeImageProcessingMode>( new MetadataListItem( VivaTomeImageProcessingMode.Fluorescence, "Conventional fluorescence", "VivaTomeImageProcessingControl_ListItemConventionalFluorescence" ), VivaTomeImageProcessingMode.Fluorescence ),
        new GenericMetaDataModeHelper<VivaTomeImageProcessingMode>( new MetadataListItem( VivaTomeImageProcessingMode.ApotomeFullVsRaw, "Optical sectioning", "VivaTomeImageProcessingControl_ListItemOpticalSectioning" ), VivaTomeImageProcessingMode.ApotomeFullVsRaw ),
        new GenericMetaDataModeHelper<VivaTomeImageProcessingMode>( new MetadataListItem( VivaTomeImageProcessingMode.ApotomeFullVsPhase, "Side-by-side", "VivaTomeImageProcessingControl_ListItemSideBySide" ), VivaTomeImageProcessingMode.ApotomeFullVsPhase )
      };
    }

    /// <summary>
    /// Every enum value gets an entry whose resource key is "VivaTomeControl_Status" followed by
    /// the value's name, with the name itself as default text.
    /// </summary>
    private static Dictionary<VivaTomeStatus, GenericMetaDataModeHelper<VivaTomeStatus>> UpdateDeviceStatuses()
    {
      var result = new Dictionary<VivaTomeStatus, GenericMetaDataModeHelper<VivaTomeStatus>>();

      foreach (VivaTomeStatus s in Enum.GetValues( typeof( VivaTomeStatus ) ))
      {
        result.Add( s, new GenericMetaDataModeHelper<VivaTomeStatus>( new MetadataListItem( s, s.ToString(), string.Format( "VivaTomeControl_Status{0}", s ) ), s ) );
      }
      return result;
    }

    /// <summary>
    /// None gets an empty text so ToolTip returns the bare name. Other values use
    /// "VivaTomeControl_ToolTip" plus their name as the resource key.
    /// </summary>
    private static Dictionary<VivaTomeViewModel.ToolTipMessage, GenericMetaDataModeHelper<VivaTomeViewModel.ToolTipMessage>> UpdateTooltipMessages()
    {
      var result = new Dictionary<VivaTomeViewModel.ToolTipMessage, GenericMetaDataModeHelper<VivaTomeViewModel.ToolTipMessage>>();

      foreach (VivaTomeViewModel.ToolTipMessage type in Enum.GetValues( typeof( VivaTomeViewModel.ToolTipMessage ) ))
      {
        if (type == VivaTomeViewModel.ToolTipMessage.None)
        {
          result.Add( type, new GenericMetaDataModeHelper<VivaTomeViewModel.ToolTipMessage>( new MetadataListItem( type, string.Empty ), type ) );
        }
        else
        {
          result.Add( type, new GenericMetaDataModeHelper<VivaTomeViewModel.ToolTipMessage>( new MetadataListItem( type, type.ToString(), string.Format( "VivaTomeControl_ToolTip{0}", type.ToString() ) ), type ) );
        }
      }
      return result;
    }

    /// <summary>
    /// A linear search that returns the first entry whose Value equals the target. It returns null
    /// for a null list or no match, which clears the bound selection.
    /// </summary>
    private static GenericMetaDataModeHelper<T> GetMetaDataByMode<T>( ObservableCollection<GenericMetaDataModeHelper<T>> metaDataCollection, T targetValue )
    {
      if (metaDataCollection == null)
        return null;

      foreach (var item in metaDataCollection)
      {
        if (item.Value.Equals( targetValue ))
          return item;
      }

      return null;
    }

    /// <summary>
    /// Maps light-path headings for this unit and its filter changer, and sets which related
    /// components are shown or hidden in the light-path view.
    /// </summary>
    private static LightPathMapping CreateLightPathMapping()
    {
      LightPathMapping mapping = new LightPathMapping();
      mapping.AddSuccessorMapping
      (
        "VivaTome",
        (device, deviceHeading, predecessorHeading, lightPathType, isInverted) =>
        {
          // If the camera adapter found upstream has "left" in its primary id (any case), light
          // leaves toward the front; otherwise it leaves to the left, which includes when no
          // adapter is found.
          LightPathDevice parentCamera = GetParentCameraAdapter( device );
          if (parentCamera != null && parentCamera.ComponentId.Primary.ToLower().Contains( "left" ))
            return new List<LightPathHeading>() { LightPathHeading.FrontHeading };
          else
            return new List<LightPathHeading>() { LightPathHeading.LeftHeading };
        }
      );

      mapping.AddSuccessorMapping
      (
        "MTBElnerioSD62FilterChanger",
        (device, deviceHeading, predecessorHeading, lightPathType, isInverted) =>
        {
          // One heading per successor, in successor order. Camera adapters get the predecessor
          // heading, and every other successor gets the same front/left rule as the unit itself.
          List<LightPathHeading> headings = new List<LightPathHeading>();

          LightPathInformation lightPathInformation = device.GetLightPath(lightPathType);

          foreach (LightPathDevice successor in lightPathInformation.Successors)
          {
            if (successor.ComponentId.Contains( "adapter", true ))
            {
              headings.Add( LightPathHeading.PredecessorHeading );
              continue;
            }

            LightPathDevice parentCamera = GetParentCameraAdapter( device );

            if (parentCamera != null && parentCamera.ComponentId.Primary.ToLower().Contains("left"))
            { headings.Add( LightPathHeading.FrontHeading ); }
            else
            { headings.Add( LightPathHeading.LeftHeading ); }
          }

          return headings;
        }
      );

      mapping.AddVisibilityMapping("VivaTome", LightPathMapping.VisibleMapping);
      mapping.AddVisibilityMapping("MTBElnerioSD62GridChanger", LightPathMapping.VisibleMapping);
      mapping.AddVisibilityMapping("MTBElnerioSD62FilterChanger", LightPathMapping.VisibleMapping);
      mapping.AddVisibilityMapping( "MTBCamera_MTBElnerioSD62", LightPathMapping.VisibleMapping );
      // The camera adapter is the only listed component that is hidden; every other listed
      // component is visible.
      mapping.AddVisibilityMapping("MTBCameraAdapter_MTBElnerioSD62", LightPathMapping.HiddenMapping);
      mapping.AddVisibilityMapping( "MTBElnerioSD62Shutter", LightPathMapping.VisibleMapping );
      mapping.AddVisibilityMapping( "MTBHXP120Shutter", LightPathMapping.VisibleMapping );
      mapping.AddVisibilityMapping( "MTBOtherLamp_MTBHXP120Shutter", LightPathMapping.VisibleMapping );

      return mapping;
    }

    /// <summary>
    /// Walks back along the observation path, starting with the device itself, and returns the
    /// first CameraAdapter found. It returns null when the chain ends or the device is null.
    /// </summary>
    private static LightPathDevice GetParentCameraAdapter( LightPathDevice device )
    {
      if (device is CameraAdapter)
      {
        return device;
      }
      else if (device != null && device.ObservationPath != null)
      {
        return GetParentCameraAdapter( device.ObservationPath.Predecessor );
      }

      return null;
    }

    /// <summary>
    /// Refills the shared collection from the reported section data and leaves it empty when the
    /// device reports none.
    /// </summary>
    private void UpdateOpticalSectionInformation()
    {
      VivaTomeOpticalSectionInformation info = Device.ActualOpticalSectionInformation;

      opticalSectionInformation.Clear();

      if (info != null)
      {
        foreach (VivaTomeOpticalSectionInformationElement element in info)
        {
          opticalSectionInformation.Add( element );
        }
      }
    }

    private void UpdateWarningState()
    {
      // The grid changer is updated only if one exists; the field is read here so the GridChanger
      // getter does not create one.
      if (this.gridChanger != null)
      {
        this.gridChanger.IsWarningShown = !IsGridRecommended;
      }
      // The device warning is never shown while connected to a hardware setting, whatever the grid
      // or calibration state.
      IsWarningShown = IsWarningState && !IsConnectedToHardwareSetting;
    }

    private void UpdateTooltipSuffix()
    {
      // NeedCalibration asks for calibration. The calibrated status shows a grid hint only when
      // the grid is not recommended. Every other status reports an unspecified problem.
      switch (Device.ActualDeviceStatus)
      {
        case VivaTomeStatus.NeedCalibration:
          this.tooltipSuffix = VivaTomeViewModel.ToolTipMessage.CheckCalibration;
          break;
        case VivaTomeStatus.WheelsCalibratedAndDisalignedAfterCalibration:
          this.tooltipSuffix = IsGridRecommended ? VivaTomeViewModel.ToolTipMessage.None : VivaTomeViewModel.ToolTipMessage.CheckGrid;
          break;
        default:
          this.tooltipSuffix = VivaTomeViewModel.ToolTipMessage.UnspecifiedProblem;
          break;
      }
    }

    private void ToggleShutter()
    {
      if (Shutter != null)
      {
        // Inverts the reported closed state rather than the requested one, so a toggle always acts
        // on what the hardware last reported.
        Shutter.IsClosed = !Shutter.ActualIsClosed;
      }
    }

    private void ToggleHXP120Shutter()
    {
      if (HXP120Shutter != null)
      {
        // Same toggle logic for the lamp shutter, doing nothing while none is attached.
        HXP120Shutter.IsClosed = !HXP120Shutter.ActualIsClosed;
      }
    }

    /// <summary>
    /// Checks the dependencies between On, Off and Auto mode of the button illumination mode
    /// </summary>
    private void CheckButtonIlluminationModeDependencies()
    {
      // Reads the requested mode on the device, not the reported one, and writes the backing flags
      // directly without notifications. Any value other than On or Auto is shown as Off.
      VivaTomeLedMode checkMode = Device.ButtonIlluminationMode;

      switch (checkMode)
      {
        case VivaTomeLedMode.Auto:
          isOffChecked = isOnChecked = false;
          isAutoChecked = true;
          break;
        case VivaTomeLedMode.On:
          isAutoChecked = isOffChecked = false;
          isOnChecked = true;
          break;
        case VivaTomeLedMode.Off:
        default:
          isOnChecked = isAutoChecked = false;
          isOffChecked = true;
          break;
      }
    }

    private void LampHelper_AllLampInitializationsCompleted( object sender, EventArgs e )
    {
      // Raised from the lamp helper's event, since IsHXP120ShutterAvailable reads lamp state that
      // exists only after initialization.
      LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;
      OnPropertyChanged( "IsHXP120ShutterAvailable" );
    }

    private void DeviceManager_MicroscopeInitializationStateChanged( object sender, EventArgs e )
    {
      // The same three notifications as in the constructor, so views pick up the new
      // initialization state.
      OnPropertyChanged( "DataXml" );
      OnPropertyChanged( "IsMicroscopeInitialized" );
      OnPropertyChanged( "IsButtonIlluminationModeAvailable" );
    }

    #endregion

    /// <summary>
    /// Names the tooltip suffixes. Each name also forms a resource key, so renaming a value changes
    /// which localized text is used.
    /// </summary>
    private enum ToolTipMessage
    {
      None,
      CheckGrid,
      CheckCalibration,
      UnspecifiedProblem
    }
  }
}
