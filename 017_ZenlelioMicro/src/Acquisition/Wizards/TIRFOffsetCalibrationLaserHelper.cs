/*
 * Drives the laser hardware for an angled-illumination calibration wizard through one of two inner
 * helpers. One connects a laser module with two acousto-optic filters, up to twelve lines, a
 * shutter and a filter changer; the other connects a laser-bench port with up to six lines.
 * Initialize picks one helper, and every other outer call forwards to whichever helper exists,
 * trying the bench helper first, or returns null or does nothing when neither exists. Each helper
 * connects its devices and wraps them in view models. It watches every line's IsEnabled so that at
 * most one line stays selected, and it enables the line the filter-set view model proposes
 * whenever that view model's reflector position changes.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
  using Zenlelio.Micro;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Devices.ViewModels;
  using Zenlelio.Micro.Devices.Compounds;
  using Zenlelio.Micro.Devices.Compounds.ViewModels;
  using Zenlelio.Micro.Devices.Mtb;
  using Zenlelio.Micro.Devices.Mtb.ViewModels;
  using System.Collections.Generic;

  /// <summary>
  /// Between Initialize and Uninitialize at most one of the two helper fields is non-null. Before
  /// Initialize and after Uninitialize both are null, so every getter returns null.
  /// </summary>
  public class TIRFOffsetCalibrationLaserHelper : BindableObject
  {
    /// <summary>
    /// Set only when Initialize received false. The helper connects its hardware in its own
    /// constructor, so holding this field means the laser module devices are connected.
    /// </summary>
    private LaserModuleViewModelHelper laserModuleHelper;
    /// <summary>
    /// Set only when Initialize received true; like the other helper, it is fully connected as soon
    /// as it is constructed.
    /// </summary>
    private LaserBenchViewModelHelper laserBenchHelper;
    
    /// <summary>
    /// Creating a helper connects hardware and builds view models at once, so this call can be slow
    /// and touches the shared Microscope instance. Pass true for the bench port and its lines,
    /// false for the laser module and its acousto-optic filters.
    /// </summary>
    internal void Initialize(bool isLaserBenchModule)
    {
      // Both fields are cleared before one is set, so only one helper is ever reachable. A helper
      // from an earlier call is only dereferenced here: its devices stay connected unless
      // Uninitialize ran first.
      this.laserBenchHelper = null;
      this.laserModuleHelper = null;
      if (isLaserBenchModule)
      {
        this.laserBenchHelper = new LaserBenchViewModelHelper();
      }
      else
      {
        this.laserModuleHelper = new LaserModuleViewModelHelper();
      }
    }

    /// <summary>
    /// Each helper disconnects its devices before it detaches handlers and disposes its view
    /// models. The field is then nulled, so a second call does nothing and later getters return
    /// null.
    /// </summary>
    internal void Uninitialize()
    {
      if (this.laserBenchHelper != null)
      {
        this.laserBenchHelper.Uninitialize();
        this.laserBenchHelper = null;
      }
      if (this.laserModuleHelper != null)
      {
        this.laserModuleHelper.Uninitialize();
        this.laserModuleHelper = null;
      }
    }

    /// <summary>
    /// With the bench helper this is always null, because the bench helper builds no module view
    /// model. With the module helper it is the composite laser module view model.
    /// </summary>
    internal LightPathDeviceViewModel GetLaserModuleViewModel()
    { 
      if (this.laserBenchHelper != null)
      {
        return this.laserBenchHelper.GetLaserModuleViewModel();
      }
      if (this.laserModuleHelper != null)
      {
        return this.laserModuleHelper.GetLaserModuleViewModel();
      }
      return null;
    }

    /// <summary>
    /// For the module this is the acousto-optic filter view model chosen for laser light, which is
    /// null when neither filter has that function. For the bench it is the port view model, which
    /// is null when no port is installed.
    /// </summary>
    internal LightPathDeviceViewModel GetLaserPortViewModel()
    {
      if (this.laserBenchHelper != null)
      {
        return this.laserBenchHelper.GetLaserPortViewModel();
      }
      if (this.laserModuleHelper != null)
      {
        return this.laserModuleHelper.GetLaserPortViewModel();
      }
      return null;
    }

    /// <summary>
    /// Both helpers create this view model during construction, so it is non-null while a helper
    /// exists. It is null once Uninitialize has run.
    /// </summary>
    internal TIRFFiltersetSelectionViewModel GetFiltersetSelectionViewModel()
    {
      if (this.laserBenchHelper != null)
      {
        return this.laserBenchHelper.GetFiltersetSelectionViewModel();
      }
      if (this.laserModuleHelper != null)
      {
        return this.laserModuleHelper.GetFiltersetSelectionViewModel();
      }
      return null;
    }

    /// <summary>
    /// Each helper returns a new group on every call, empty when none of its qualifying components
    /// are installed. Null comes back only when no helper exists.
    /// </summary>
    internal ParameterCollectionGroup GetActualParametersOfRequiredLaserComponents()
    {
      if (this.laserBenchHelper != null)
      {
        return this.laserBenchHelper.GetActualParametersOfRequiredLaserComponents();
      }
      if (this.laserModuleHelper != null)
      {
        return this.laserModuleHelper.GetActualParametersOfRequiredLaserComponents();
      }
      return null;
    }

    /// <summary>
    /// Null either when no helper exists or when the active helper currently has no line selected.
    /// </summary>
    internal double? GetSelectedLaserWavelength()
    {
      if (this.laserBenchHelper != null)
      {
        return this.laserBenchHelper.GetSelectedLaserWavelength();
      }
      if (this.laserModuleHelper != null)
      {
        return this.laserModuleHelper.GetSelectedLaserWavelength();
      }
      return null;
    }

    /// <summary>
    /// Enables whichever line the filter-set view model currently proposes. Enabling it goes
    /// through the helper's IsEnabled handler, which makes that line the selection and turns the
    /// previous one off.
    /// </summary>
    internal void UpdateInitialLaserLine()
    {
      if (this.laserBenchHelper != null)
      {
        this.laserBenchHelper.UpdateInitialLaserLine();
      }
      else if (this.laserModuleHelper != null)
      {
        this.laserModuleHelper.UpdateInitialLaserLine();
      }
    }

    /// <summary>
    /// Accepts null so that fields for devices that were never installed can be passed straight
    /// through during teardown.
    /// </summary>
    private static void DisconnectDevice(Zenlelio.Micro.Devices.LightPathDevice device)
    {
      if (device != null)
      {
        device.Disconnect();
      }
    }

    /// <summary>
    /// Accepts null for the same reason: view model fields stay null when their device was not
    /// installed.
    /// </summary>
    private static void DisposeDeviceViewModel(LightPathDeviceViewModel deviceViewModel)
    {
      if (deviceViewModel != null)
      {
        deviceViewModel.Dispose();
      }
    }

    /// <summary>
    /// Handles the laser-module variant. Each of the two acousto-optic filters owns up to six line
    /// devices, and each installed device gets its own view model. The module also carries an
    /// optional shutter and filter changer.
    /// </summary>
    private class LaserModuleViewModelHelper : BindableObject
    {
      /// <summary>
      /// Unlike every other device here, this one is created and connected without a HasDevice
      /// check.
      /// </summary>
      private LaserModule laserModule;
      private AOTF1 aotf1;
      private AOTF2 aotf2;
      private AOTF1LaserLine1 aotf1LaserLine1;
      private AOTF1LaserLine2 aotf1LaserLine2;
      private AOTF1LaserLine3 aotf1LaserLine3;
      private AOTF1LaserLine4 aotf1LaserLine4;
      private AOTF1LaserLine5 aotf1LaserLine5;
      private AOTF1LaserLine6 aotf1LaserLine6;
      private AOTF2LaserLine1 aotf2LaserLine1;
      private AOTF2LaserLine2 aotf2LaserLine2;
      private AOTF2LaserLine3 aotf2LaserLine3;
      private AOTF2LaserLine4 aotf2LaserLine4;
      private AOTF2LaserLine5 aotf2LaserLine5;
      private AOTF2LaserLine6 aotf2LaserLine6;
      private LaserModuleShutter laserModuleShutter;
      private LaserModuleFilterChanger laserModuleFilterChanger;
      private LaserModuleViewModel laserModuleViewModel;
      private AOTF1ViewModel aotf1ViewModel;
      private AOTF2ViewModel aotf2ViewModel;
      /// <summary>
      /// Not a separate view model: it points at aotf1ViewModel or aotf2ViewModel, whichever filter
      /// is configured for laser light. It is therefore nulled but never disposed separately.
      /// </summary>
      private AOTFViewModel aotfViewModel;
      private AOTF1LaserLine1ViewModel aotf1LaserLine1ViewModel;
      private AOTF1LaserLine2ViewModel aotf1LaserLine2ViewModel;
      private AOTF1LaserLine3ViewModel aotf1LaserLine3ViewModel;
      private AOTF1LaserLine4ViewModel aotf1LaserLine4ViewModel;
      private AOTF1LaserLine5ViewModel aotf1LaserLine5ViewModel;
      private AOTF1LaserLine6ViewModel aotf1LaserLine6ViewModel;
      private AOTF2LaserLine1ViewModel aotf2LaserLine1ViewModel;
      private AOTF2LaserLine2ViewModel aotf2LaserLine2ViewModel;
      private AOTF2LaserLine3ViewModel aotf2LaserLine3ViewModel;
      private AOTF2LaserLine4ViewModel aotf2LaserLine4ViewModel;
      private AOTF2LaserLine5ViewModel aotf2LaserLine5ViewModel;
      private AOTF2LaserLine6ViewModel aotf2LaserLine6ViewModel;
      private LaserModuleShutterViewModel laserModuleShutterViewModel;
      private LaserModuleFilterChangerViewModel laserModuleFilterChangerViewModel;
      /// <summary>
      /// The one line whose IsEnabled is true, as tracked by LaserLineViewModel_PropertyChanged, or
      /// null when none is. GetSelectedLaserWavelength reads it.
      /// </summary>
      private LaserLineViewModel selectedLaserLineViewModel;
      private IList<LaserLineViewModel> laserLineViewModels = new List<LaserLineViewModel>();
      private TIRFFiltersetSelectionViewModel filtersetSelectionViewModel;
  
      /// <summary>
      /// Devices must exist before view models are built, because view models are created only for
      /// devices that connected and are handed those device objects.
      /// </summary>
      public LaserModuleViewModelHelper()
      {
        this.InitializeDevices();
        this.InitializeDeviceViewModels();
      }

      internal void Uninitialize()
      {
        this.UnitializeDevices();
        this.UninitializeDeviceViewModels();
      }

      internal LightPathDeviceViewModel GetLaserModuleViewModel()
      {
        return this.laserModuleViewModel;
      }

      internal LightPathDeviceViewModel GetLaserPortViewModel()
      {
        return this.aotfViewModel;
      }

      internal TIRFFiltersetSelectionViewModel GetFiltersetSelectionViewModel()
      {
        return this.filtersetSelectionViewModel;
      }

      /// <summary>
      /// Merges the actual parameters of each filter whose configured functions include LaserLight.
      /// If both filters qualify, filter 1's group is merged first and then filter 2's.
      /// </summary>
      internal ParameterCollectionGroup GetActualParametersOfRequiredLaserComponents()
      {
        ParameterCollectionGroup parameters = new ParameterCollectionGroup();
        if (this.aotf1 != null && this.aotf1.Configuration.Functions.HasFlag(AOTFFunctions.LaserLight))
        {
          parameters.Merge(this.aotf1.ActualParameterGroup);
        }
        if (this.aotf2 != null && this.aotf2.Configuration.Functions.HasFlag(AOTFFunctions.LaserLight))
        {
          parameters.Merge(this.aotf2.ActualParameterGroup);
        }
        return parameters;
      }

      internal double? GetSelectedLaserWavelength()
      {
        // Reads the wavelength from the selected line's device configuration and lifts it to a
        // nullable value, so "no selection" comes back as null instead of a number.
        return selectedLaserLineViewModel != null ? selectedLaserLineViewModel.Device.Configuration.Wavelength : null;
      }

      /// <summary>
      /// Sets IsBlanked to false on both filter view models that exist before enabling the proposed
      /// line. The bench helper has no equivalent step.
      /// </summary>
      internal void UpdateInitialLaserLine()
      {
        if (this.aotf1ViewModel != null)
        {
          this.aotf1ViewModel.IsBlanked = false;
        }
        if (this.aotf2ViewModel != null)
        {
          this.aotf2ViewModel.IsBlanked = false;
        }
        this.UpdateLaserLineEnabledFromProposedLaserLine();
      }

      private void InitializeDevices()
      {
        // Device presence is queried on the shared Microscope instance. Each optional device below
        // is created and connected only if this reports it present, which leaves the field null
        // otherwise.
        Microscope systemDevices = Microscope.Instance;

        this.laserModule = new LaserModule();
        this.laserModule.ConnectComplete();

        // Each filter and each line is checked independently. A line can therefore be connected
        // even when its parent filter is absent; it then still gets a line view model but is
        // attached to no filter view model.
        if (systemDevices.HasDevice("MTBAOTF1"))
        {
          this.aotf1 = new AOTF1();
          this.aotf1.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2"))
        {
          this.aotf2 = new AOTF2();
          this.aotf2.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine1"))
        {
          this.aotf1LaserLine1 = new AOTF1LaserLine1();
          this.aotf1LaserLine1.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine2"))
        {
          this.aotf1LaserLine2 = new AOTF1LaserLine2();
          this.aotf1LaserLine2.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine3"))
        {
          this.aotf1LaserLine3 = new AOTF1LaserLine3();
          this.aotf1LaserLine3.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine4"))
        {
          this.aotf1LaserLine4 = new AOTF1LaserLine4();
          this.aotf1LaserLine4.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine5"))
        {
          this.aotf1LaserLine5 = new AOTF1LaserLine5();
          this.aotf1LaserLine5.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF1LaserLine6"))
        {
          this.aotf1LaserLine6 = new AOTF1LaserLine6();
          this.aotf1LaserLine6.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine1"))
        {
          this.aotf2LaserLine1 = new AOTF2LaserLine1();
          this.aotf2LaserLine1.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine2"))
        {
          this.aotf2LaserLine2 = new AOTF2LaserLine2();
          this.aotf2LaserLine2.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine3"))
        {
          this.aotf2LaserLine3 = new AOTF2LaserLine3();
          this.aotf2LaserLine3.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine4"))
        {
          this.aotf2LaserLine4 = new AOTF2LaserLine4();
          this.aotf2LaserLine4.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine5"))
        {
          this.aotf2LaserLine5 = new AOTF2LaserLine5();
          this.aotf2LaserLine5.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBAOTF2LaserLine6"))
        {
          this.aotf2LaserLine6 = new AOTF2LaserLine6();
          this.aotf2LaserLine6.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBLaserModuleShutter"))
        {
          this.laserModuleShutter = new LaserModuleShutter();
          this.laserModuleShutter.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBLaserModuleFilterChanger"))
        {
          this.laserModuleFilterChanger = new LaserModuleFilterChanger();
          this.laserModuleFilterChanger.ConnectComplete();
        }
      }

      /// <summary>
      /// Line view models are built first because the filter view models are given them by
      /// reference. The module view model is built last because it aggregates all the others.
      /// </summary>
      private void InitializeDeviceViewModels()
      {
        if (this.aotf1LaserLine1 != null)
        {
          // The view model is only created for a connected device, so every entry added to
          // laserLineViewModels has a non-null Device.
          this.aotf1LaserLine1ViewModel = new AOTF1LaserLine1ViewModel()
          {
            Device = this.aotf1LaserLine1
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine1ViewModel);
        }

        if (this.aotf1LaserLine2 != null)
        {
          this.aotf1LaserLine2ViewModel = new AOTF1LaserLine2ViewModel()
          {
            Device = this.aotf1LaserLine2
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine2ViewModel);
        }

        if (this.aotf1LaserLine3 != null)
        {
          this.aotf1LaserLine3ViewModel = new AOTF1LaserLine3ViewModel()
          {
            Device = this.aotf1LaserLine3
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine3ViewModel);
        }

        if (this.aotf1LaserLine4 != null)
        {
          this.aotf1LaserLine4ViewModel = new AOTF1LaserLine4ViewModel()
          {
            Device = this.aotf1LaserLine4
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine4ViewModel);
        }

        if (this.aotf1LaserLine5 != null)
        {
          this.aotf1LaserLine5ViewModel = new AOTF1LaserLine5ViewModel()
          {
            Device = this.aotf1LaserLine5
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine5ViewModel);
        }

        if (this.aotf1LaserLine6 != null)
        {
          this.aotf1LaserLine6ViewModel = new AOTF1LaserLine6ViewModel()
          {
            Device = this.aotf1LaserLine6
          };
          this.laserLineViewModels.Add(this.aotf1LaserLine6ViewModel);
        }

        if (this.aotf2LaserLine1 != null)
        {
          this.aotf2LaserLine1ViewModel = new AOTF2LaserLine1ViewModel()
          {
            Device = this.aotf2LaserLine1
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine1ViewModel);
        }

        if (this.aotf2LaserLine2 != null)
        {
          this.aotf2LaserLine2ViewModel = new AOTF2LaserLine2ViewModel()
          {
            Device = this.aotf2LaserLine2
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine2ViewModel);
        }

        if (this.aotf2LaserLine3 != null)
        {
          this.aotf2LaserLine3ViewModel = new AOTF2LaserLine3ViewModel()
          {
            Device = this.aotf2LaserLine3
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine3ViewModel);
        }

        if (this.aotf2LaserLine4 != null)
        {
          this.aotf2LaserLine4ViewModel = new AOTF2LaserLine4ViewModel()
          {
            Device = this.aotf2LaserLine4
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine4ViewModel);
        }

        if (this.aotf2LaserLine5 != null)
        {
          this.aotf2LaserLine5ViewModel = new AOTF2LaserLine5ViewModel()
          {
            Device = this.aotf2LaserLine5
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine5ViewModel);
        }

        if (this.aotf2LaserLine6 != null)
        {
          this.aotf2LaserLine6ViewModel = new AOTF2LaserLine6ViewModel()
          {
            Device = this.aotf2LaserLine6
          };
          this.laserLineViewModels.Add(this.aotf2LaserLine6ViewModel);
        }

        // Line slots whose devices were not installed are assigned null here;
        // FillLaserLineCollection is called after all six slots are set and before the device is
        // attached.
        if (this.aotf1 != null)
        {
          this.aotf1ViewModel = new AOTF1ViewModel();
          this.aotf1ViewModel.LaserLine1 = this.aotf1LaserLine1ViewModel;
          this.aotf1ViewModel.LaserLine2 = this.aotf1LaserLine2ViewModel;
          this.aotf1ViewModel.LaserLine3 = this.aotf1LaserLine3ViewModel;
          this.aotf1ViewModel.LaserLine4 = this.aotf1LaserLine4ViewModel;
          this.aotf1ViewModel.LaserLine5 = this.aotf1LaserLine5ViewModel;
          this.aotf1ViewModel.LaserLine6 = this.aotf1LaserLine6ViewModel;
          this.aotf1ViewModel.FillLaserLineCollection();
          this.aotf1ViewModel.Device = this.aotf1;
        }

        if (this.aotf2 != null)
        {
          this.aotf2ViewModel = new AOTF2ViewModel();
          this.aotf2ViewModel.LaserLine1 = this.aotf2LaserLine1ViewModel;
          this.aotf2ViewModel.LaserLine2 = this.aotf2LaserLine2ViewModel;
          this.aotf2ViewModel.LaserLine3 = this.aotf2LaserLine3ViewModel;
          this.aotf2ViewModel.LaserLine4 = this.aotf2LaserLine4ViewModel;
          this.aotf2ViewModel.LaserLine5 = this.aotf2LaserLine5ViewModel;
          this.aotf2ViewModel.LaserLine6 = this.aotf2LaserLine6ViewModel;
          this.aotf2ViewModel.FillLaserLineCollection();
          this.aotf2ViewModel.Device = this.aotf2;
        }
       
        // These checks run in order. When both filters have LaserLight, filter 2's view model
        // overwrites filter 1's and becomes the port view model; when neither does, aotfViewModel
        // stays null.
        if (this.aotf1 != null && this.aotf1.Configuration.Functions.HasFlag(AOTFFunctions.LaserLight))
        {
          this.aotfViewModel = this.aotf1ViewModel;
        }
        if (this.aotf2 != null && this.aotf2.Configuration.Functions.HasFlag(AOTFFunctions.LaserLight))
        {
          this.aotfViewModel = this.aotf2ViewModel;
        }

        // Wires the single-selection handler to every installed line.
        foreach (LaserLineViewModel laserLineViewModel in this.laserLineViewModels)
        {
          // Removing the handler before adding it keeps each line subscribed exactly once, even if
          // this loop runs again on the same list.
          laserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
          if (laserLineViewModel.Device != null)
          {
            // Every line starts switched off. This is done before subscribing, so the reset is not
            // treated as a selection change and selectedLaserLineViewModel stays null.
            laserLineViewModel.IsEnabled = false;
            laserLineViewModel.PropertyChanged += this.LaserLineViewModel_PropertyChanged;
          }
        }

        if (this.laserModuleShutter != null)
        {
          this.laserModuleShutterViewModel = new LaserModuleShutterViewModel();
          this.laserModuleShutterViewModel.Device = this.laserModuleShutter;
        }

        if (this.laserModuleFilterChanger != null)
        {
          this.laserModuleFilterChangerViewModel = new LaserModuleFilterChangerViewModel();
          this.laserModuleFilterChangerViewModel.Device = this.laserModuleFilterChanger;
        }
        
        // Any of the four child view models can be null here when its device is not installed;
        // only Device is always set.
        this.laserModuleViewModel = new LaserModuleViewModel()
        {
          Device = this.laserModule,
          AOTF1 = this.aotf1ViewModel,
          AOTF2 = this.aotf2ViewModel,
          Shutter = this.laserModuleShutterViewModel,
          FilterChanger = this.laserModuleFilterChangerViewModel
        };

        // False matches the module variant; the bench helper passes true.
        this.filtersetSelectionViewModel = new TIRFFiltersetSelectionViewModel();
        this.filtersetSelectionViewModel.Initialize(false);
        // From here on, a reflector position change re-enables the proposed line. See
        // FiltersetSelectionViewModel_PropertyChanged.
        this.filtersetSelectionViewModel.PropertyChanged += this.FiltersetSelectionViewModel_PropertyChanged;
      }

      /// <summary>
      /// Disconnects the filters first, then all twelve lines, the shutter and the filter changer,
      /// and the laser module last. Absent devices are null and are skipped by DisconnectDevice.
      /// </summary>
      private void UnitializeDevices()
      {
        DisconnectDevice(this.aotf1);
        DisconnectDevice(this.aotf2);
        DisconnectDevice(this.aotf1LaserLine1);
        DisconnectDevice(this.aotf1LaserLine2);
        DisconnectDevice(this.aotf1LaserLine3);
        DisconnectDevice(this.aotf1LaserLine4);
        DisconnectDevice(this.aotf1LaserLine5);
        DisconnectDevice(this.aotf1LaserLine6);
        DisconnectDevice(this.aotf2LaserLine1);
        DisconnectDevice(this.aotf2LaserLine2);
        DisconnectDevice(this.aotf2LaserLine3);
        DisconnectDevice(this.aotf2LaserLine4);
        DisconnectDevice(this.aotf2LaserLine5);
        DisconnectDevice(this.aotf2LaserLine6);
        DisconnectDevice(this.laserModuleShutter);
        DisconnectDevice(this.laserModuleFilterChanger);
        DisconnectDevice(this.laserModule);
      }

      private void UninitializeDeviceViewModels()
      {
        // Handlers are detached before disposal, so IsEnabled changes raised during teardown no
        // longer move the selection.
        foreach (LaserLineViewModel laserLineViewModel in this.laserLineViewModels)
        {
          laserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
        }
        // The handler is removed before Uninitialize, so any property change raised while the
        // filter-set view model shuts down does not reach
        // UpdateLaserLineEnabledFromProposedLaserLine.
        if (this.filtersetSelectionViewModel != null)
        {
          this.filtersetSelectionViewModel.PropertyChanged -= this.FiltersetSelectionViewModel_PropertyChanged;
          this.filtersetSelectionViewModel.Uninitialize();
          this.filtersetSelectionViewModel = null;
        }

        // Disposes each view model at most once. aotfViewModel is left out because it aliases one
        // of the two filter view models disposed here.
        DisposeDeviceViewModel(this.aotf1ViewModel);
        DisposeDeviceViewModel(this.aotf2ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine1ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine2ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine3ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine4ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine5ViewModel);
        DisposeDeviceViewModel(this.aotf1LaserLine6ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine1ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine2ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine3ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine4ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine5ViewModel);
        DisposeDeviceViewModel(this.aotf2LaserLine6ViewModel);
        DisposeDeviceViewModel(this.laserModuleShutterViewModel);
        DisposeDeviceViewModel(this.laserModuleFilterChangerViewModel);
        DisposeDeviceViewModel(this.laserModuleViewModel);

        this.aotf1ViewModel = null;
        this.aotf2ViewModel = null;
        this.aotf1LaserLine1ViewModel = null;
        this.aotf1LaserLine2ViewModel = null;
        this.aotf1LaserLine3ViewModel = null;
        this.aotf1LaserLine4ViewModel = null;
        this.aotf1LaserLine5ViewModel = null;
        this.aotf1LaserLine6ViewModel = null;
        this.aotf2LaserLine1ViewModel = null;
        this.aotf2LaserLine2ViewModel = null;
        this.aotf2LaserLine3ViewModel = null;
        this.aotf2LaserLine4ViewModel = null;
        this.aotf2LaserLine5ViewModel = null;
        this.aotf2LaserLine6ViewModel = null;
        this.laserModuleShutterViewModel = null;
        this.laserModuleFilterChangerViewModel = null;
        this.laserModuleViewModel = null;
        // Nulled only to drop the alias; the object it referenced was disposed above.
        this.aotfViewModel = null;
      }

      /// <summary>
      /// Enforces a single selection. Any IsEnabled change on a line other than the current
      /// selection turns the current selection off. The sender then becomes the selection if it is
      /// now enabled; otherwise nothing is selected. Example: with line A selected, enabling line B
      /// switches A off and selects B, and switching B off afterwards leaves no selection.
      /// </summary>
      private void LaserLineViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "IsEnabled")
        {
          // Only installed line view models are ever subscribed, so the sender is always one of
          // them.
          LaserLineViewModel laserLineViewModel = sender as LaserLineViewModel;
          if (this.selectedLaserLineViewModel != null && this.selectedLaserLineViewModel != laserLineViewModel)
          {
            // The handler is detached around the forced change, so switching the old line off does
            // not re-enter this method. It is reattached straight afterwards so that line stays
            // tracked.
            this.selectedLaserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
            this.selectedLaserLineViewModel.IsEnabled = false;
            this.selectedLaserLineViewModel.PropertyChanged += this.LaserLineViewModel_PropertyChanged;
          }
          if (laserLineViewModel.IsEnabled)
          {
            this.selectedLaserLineViewModel = laserLineViewModel;
          }
          else
          {
            // Reached when the sender itself was switched off. Any earlier selection was already
            // switched off above, so no line remains enabled.
            this.selectedLaserLineViewModel = null;
          }
        }
      }

      /// <summary>
      /// Only a reflector changer position change triggers this. Other property changes on the
      /// filter-set view model leave the lines as they are.
      /// </summary>
      private void FiltersetSelectionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "SelectedReflectorChangerPosition")
        {
          this.UpdateLaserLineEnabledFromProposedLaserLine();
        }
      }

      /// <summary>
      /// Only enables a line and never disables one directly. Any previous selection is turned off
      /// by the IsEnabled handler. When nothing is proposed, the proposal is not a module line, or
      /// that line is not installed, the current selection is left untouched.
      /// </summary>
      private void UpdateLaserLineEnabledFromProposedLaserLine()
      {
        // The as cast yields null for a proposal of a different line type, such as a bench line,
        // which is then ignored.
        LaserLine laserLine = this.filtersetSelectionViewModel.ProposedLaserLine as LaserLine;
        if (laserLine != null)
        {
          // Example: a proposal whose primary id is MTBAOTF2LaserLine3 maps to
          // aotf2LaserLine3ViewModel. If that line is installed it becomes enabled and selected,
          // and GetSelectedLaserWavelength then reports its configured wavelength.
          LaserLineViewModel existingLaserLine = this.GetLaserLineViewModelFromLaserLine( laserLine );
          if (existingLaserLine != null)
          {
            existingLaserLine.IsEnabled = true;
          }
        }
      }

      /// <summary>
      /// Maps a line to its view model through the primary component id, using the same names that
      /// InitializeDevices checks with HasDevice. A known id whose line is not installed returns
      /// the still-null field, and an unknown id returns null.
      /// </summary>
      private LaserLineViewModel GetLaserLineViewModelFromLaserLine( LaserLine laserLine )
      {
        switch( laserLine.ComponentId.Primary )
        {
          case "MTBAOTF1LaserLine1":
            return this.aotf1LaserLine1ViewModel;
          case "MTBAOTF1LaserLine2":
            return this.aotf1LaserLine2ViewModel;
          case "MTBAOTF1LaserLine3":
            return this.aotf1LaserLine3ViewModel;
          case "MTBAOTF1LaserLine4":
            return this.aotf1LaserLine4ViewModel;
          case "MTBAOTF1LaserLine5":
            return this.aotf1LaserLine5ViewModel;
          case "MTBAOTF1LaserLine6":
            return this.aotf1LaserLine6ViewModel;
          case "MTBAOTF2LaserLine1":
            return this.aotf2LaserLine1ViewModel;
          case "MTBAOTF2LaserLine2":
            return this.aotf2LaserLine2ViewModel;
          case "MTBAOTF2LaserLine3":
            return this.aotf2LaserLine3ViewModel;
          case "MTBAOTF2LaserLine4":
            return this.aotf2LaserLine4ViewModel;
          case "MTBAOTF2LaserLine5":
            return this.aotf2LaserLine5ViewModel;
          case "MTBAOTF2LaserLine6":
            return this.aotf2LaserLine6ViewModel;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Handles the laser-bench variant: an optional port with up to six lines, and one shared line
    /// view model type. Selection tracking and filter-set following work as in the module helper.
    /// </summary>
    private class LaserBenchViewModelHelper : BindableObject
    {
      /// <summary>
      /// Optional: when it is absent, laserPortViewModel stays null, GetLaserPortViewModel returns
      /// null and the parameter group stays empty.
      /// </summary>
      private Zenlelio.Micro.Devices.MtbRt.TIRFLaserPort laserPort;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine1;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine2;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine3;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine4;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine5;
      private Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine6;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.TIRFLaserPortViewModel laserPortViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine1ViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine2ViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine3ViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine4ViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine5ViewModel;
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLine6ViewModel;
      /// <summary>
      /// The single enabled line, or null, maintained by LaserLineViewModel_PropertyChanged.
      /// </summary>
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel selectedLaserLineViewModel;
      /// <summary>
      /// Holds only installed lines, in order 1 to 6, and is used to attach and detach the
      /// IsEnabled handler.
      /// </summary>
      private IList<Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel> laserLineViewModels = new List<Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel>();
      private TIRFFiltersetSelectionViewModel filtersetSelectionViewModel;
  
      /// <summary>
      /// Construction connects the port and lines and builds their view models, in that order,
      /// because view models are created only for connected devices.
      /// </summary>
      public LaserBenchViewModelHelper()
      {
        this.InitializeDevices();
        this.InitializeDeviceViewModels();
      }

      internal void Uninitialize()
      {
        this.UnitializeDevices();
        this.UninitializeDeviceViewModels();
      }

      /// <summary>
      /// Always null in this variant, so the outer helper returns null for the module view model
      /// whenever the bench is in use.
      /// </summary>
      internal LightPathDeviceViewModel GetLaserModuleViewModel()
      {
        return null;
      }

      internal LightPathDeviceViewModel GetLaserPortViewModel()
      {
        return this.laserPortViewModel;
      }

      internal TIRFFiltersetSelectionViewModel GetFiltersetSelectionViewModel()
      {
        return this.filtersetSelectionViewModel;
      }

      /// <summary>
      /// Only the port's actual parameters are merged; the line devices contribute nothing. Without
      /// a port the group is empty.
      /// </summary>
      internal ParameterCollectionGroup GetActualParametersOfRequiredLaserComponents()
      {
        ParameterCollectionGroup parameters = new ParameterCollectionGroup();
        if (this.laserPort != null)
        {
          parameters.Merge(this.laserPort.ActualParameterGroup);
        }
        return parameters;
      }

      internal double? GetSelectedLaserWavelength()
      {
        // Same null-lifting as in the module helper: no selection yields null instead of a
        // wavelength.
        return selectedLaserLineViewModel != null ? selectedLaserLineViewModel.Device.Configuration.Wavelength : null;
      }

      /// <summary>
      /// Unlike the module helper, no blanking state is touched; this only enables the proposed
      /// line.
      /// </summary>
      internal void UpdateInitialLaserLine()
      {
        this.UpdateLaserLineEnabledFromProposedLaserLine();
      }

      /// <summary>
      /// Skips null, so slots for lines that are not installed add nothing to the port's
      /// collection.
      /// </summary>
      private static void AddLaserLineViewModel(Zenlelio.Micro.Devices.MtbRt.ViewModels.TIRFLaserPortViewModel laserPortViewModel, Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLineViewModel)
      {
        if (laserLineViewModel != null)
        {
          laserPortViewModel.LaserLines.Add(laserLineViewModel);
        }
      }

      private void InitializeDevices()
      {
        Microscope systemDevices = Microscope.Instance;
        // Each device is checked independently: lines can be connected without a port, and a port
        // without lines.
        if (systemDevices.HasDevice("MTBTIRFLaserPort"))
        {
          this.laserPort = new Zenlelio.Micro.Devices.MtbRt.TIRFLaserPort();
          this.laserPort.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine1"))
        {
          // Each line device is constructed with its own component id, so one LaserLine type
          // serves all six slots.
          this.laserLine1 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine1);
          this.laserLine1.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine2"))
        {
          this.laserLine2 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine2);
          this.laserLine2.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine3"))
        {
          this.laserLine3 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine3);
          this.laserLine3.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine4"))
        {
          this.laserLine4 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine4);
          this.laserLine4.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine5"))
        {
          this.laserLine5 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine5);
          this.laserLine5.ConnectComplete();
        }

        if (systemDevices.HasDevice("MTBTIRFLaserLine6"))
        {
          this.laserLine6 = new Zenlelio.Micro.Devices.MtbRt.LaserLine(ComponentIds.TIRFLaserLine6);
          this.laserLine6.ConnectComplete();
        }
      }

      /// <summary>
      /// Line view models must exist before the port view model, because the port collects them.
      /// The filter-set view model comes last.
      /// </summary>
      private void InitializeDeviceViewModels()
      {
        if (this.laserLine1 != null)
        {
          this.laserLine1ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine1
          };
          this.laserLineViewModels.Add(this.laserLine1ViewModel);
        }

        if (this.laserLine2 != null)
        {
          this.laserLine2ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine2
          };
          this.laserLineViewModels.Add(this.laserLine2ViewModel);
        }

        if (this.laserLine3 != null)
        {
          this.laserLine3ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine3
          };
          this.laserLineViewModels.Add(this.laserLine3ViewModel);
        }

        if (this.laserLine4 != null)
        {
          this.laserLine4ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine4
          };
          this.laserLineViewModels.Add(this.laserLine4ViewModel);
        }

        if (this.laserLine5 != null)
        {
          this.laserLine5ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine5
          };
          this.laserLineViewModels.Add(this.laserLine5ViewModel);
        }

        if (this.laserLine6 != null)
        {
          this.laserLine6ViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel()
          {
            Device = this.laserLine6
          };
          this.laserLineViewModels.Add(this.laserLine6ViewModel);
        }

        if (this.laserPort != null)
        {
          this.laserPortViewModel = new Zenlelio.Micro.Devices.MtbRt.ViewModels.TIRFLaserPortViewModel();
          // The collection is cleared first, so it ends up holding exactly the installed lines in
          // order 1 to 6. The port device is attached only after that.
          this.laserPortViewModel.LaserLines.Clear();
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine1ViewModel);
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine2ViewModel);
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine3ViewModel);
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine4ViewModel);
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine5ViewModel);
          AddLaserLineViewModel(this.laserPortViewModel, this.laserLine6ViewModel);
          this.laserPortViewModel.Device = this.laserPort;
        }

        // Same pattern as the module helper: subscribe once, start every line switched off, and
        // reset before subscribing so the reset is not treated as a selection.
        foreach (Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLineViewModel in this.laserLineViewModels)
        {
          laserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
          if (laserLineViewModel.Device != null)
          {
            laserLineViewModel.IsEnabled = false;
            laserLineViewModel.PropertyChanged += this.LaserLineViewModel_PropertyChanged;
          }
        }

        // True matches the bench variant; the module helper passes false.
        this.filtersetSelectionViewModel = new TIRFFiltersetSelectionViewModel();
        this.filtersetSelectionViewModel.Initialize(true);
        this.filtersetSelectionViewModel.PropertyChanged += this.FiltersetSelectionViewModel_PropertyChanged;
      }

      private void UnitializeDevices()
      {
        // The port is disconnected before its lines; lines that are absent are null and are
        // skipped.
        DisconnectDevice(this.laserPort);
        DisconnectDevice(this.laserLine1);
        DisconnectDevice(this.laserLine2);
        DisconnectDevice(this.laserLine3);
        DisconnectDevice(this.laserLine4);
        DisconnectDevice(this.laserLine5);
        DisconnectDevice(this.laserLine6);
      }

      private void UninitializeDeviceViewModels()
      {
        // Handlers are detached first, so IsEnabled changes raised during disposal no longer
        // affect the selection.
        foreach (Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLineViewModel in this.laserLineViewModels)
        {
          laserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
        }

        // Unsubscribed before Uninitialize, so no reflector position change raised during its
        // teardown reaches this helper.
        if (this.filtersetSelectionViewModel != null)
        {
          this.filtersetSelectionViewModel.PropertyChanged -= this.FiltersetSelectionViewModel_PropertyChanged;
          this.filtersetSelectionViewModel.Uninitialize();
          this.filtersetSelectionViewModel = null;
        }

        // Every field here refers to a distinct view model, so each is disposed once. Fields for
        // absent devices are null and are skipped.
        DisposeDeviceViewModel(this.laserPortViewModel);
        DisposeDeviceViewModel(this.laserLine1ViewModel);
        DisposeDeviceViewModel(this.laserLine2ViewModel);
        DisposeDeviceViewModel(this.laserLine3ViewModel);
        DisposeDeviceViewModel(this.laserLine4ViewModel);
        DisposeDeviceViewModel(this.laserLine5ViewModel);
        DisposeDeviceViewModel(this.laserLine6ViewModel);

        this.laserPortViewModel = null;
        this.laserLine1ViewModel = null;
        this.laserLine2ViewModel = null;
        this.laserLine3ViewModel = null;
        this.laserLine4ViewModel = null;
        this.laserLine5ViewModel = null;
        this.laserLine6ViewModel = null;
      }

      /// <summary>
      /// Same single-selection rule as the module helper. Any IsEnabled change on another line
      /// switches the current selection off, and the sender becomes the selection only if it is now
      /// enabled.
      /// </summary>
      private void LaserLineViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "IsEnabled")
        {
          Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel laserLineViewModel = sender as Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel;
          if (this.selectedLaserLineViewModel != null && this.selectedLaserLineViewModel != laserLineViewModel)
          {
            // The handler is detached around the forced change to avoid re-entering this method,
            // then reattached so the old line is still tracked.
            this.selectedLaserLineViewModel.PropertyChanged -= this.LaserLineViewModel_PropertyChanged;
            this.selectedLaserLineViewModel.IsEnabled = false;
            this.selectedLaserLineViewModel.PropertyChanged += this.LaserLineViewModel_PropertyChanged;
          }
          if (laserLineViewModel.IsEnabled)
          {
            this.selectedLaserLineViewModel = laserLineViewModel;
          }
          else
          {
            this.selectedLaserLineViewModel = null;
          }
        }
      }

      private void FiltersetSelectionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "SelectedReflectorChangerPosition")
        {
          this.UpdateLaserLineEnabledFromProposedLaserLine();
        }
      }

      /// <summary>
      /// Enables the proposed line only when it is a bench line that is installed. Switching the
      /// previous line off is left to the IsEnabled handler, and the selection is unchanged
      /// otherwise.
      /// </summary>
      private void UpdateLaserLineEnabledFromProposedLaserLine()
      {
        Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine = this.filtersetSelectionViewModel.ProposedLaserLine as Zenlelio.Micro.Devices.MtbRt.LaserLine;
        if (laserLine != null)
        {
          Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel existingLaserLine = this.GetLaserLineViewModelFromLaserLine( laserLine );
          if (existingLaserLine != null)
          {
            existingLaserLine.IsEnabled = true;
          }
        }
      }

      /// <summary>
      /// Uses the same names that InitializeDevices checks with HasDevice. Example:
      /// MTBTIRFLaserLine4 returns laserLine4ViewModel, which is null if that line was not
      /// installed; any other id returns null.
      /// </summary>
      private Zenlelio.Micro.Devices.MtbRt.ViewModels.LaserLineViewModel GetLaserLineViewModelFromLaserLine( Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine )
      {
        switch( laserLine.ComponentId.Primary )
        {
          case "MTBTIRFLaserLine1":
            return this.laserLine1ViewModel;
          case "MTBTIRFLaserLine2":
            return this.laserLine2ViewModel;
          case "MTBTIRFLaserLine3":
            return this.laserLine3ViewModel;
          case "MTBTIRFLaserLine4":
            return this.laserLine4ViewModel;
          case "MTBTIRFLaserLine5":
            return this.laserLine5ViewModel;
          case "MTBTIRFLaserLine6":
            return this.laserLine6ViewModel;
          default:
            return null;
        }
      }
    }
  }
}
