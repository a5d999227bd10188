/*
 * Builds the data behind the laser module control: a shutter toggle command, the shutter, beam
 * splitter and two AOTF sub-view models handed in by the framework, localized parameter subsets,
 * and light-path heading rules. When the microscope is initialized, or at once if it already is,
 * InitializeMicroscopeConfiguration collects devices, derives reflected and observation beam-path
 * trees from their ids and stores a reduced MicroscopeConfiguration plus each device's
 * configuration in an XStorage. DataXml then exposes that storage. The constructor subscribes to
 * the singleton DeviceManager's initialization event and Dispose unsubscribes, so every instance
 * must be disposed to detach from the singleton.
 */
namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Xml;
  using System.Windows;
  using System.Windows.Input;
  using Zenlelio.Micro.Acquisition.ViewModels;
  using Zenlelio.Micro.Devices.Controls;
  using Zenlelio.Micro.Devices.ViewModels;
  using Zenlelio.Micro.Devices.Mtb;
  using Zenlelio.Micro.Devices.Mtb.ViewModels;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// ViewModel of the laser module control
  /// </summary>
  [DeviceViewModelAttribute("LaserModule")]
  public class LaserModuleViewModel : SubsettableDeviceViewModel
  {
    #region Fields

    /// <summary>
    /// Created once in the constructor; the command flips the shutter from its actual hardware
    /// state, not the requested one, and ignores its parameter.
    /// </summary>
    private RelayCommand toggleShutterCommand;
    private LaserModuleShutterViewModel shutter;
    private LaserModuleFilterChangerViewModel filterChanger;
    private AOTF1ViewModel aotf1;
    private AOTF2ViewModel aotf2;
    private MicroscopeConfiguration microscopeConfiguration;
    private LightPathMapping lightPathMapping;
    private bool isInitialized;
    /// <summary>
    /// Receives the reduced hardware configuration each time InitializeMicroscopeConfiguration
    /// runs, and its Xml is what DataXml returns to bindings.
    /// </summary>
    private IXStorage microscopeConfigurationStorage = new XStorage("HardwareSetting");

    #endregion

    #region Construction and Destruction
    /// <summary>
    /// Initializes a new instance of the <see cref="LaserModuleViewModel"/> class.
    /// </summary>
    public LaserModuleViewModel()
    {
      this.toggleShutterCommand = new RelayCommand((object commandParameter) => { this.ToggleShutter(); });
      // The mapping is built by a static method and depends on no device state, so it can be
      // created before any device is assigned.
      this.lightPathMapping = LaserModuleViewModel.CreateLightPathMapping();
      // Subscribing before the check below means both the present state and any later
      // initialization change lead to a rebuilt configuration.
      Zenlelio.Micro.Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManagerMicroscopeInitializationStateChanged;
      // If the microscope is already initialized, the configuration is built now instead of
      // waiting for the initialization event.
      if (Microscope.Instance != null && Zenlelio.Micro.Devices.DeviceManager.Instance.IsMicroscopeInitialized)
      {
        this.InitializeMicroscopeConfiguration();
        // DataXml has no backing field, so bindings only re-read the storage Xml when this
        // notification is raised.
        this.OnPropertyChanged("DataXml");
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the toggleShutterCommand
    /// </summary>
    public ICommand ToggleShutterCommand
    {
      get { return this.toggleShutterCommand; }  
    }

    /// <summary>
    /// Gets or sets the device
    /// </summary>
    public new LaserModule Device
    {
      // A direct cast, so a base Device that is not a LaserModule throws InvalidCastException
      // instead of returning null.
      get { return (LaserModule)base.Device; }
      set { base.Device = value; }
    }

    /// <summary>
    /// Gets the configuration
    /// </summary>
    public new LaserModuleConfiguration Configuration
    {
      // Dereferences Device, so Device must be set first; FillSubsettableParameters checks Device
      // for null before it reads this.
      get { return this.Device.Configuration; }
    }

    /// <summary>
    /// Gets the header of the pop-up toggle button in advanced mode
    /// </summary>
    public override string Header
    {
      get
      {
        // The pop-up header follows the beam splitter view model; it stays empty until
        // PerformDependentViewModelsAction assigns one, and Device_PropertyChanged refreshes it
        // when the filter changer position changes.
        if (this.filterChanger == null)
        {
          return string.Empty;
        }

        return this.filterChanger.Header;
      }
    }

    /// <summary>
    /// Gets the tooltip of the pop-up toggle button
    /// </summary>
    public override string ToolTip
    {
      get
      {
        return Localizer.Instance.GetString("LaserModuleControl_LightPath_ToolTip", "Laser Module");
      }
    }

    /// <summary>
    /// Gets a value indicating whether the laser module has a shutter
    /// </summary>
    public bool HasShutter
    {
      // Derived from the Shutter property, whose setter raises HasShutter as well so the flag
      // stays current in bindings.
      get { return this.Shutter != null; }
    }

    /// <summary>
    /// Gets a value indicating whether the laser module has a filterwheel
    /// </summary>
    public bool HasFilterChanger
    {
      get { return this.FilterChanger != null; }
    }

    /// <summary>
    /// Gets a value indicating whether the laser module has AOTF1 configured
    /// </summary>
    public bool HasAOTF1
    {
      get { return this.AOTF1 != null; }
    }

    /// <summary>
    /// Gets the value indicating whether the laser module has AOTF2 configured
    /// </summary>
    public bool HasAOTF2
    {
      get { return this.AOTF2 != null; }
    }

    /// <summary>
    /// Gets or sets the laser module shutter view model
    /// </summary>
    public LaserModuleShutterViewModel Shutter
    { 
      get { return this.shutter; }
      set
      {
        this.shutter = value;
        // HasShutter is computed from this value, so both names are raised; without the second
        // call a binding on HasShutter would keep its old value.
        this.OnPropertyChanged("Shutter");
        this.OnPropertyChanged("HasShutter");
      }
    }

    /// <summary>
    /// Gets or sets the laser module filter changer view model
    /// </summary>
    public LaserModuleFilterChangerViewModel FilterChanger
    {
      get { return this.filterChanger; }
      set
      {
        this.filterChanger = value;
        // HasFilterChanger is computed from this value and is raised together with it.
        this.OnPropertyChanged("FilterChanger");
        this.OnPropertyChanged("HasFilterChanger");
      }
    }

    /// <summary>
    /// Gets or sets the AOTF1 view model
    /// </summary>
    public AOTF1ViewModel AOTF1
    {
      get { return this.aotf1; }
      set
      {
        this.aotf1 = value;
        // HasAOTF1 is computed from this value and is raised together with it.
        this.OnPropertyChanged("AOTF1");
        this.OnPropertyChanged("HasAOTF1");
      }
    }

    /// <summary>
    /// Gets or sets the AOTF2 view model
    /// </summary>
    public AOTF2ViewModel AOTF2
    {
      get { return this.aotf2; }
      set
      {
        this.aotf2 = value;
        // HasAOTF2 is computed from this value and is raised together with it.
        this.OnPropertyChanged("AOTF2");
        this.OnPropertyChanged("HasAOTF2");
      }
    }

    /// <summary>
    /// Gets the device manager shared instance
    /// </summary>
    public IDeviceManager DeviceManager
    {
      get { return Zenlelio.Micro.Devices.DeviceManager.Instance; }
    }

    /// <summary>
    /// Gets the xml string of the device meta data
    /// </summary>
    public string DataXml
    {
      get
      {
        // Null until both singletons exist; otherwise the storage Xml as last written by
        // InitializeMicroscopeConfiguration.
        if (Zenlelio.Micro.Devices.DeviceManager.Instance == null || Microscope.Instance == null)
        {
          return null;
        }

        return this.microscopeConfigurationStorage.Xml;
      }
    }

    /// <summary>
    /// Gets the light path mapping
    /// </summary>
    public LightPathMapping LightPathMapping
    {
      get { return this.lightPathMapping; }
    }

    /// <summary>
    /// Gets the id of the root component
    /// </summary>
    public ComponentId RootDeviceId
    {
      // The shutter id is the root node of both beam paths built in InitReflectedLightPath and
      // InitObservationLightPath, which is why it is returned here and in MicroscopeDevicesRootId.
      get { return ComponentIds.LaserModuleShutter; }
    }

    /// <summary>
    /// Gets the id of the microscope devices component
    /// </summary>
    public ComponentId MicroscopeDevicesRootId
    {
      get { return ComponentIds.LaserModuleShutter; }
    }

    /// <summary>
    /// Gets a value indicating whether the device configured
    /// </summary>
    public bool IsInitialized
    {
      get { return this.isInitialized; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the shutter is closed
    /// </summary>
    /// <remarks>
    /// Setting this value will call the mtb server and close
    /// or open the shutter for all laserlines
    /// </remarks>
    public bool ShutterIsClosed
    {
      get
      {
        return this.Device.ShutterIsClosed;
      }

      set
      {
        // Writes and applies only on a real change, so setting the current value again sends
        // nothing to the device.
        if (this.Device.ShutterIsClosed != value)
        {
          this.Device.ShutterIsClosed = value;
          this.ApplyDevice(false);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the current shutter of the device is closed
    /// </summary>
    public bool ActualShutterIsClosed
    {
      get
      {
        // The state the device reports, which can differ from the requested ShutterIsClosed;
        // ToggleShutter reads this one.
        return this.Device.ActualShutterIsClosed;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the shutter is enabled
    /// </summary>
    public bool ShutterIsEnabled
    {
      get
      {
        // Only Motorized and Present count as enabled; any other motorization mode disables the
        // shutter control. Configuration.Shutter is read without a null check.
        return Device.Configuration.Shutter.Motorization == DeviceConfiguration.MotorizationMode.Motorized ||
        Device.Configuration.Shutter.Motorization == DeviceConfiguration.MotorizationMode.Present;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the filter changer is enabled
    /// </summary>
    public bool FilterChangerIsEnabled
    {
      get
      {
        // Same rule as ShutterIsEnabled, applied to the beam splitter configuration.
        return Device.Configuration.FilterChanger.Motorization == DeviceConfiguration.MotorizationMode.Motorized ||
          Device.Configuration.FilterChanger.Motorization == DeviceConfiguration.MotorizationMode.Present;
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Creates the light path mapping
    /// </summary>
    /// <returns>The light path mapping</returns>
    public static LightPathMapping CreateLightPathMapping()
    {
      // Each registered delegate is keyed by a component id and returns one heading per successor,
      // in the same order as the successors of the device's light path of the given type.
      LightPathMapping lightPathMapping = new LightPathMapping();

      // laser module shutter
      lightPathMapping.AddSuccessorMapping(
        ComponentIds.LaserModuleShutter.Id,
        delegate(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
        {
          List<LightPathHeading> headings = new List<LightPathHeading>();

          LightPathInformation lightPathInformation = device.GetLightPath(lightPathType);
          foreach (LightPathDevice lightPathDevice in lightPathInformation.Successors)
          {
            // AOTF2 is tested before AOTF1, so a successor id containing both substrings gets
            // BottomRight; e.g. successors AOTF1 then AOTF2 yield BottomLeft, BottomRight.
            if (lightPathDevice.ComponentId.Contains("aotf2", true))
            {
              headings.Add(LightPathHeading.BottomRight);
            }
            else if (lightPathDevice.ComponentId.Contains("aotf1", true))
            {
              headings.Add(LightPathHeading.BottomLeft);
            }
            else
            {
              // return default heading based on light path type
              headings.Add(lightPathType == LightPathType.Reflected ? LightPathHeading.BottomLeft : LightPathHeading.Bottom);
            }
          }

          return headings;
        });

      // laser module filter changer
      lightPathMapping.AddSuccessorMapping(
        ComponentIds.LaserModuleFilterChanger.Id,
        delegate(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
        {
          List<LightPathHeading> headings = new List<LightPathHeading>();
          
          LightPathInformation lightPathInformation = device.GetLightPath(lightPathType);
          foreach (LightPathDevice lightPathDevice in lightPathInformation.Successors)
          {
            // Below the beam splitter only AOTF2 goes to the right; AOTF1 and any other successor
            // get BottomLeft, whatever the light path type.
            if (lightPathDevice.ComponentId.Contains("aotf2", true))
            {
              headings.Add(LightPathHeading.BottomRight);
            }
            else
            {
              headings.Add(LightPathHeading.BottomLeft);
            }
          }

          return headings;
        });

      return lightPathMapping;
    }

    /// <summary>
    /// Accesses a view model collection to perform some action on support device view models
    /// </summary>
    /// <param name="viewModels">Sequence of view models</param>
    public override void PerformDependentViewModelsAction(ObservableCollection<DeviceViewModelBase> viewModels)
    {
      // Each recognized type is assigned once per element, so when the collection holds two of a
      // type the last one wins; unrecognized view models are ignored.
      foreach (DeviceViewModelBase deviceViewModel in viewModels)
      {
        if (deviceViewModel is LaserModuleShutterViewModel)
        {
          this.Shutter = deviceViewModel as LaserModuleShutterViewModel;
        }
        else if (deviceViewModel is LaserModuleFilterChangerViewModel)
        {
          this.FilterChanger = deviceViewModel as LaserModuleFilterChangerViewModel;
        }
        else if (deviceViewModel is AOTF1ViewModel)
        {
          // The AOTF view models are assigned through their properties, so the AOTF1, AOTF2 and Has
          // flags are raised by this loop.
          this.AOTF1 = deviceViewModel as AOTF1ViewModel;
        }
        else if (deviceViewModel is AOTF2ViewModel)
        {
          this.AOTF2 = deviceViewModel as AOTF2ViewModel;
        }
      }
    }

    /// <summary>
    /// Eventhandler for the device property changed
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event args</param>
    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Device_PropertyChanged(sender, e);
      // Ordinal comparison on the exact property name; the Header depends on the filter changer
      // position, so it is re-raised here after the base handler runs.
      if (e.PropertyName.Equals("ActualFilterChangerPosition", System.StringComparison.Ordinal))
      {
        this.OnPropertyChanged("Header");
      }
    }

    /// <summary>
    /// Fills the parameters
    /// </summary>
    protected override void FillSubsettableParameters()
    {
      // The base subsets are filled first, and the early return below keeps them while skipping
      // this module's additions and CompleteFillSubsettableParameters.
      base.FillSubsettableParameters();

      if (this.Device == null || this.Configuration == null)
      {
        return;
      }

      // A subset is added only when the component is available and its parameter collection is
      // found in the target group; the localized name is the key, so a repeated fill replaces the
      // entry instead of adding a second one.
      if (this.Configuration.Shutter != null && this.Configuration.Shutter.IsAvailable)
      {
        ParameterCollection parameterCollection = this.Device.TargetParameterGroup.Find(ComponentIds.LaserModuleShutter);
        if (parameterCollection != null)
        {
          string subset = Localizer.Instance.GetString("LaserModuleControl_ParameterGroup_Shutter", "Shutter");
          this.SubsettableParameters[subset] = new ParametersSubset(parameterCollection);
        }
      }

      // Same rule for the beam splitter, with its own localized subset name.
      if (this.Configuration.FilterChanger != null && this.Configuration.FilterChanger.IsAvailable)
      {
        ParameterCollection parameterCollection = this.Device.TargetParameterGroup.Find(ComponentIds.LaserModuleFilterChanger);
        if (parameterCollection != null)
        {
          string subset = Localizer.Instance.GetString("LaserModuleControl_ParameterGroup_FilterChanger", "Beam Splitter");
          this.SubsettableParameters[subset] = new ParametersSubset(parameterCollection);
        }
      }

      // Reached only when both Device and Configuration exist.
      this.CompleteFillSubsettableParameters();
    }

    /// <summary>
    /// Initializes the information for the light path button.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      this.LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
      this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Popup;
      this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.LaserModuleControl";
      this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");

      // subscribe to icon created event
      this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
      // Removing before adding keeps exactly one subscription if this method runs more than once
      // on the same instance.
      this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
    }

    /// <summary>
    /// Gets the header in popup menu
    /// </summary>
    /// <returns>The headline</returns>
    protected override string GetPopupHeadline()
    {
      // The headline stays empty until a device is assigned.
      if (this.Device == null)
      {
        return string.Empty;
      }
        
      return Localizer.Instance.GetString("LaserModuleControl_Popup_Headline", "Laser Module");
    }

    /// <summary>
    /// Event raised on light path presentation icon created
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event args</param>
    private void LightPathButtonInformation_IconCreated(object sender, System.EventArgs e)
    {
      // Only icons of type PathofLightLaser are changed; any other sender is left as it is.
      Zenlelio.Micro.Resources.Icons.PathofLightLaser icon = sender as Zenlelio.Micro.Resources.Icons.PathofLightLaser;
      if (icon == null)
      {
        return;
      }

      icon.LaserType = Resources.Icons.LaserType.MultiLaser;
    }

    /// <summary>
    /// Called on dispose
    /// </summary>
    /// <param name="disposing">indicating whether this method was called from
    /// Dispose method</param>
    protected override void Dispose(bool disposing)
    {
      // hand over to the base class
      base.Dispose(disposing);

      // dispose managed resources
      if (disposing)
      {
        // The DeviceManager is a singleton, so without this removal its event would keep this view
        // model alive and keep rebuilding its configuration after disposal.
        Zenlelio.Micro.Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManagerMicroscopeInitializationStateChanged;
      }
    }

    /// <summary>
    /// Initilaizes the fake configuration for the specified device
    /// </summary>
    /// <param name="device">The device</param>
    static private void InitFakeDeviceConfiguration(LightPathDevice device)
    {
      // Overwrites the identity fields from the component id and name and marks the device
      // available, not broken and Present, which the enabled checks in this class count as
      // enabled.
      DeviceConfiguration deviceConfiguration = device.Configuration;
      deviceConfiguration.Id = device.ComponentId.Id;
      deviceConfiguration.Name = device.ComponentName;
      deviceConfiguration.UniqueName = device.ComponentName;
      deviceConfiguration.Model = string.Empty;
      deviceConfiguration.IsAvailable = true;
      deviceConfiguration.IsBroken = false;
      deviceConfiguration.IsBrokenReason = string.Empty;
      deviceConfiguration.Motorization = DeviceConfiguration.MotorizationMode.Present;
    }

    /// <summary>
    /// Initilaizes the fake configuration for the specified multi laser
    /// </summary>
    /// <param name="multiLaser">The multi laser</param>
    /// <param name="aotfConfiguration">The aotf configuration</param>
    static private void InitFakeMultiLaserConfiguration(MultiLaser multiLaser, AOTFConfiguration aotfConfiguration)
    {
      // multi laser
      InitFakeDeviceConfiguration(multiLaser);

      List<double> wavelengths = new List<double>();
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine1, ComponentIds.AOTF2LaserLine1, wavelengths);
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine2, ComponentIds.AOTF2LaserLine2, wavelengths);
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine3, ComponentIds.AOTF2LaserLine3, wavelengths);
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine4, ComponentIds.AOTF2LaserLine4, wavelengths);
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine5, ComponentIds.AOTF2LaserLine5, wavelengths);
      GetLaserLineWavelength(ComponentIds.AOTF1LaserLine6, ComponentIds.AOTF2LaserLine6, wavelengths);
      
      foreach (double d in wavelengths)
      {
        double wavelength = d;
        // Appended to the MultiLaser configuration in line index order, after any wavelengths
        // already present there.
        multiLaser.Configuration.Wavelengths.Add(wavelength);
      }
    }

    /// <summary>
    /// Gets the wavelength of a laser line
    /// </summary>
    /// <param name="aotf1LaserLineId">The component id of the aotf1 laser line</param>
    /// <param name="aotf2LaserLineId">The component id of the aotf2 laser line</param>
    /// <param name="wavelengths">The collection of wavelengths to fill</param>
    static private void GetLaserLineWavelength(ComponentId aotf1LaserLineId, ComponentId aotf2LaserLineId, List<double> wavelengths)
    {
      // Looked up by primary location; a missing device or one that is not a LaserLine gives null.
      LaserLine aotf1LaserLine = Microscope.Instance.GetDeviceByLocation(aotf1LaserLineId.Primary) as LaserLine;
      LaserLine aotf2LaserLine = Microscope.Instance.GetDeviceByLocation(aotf2LaserLineId.Primary) as LaserLine;

      // Nothing is added when neither AOTF has this line; when both do, the AOTF1 line wins and
      // the AOTF2 wavelength is not used.
      if (aotf1LaserLine != null || aotf2LaserLine != null)
      {
        if (aotf1LaserLine != null)
        {
          // The configured wavelength is cast to double before it is added.
          wavelengths.Add((double)aotf1LaserLine.Configuration.Wavelength);
        }
        else
        {
          wavelengths.Add((double)aotf2LaserLine.Configuration.Wavelength);
        }
      }
    }

    /// <summary>
    /// Initilaizes the fake configuration for the specified laser
    /// </summary>
    /// <param name="laser">The laser</param>
    /// <param name="wavelength">The wavelength of the laser</param>
    static private void InitFakeLaserConfiguration(Laser laser, double wavelength)
    {
      // laser
      InitFakeDeviceConfiguration(laser);
      laser.Configuration.Wavelength = wavelength;
    }

    /// <summary>
    /// Initilaizes the fake configuration for the specified beam combiner
    /// </summary>
    /// <param name="beamCombiner">The beam combiner</param>
    /// <param name="wavelength">The wavelength of the beam combiner</param>
    static private void InitFakeBeamCombinerConfiguration(BeamCombiner beamCombiner, double wavelength)
    {
      // beam combiner
      InitFakeDeviceConfiguration(beamCombiner);
      beamCombiner.Configuration.Wavelength = wavelength;
    }

    /// <summary>
    /// Initializes the laser and beam combiner
    /// </summary>
    /// <param name="aotf1LaserLineId">The component id of the aotf1 laser line</param>
    /// <param name="aotf2LaserLineId">The component id of the aotf2 laser line</param>
    /// <param name="laserId">The component id of the laser</param>
    /// <param name="combinerId">The component id of the beam combiner</param>
    /// <param name="devices">The collecion of devices to fill</param>
    static private void InitLaserAndBeamCombiner(ComponentId aotf1LaserLineId, ComponentId aotf2LaserLineId, ComponentId laserId, ComponentId combinerId, List<LightPathDevice> devices)
    {
      // Same lookup and precedence as GetLaserLineWavelength: the AOTF1 line wins when both exist.
      LaserLine aotf1LaserLine = Microscope.Instance.GetDeviceByLocation(aotf1LaserLineId.Primary) as LaserLine;
      LaserLine aotf2LaserLine = Microscope.Instance.GetDeviceByLocation(aotf2LaserLineId.Primary) as LaserLine;

      if (aotf1LaserLine != null || aotf2LaserLine != null)
      {
        // One wavelength is shared by the created laser and the beam combiner.
        double wavelength;

        if (aotf1LaserLine != null)
        {
          wavelength = (double)aotf1LaserLine.Configuration.Wavelength;
        }
        else
        {
          wavelength = (double)aotf2LaserLine.Configuration.Wavelength;
        }

        // Laser and beam combiner are created independently; if the factory result is not the
        // expected type, only that device is skipped.
        Laser laser = DeviceFactory.CreateInstance(laserId) as Laser;
        if (laser != null)
        {
          InitFakeLaserConfiguration(laser, wavelength);
          devices.Add(laser);
        }

        BeamCombiner beamCombiner = DeviceFactory.CreateInstance(combinerId) as BeamCombiner;
        if (beamCombiner != null)
        {
          InitFakeBeamCombinerConfiguration(beamCombiner, wavelength);
          devices.Add(beamCombiner);
        }
      }
    }

    /// <summary>
    /// Initializes the mirror
    /// </summary>
    /// <param name="aotf1Id">The component id of the aotf1</param>
    /// <param name="aotf2Id">The component id of the aotf2</param>
    /// <param name="mirrorId">The component id of the mirror</param>
    /// <param name="devices">The collecion of devices to fill</param>
    static private void InitMirror(ComponentId aotf1Id, ComponentId aotf2Id, ComponentId mirrorId, List<LightPathDevice> devices)
    {
      AOTF aotf1 = Microscope.Instance.GetDeviceByLocation(aotf1Id.Primary) as AOTF;
      AOTF aotf2 = Microscope.Instance.GetDeviceByLocation(aotf2Id.Primary) as AOTF;

      // The mirror is created only when an AOTF2 device is found at its location.
      if (aotf2 != null)
      {
        LaserMirror mirror = DeviceFactory.CreateInstance(mirrorId) as LaserMirror;
        if (mirror != null)
        {
          InitFakeDeviceConfiguration(mirror);
          devices.Add(mirror);
        }
      }
    }

    /// <summary>
    /// Initilaize the fake multi laser
    /// </summary>
    /// <param name="devices">The collection of devices to fill</param>
    static private void InitMultiLaser(List<LightPathDevice> devices)
    {
      // create fake device
      MultiLaser multiLaser = new MultiLaser();

      // Looked up by fixed location strings rather than through ComponentIds.
      AOTF aotf1 = Microscope.Instance.GetDeviceByLocation("MTBAOTF1") as AOTF;
      AOTF aotf2 = Microscope.Instance.GetDeviceByLocation("MTBAOTF2") as AOTF;

      // initialize configuration
      if (aotf1 != null)
      {
        // AOTF1 is preferred when both exist; the wavelengths themselves come from the laser lines
        // of both AOTFs.
        InitFakeMultiLaserConfiguration(multiLaser, aotf1.Configuration);
      }
      else if (aotf2 != null)
      {
        InitFakeMultiLaserConfiguration(multiLaser, aotf2.Configuration);
      }

      // add to devices
      devices.Add(multiLaser);
    }

    /// <summary>
    /// Creates the devices from the microscope configuration
    /// </summary>
    /// <returns>Collection of devices</returns>
    static private List<LightPathDevice> InitDevices()
    {
      // The MultiLaser is always first, followed by every known component found on the microscope,
      // in the order of the list below.
      List<LightPathDevice> devices = new List<LightPathDevice>();
      LaserModuleViewModel.InitMultiLaser(devices);

      // collect all other lightpath devices
      List<ComponentId> knownComponents = new List<ComponentId>()
      { 
        ComponentIds.LaserModuleShutter,
        ComponentIds.LaserModuleFilterChanger, 
        ComponentIds.AOTF1, 
        ComponentIds.AOTF2, 
        ComponentIds.AOTF1LaserLine1,
        ComponentIds.AOTF1LaserLine2,
        ComponentIds.AOTF1LaserLine3,
        ComponentIds.AOTF1LaserLine4,
        ComponentIds.AOTF1LaserLine5,
        ComponentIds.AOTF1LaserLine6,
        ComponentIds.AOTF2LaserLine1,
        ComponentIds.AOTF2LaserLine2,
        ComponentIds.AOTF2LaserLine3,
        ComponentIds.AOTF2LaserLine4,
        ComponentIds.AOTF2LaserLine5,
        ComponentIds.AOTF2LaserLine6
      };

      foreach (ComponentId id in knownComponents)
      {
        // Each id is resolved by its primary location; missing devices and ones that are not
        // LightPathDevice are skipped, so the result holds only present devices.
        LightPathDevice device = Microscope.Instance.GetDeviceByLocation(id.Primary) as LightPathDevice;
        if (device != null)
        {
          devices.Add(device);
        }
      }

      return devices;
    }

    /// <summary>
    /// Initializes the reflected lightpath
    /// </summary>
    /// <param name="deviceIds">The collection of device ids</param>
    /// <returns>The lightpath</returns>
    static private BeamPathNode InitReflectedLightPath(ObservableCollection<ComponentId> deviceIds)
    {
      BeamPathNode beamPathNode;

      // The reflected path is the shutter alone, or shutter followed by the MultiLaser when its id
      // is in the device list.
      BeamPathNode returnValue = new BeamPathNode(ComponentIds.LaserModuleShutter.Id);
      beamPathNode = returnValue;

      if (deviceIds.Contains(ComponentIds.MultiLaser))
      {
        BeamPathNode filterChanger = new BeamPathNode(ComponentIds.MultiLaser.Id);
        beamPathNode.Successors.Add(filterChanger);
      }

      return returnValue;
    }

    /// <summary>
    /// Initializes the observation lightpath
    /// </summary>
    /// <param name="deviceIds">The collection of device ids</param>
    /// <returns>The lightpath</returns>
    static private BeamPathNode InitObservationLightPath(ObservableCollection<ComponentId> deviceIds)
    {
      BeamPathNode beamPathNode;

      // The observation path starts at the shutter; with all devices present it becomes shutter,
      // beam splitter, then AOTF1 and AOTF2 as sibling successors of the beam splitter.
      BeamPathNode returnValue = new BeamPathNode(ComponentIds.LaserModuleShutter.Id);
      beamPathNode = returnValue;

      if (deviceIds.Contains(ComponentIds.LaserModuleFilterChanger))
      {
        BeamPathNode filterChanger = new BeamPathNode(ComponentIds.LaserModuleFilterChanger.Id);
        beamPathNode.Successors.Add(filterChanger);
        // Moving the cursor to the beam splitter makes the AOTFs its children; without a beam
        // splitter they hang directly under the shutter.
        beamPathNode = filterChanger;
      }

      if (deviceIds.Contains(ComponentIds.AOTF1))
      {
        BeamPathNode aotf1 = new BeamPathNode(ComponentIds.AOTF1.Id);
        beamPathNode.Successors.Add(aotf1);
      }

      if (deviceIds.Contains(ComponentIds.AOTF2))
      {
        BeamPathNode aotf2 = new BeamPathNode(ComponentIds.AOTF2.Id);
        beamPathNode.Successors.Add(aotf2);
      }

      return returnValue;
    }

    /// <summary>
    /// Toggles the shutter of the laser module
    /// </summary>
    private void ToggleShutter()
    {
      // Reads the actual state, so the command flips what the device reports; e.g. an actually
      // open shutter (false) leads to a request of true, which ShutterIsClosed applies only if it
      // differs from the requested value.
      this.ShutterIsClosed = !this.ActualShutterIsClosed;
    }

    /// <summary>
    /// Handles the event of device manager microscope initialization state change
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event args</param>
    private void DeviceManagerMicroscopeInitializationStateChanged(object sender, System.EventArgs e)
    {
      // Runs on every initialization state change and rebuilds the configuration each time a
      // microscope is present.
      if (Microscope.Instance != null)
      {
        this.InitializeMicroscopeConfiguration();
      }
      this.OnPropertyChanged("DataXml");
    }

    /// <summary>
    /// Initializes the microscope configuration
    /// </summary>
    private void InitializeMicroscopeConfiguration()
    {
      // Order matters: the device list gives the ids, the ids decide the beam paths, and both are
      // needed before the configuration is stored and IsInitialized is set.
      List<LightPathDevice> devices = LaserModuleViewModel.InitDevices();

      ObservableCollection<ComponentId> deviceIds = new ObservableCollection<ComponentId>();  
      foreach (LightPathDevice device in devices)
      {
        deviceIds.Add(device.ComponentId);
      }

      // The transmitted light path entry is stored with a null tree.
      BeamPathNode objectiveLightPath = null;
      BeamPathNode reflectedLightPath = LaserModuleViewModel.InitReflectedLightPath(deviceIds);
      BeamPathNode observationPath = LaserModuleViewModel.InitObservationLightPath(deviceIds);
      
      MicroscopeConfiguration currentMicroscopeConfiguration = Microscope.Instance.Configuration;
      // Identity and state fields are copied from the live microscope configuration, while Devices
      // is replaced by the collected ids only.
      this.microscopeConfiguration = new MicroscopeConfiguration()
      {
        Id = currentMicroscopeConfiguration.Id ,
        Name = currentMicroscopeConfiguration.Name,
        UniqueName = currentMicroscopeConfiguration.UniqueName,
        Model = currentMicroscopeConfiguration.Model,
        IsAvailable = currentMicroscopeConfiguration.IsAvailable,
        IsBroken = currentMicroscopeConfiguration.IsBroken,
        IsBrokenReason = currentMicroscopeConfiguration.IsBrokenReason,
        Motorization = currentMicroscopeConfiguration.Motorization,
        Stand = currentMicroscopeConfiguration.Stand,
        Devices = deviceIds,
        BeamPaths = 
        {
          { LightPathId.TransmittedLightPath, objectiveLightPath },
          { LightPathId.ReflectedLightPath, reflectedLightPath },
          { LightPathId.ObservationPath, observationPath }
        }
      };

      // The configuration is saved first under its Id, followed by one Device element per
      // collected device in the order of the devices list, MultiLaser first.
      this.microscopeConfigurationStorage = new XStorage("HardwareSetting");
      this.microscopeConfigurationStorage.SaveAddElementData(this.microscopeConfiguration.Id, this.microscopeConfiguration);
      foreach (LightPathDevice lightPathDevice in devices)
      {
        this.microscopeConfigurationStorage.SaveAddElementData("Device", lightPathDevice.Configuration);
      }

      // Set only after storage is written, and never reset in this class.
      this.isInitialized = true;
      this.OnPropertyChanged("IsInitialized");
    }

    #endregion
  }
}
