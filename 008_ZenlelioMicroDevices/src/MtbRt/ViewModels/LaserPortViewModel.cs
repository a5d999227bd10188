/*
 * Models a laser port as a device view model that can be picked as a direct device, and keeps a
 * collection of laser-line view models for it. The collection is filled in one of three ways.
 * ActivateDirectDevice connects the port and builds a connected line for each present location.
 * InitializeSubViewModels calls the subclass hook, and ConnectSubDevices must then connect those
 * lines. PerformDependentViewModelsAction picks existing line view models by location. The last
 * two unsubscribe from the old lines before clearing and subscribe to the new ones afterwards, so
 * LaserLineEnabled follows whichever lines are listed. The control template is built in code once
 * and cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.MtbRt.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  public abstract class LaserPortViewModel : SubsettableDeviceViewModel, IDirectDevice
  {
    #region Construction

    /// <summary>
    /// LaserLines is created only here and later only cleared, so it is never null and bindings
    /// keep the same collection instance.
    /// </summary>
    public LaserPortViewModel() 
    {
      SwitchAllLinesOffCommand = new RelayCommand((c) => SwitchAllLinesOffExecuted());

      LaserLines = new ObservableCollection<LaserLineViewModel>();
    }

    #endregion

    #region Members

    /// <summary>
    /// Cached result of CreateControlTemplate, built on the first read of ControlTemplate and
    /// reused afterwards.
    /// </summary>
    private DataTemplate controlTemplate;
    /// <summary>
    /// Empty by default, so the base port matches no lines until a subclass overrides
    /// LaserLineLocations.
    /// </summary>
    private List<string> laserLineLocations = new List<string>();

    #endregion

    #region Events
    
    /// <summary>
    /// Raised with empty arguments when a subscribed line reports ActualIsEnabled as true; nothing
    /// is raised when a line turns off.
    /// </summary>
    public event EventHandler LaserLineEnabled;

    #endregion

    #region Properties

    public ICommand SwitchAllLinesOffCommand { get; private set; }
    
    /// <summary>
    /// Hides the base property with a typed view; the getter's cast throws if the base device is
    /// not a LaserPort.
    /// </summary>
    public new LaserPort Device 
    { 
      get { return (LaserPort) base.Device; }
      set { base.Device = value; } 
    }

    /// <summary>
    /// Null while no device is set, which is why FillSubsettableParameters checks it before reading
    /// the lines.
    /// </summary>
    public RTLaserPortConfiguration Configuration
    {
      get 
      { 
        if (Device != null)
          return Device.Configuration;

        return null;
      }
    }

    public ObservableCollection<LaserLineViewModel> LaserLines { get; private set; }

    /// <summary>
    /// Primary component ids of the lines that belong to this port; used both to create lines when
    /// connecting and to pick dependent view models.
    /// </summary>
    public virtual List<string> LaserLineLocations
    {
      get { return laserLineLocations; }
    }

    /// <summary>
    /// Uses the reported hardware state ActualIsEnabled, not the requested state; an empty line
    /// list gives false.
    /// </summary>
    public bool IsAnyLineEnabled
    {
      get 
      { 
        foreach (var laserLine in LaserLines)
        {
          if(laserLine.ActualIsEnabled)
            return true;
        }
        return false; 
      }
    }

    #endregion

    #region IDirectDevice

    public virtual string DirectDeviceDisplayName
    {
      get { return Localizer.Instance.GetString("RtLaserPortControl_DirectDeviceDisplayName", "Lasers"); }
    }

    /// <summary>
    /// Null here; subclasses return their port id, which AddToDirectDevices,
    /// FillForcedActivatedDevices and AdaptDeviceManager compare against.
    /// </summary>
    public virtual ComponentId DirectDeviceId 
    { 
      get { return null; }   
    }

    public DataTemplate ControlTemplate
    {
      get 
      {
        if (controlTemplate == null)
          controlTemplate = CreateControlTemplate();

        return controlTemplate; 
      }
    }

    public bool NotRunningInSettingsEditor
    {
      get { return !IsConnectedToHardwareSetting; }
    }

    /// <summary>
    /// Creates the port device from DirectDeviceId if none exists, then activates, disconnects and
    /// resets it so the connect starts from default parameters. It connects only when a microscope
    /// instance exists, has the port's primary id and a manager is given: lines are built first,
    /// the port connects, the hook runs, and all properties are re-raised. Otherwise Device is set
    /// back to null so a later call creates a fresh instance. The result tells whether the connect
    /// path ran.
    /// </summary>
    public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
    {
      if (Device == null)
        Device = DeviceFactory.CreateInstance(DirectDeviceId) as LaserPort;

      Device.IsActivated = true;

      Device.Disconnect();
      Device.ResetParameters();

      bool isConnected = false;

      if ((Microscope.Instance != null) && (Microscope.Instance.HasDevice(Device.ComponentId.Primary)) && (deviceManager != null))
      {
        isConnected = true;

        UnregisterLaserLineEnabledHandlers();

        LaserLines.Clear();

        BeforeConnectLogic(deviceManager);
    
        Device.ConnectComplete(deviceManager);

        AfterConnectLogic(deviceManager);

        RegisterLaserLineEnabledHandlers();

        // Raised last so Configuration and the derived texts are re-read from the connected
        // device.
        RaiseAllPropertiesChanged();
      }
      else
      {
        Device = null;
      }
      return isConnected;

    }

    /// <summary>
    /// Adds one entry keyed by DirectDeviceId unless the collection already has one, so repeated
    /// calls do not duplicate it.
    /// </summary>
    public void AddToDirectDevices(MetadataListItemCollection directDevices)
    {
      if (directDevices.GetAtValue(DirectDeviceId) == null)
        directDevices.Add(new MetadataListItem(DirectDeviceId, DirectDeviceDisplayName));
    }

    /// <summary>
    /// Acts only when the manager is a HardwareSetting. It adds this port's id to the
    /// forced-activated list when the port is the selected direct device and its id is not yet
    /// listed; the other direct devices are not consulted.
    /// </summary>
    public virtual void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      var hardwareSetting = deviceManager as HardwareSetting;
      if (hardwareSetting == null)
        return;

      if ((selectedDirectDevice == DirectDeviceId) && (!hardwareSetting.ForcedActivatedDevices.Contains(DirectDeviceId)))
        hardwareSetting.ForcedActivatedDevices.Add(DirectDeviceId);
    }

    /// <summary>
    /// A selection whose Id is "Standard" leaves activation as it is. Any other selection forces
    /// this port active when it is the selected device and deactivates it otherwise, and calls the
    /// matching subclass hook after the flags are set.
    /// </summary>
    public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
    {
      if (selectedDirectDevice.Id == "Standard")
        return;

      if (selectedDirectDevice == DirectDeviceId)
      {
        IsActivationForced = true;
        IsActivated        = true;
        
        DoCustomAdaptionWhenActivated();
      }
      else
      {
        IsActivationForced = false;
        IsActivated        = false;

        DoCustomAdaptionWhenDeactivated();
      }
    }

    /// <summary>
    /// Handlers come off before Clear because the old lines can't be reached afterwards, and a line
    /// left subscribed would keep calling LaserLine_PropertyChanged. The lines the subclass hook
    /// adds are subscribed at the end.
    /// </summary>
    public void InitializeSubViewModels()
    {
      UnregisterLaserLineEnabledHandlers();

      LaserLines.Clear();
      
      InitializeSubViewModelsCore();

      RegisterLaserLineEnabledHandlers();
    }

    /// <summary>
    /// Reconnects each line's device in a fixed order: disconnect, reset, connect to the given
    /// manager, activate, then refresh the line view model. Lines without a device are skipped.
    /// This is the step that connects lines built by InitializeSubViewModels, since
    /// CreateLaserLineAndViewModel does not connect them.
    /// </summary>
    public void ConnectSubDevices(IDeviceManager deviceManager)
    {
      // Connect sub devices
      foreach (var laserLine in LaserLines)
      {
        var device = laserLine.Device;
        if (device == null)
          continue;
        
        device.Disconnect();
        device.ResetParameters();
        device.ConnectComplete(deviceManager);


        device.IsActivated = true;
        laserLine.RaiseAllPropertiesChanged();
      }
    }

    /// <summary>
    /// Rebuilds LaserLines from view models that already exist instead of creating devices. It
    /// keeps, in the given order, each LaserLineViewModel whose device's primary id is in
    /// LaserLineLocations. With the CSU list, for example, a view model for MTBCSULaserLine2 is
    /// kept and one for MTBFRAPLaserLine2 is not.
    /// </summary>
    public override void PerformDependentViewModelsAction(ObservableCollection<DeviceViewModelBase> viewModels)
    {
      UnregisterLaserLineEnabledHandlers();
      
      LaserLines.Clear();
      
      foreach (var laserLineViewModel in from viewModel in viewModels
                                         where viewModel is LaserLineViewModel && LaserLineLocations.Contains(viewModel.Device.ComponentId.Primary) 
                                         select viewModel as LaserLineViewModel)
        LaserLines.Add(laserLineViewModel);

      RegisterLaserLineEnabledHandlers();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Empty here; subclasses add their lines. It runs between clearing and re-subscribing, so
    /// lines added here get the enabled handler.
    /// </summary>
    protected virtual void InitializeSubViewModelsCore()
    {
      
    }

    /// <summary>
    /// Hook run by AdaptDeviceManager after this port is forced active; empty here.
    /// </summary>
    protected virtual void DoCustomAdaptionWhenActivated()
    {
      
    }

    /// <summary>
    /// Hook run by AdaptDeviceManager after this port is deactivated; empty here.
    /// </summary>
    protected virtual void DoCustomAdaptionWhenDeactivated()
    {
      
    }

    /// <summary>
    /// For each location the microscope reports, this creates a new LaserLine, activates,
    /// disconnects, resets and connects it, and wraps it in a new view model. Missing locations are
    /// skipped, so a port with three of six lines installed gets three entries. It relies on the
    /// caller having checked that Microscope.Instance exists.
    /// </summary>
    protected virtual void BeforeConnectLogic(IDeviceManager deviceManager)
    {
      foreach (var laserLineLocation in LaserLineLocations)
      {
        if (!Devices.Microscope.Instance.HasDevice(laserLineLocation))
          continue;

        var laserLine = new LaserLine(new ComponentId(laserLineLocation));
        laserLine.IsActivated = true;
        laserLine.Disconnect();
        laserLine.ResetParameters();
        laserLine.ConnectComplete(deviceManager);

        var laserLineViewModel = new LaserLineViewModel();
        laserLineViewModel.Device = laserLine;

        LaserLines.Add(laserLineViewModel);
      }
    }

    /// <summary>
    /// Runs after the port itself has connected; empty here.
    /// </summary>
    protected virtual void AfterConnectLogic(IDeviceManager deviceManager)
    {
      
    }

    /// <summary>
    /// Receives the template's root StackPanel after the LaserPortControl child is appended, so
    /// children added here appear below it.
    /// </summary>
    protected virtual void AddCustomControlToTemplate(FrameworkElementFactory mainStackPanel)
    {
      
    }

    #endregion

    #region Overrides

    /// <summary>
    /// A new configuration changes the line names, Header and ToolTip, so all three are re-raised,
    /// with Configuration under the name the device used.
    /// </summary>
    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Device_PropertyChanged(sender, e);

      if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
      {
        OnPropertyChanged(e.PropertyName);
        OnPropertyChanged("Header");
        OnPropertyChanged("ToolTip");
      }
    }

    /// <summary>
    /// Adds one parameter subset per configured line whose id is found in the device's target
    /// parameter group. The key is a title such as "Blue (488 nm)" for a line named Blue at 488.4,
    /// because F0 rounds to no decimals. A later line with the same title replaces the earlier
    /// entry, and lines without a matching parameter are skipped.
    /// </summary>
    protected override void FillSubsettableParameters()
    {
      base.FillSubsettableParameters();

      if (Device == null || Configuration == null)
        return;

      foreach (var lineConfiguration in Configuration.Lines)
      {
        var reportParameter = Device.TargetParameterGroup.Find(ComponentId.FromString(lineConfiguration.Id));
        if (reportParameter != null)
        {
          string reportTitle = $"{lineConfiguration.Name} ({lineConfiguration.Wavelength:F0} nm)";
          SubsettableParameters[reportTitle] = new ParametersSubset(reportParameter);
        }
      }

      CompleteFillSubsettableParameters();
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription when this setup runs
    /// more than once.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.UserControl;
      LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserPortControl";
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
      LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
      LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
    }

    /// <summary>
    /// Looks the id up on the given microscope only to check that it is a LaserLine with an
    /// available configuration. The view model gets a new LaserLine for the same id, not the
    /// microscope's instance, and that line is not connected here.
    /// </summary>
    protected void CreateLaserLineAndViewModel(ComponentId componentId, string componentName, Devices.Microscope microscope)
    {
      var laserLine = microscope.GetDeviceById(componentId) as LaserLine;
      if (laserLine == null)
        return;

      if (laserLine.Configuration.IsAvailable == false)
        return;

      var device = new LaserLine(componentId);

      var laserLineViewModel = new LaserLineViewModel();
      laserLineViewModel.Device = device;

      LaserLines.Add(laserLineViewModel);
    }

    #endregion

    #region Handlers

    /// <summary>
    /// Marks the created light-path icon as the RT laser type; senders of other types are ignored.
    /// </summary>
    private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
    {
      var pathOfLight = sender as PathofLightLaser;
      if (pathOfLight == null)
        return;

      pathOfLight.LaserType = LaserType.RT;
    }

    #endregion

    #region Content template

    /// <summary>
    /// The StackPanel's DataContext is fixed to this view model, and the panel is enabled only
    /// while IsAlive is true. ShowOnDisabled lets the no-laser-port tooltip appear on the disabled
    /// panel, and the inverted IsAlive binding switches it off while the port is alive. DataType is
    /// the runtime type, so the template matches the subclass.
    /// </summary>
    private DataTemplate CreateControlTemplate()
    {
      // Creates the rt laser port control datatemplate.

      FrameworkElementFactory mainStackPanel = new FrameworkElementFactory(typeof(StackPanel));
      mainStackPanel.SetValue(FrameworkElement.DataContextProperty, this);
      mainStackPanel.SetBinding(FrameworkElement.IsEnabledProperty, new Binding("IsAlive"));
      mainStackPanel.SetValue(ToolTipService.ShowOnDisabledProperty, true);
      mainStackPanel.SetValue(FrameworkElement.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoLaserPortWarning", "No laser port device available!"));

      Binding toolTipBinding = new Binding("IsAlive");
      toolTipBinding.Converter = ValueConverters.InvertBool;
      mainStackPanel.SetBinding(ToolTipService.IsEnabledProperty, toolTipBinding);

      FrameworkElementFactory laserPortControl = new FrameworkElementFactory(typeof(LaserPortControl));
      mainStackPanel.AppendChild(laserPortControl);

      AddCustomControlToTemplate(mainStackPanel);
      
      DataTemplate dataTemplate = new DataTemplate { DataType = GetType(), VisualTree = mainStackPanel };

      return dataTemplate;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Does nothing without a device; otherwise the port device switches its lines off itself
    /// rather than through the line view models.
    /// </summary>
    private void SwitchAllLinesOffExecuted()
    {
      if (Device == null)
        return;

      Device.SwitchAllLinesOff();
    }

    #endregion

    #region LaserEnabled

    /// <summary>
    /// Subscribes to each listed line's device; lines without a device are skipped.
    /// </summary>
    private void RegisterLaserLineEnabledHandlers()
    {
      foreach (LaserLineViewModel viewModel in LaserLines)
      {
        LaserLine laserLine = viewModel.Device;
        if (laserLine != null)
          laserLine.PropertyChanged += LaserLine_PropertyChanged;
      }
    }

    /// <summary>
    /// Must run on the same list contents that were registered, so callers call it before changing
    /// LaserLines.
    /// </summary>
    private void UnregisterLaserLineEnabledHandlers()
    {
      foreach (LaserLineViewModel viewModel in LaserLines)
      {
        LaserLine laserLine = viewModel.Device;
        if (laserLine != null)
          laserLine.PropertyChanged -= LaserLine_PropertyChanged;
      }
    }

    /// <summary>
    /// Only a change to on raises LaserLineEnabled; the handler reads the line's ActualIsEnabled at
    /// the moment of the notification.
    /// </summary>
    private void LaserLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "ActualIsEnabled")
      {
        LaserLine line = sender as LaserLine;
        if (line.ActualIsEnabled)
        {
          if (LaserLineEnabled != null)
            LaserLineEnabled(this, EventArgs.Empty);
        }
      }
    }

    #endregion
  }
}
