/*
 * Presents the laser bench as one view model that owns sub view models for the main shutter, up to
 * six lasers, six laser shutters and three laser ports. The sub view models come from one of two
 * sources: InitializeSubViewModels looks up device locations on the microscope and creates fresh
 * devices, while PerformDependentViewModelsAction sorts a supplied list by type. Both then pick a
 * selected port and listen to each port's LaserLineEnabled event. ConnectSubDevices must run after
 * either of them, because it only connects what the collections already hold. Separately, each
 * microscope initialization change rebuilds a reduced microscope configuration with placeholder
 * beam combiners and two beam paths, saves it into an XStorage exposed as DataXml, and the static
 * LightPathMapping supplies the headings used to draw that layout.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Windows.Input;

   using Zenlelio.Micro;
   using Zenlelio.Micro.Reflection;
   using Zenlelio.Micro.Devices.ViewModels;
   using Zenlelio.Micro.Devices.Mtb.ViewModels;
   using Zenlelio.Micro.Devices.Controls;

   /// <summary>
   /// Wraps a LaserModule device and keeps one selected port among the CSU, FRAP and TIRF ports.
   /// Selecting a port through SelectedLaserPort switches all lines off on the device first, while
   /// a line enabled on a port only moves the selection.
   /// </summary>
   [DeviceViewModel("MTBLaserModule")]
   public class LaserModuleViewModel : SubsettableDeviceViewModel
   {
      /// <summary>
      /// Location names of the six lasers, indexed 1 to 6 in list order; the list is static and
      /// shared by every instance through LaserLocations.
      /// </summary>
      private static List<string> laserLocations = new List<string>()
      {
         "MTBDiracLaser1",
         "MTBDiracLaser2",
         "MTBDiracLaser3",
         "MTBDiracLaser4",
         "MTBDiracLaser5",
         "MTBDiracLaser6"
      };

      /// <summary>
      /// Location names of the six per-laser shutters, in the same 1 to 6 order as the lasers,
      /// exposed through LaserShutterLocations.
      /// </summary>
      private static List<string> laserShutterLocations = new List<string>()
      {
         "MTBLaserShutter1",
         "MTBLaserShutter2",
         "MTBLaserShutter3",
         "MTBLaserShutter4",
         "MTBLaserShutter5",
         "MTBLaserShutter6",
      };

      /// <summary>
      /// Location names of the three ports, always in CSU, FRAP, TIRF order, exposed through
      /// LaserPortLocations.
      /// </summary>
      private static List<string> laserPortLocations = new List<string>()
      {
         "MTBCSULaserPort",
         "MTBFRAPLaserPort",
         "MTBTIRFLaserPort"
      };

      /// <summary>
      /// Line ids belonging to the CSU port. InitObservationLightPath walks this list in order, so
      /// line nodes appear 1 to 6 under the port, and only ids that also appear in the device id
      /// list produce a node.
      /// </summary>
      private static List<ComponentId> csuLaserLineComponentIds = new List<ComponentId>()
      {
         ComponentIds.CSULaserLine1,
         ComponentIds.CSULaserLine2,
         ComponentIds.CSULaserLine3,
         ComponentIds.CSULaserLine4,
         ComponentIds.CSULaserLine5,
         ComponentIds.CSULaserLine6,
      };

      /// <summary>
      /// Line ids of the FRAP port, used the same way as the CSU list when the observation path is
      /// built.
      /// </summary>
      private static List<ComponentId> frapLaserLineComponentIds = new List<ComponentId>()
      {
         ComponentIds.FRAPLaserLine1,
         ComponentIds.FRAPLaserLine2,
         ComponentIds.FRAPLaserLine3,
         ComponentIds.FRAPLaserLine4,
         ComponentIds.FRAPLaserLine5,
         ComponentIds.FRAPLaserLine6,
      };

      /// <summary>
      /// Line ids of the TIRF port, used the same way as the CSU list when the observation path is
      /// built.
      /// </summary>
      private static List<ComponentId> tirfLaserLineComponentIds = new List<ComponentId>()
      {
         ComponentIds.TIRFLaserLine1,
         ComponentIds.TIRFLaserLine2,
         ComponentIds.TIRFLaserLine3,
         ComponentIds.TIRFLaserLine4,
         ComponentIds.TIRFLaserLine5,
         ComponentIds.TIRFLaserLine6,
      };

      /// <summary>
      /// Every bench component InitDevices looks up on the microscope. An id whose location
      /// resolves to no LightPathDevice is skipped, so the list may name components a given bench
      /// lacks. The list order sets the order of these devices after the beam combiners, both in
      /// the device list and in the stored Devices collection.
      /// </summary>
      private static List<ComponentId> laserModuleComponentIds = new List<ComponentId>()
      {
         ComponentIds.DiracLaser1,
         ComponentIds.DiracLaser2,
         ComponentIds.DiracLaser3,
         ComponentIds.DiracLaser4,
         ComponentIds.DiracLaser5,
         ComponentIds.DiracLaser6,
         ComponentIds.DiracLaserMirror,
         ComponentIds.LaserShutter1,
         ComponentIds.LaserShutter2,
         ComponentIds.LaserShutter3,
         ComponentIds.LaserShutter4,
         ComponentIds.LaserShutter5,
         ComponentIds.LaserShutter6,
         ComponentIds.LaserModuleShutter,
         ComponentIds.CSULaserPort,
         ComponentIds.FRAPLaserPort,
         ComponentIds.TIRFLaserPort,
         ComponentIds.CSULaserLine1,
         ComponentIds.CSULaserLine2,
         ComponentIds.CSULaserLine3,
         ComponentIds.CSULaserLine4,
         ComponentIds.CSULaserLine5,
         ComponentIds.CSULaserLine6,
         ComponentIds.FRAPLaserLine1,
         ComponentIds.FRAPLaserLine2,
         ComponentIds.FRAPLaserLine3,
         ComponentIds.FRAPLaserLine4,
         ComponentIds.FRAPLaserLine5,
         ComponentIds.FRAPLaserLine6,
         ComponentIds.TIRFLaserLine1,
         ComponentIds.TIRFLaserLine2,
         ComponentIds.TIRFLaserLine3,
         ComponentIds.TIRFLaserLine4,
         ComponentIds.TIRFLaserLine5,
         ComponentIds.TIRFLaserLine6
      };


      /// <summary>
      /// Storage that collects the generated microscope configuration and every device
      /// configuration; DataXml returns its Xml. Each InitializeMicroscopeConfiguration run
      /// replaces it with a fresh storage before saving.
      /// </summary>
      private IXStorage microscopeConfigurationStorage = new XStorage("HardwareSetting");

      private LaserModuleShutterViewModel mainShutter;
      private DiracLaserMirrorViewModel laserMirror;

      /// <summary>
      /// Configuration built by InitializeMicroscopeConfiguration from the live microscope's
      /// identity fields, the found device ids and the generated beam paths.
      /// </summary>
      private MicroscopeConfiguration microscopeConfiguration;
      /// <summary>
      /// Built once in the constructor by the static CreateLightPathMapping and never replaced.
      /// </summary>
      private LightPathMapping lightPathMapping;
      /// <summary>
      /// Becomes true after the first configuration build; no shown code sets it back to false.
      /// </summary>
      private bool isInitialized;

      private LaserPortViewModel csuLaserPort;
      private LaserPortViewModel frapLaserPort;
      private LaserPortViewModel tirfLaserPort;

      /// <summary>
      /// Backing field of SelectedLaserPort. LaserPortViewModel_LaserLineEnabled writes it directly
      /// so that its change skips the SwitchAllLinesOff call made in the setter.
      /// </summary>
      private LaserPortViewModel selectedLaserPort;

      /// <summary>
      /// Creates the commands and empty collections before anything can bind to them, builds the
      /// light path mapping, and subscribes to the initialization event. If the microscope is
      /// already initialized, the configuration is built at once, so a view model created after
      /// initialization does not wait for the next state change.
      /// </summary>
      public LaserModuleViewModel()
      {
         this.ToggleShutterCommand = new RelayCommand(c => this.ToggleShutter());
         this.SwitchAllLinesOffCommand = new RelayCommand(c => this.SwitchAllLinesOffExecuted());
         this.SwitchAllLasersOffCommand = new RelayCommand(c => this.SwitchAllLasersOffExecuted());

         this.Lasers = new ObservableCollection<DiracLaserViewModel>();
         this.LaserShutters = new ObservableCollection<LightShutterViewModel>();
         this.LaserPorts = new ObservableCollection<LaserPortViewModel>();

         lightPathMapping = CreateLightPathMapping();

         // Every later initialization state change rebuilds the configuration through
         // DeviceManagerMicroscopeInitializationStateChanged.
         Zenlelio.Micro.Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManagerMicroscopeInitializationStateChanged;

         if (Microscope.Instance != null && Zenlelio.Micro.Devices.DeviceManager.Instance.IsMicroscopeInitialized)
         {
            this.InitializeMicroscopeConfiguration();
            // DataXml reads the storage that InitializeMicroscopeConfiguration has just filled, so
            // bindings are told to read it again.
            this.OnPropertyChanged("DataXml");
         }
      }

      public ICommand ToggleShutterCommand { get; private set; }

      public ICommand SwitchAllLinesOffCommand { get; private set; }

      public ICommand SwitchAllLasersOffCommand { get; private set; }

      /// <summary>
      /// Hides the base Device with a typed view. A null base device comes back as null, while a
      /// base device of another type makes the cast throw InvalidCastException.
      /// </summary>
      public new LaserModule Device
      {
         get { return (LaserModule)base.Device; }
         set { base.Device = value; }
      }

      /// <summary>
      /// Null when no device is set; FillSubsettableParameters and GetPopupHeadline check for this
      /// before reading any member.
      /// </summary>
      public RTLaserModuleConfiguration Configuration
      {
         get
         {
            if (this.Device != null)
            {
               return this.Device.Configuration;
            }

            return null;
         }
      }

      /// <summary>
      /// True only while a main shutter view model is assigned; the MainShutter setter raises this
      /// property as well.
      /// </summary>
      public bool HasMainShutter
      {
         get { return this.mainShutter != null; }
      }

      /// <summary>
      /// Unlike the port setters, this setter has no equality check, so it raises both
      /// notifications even when the same value, or null over null, is assigned.
      /// </summary>
      public LaserModuleShutterViewModel MainShutter
      {
         get { return this.mainShutter; }
         set 
         {
            this.mainShutter = value;

            this.OnPropertyChanged("MainShutter");
            this.OnPropertyChanged("HasMainShutter");
         } 
      }

      public bool HasLaserMirror
      {
         get { return this.laserMirror != null; }
      }

      public DiracLaserMirrorViewModel LaserMirror
      {
         get { return this.laserMirror; }
         set 
         {
            this.laserMirror = value;

            this.OnPropertyChanged("LaserMirror");
            this.OnPropertyChanged("HasLaserMirror");
         } 
      }

      public ObservableCollection<DiracLaserViewModel> Lasers { get; private set; }

      public ObservableCollection<LightShutterViewModel> LaserShutters { get; private set; }

      public ObservableCollection<LaserPortViewModel> LaserPorts { get; private set; }

      /// <summary>
      /// Raises a notification only on an actual change. The matching Is...Available and
      /// Is...Selected flags are not raised here; callers rely on RaiseAllPropertiesChanged at the
      /// end of the rebuild methods for that.
      /// </summary>
      public LaserPortViewModel CSULaserPort
      {
         get { return this.csuLaserPort; }
         set
         {
            if (this.csuLaserPort != value)
            {
               this.csuLaserPort = value;

               this.OnPropertyChanged("CSULaserPort");
            }
         }
      }

      public LaserPortViewModel FRAPLaserPort
      {
         get { return this.frapLaserPort; }
         set
         {
            if (this.frapLaserPort != value)
            {
               this.frapLaserPort = value;

               this.OnPropertyChanged("FRAPLaserPort");
            }
         }
      }

      public LaserPortViewModel TIRFLaserPort
      {
         get { return this.tirfLaserPort; }
         set
         {
            if (this.tirfLaserPort != value)
            {
               this.tirfLaserPort = value;

               this.OnPropertyChanged("TIRFLaserPort");
            }
         }
      }

      /// <summary>
      /// A port counts as available once SetLaserPortViewModel has stored a view model of its type.
      /// </summary>
      public bool IsCSULaserPortAvailable
      {
         get { return this.csuLaserPort != null; }
      }

      public bool IsFRAPLaserPortAvailable
      {
         get { return this.frapLaserPort != null; }
      }

      public bool IsTIRFLaserPortAvailable
      {
         get { return this.tirfLaserPort != null; }
      }

      /// <summary>
      /// The availability check matters when no port is selected. For example, with no CSU port and
      /// no selection, selectedLaserPort == csuLaserPort would be null == null and therefore true,
      /// and the check keeps that case from reading as selected.
      /// </summary>
      public bool IsCSULaserPortSelected
      {
         get
         {
            return this.IsCSULaserPortAvailable && this.selectedLaserPort == this.csuLaserPort;
         }
         // Assigning false does nothing. A port is deselected only by selecting another one, and
         // assigning true goes through SelectedLaserPort so the usual line switch-off happens.
         set
         {
            if (this.IsCSULaserPortAvailable && this.selectedLaserPort != this.csuLaserPort)
            {
               this.SelectedLaserPort = this.csuLaserPort;
            }
         }
      }

      public bool IsFRAPLaserPortSelected
      {
         get
         {
            return this.IsFRAPLaserPortAvailable && this.selectedLaserPort == this.frapLaserPort;
         }
         // Same rules as the CSU setter: false is ignored, and true routes through
         // SelectedLaserPort.
         set
         {
            if (this.IsFRAPLaserPortAvailable && this.selectedLaserPort != this.frapLaserPort)
            {
               this.SelectedLaserPort = this.frapLaserPort;
            }
         }
      }

      public bool IsTIRFLaserPortSelected
      {
         get
         {
            return this.IsTIRFLaserPortAvailable && this.selectedLaserPort == this.tirfLaserPort;
         }
         // Same rules as the CSU setter: false is ignored, and true routes through
         // SelectedLaserPort.
         set
         {
            if (this.IsTIRFLaserPortAvailable && this.selectedLaserPort != this.tirfLaserPort)
            {
               this.SelectedLaserPort = this.tirfLaserPort;
            }
         }
      }

      /// <summary>
      /// The central selection setter. Any change, including a change to null, turns off all lines
      /// on the device when a port was selected before.
      /// </summary>
      public LaserPortViewModel SelectedLaserPort
      {
         get
         {
            return this.selectedLaserPort;
         }
         set
         {
            if (this.selectedLaserPort != value)
            {
               // Lines are switched off only when moving away from an existing selection. The
               // first selection after a reset to null leaves the lines as they are. Inside the
               // settings editor the device is not touched at all.
               if ((this.selectedLaserPort != null) && this.NotRunningInSettingsEditor)
               {
                  this.Device.SwitchAllLinesOff();
               }

               // The field is written after the switch-off, so the old port's lines are off before
               // the new selection is announced.
               this.selectedLaserPort = value;

               // All three flags are raised because any two of them can flip with one change, for
               // example CSU going false and FRAP going true.
               this.OnPropertyChanged("SelectedLaserPort");
               this.OnPropertyChanged("IsCSULaserPortSelected");
               this.OnPropertyChanged("IsFRAPLaserPortSelected");
               this.OnPropertyChanged("IsTIRFLaserPortSelected");
            }
         }
      }

      /// <summary>
      /// Returns the shared static list itself, so a change made through this property is seen by
      /// every instance.
      /// </summary>
      public List<string> LaserLocations
      {
         get
         {
            return laserLocations;
         }
      }

      public List<string> LaserShutterLocations
      {
         get
         {
            return laserShutterLocations;
         }
      }

      public List<string> LaserPortLocations
      {
         get
         {
            return laserPortLocations;
         }
      }

      /// <summary>
      /// Returns the process-wide device manager singleton, not an instance passed to this view
      /// model.
      /// </summary>
      public IDeviceManager DeviceManager
      {
         get { return Zenlelio.Micro.Devices.DeviceManager.Instance; }
      }

      /// <summary>
      /// Null while either singleton is missing; otherwise the XML holds what the last
      /// InitializeMicroscopeConfiguration run saved.
      /// </summary>
      public string DataXml
      {
         get
         {
            if ((Zenlelio.Micro.Devices.DeviceManager.Instance == null) || (Microscope.Instance == null))
            {
               return null;
            }

            return this.microscopeConfigurationStorage.Xml;
         }
      }

      public LightPathMapping LightPathMapping
      {
         get
         {
            return this.lightPathMapping;
         }
      }

      /// <summary>
      /// Both root ids name the main shutter, which is also the root node of the reflected and
      /// observation beam paths built below.
      /// </summary>
      public ComponentId RootDeviceId
      {
         get
         {
            return ComponentIds.LaserModuleShutter;
         }
      }

      public ComponentId MicroscopeDevicesRootId
      {
         get
         {
            return ComponentIds.LaserModuleShutter;
         }
      }

      /// <summary>
      /// Read-only flag raised by InitializeMicroscopeConfiguration after each build.
      /// </summary>
      public bool IsInitialized
      {
         get
         {
            return this.isInitialized;
         }
      }

      /// <summary>
      /// The getter reads the device's requested state. The setter writes only when the value
      /// differs, so a binding that repeats the same value does not call ApplyDevice again.
      /// </summary>
      public bool ShutterIsClosed
      {
         get
         {
            return this.Device.ShutterIsClosed;
         }
         set
         {
            if (this.Device.ShutterIsClosed != value)
            {
               this.Device.ShutterIsClosed = value;
               this.ApplyDevice(false);
            }
         }
      }

      /// <summary>
      /// ToggleShutter bases the new target on this value rather than on ShutterIsClosed.
      /// </summary>
      public bool ActualShutterIsClosed
      {
         get
         {
            return this.Device.ActualShutterIsClosed;
         }
      }

      /// <summary>
      /// True outside the settings editor. SelectedLaserPort checks it before it touches the
      /// device.
      /// </summary>
      public bool NotRunningInSettingsEditor
      {
         get
         {
             return !this.IsConnectedToHardwareSetting;
         }
      }

      /// <summary>
      /// Registers heading callbacks for the main shutter, the mirror and the six beam combiners.
      /// It also registers LightPathMapping.HiddenMapping for all eighteen line locations, six for
      /// each port. The method is static and depends on no instance state, so the constructor can
      /// call it before anything is initialized.
      /// </summary>
      public static LightPathMapping CreateLightPathMapping()
      {
         LightPathMapping mapping = new LightPathMapping();
         mapping.AddSuccessorMapping(ComponentIds.LaserModuleShutter.Id, ShutterSuccessorMapping);
         mapping.AddSuccessorMapping(ComponentIds.DiracLaserMirror.Id, LaserMirrorSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner1", BeamCombinerSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner2", BeamCombinerSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner3", BeamCombinerSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner4", BeamCombinerSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner5", BeamCombinerSuccessorMapping);
         mapping.AddSuccessorMapping("LaserBeamCombiner6", BeamCombinerSuccessorMapping);

         mapping.AddVisibilityMapping("MTBCSULaserLine1", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBCSULaserLine2", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBCSULaserLine3", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBCSULaserLine4", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBCSULaserLine5", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBCSULaserLine6", LightPathMapping.HiddenMapping);

         mapping.AddVisibilityMapping("MTBFRAPLaserLine1", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBFRAPLaserLine2", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBFRAPLaserLine3", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBFRAPLaserLine4", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBFRAPLaserLine5", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBFRAPLaserLine6", LightPathMapping.HiddenMapping);

         mapping.AddVisibilityMapping("MTBTIRFLaserLine1", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBTIRFLaserLine2", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBTIRFLaserLine3", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBTIRFLaserLine4", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBTIRFLaserLine5", LightPathMapping.HiddenMapping);
         mapping.AddVisibilityMapping("MTBTIRFLaserLine6", LightPathMapping.HiddenMapping);

         return mapping;
      }

      /// <summary>
      /// Rebuilds the sub view models from the microscope's device locations. Handlers are
      /// unregistered before the collections are cleared, because afterwards the old ports can no
      /// longer be reached to detach from.
      /// </summary>
      public void InitializeSubViewModels()
      {
         this.UnregisterLaserLineEnabledHandlers();

         this.MainShutter = null;
         this.Lasers.Clear();
         this.LaserShutters.Clear();
         this.LaserPorts.Clear();
         this.CSULaserPort = null;
         this.FRAPLaserPort = null;
         this.TIRFLaserPort = null;
         // Resetting to null goes through the setter, so if a port was selected, all lines are
         // switched off on the device. For example, rebuilding while FRAP is selected turns its
         // lines off, unless this runs in the settings editor.
         this.SelectedLaserPort = null;

         Microscope microscope = Microscope.Instance;
         // Without a microscope the view model stays empty: no shutter, lasers, shutters, ports or
         // selection.
         if (microscope == null)
         {
             return;
         }

         // Each Create call returns quietly when the location holds no matching device or its
         // configuration is not available, so only present parts get view models.
         this.CreateLaserModuleShutterAndViewModel(ComponentIds.LaserModuleShutter, "LaserModuleShutter", microscope);

         // Lasers are appended in call order, so Lasers ends up in 1 to 6 order minus the missing
         // ones.
         this.CreateLaserAndViewModel<DiracLaser1, DiracLaser1ViewModel>(ComponentIds.DiracLaser1, "DiracLaser1", microscope);
         this.CreateLaserAndViewModel<DiracLaser2, DiracLaser2ViewModel>(ComponentIds.DiracLaser2, "DiracLaser2", microscope);
         this.CreateLaserAndViewModel<DiracLaser3, DiracLaser3ViewModel>(ComponentIds.DiracLaser3, "DiracLaser3", microscope);
         this.CreateLaserAndViewModel<DiracLaser4, DiracLaser4ViewModel>(ComponentIds.DiracLaser4, "DiracLaser4", microscope);
         this.CreateLaserAndViewModel<DiracLaser5, DiracLaser5ViewModel>(ComponentIds.DiracLaser5, "DiracLaser5", microscope);
         this.CreateLaserAndViewModel<DiracLaser6, DiracLaser6ViewModel>(ComponentIds.DiracLaser6, "DiracLaser6", microscope);

         this.CreateLaserShutterAndViewModel<LaserShutter1, LaserShutter1ViewModel>(ComponentIds.LaserShutter1, "LaserShutter1", microscope);
         this.CreateLaserShutterAndViewModel<LaserShutter2, LaserShutter2ViewModel>(ComponentIds.LaserShutter2, "LaserShutter2", microscope);
         this.CreateLaserShutterAndViewModel<LaserShutter3, LaserShutter3ViewModel>(ComponentIds.LaserShutter3, "LaserShutter3", microscope);
         this.CreateLaserShutterAndViewModel<LaserShutter4, LaserShutter4ViewModel>(ComponentIds.LaserShutter4, "LaserShutter4", microscope);
         this.CreateLaserShutterAndViewModel<LaserShutter5, LaserShutter5ViewModel>(ComponentIds.LaserShutter5, "LaserShutter5", microscope);
         this.CreateLaserShutterAndViewModel<LaserShutter6, LaserShutter6ViewModel>(ComponentIds.LaserShutter6, "LaserShutter6", microscope);

         // Ports are created last. Each one also fills its own sub view models and is stored in
         // its CSU, FRAP or TIRF slot.
         this.CreateLaserPortAndViewModel<CSULaserPort, CSULaserPortViewModel>(ComponentIds.CSULaserPort, "CSULaserPort", microscope);
         this.CreateLaserPortAndViewModel<FRAPLaserPort, FRAPLaserPortViewModel>(ComponentIds.FRAPLaserPort, "FRAPLaserPort", microscope);
         this.CreateLaserPortAndViewModel<TIRFLaserPort, TIRFLaserPortViewModel>(ComponentIds.TIRFLaserPort, "TIRFLaserPort", microscope);

         // Selection comes before handler registration and after the collections are complete.
         // Because the selection was reset to null above, this first selection does not switch
         // lines off.
         this.SetSelectedLaserPort();
         this.RegisterLaserLineEnabledHandlers();
         this.RaiseAllPropertiesChanged();
      }

      /// <summary>
      /// Chooses the slot by runtime type. Any other type is ignored, and the method only
      /// overwrites a slot, never clears the other two.
      /// </summary>
      public void SetLaserPortViewModel(LaserPortViewModel viewModel)
      {
         if (viewModel is CSULaserPortViewModel)
         {
            this.CSULaserPort = viewModel;
         }
         else if (viewModel is FRAPLaserPortViewModel)
         {
            this.FRAPLaserPort = viewModel;
         }
         else if (viewModel is TIRFLaserPortViewModel)
         {
            this.TIRFLaserPort = viewModel;
         }
      }

      /// <summary>
      /// Connects in a fixed order: main shutter, lasers, laser shutters, then ports, which in turn
      /// connect their own sub devices.
      /// </summary>
      public void ConnectSubDevices(IDeviceManager deviceManager)
      {
         this.ConnectLaserModuleShutter(deviceManager);
         this.ConnectLasers(deviceManager);
         this.ConnectLaserShutters(deviceManager);
         this.ConnectLaserPorts(deviceManager);
      }

      /// <summary>
      /// Rebuilds from view models supplied by the caller instead of creating devices. Each view
      /// model goes to the first type test it passes, and any type not listed is ignored.
      /// </summary>
      public override void PerformDependentViewModelsAction(ObservableCollection<DeviceViewModelBase> viewModels)
      {
         this.UnregisterLaserLineEnabledHandlers();

         this.MainShutter = null;
         this.Lasers.Clear();
         this.LaserShutters.Clear();
         this.LaserPorts.Clear();
         this.LaserMirror = null;
         this.CSULaserPort = null;
         this.FRAPLaserPort = null;
         this.TIRFLaserPort = null;
         // As in InitializeSubViewModels, resetting through the setter switches all lines off when
         // a port was selected before.
         this.SelectedLaserPort = null;

         foreach (DeviceViewModelBase viewModel in viewModels)
         {
            if (viewModel is LaserModuleShutterViewModel)
            {
               // If the list holds several main shutters or mirrors, the last one wins.
               this.MainShutter = viewModel as LaserModuleShutterViewModel;
            }
            else if (viewModel is DiracLaserMirrorViewModel)
            {
               this.LaserMirror = viewModel as DiracLaserMirrorViewModel;
            }
            else if (viewModel is DiracLaserViewModel)
            {
               DiracLaserViewModel laserViewModel = viewModel as DiracLaserViewModel;
               // Lasers, shutters and ports keep the order in which they appear in the supplied
               // list.
               this.Lasers.Add(laserViewModel);
            }
            else if (viewModel is LaserShutterViewModel)
            {
               LaserShutterViewModel laserShutterViewModel = viewModel as LaserShutterViewModel;
               this.LaserShutters.Add(laserShutterViewModel);
            }
            else if (viewModel is LaserPortViewModel)
            {
               LaserPortViewModel laserPortViewModel = viewModel as LaserPortViewModel;
               this.LaserPorts.Add(laserPortViewModel);
               this.SetLaserPortViewModel(laserPortViewModel);
            }
         }

         // Same closing sequence as InitializeSubViewModels: select a port, listen for enabled
         // lines, then refresh all bindings.
         this.SetSelectedLaserPort();
         this.RegisterLaserLineEnabledHandlers();
         this.RaiseAllPropertiesChanged();
      }

      /// <summary>
      /// Adds one parameter subset per configured laser line that has a parameter collection on the
      /// device, then one for the main shutter. The base entries come first and
      /// CompleteFillSubsettableParameters runs last.
      /// </summary>
      protected override void FillSubsettableParameters()
      {
         base.FillSubsettableParameters();
 
         if ((this.Device == null) || (this.Configuration == null))
         {
            return;
         }

         foreach (RTLaserPortConfiguration portConfiguration in this.Configuration.Ports)
         {
            foreach (RTLaserLineConfiguration lineConfiguration in portConfiguration.Lines)
            {
               var lineX = this.Device.TargetParameterGroup.Find(ComponentId.FromString(lineConfiguration.Id));
               if (lineX != null)
               {
                  string header = string.Format("{0} ({1:F0} nm)", lineConfiguration.Name, lineConfiguration.Wavelength);
                  this.SubsettableParameters[header] = new Zenlelio.Micro.Devices.ViewModels.ParametersSubset(lineX);
               }
            }
         }

         // The main shutter subset is added only when the configuration has an available main
         // shutter and the device has parameters for it.
         if ((this.Configuration.MainShutter != null) &&
              this.Configuration.MainShutter.IsAvailable)
         {
            ParameterCollection parameterCollection = this.Device.TargetParameterGroup.Find(ComponentIds.LaserModuleShutter);
            if (parameterCollection != null)
            {
               // The localized headline falls back to "Main Shutter" when no translation is found.
               string headline = Zenlelio.Micro.Localizer.Instance.GetString("RtLaserModuleControl_ParameterGroup_Shutter", "Main Shutter");
               this.SubsettableParameters[headline] = new Zenlelio.Micro.Devices.ViewModels.ParametersSubset(parameterCollection);
            }
         }

         this.CompleteFillSubsettableParameters();
      }

      /// <summary>
      /// The light path button hides the advanced mode, only updates, and opens the laser module
      /// control.
      /// </summary>
      protected override void InitializeLightPathButtonInformation()
      {
         this.LightPathButtonInformation.AdvancedModeVisibility = System.Windows.Visibility.Collapsed;
         this.LightPathButtonInformation.LightPathButtonBehaviour = Zenlelio.Micro.Devices.ViewModels.LightPathButtonBehaviour.UpdateOnly;
         this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserModuleControl";

         this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
         // Removing the handler before adding it keeps exactly one subscription when this method
         // runs more than once.
         this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
         this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
   }

       /// <summary>
       /// Sets every created laser light path icon to the Line488 type. Senders of any other type
       /// are ignored.
       /// </summary>
       private void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
       {
           Zenlelio.Micro.Resources.Icons.PathofLightLaser icon = sender as Zenlelio.Micro.Resources.Icons.PathofLightLaser;
           if (icon == null)
           {
               return;
           }
           icon.LaserType = Zenlelio.Micro.Resources.Icons.LaserType.Line488;
       }

       /// <summary>
       /// The device found at the location serves only to check that it exists and is available.
       /// The view model wraps a newly created LaserModuleShutter, not the device found there.
       /// </summary>
       protected void CreateLaserModuleShutterAndViewModel(ComponentId componentId, string componentName, Microscope microscope)
       {
           Zenlelio.Micro.Devices.Mtb.LaserModuleShutter configuration = microscope.GetDeviceByLocation(componentId.Primary) as Zenlelio.Micro.Devices.Mtb.LaserModuleShutter;
           if (configuration == null)
           {
               return;
           }

           if (!configuration.Configuration.IsAvailable)
           {
               return;
           }

           var laserModuleShutter = new Zenlelio.Micro.Devices.Mtb.LaserModuleShutter();

           var laserModuleShutterViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.LaserModuleShutterViewModel();
           laserModuleShutterViewModel.Device = laserModuleShutter;
           this.MainShutter = laserModuleShutterViewModel;
       }

       /// <summary>
       /// T1 is the concrete laser device type and T2 its view model. The new() constraints let the
       /// method construct both. As with the shutter, the located device is used only for the
       /// existence and availability checks.
       /// </summary>
       protected void CreateLaserAndViewModel<T1, T2>(ComponentId componentId, string componentName, Microscope microscope)
           where T1 : Laser, new()
           where T2 : DiracLaserViewModel, new()
       {
           Laser configuration = microscope.GetDeviceByLocation(componentId.Primary) as Laser;
           if (configuration == null)
           {
               return;
           }

           if (!configuration.Configuration.IsAvailable)
           {
               return;
           }

           var laserDevice = new T1();

           var laserViewModel = new T2();
           laserViewModel.Device = laserDevice;

           this.Lasers.Add(laserViewModel);
       }

       /// <summary>
       /// Same pattern as the laser method: check that the location holds an available shutter,
       /// then wrap a new T1 in a new T2 and append it.
       /// </summary>
       protected void CreateLaserShutterAndViewModel<T1, T2>(ComponentId componentId, string componentName, Microscope microscope)
           where T1 : Zenlelio.Micro.Devices.Mtb.Shutter, new()
           where T2 : LaserShutterViewModel, new()
       {
           Zenlelio.Micro.Devices.Mtb.Shutter configuration = microscope.GetDeviceByLocation(componentId.Primary) as Zenlelio.Micro.Devices.Mtb.Shutter;
           if (configuration == null)
           {
               return;
           }

           if (!configuration.Configuration.IsAvailable)
           {
               return;
           }

           var laserShutterDevice = new T1();

           var laserShutterViewModel = new T2();
           laserShutterViewModel.Device = laserShutterDevice;

           this.LaserShutters.Add(laserShutterViewModel);
       }

       /// <summary>
       /// Same pattern as the other Create methods. The port view model additionally fills its own
       /// sub view models before it is added and stored in its slot.
       /// </summary>
       protected void CreateLaserPortAndViewModel<T1, T2>(ComponentId componentId, string componentName, Microscope microscope)
           where T1 : LaserPort, new()
           where T2 : LaserPortViewModel, new()
       {
           LaserPort configuration = microscope.GetDeviceByLocation(componentId.Primary) as LaserPort;
           if (configuration == null)
           {
               return;
           }

           if (!configuration.Configuration.IsAvailable)
           {
               return;
           }

           var laserPortDevice = new T1();

           var laserPortViewModel = new T2();
           laserPortViewModel.Device = laserPortDevice;
           laserPortViewModel.InitializeSubViewModels();

           this.LaserPorts.Add(laserPortViewModel);
           this.SetLaserPortViewModel(laserPortViewModel);
       }

      /// <summary>
      /// Every sub device goes through the same steps: disconnect, reset parameters,
      /// ConnectComplete, activate, then refresh its view model. A repeated ConnectSubDevices call
      /// therefore runs the sequence again from a disconnected state.
      /// </summary>
      protected void ConnectLaserModuleShutter(IDeviceManager deviceManager)
      {
         LaserModuleShutterViewModel laserModuleShutterViewModel = this.MainShutter;

         if (laserModuleShutterViewModel == null)
         {
            return;
         }

         var laserModuleShutter = laserModuleShutterViewModel.Device;
         if (laserModuleShutter == null)
         {
             return;
         }

         laserModuleShutter.Disconnect();
         laserModuleShutter.ResetParameters();
         laserModuleShutter.ConnectComplete(deviceManager);
         laserModuleShutter.IsActivated = true;
         laserModuleShutterViewModel.RaiseAllPropertiesChanged();
      }

      /// <summary>
      /// Lasers without a device are skipped; the rest go through the same disconnect, reset,
      /// connect and activate steps.
      /// </summary>
      protected void ConnectLasers(IDeviceManager deviceManager)
      {
         foreach (DiracLaserViewModel laserViewModel in this.Lasers)
         {
            var laserModule = laserViewModel.Device;
            if (laserModule != null)
            {
               laserModule.Disconnect();
               laserModule.ResetParameters();
               laserModule.ConnectComplete(deviceManager);
               laserModule.IsActivated = true;
               laserViewModel.RaiseAllPropertiesChanged();
            }
         }
      }

      /// <summary>
      /// Laser shutters without a device are skipped; the rest go through the same disconnect,
      /// reset, connect and activate steps.
      /// </summary>
      protected void ConnectLaserShutters(IDeviceManager deviceManager)
      {
         foreach (LaserShutterViewModel laserShutterViewModel in this.LaserShutters)
         {
            var laserShutter = laserShutterViewModel.Device;
            if (laserShutter != null)
            {
               laserShutter.Disconnect();
               laserShutter.ResetParameters();
               laserShutter.ConnectComplete(deviceManager);
               laserShutter.IsActivated = true;
               laserShutterViewModel.RaiseAllPropertiesChanged();
            }
         }
      }

      /// <summary>
      /// A port's own sub devices are connected only after the port itself is connected and
      /// activated.
      /// </summary>
      protected void ConnectLaserPorts(IDeviceManager deviceManager)
      {
         foreach (LaserPortViewModel laserPortViewModel in this.LaserPorts)
         {
            var laserPort = laserPortViewModel.Device;
            if (laserPort != null)
            {
               laserPort.Disconnect();
               laserPort.ResetParameters();
               laserPort.ConnectComplete(deviceManager);
               laserPort.IsActivated = true;
               laserPortViewModel.ConnectSubDevices(deviceManager);
               laserPortViewModel.RaiseAllPropertiesChanged();
            }
         }
      }

      /// <summary>
      /// Returns the headline that will be shown in the enlarge button popup.
      /// </summary>
      /// <returns>The headline.</returns>
      protected override string GetPopupHeadline()
      {
         // Returns empty text without a device, the configured name when there is a configuration,
         // and the fixed text "Laser Bench" otherwise.
         if (this.Device == null)
         {
            return string.Empty;
         }
         else if (this.Configuration != null)
         {
            return this.Configuration.Name;
         }
         else
         {
            return "Laser Bench";
         }
      }

      /// <summary>
      /// Fills a configuration for a device that is created here rather than found on the
      /// microscope. Its id and names come from the device's component identity, it is marked
      /// available and not broken, its model is empty and it is non-motorized.
      /// </summary>
      private static void InitFakeDeviceConfiguration(LightPathDevice device)
      {
         DeviceConfiguration configuration = device.Configuration;

         configuration.Id = device.ComponentId.Id;
         configuration.Name = device.ComponentName;
         configuration.UniqueName = device.ComponentName;
         configuration.Model = string.Empty;
         configuration.IsAvailable = true;
         configuration.IsBroken = false;
         configuration.IsBrokenReason = string.Empty;
         configuration.Motorization = DeviceConfiguration.MotorizationMode.NonMotorized;
      }

      /// <summary>
      /// Combines the generic placeholder fields with a wavelength; InitBeamCombiner always passes
      /// 0.0.
      /// </summary>
      private static void InitFakeBeamCombinerConfiguration(Zenlelio.Micro.Devices.Mtb.BeamCombiner beamCombiner, double wavelength)
      {
         InitFakeDeviceConfiguration(beamCombiner);
         beamCombiner.Configuration.Wavelength = wavelength;
      }

      /// <summary>
      /// A beam combiner is created only for a laser that resolves on the microscope, and only if
      /// the factory returns a BeamCombiner. Otherwise nothing is added.
      /// </summary>
      private static void InitBeamCombiner(ComponentId laserId, ComponentId combinerId, List<LightPathDevice> devices)
      {
         Laser laser = Microscope.Instance.GetDeviceByLocation(laserId.Id) as Laser;
         if (laser == null)
         {
             return;
         }

         Zenlelio.Micro.Devices.Mtb.BeamCombiner coupler = DeviceFactory.CreateInstance(combinerId) as Zenlelio.Micro.Devices.Mtb.BeamCombiner;
         if (coupler != null)
         {
            InitFakeBeamCombinerConfiguration(coupler, 0.0);

            devices.Add(coupler);
         }
      }

      /// <summary>
      /// The placeholder combiners come first, then every bench component found on the microscope.
      /// This order carries over into the device ids and the stored configurations.
      /// </summary>
      private static List<LightPathDevice> InitDevices()
      {
         List<LightPathDevice> devices = new List<LightPathDevice>();

         InitBeamCombiner(ComponentIds.DiracLaser1, ComponentIds.LaserBeamCombiner1, devices);
         InitBeamCombiner(ComponentIds.DiracLaser2, ComponentIds.LaserBeamCombiner2, devices);
         InitBeamCombiner(ComponentIds.DiracLaser3, ComponentIds.LaserBeamCombiner3, devices);
         InitBeamCombiner(ComponentIds.DiracLaser4, ComponentIds.LaserBeamCombiner4, devices);
         InitBeamCombiner(ComponentIds.DiracLaser5, ComponentIds.LaserBeamCombiner5, devices);
         InitBeamCombiner(ComponentIds.DiracLaser6, ComponentIds.LaserBeamCombiner6, devices);
         
         foreach (ComponentId id in laserModuleComponentIds)
         {
            var device = Microscope.Instance.GetDeviceByLocation(id.Primary) as LightPathDevice;
            if (device != null)
            {
               devices.Add(device);
            }
         }

         return devices;
      }

      /// <summary>
      /// Builds a chain of combiners under the main shutter, one for each laser whose id is in the
      /// list, and gives each combiner a side branch of shutter then laser. For example, with
      /// lasers 1 and 3 present the chain is shutter, combiner 1, combiner 3, with combiner 1
      /// holding shutter 1 and then combiner 3 as successors. The chain is keyed on the laser ids
      /// only.
      /// </summary>
      private static BeamPathNode InitReflectedLightPath(ObservableCollection<ComponentId> deviceIds)
      {
         BeamPathNode rootNode = new BeamPathNode("MTBLaserModuleShutter");
         BeamPathNode lastNode = rootNode;

         if (deviceIds.Contains(ComponentIds.DiracLaser1))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner1");
            lastNode.Successors.Add(combinerNode);
            // lastNode moves along the chain, so the next present laser's combiner hangs under
            // this one rather than under the root.
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter1");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser1");
            shutterNode.Successors.Add(laserNode);
         }

         if (deviceIds.Contains(ComponentIds.DiracLaser2))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner2");
            lastNode.Successors.Add(combinerNode);
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter2");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser2");
            shutterNode.Successors.Add(laserNode);
         }

         if (deviceIds.Contains(ComponentIds.DiracLaser3))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner3");
            lastNode.Successors.Add(combinerNode);
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter3");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser3");
            shutterNode.Successors.Add(laserNode);
         }

         if (deviceIds.Contains(ComponentIds.DiracLaser4))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner4");
            lastNode.Successors.Add(combinerNode);
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter4");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser4");
            shutterNode.Successors.Add(laserNode);
         }

         if (deviceIds.Contains(ComponentIds.DiracLaser5))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner5");
            lastNode.Successors.Add(combinerNode);
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter5");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser5");
            shutterNode.Successors.Add(laserNode);
         }

         if (deviceIds.Contains(ComponentIds.DiracLaser6))
         {
            BeamPathNode combinerNode = new BeamPathNode("LaserBeamCombiner6");
            lastNode.Successors.Add(combinerNode);
            lastNode = combinerNode;

            BeamPathNode shutterNode = new BeamPathNode("MTBLaserShutter6");
            combinerNode.Successors.Add(shutterNode);

            BeamPathNode laserNode = new BeamPathNode("MTBDiracLaser6");
            shutterNode.Successors.Add(laserNode);
         }

         return rootNode;
      }

      /// <summary>
      /// The ports hang under the mirror when the mirror is present and directly under the main
      /// shutter otherwise. Each port lists only its lines that are in the device ids, in the 1 to
      /// 6 order of its line list.
      /// </summary>
      private static BeamPathNode InitObservationLightPath(ObservableCollection<ComponentId> deviceIds)
      {
         BeamPathNode rootNode = new BeamPathNode("MTBLaserModuleShutter");
         BeamPathNode lastNode = rootNode;

         if (deviceIds.Contains(ComponentIds.DiracLaserMirror))
         {
            BeamPathNode mirrorNode = new BeamPathNode("MTBDiracLaserMirror");
            rootNode.Successors.Add(mirrorNode);
            lastNode = mirrorNode;
         }

         // The ports are added in CSU, FRAP, TIRF order, so that is the order of the successors
         // that LaserMirrorSuccessorMapping later assigns headings to.
         if (deviceIds.Contains(ComponentIds.CSULaserPort))
         {
            BeamPathNode portNode = new BeamPathNode("MTBCSULaserPort");
            lastNode.Successors.Add(portNode);

            foreach (ComponentId lineComponentId in csuLaserLineComponentIds)
            {
               if (deviceIds.Contains(lineComponentId))
               {
                  BeamPathNode lineNode = new BeamPathNode(lineComponentId.Primary);
                  portNode.Successors.Add(lineNode);
               }
            }
         }

         if (deviceIds.Contains(ComponentIds.FRAPLaserPort))
         {
            BeamPathNode portNode = new BeamPathNode("MTBFRAPLaserPort");
            lastNode.Successors.Add(portNode);

            foreach (ComponentId lineComponentId in frapLaserLineComponentIds)
            {
               if (deviceIds.Contains(lineComponentId))
               {
                  BeamPathNode lineNode = new BeamPathNode(lineComponentId.Primary);
                  portNode.Successors.Add(lineNode);
               }
            }
         }

         if (deviceIds.Contains(ComponentIds.TIRFLaserPort))
         {
            BeamPathNode portNode = new BeamPathNode("MTBTIRFLaserPort");
            lastNode.Successors.Add(portNode);

            foreach (ComponentId lineComponentId in tirfLaserLineComponentIds)
            {
               if (deviceIds.Contains(lineComponentId))
               {
                  BeamPathNode lineNode = new BeamPathNode(lineComponentId.Primary);
                  portNode.Successors.Add(lineNode);
               }
            }
         }

         return rootNode;
      }

      /// <summary>
      /// The result depends only on the path type: one heading, North on the observation path, West
      /// on the reflected path, and Undefined on any other path.
      /// </summary>
      private static List<LightPathHeading> ShutterSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
      {
         switch (lightPathType)
         {
            case LightPathType.Observation:
               return new List<LightPathHeading> { LightPathHeading.North };

            case LightPathType.Reflected:
               return new List<LightPathHeading> { LightPathHeading.West };

            default:
               return new List<LightPathHeading> { LightPathHeading.Undefined };
         }
      }

      /// <summary>
      /// Returns one heading per reflected-path successor: a shutter gets North, another combiner
      /// gets NorthWest, and anything else gets Undefined. For a combiner whose successors are a
      /// shutter followed by the next combiner, the result is North then NorthWest.
      /// </summary>
      private static List<LightPathHeading> BeamCombinerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
      {
         List<LightPathHeading> headings = new List<LightPathHeading>();

         foreach (var predecessor in device.ReflectedLightPath.Successors)
         {
            if (predecessor is Zenlelio.Micro.Devices.Mtb.Shutter)
            {
               headings.Add(LightPathHeading.North);
            }
            else if (predecessor is Zenlelio.Micro.Devices.Mtb.BeamCombiner)
            {
               headings.Add(LightPathHeading.NorthWest);
            }
            else
            {
               headings.Add(LightPathHeading.Undefined);
            }
         }

         return headings;
      }

      /// <summary>
      /// Assigns headings by position, not by port identity. The first observation successor gets
      /// West, the second South and the third East. With two successors the result is West then
      /// South, and a fourth successor gets no heading.
      /// </summary>
      private static List<LightPathHeading> LaserMirrorSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
      {
         List<LightPathHeading> headings = new List<LightPathHeading>();

         var outputHeadings = new LightPathHeading[] 
         {
            LightPathHeading.West,
            LightPathHeading.South,
            LightPathHeading.East
         };

         int index = 0;

         foreach (var successor in device.ObservationPath.Successors)
         {
            if (index >= outputHeadings.Length)
            {
               break;
            }

            headings.Add(outputHeadings[index++]);
         }

         return headings;
      }

      /// <summary>
      /// The new target is the opposite of the reported state. For example, if the shutter reports
      /// closed, ShutterIsClosed is set to false, and if the requested state is already false, the
      /// setter does nothing and nothing is applied.
      /// </summary>
      private void ToggleShutter()
      {
         this.ShutterIsClosed = !this.ActualShutterIsClosed;
      }

      /// <summary>
      /// Rebuilds the configuration on every state change while a microscope is present, whatever
      /// the new state is, then refreshes all bindings, DataXml included.
      /// </summary>
      private void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs e)
      {
         if (Microscope.Instance != null)
         {
            this.InitializeMicroscopeConfiguration();
         }
         this.RaiseAllPropertiesChanged();
      }

      /// <summary>
      /// Collects the devices, derives their ids, builds the two beam paths from those ids, copies
      /// the live microscope's identity fields into a new configuration, and saves everything into
      /// the storage. IsInitialized is raised at the end.
      /// </summary>
      private void InitializeMicroscopeConfiguration()
      {
         List<LightPathDevice> devices = InitDevices();

         ObservableCollection<ComponentId> deviceIds = new ObservableCollection<ComponentId>();

         foreach (LightPathDevice device in devices)
         {
            deviceIds.Add(device.ComponentId);
         }

         // The transmitted path has no nodes and is stored as null, so all three path keys are
         // still present.
         BeamPathNode transmittedLightPath = null;
         BeamPathNode reflectedLightPath = InitReflectedLightPath(deviceIds);
         BeamPathNode observationPath = InitObservationLightPath(deviceIds);

         MicroscopeConfiguration initialMicroscopeConfiguration = Microscope.Instance.Configuration;

         this.microscopeConfiguration = new MicroscopeConfiguration
         {
            Id = initialMicroscopeConfiguration.Id,
            Name = initialMicroscopeConfiguration.Name,
            UniqueName = initialMicroscopeConfiguration.UniqueName,
            Model = initialMicroscopeConfiguration.Model,
            IsAvailable = initialMicroscopeConfiguration.IsAvailable,
            IsBroken = initialMicroscopeConfiguration.IsBroken,
            IsBrokenReason = initialMicroscopeConfiguration.IsBrokenReason,
            Motorization = initialMicroscopeConfiguration.Motorization,
            Stand = initialMicroscopeConfiguration.Stand,
            Devices = deviceIds,
         };

         this.microscopeConfiguration.BeamPaths.Add(LightPathId.TransmittedLightPath, transmittedLightPath);
         this.microscopeConfiguration.BeamPaths.Add(LightPathId.ReflectedLightPath, reflectedLightPath);
         this.microscopeConfiguration.BeamPaths.Add(LightPathId.ObservationPath, observationPath);

         this.microscopeConfigurationStorage = new XStorage("HardwareSetting");

         // The microscope configuration is saved under its own id, and each device configuration
         // under the element name "Device".
         this.microscopeConfigurationStorage.SaveAddElementData(
            this.microscopeConfiguration.Id,
            this.microscopeConfiguration);

         foreach (LightPathDevice device in devices)
         {
            this.microscopeConfigurationStorage.SaveAddElementData("Device", device.Configuration);
         }

         this.isInitialized = true;
         this.OnPropertyChanged("IsInitialized");
      }

      /// <summary>
      /// Does nothing without a device; otherwise it turns off all lines on the device, whatever
      /// port is selected.
      /// </summary>
      private void SwitchAllLinesOffExecuted()
      {
         if (this.Device == null)
         {
            return;
         }

         this.Device.SwitchAllLinesOff();
      }

      /// <summary>
      /// Does nothing without a device; otherwise it turns off all lasers on the device.
      /// </summary>
      private void SwitchAllLasersOffExecuted()
      {
         if (this.Device == null)
         {
            return;
         }

         this.Device.SwitchAllLasersOff();
      }

      /// <summary>
      /// Picks the first port with an enabled line and falls back to the first port. For example,
      /// with ports CSU, FRAP, TIRF where only TIRF has an enabled line, TIRF is chosen. With no
      /// ports the selection stays as it was, which is null after the rebuild methods reset it.
      /// </summary>
      private void SetSelectedLaserPort()
      {
         if (this.LaserPorts.Count > 0)
         {
            foreach (LaserPortViewModel viewModel in this.LaserPorts)
            {
               if (viewModel.IsAnyLineEnabled)
               {
                  this.SelectedLaserPort = viewModel;
                  break;
               }
            }

            if (this.SelectedLaserPort == null)
            {
               this.SelectedLaserPort = this.LaserPorts[0];
            }
         }
      }

      /// <summary>
      /// Subscribes to every port in the current collection. It must be paired with
      /// UnregisterLaserLineEnabledHandlers on the same ports, or an old port keeps calling back.
      /// </summary>
      private void RegisterLaserLineEnabledHandlers()
      {
         foreach (LaserPortViewModel viewModel in this.LaserPorts)
         {
            viewModel.LaserLineEnabled += this.LaserPortViewModel_LaserLineEnabled;
         }
      }

      /// <summary>
      /// Must run while LaserPorts still holds the old ports, because handlers can only be removed
      /// from the instances they were added to.
      /// </summary>
      private void UnregisterLaserLineEnabledHandlers()
      {
         foreach (LaserPortViewModel viewModel in this.LaserPorts)
         {
            viewModel.LaserLineEnabled -= this.LaserPortViewModel_LaserLineEnabled;
         }
      }

      /// <summary>
      /// Moves the selection to the port whose line was enabled. It writes the field directly, so
      /// unlike the setter it leaves the other port's lines on, and it raises the same four
      /// notifications. Senders that are not port view models are ignored.
      /// </summary>
      private void LaserPortViewModel_LaserLineEnabled(object sender, EventArgs e)
      {
         LaserPortViewModel laserPort = sender as LaserPortViewModel;
         if (laserPort == null)
         {
            return;
         }

         if (this.selectedLaserPort != laserPort)
         {
            this.selectedLaserPort = laserPort;

            this.OnPropertyChanged("SelectedLaserPort");
            this.OnPropertyChanged("IsCSULaserPortSelected");
            this.OnPropertyChanged("IsFRAPLaserPortSelected");
            this.OnPropertyChanged("IsTIRFLaserPortSelected");
         }
      }
   }
}
