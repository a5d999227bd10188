/*
 * Presents a fiber laser module's device to the UI and owns up to six laser-line view models, kept
 * both in fixed slots and in one ordered collection. Subclasses place each laser-line view model
 * in a slot through SetLaserLineViewModel. PerformDependentViewModelsAction feeds the slots from
 * the other device view models, then FillLaserLineCollection rebuilds the collection in slot
 * order. ConnectSubDevices, the blanking command and the output-channel check all walk that
 * collection, so it must be filled before they give useful results. Device property changes are
 * relayed as changes of the derived Header, ToolTip, BeamSplitterRatio and
 * IsOutputChannelAvailable properties.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Windows.Input;

  using Zenlelio.Micro;
  using Zenlelio.Micro.Resources.Icons;
  using Zenlelio.Micro.Acquisition;
  using Zenlelio.Micro.Devices.ViewModels;

  public abstract class AOTFViewModel : SubsettableDeviceViewModel
  {
    /// <summary>
    /// Created once in the constructor and handed out unchanged by BlankingCommand, so a binding
    /// always sees the same instance.
    /// </summary>
    private RelayCommand blankingCommand;

    /// <summary>
    /// Holds only the filled slots, in slot order 1 to 6; it is rebuilt by FillLaserLineCollection
    /// rather than kept in step by the slot setters.
    /// </summary>
    private ObservableCollection<LaserLineViewModel> laserLines = new ObservableCollection<LaserLineViewModel>();

    LaserLineViewModel laserLine1;
    LaserLineViewModel laserLine2;
    LaserLineViewModel laserLine3;
    LaserLineViewModel laserLine4;
    LaserLineViewModel laserLine5;
    LaserLineViewModel laserLine6;

    protected AOTFViewModel()
      : base()
    {
      this.blankingCommand = new RelayCommand((c) => this.Blanking());
    }

    public ICommand BlankingCommand 
    {
      get
      {
        return this.blankingCommand;
      }
    }

    public AOTF Device
    {
      get
      {
        // Throws InvalidCastException if the base holds a device of another type.
        return (AOTF)base.Device;
      }
      set
      {
        base.Device = value;
      }
    }

    public AOTFConfiguration Configuration
    {
      get
      {
        return this.Device.Configuration;
      }
    }

    public override String Header
    {
      get
      {
        // Both strings come from the same Configuration.Functions value, which is why a
        // Configuration change re-raises Header and ToolTip together.
        return Localizer.Instance.GetStringFormat("AOTFControl_LightPath_Header", "{0} Fiber", this.Configuration.Functions);
      }
    }

    public override String ToolTip
    {
      get
      {
        return Localizer.Instance.GetStringFormat("AOTFControl_LightPath_ToolTip", "{0} Fiber", this.Configuration.Functions);
      }
    }

    public Boolean HasLaserLine1
    {
      get
      {
        return this.laserLine1 != null;
      }
    }

    public Boolean HasLaserLine2
    {
      get
      {
        return this.laserLine2 != null;
      }
    }

    public Boolean HasLaserLine3
    {
      get
      {
        return this.laserLine3 != null;
      }
    }

    public Boolean HasLaserLine4
    {
      get
      {
        return this.laserLine4 != null;
      }
    }

    public Boolean HasLaserLine5
    {
      get
      {
        return this.laserLine5 != null;
      }
    }

    public Boolean HasLaserLine6
    {
      get
      {
        return this.laserLine6 != null;
      }
    }

    public LaserLineViewModel LaserLine1
    {
      get
      {
        return this.laserLine1;
      }
      set
      {
        if (this.laserLine1 != value)
        {
          this.laserLine1 = value;
          this.OnPropertyChanged("LaserLine1");
          this.OnPropertyChanged("HasLaserLine1");
        }
      }
    }

    public LaserLineViewModel LaserLine2
    {
      get
      {
        return this.laserLine2;
      }
      set
      {
        if (this.laserLine2 != value)
        {
          this.laserLine2 = value;
          this.OnPropertyChanged("LaserLine2");
          this.OnPropertyChanged("HasLaserLine2");
        }
      }
    }

    public LaserLineViewModel LaserLine3
    {
      get
      {
        return this.laserLine3;
      }
      set
      {
        if (this.laserLine3 != value)
        {
          this.laserLine3 = value;
          this.OnPropertyChanged("LaserLine3");
          this.OnPropertyChanged("HasLaserLine3");
        }
      }
    }
    public LaserLineViewModel LaserLine4
    {
      get
      {
        return this.laserLine4;
      }
      set
      {
        if (this.laserLine4 != value)
        {
          this.laserLine4 = value;
          this.OnPropertyChanged("LaserLine4");
          this.OnPropertyChanged("HasLaserLine4");
        }
      }
    }

    public LaserLineViewModel LaserLine5
    {
      get
      {
        return this.laserLine5;
      }
      set
      {
        if (this.laserLine5 != value)
        {
          this.laserLine5 = value;
          this.OnPropertyChanged("LaserLine5");
          this.OnPropertyChanged("HasLaserLine5");
        }
      }
    }

    public LaserLineViewModel LaserLine6
    {
      get
      {
        return this.laserLine6;
      }
      set
      {
        if (this.laserLine6 != value)
        {
          this.laserLine6 = value;
          this.OnPropertyChanged("LaserLine6");
          this.OnPropertyChanged("HasLaserLine6");
        }
      }
    }


    public ObservableCollection<LaserLineViewModel> LaserLines
    {
      get
      {
        return this.laserLines;
      }
      set
      {
        if (this.laserLines != value)
        {
          this.laserLines = value;
          this.OnPropertyChanged("LaserLines");
        }
      }
    }

    public Boolean IsBlanked
    {
      get
      {
        // Reads the requested blanking state; ActualIsBlanked below reads the device's reported
        // state, which can differ while the device catches up.
        return this.Device.IsBlanked;
      }
      set
      {
        if (this.Device.IsBlanked != value)
        {
          this.Device.IsBlanked = value;
          // The value is written to the device first and then applied, so ApplyDevice works from
          // the new state; equal values skip both steps.
          this.ApplyDevice(false);
        }
      }
    }

    public Boolean ActualIsBlanked
    {
      get
      {
        return this.Device.ActualIsBlanked;
      }
    }

    public String BeamSplitterRatio
    {
      get
      {
        if (this.Device == null || this.Configuration == null)
        {
          return String.Empty;
        }
        ChangerConfiguration changerConfiguration = this.Configuration.FilterChanger;
        if (changerConfiguration == null)
        {
          return String.Empty;
        }
        int actualFilterChangerPosition = this.Device.ActualFilterChangerPosition;
        // Positions outside the changer's configured range yield an empty string instead of an
        // indexing error.
        if (actualFilterChangerPosition < changerConfiguration.MinPosition || actualFilterChangerPosition > changerConfiguration.MaxPosition)
        {
          return String.Empty;
        }
        // The element list is indexed from 0 while positions are indexed from 1, so position 1
        // reads element 0; an element that is not a beam splitter gives an empty string.
        BeamSplitterConfiguration settingConfiguration = this.Configuration.FilterChanger.ChangerElements[actualFilterChangerPosition - 1] as BeamSplitterConfiguration;
        if (settingConfiguration == null)
        {
          return String.Empty;
        }
        Double ratio1 = settingConfiguration.SplittingRatioSuccessor1;
        // The second share is the remainder of the first: a ratio of 0.3 gives 0.7, shown with P0
        // as 30 %/70 % in the current culture's format.
        Double ratio2 = 1.0f - ratio1;
        return Localizer.Instance.GetStringFormat("AOTFControl_Information_BeamSplitterRatio", "Lasermodule beamsplitter set to {0:P0}/{1:P0}", ratio1, ratio2);
      }
    }

    public Boolean IsOutputChannelAvailable
    {
      get
      {
        // Counts lines whose device reports them enabled, not lines merely requested on: with 2
        // output channels and 2 such lines the result is false, with 1 it is true.
        Int32 numberOfActivelaserLines = 0;
        foreach (LaserLineViewModel laserLine in this.LaserLines)
        {
          if (laserLine.ActualIsEnabled)
          {
            ++numberOfActivelaserLines;
          }
        }
        return numberOfActivelaserLines < this.Configuration.NumberOfOutputChannels;
      }
    }

    public abstract void InitializeSubViewModels();

    /// <summary>
    /// Each line is reconnected from a clean state: disconnect, reset parameters, connect through
    /// the given manager, activate, then refresh every bound property so the view shows the new
    /// device state. Slots without a device are skipped.
    /// </summary>
    public void ConnectSubDevices(IDeviceManager deviceManager)
    {
      LaserLine laserLineDevice;

      foreach (LaserLineViewModel laserLineViewModel in this.LaserLines)
      {
        laserLineDevice = laserLineViewModel.Device;
        if (laserLineDevice != null)
        {
          laserLineDevice.Disconnect();
          laserLineDevice.ResetParameters();
          laserLineDevice.ConnectComplete(deviceManager);
          laserLineDevice.IsActivated = true;
          laserLineViewModel.RaiseAllPropertiesChanged();
        }
      }
    }

    public void FillLaserLineCollection()
    {
      // Clearing first keeps repeated calls from adding a line twice; only non-empty slots are
      // added, so the collection can hold zero to six items.
      this.LaserLines.Clear();

      if (laserLine1 != null) { this.LaserLines.Add(laserLine1); }
      if (laserLine2 != null) { this.LaserLines.Add(laserLine2); }
      if (laserLine3 != null) { this.LaserLines.Add(laserLine3); }
      if (laserLine4 != null) { this.LaserLines.Add(laserLine4); }
      if (laserLine5 != null) { this.LaserLines.Add(laserLine5); }
      if (laserLine6 != null) { this.LaserLines.Add(laserLine6); }
    }

    public abstract void SetLaserLineViewModel(LaserLineViewModel viewModel);

    /// <summary>
    /// Every LaserLineViewModel among the given view models is offered to the subclass, which
    /// decides the slot; other view model types are ignored. The collection is rebuilt afterwards
    /// so it matches the slots.
    /// </summary>
    public override void PerformDependentViewModelsAction(ObservableCollection<DeviceViewModelBase> viewModels)
    {
      LaserLineViewModel model;

      foreach (DeviceViewModelBase viewModel in viewModels)
      {
        if (viewModel is LaserLineViewModel)
        {
          model = viewModel as LaserLineViewModel;          
          SetLaserLineViewModel(model);
        }
      }

      FillLaserLineCollection();
    }

    protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The base handler runs first; the checks below only add notifications for properties
      // derived here.
      base.Device_PropertyChanged(sender, e);

      if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
      {
        this.OnPropertyChanged(e.PropertyName);
        this.OnPropertyChanged("Header");
        this.OnPropertyChanged("ToolTip");
        return;
      }

      if (e.PropertyName.Equals("ActualFilterChangerPosition", StringComparison.Ordinal))
      {
        this.OnPropertyChanged("BeamSplitterRatio");
        return;
      }

      // Substring matching catches every property whose name contains Enabled, such as IsEnabled
      // and ActualIsEnabled, and any containing CanSwitchOn.
      if (e.PropertyName.Contains("Enabled") || e.PropertyName.Contains("CanSwitchOn"))
      {
        this.OnPropertyChanged("IsOutputChannelAvailable");
      }
    }

    protected override void InitializeLightPathButtonInformation()
    {
      this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.PopupControl;
      this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.AOTFControl";
      this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
      // Removing before adding keeps the handler attached once even when this setup runs more than
      // once.
      this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
      this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
      this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("AOTFControl_Popup_Headline", "Fiber");
    }

    protected void CreateLaserLineAndViewModel<T1, T2>(ComponentId componentId, String componentName, Microscope microscope)
      where T1 : LaserLine, new()
      where T2 : LaserLineViewModel, new()
    {
      // The microscope's device serves only as a gate: nothing is created when the id does not
      // resolve to a LaserLine or its configuration is not available. The view model then gets a
      // new T1 device, not the looked-up one.
      LaserLine laserLine = microscope.GetDeviceById(componentId) as LaserLine;
      if (laserLine == null)
      {
        return;
      }

      if (!laserLine.Configuration.IsAvailable)
      {
        return;
      }

      LaserLine newLaserLine = new T1();
      LaserLineViewModel newLaserLineViewModel = new T2();

      newLaserLineViewModel.Device = newLaserLine;

      this.SetLaserLineViewModel(newLaserLineViewModel);
    }

    private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
    {
      PathofLightLaser icon = sender as PathofLightLaser;
      if (icon == null)
      {
        return;
      }

      // Icons of any other type are left unchanged.
      icon.LaserType = LaserType.LaserDiode;
    }

    private void Blanking()
    {
      // Iterates the filled collection, so lines not yet collected by FillLaserLineCollection are
      // not touched. Each live line is switched off and set to zero intensity; the device's
      // IsBlanked flag is not changed here.
      foreach (LaserLineViewModel llineVM in this.laserLines)
      {
        if (llineVM.IsAlive)
        {
          llineVM.IsEnabled = false;
          llineVM.Intensity = 0;
        }
      }
    }
  }
}
