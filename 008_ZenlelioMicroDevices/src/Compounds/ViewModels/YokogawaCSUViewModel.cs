/*
 * Presents the spinning-disk unit as one device view model. It casts the base Device to the CSU
 * device, forwards shutter and disk setpoints to it, applies them, and takes the sub view models
 * for each changer and camera from the dependent view model collection that the base class hands
 * in. Device property-change events become notifications for the header, the selected-item
 * properties and the availability properties. A configuration change rebuilds the per-component
 * parameter subsets. A light-path mapping built in the constructor decides which heading follows
 * the disk, dichroic and port switch, and hides adapter and laser-line nodes. The initialization
 * flag comes from the device manager singleton, either at construction or through its event, and
 * all properties are re-raised when it is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Windows;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    /// <summary>
    /// Represents the viewmodel of the Yokogawa CSU
    /// </summary>
    [DeviceViewModel("CSUControl")]
    public class YokogawaCSUViewModel : SubsettableDeviceViewModel
    {            
        // The shutter
        private YokogawaCSUShutterViewModel m_shutter = null;
        // The spinning disk
        private YokogawaCSUSpinningDiskViewModel m_spinningDisk = null;
        // The dichroic changer
        private YokogawaCSUDichroicChangerViewModel m_dichroicChanger = null;
        // The emission filter changer left
        private YokogawaCSUFilterChangerLeftViewModel m_filterChangerLeft = null;
        // The emission filter changer top
        private YokogawaCSUFilterChangerTopViewModel m_filterChangerTop = null;
        // The port changer
        private YokogawaCSUPortChangerViewModel m_portChanger = null;
        // The left port camera
        private CameraCSULeftViewModel m_camera_left = null;
        // The top port camera
        private CameraCSUTopViewModel m_camera_top = null;
        // The shutter on off command
        private RelayCommand m_toggleShutterCommand = null;
        
        /// <summary>
        /// Built once per instance by the static CreateLightPathMapping in the constructor and
        /// exposed through LightPathMapping.
        /// </summary>
        private Devices.ViewModels.LightPathMapping m_lightPathMapping = null;
        
        /// <summary>
        /// Becomes true either in the constructor or in the initialization-state callback; the
        /// callback sets it back to false when the microscope is reported as not initialized.
        /// </summary>
        private bool m_initialized;

        /// <summary>
        /// Constructor
        /// </summary>
        public YokogawaCSUViewModel()
        {
            // The command ignores its parameter and always calls ToggleShutter, which flips the
            // setpoint based on the reported (actual) shutter state.
            m_toggleShutterCommand = new RelayCommand(c => ToggleShutter());
            // Each view model gets its own mapping object, even though the builder is static and
            // keeps no state.
            m_lightPathMapping = CreateLightPathMapping();
            
            // Subscribing before reading IsMicroscopeInitialized means an initialization that
            // happens between the two steps still reaches the callback. If the microscope is
            // already initialized, the flag is set here; a later event sets it to the device
            // manager's state again, false once the microscope is uninitialized.
            Devices.DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;
            if (Devices.DeviceManager.Instance.IsMicroscopeInitialized)
            {
                m_initialized = true;
                // Re-raises every property so that bindings created before initialization read
                // their values again.
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets the toggle shutter command.
        /// </summary>
        /// <value>A <see cref="ICommand"/> that toggles the shutter between open and closed.</value>
        public ICommand ToggleShutterCommand
        {
            get { return m_toggleShutterCommand; }
        }

        /// <summary>
        /// Access to the CSU device object
        /// </summary>
        public Yokogawa.YokogawaCSU Device
        {
            get
            {
                // A hard cast: it throws InvalidCastException if the base device is some other
                // type, and returns null while no device is set.
                return (Yokogawa.YokogawaCSU)base.Device;
            }
            set { base.Device = value; }
        }

        /// <summary>
        /// Access to the configuration of the CSU
        /// </summary>
        public Yokogawa.YokogawaCSUConfiguration Configuration
        {
            // Goes through Device, so it requires a device to be assigned; with none, the member
            // access dereferences null.
            get { return Device.Configuration; }
        }

        /// <summary>
        /// Gets the header information, that is to be displayed for this viewmodel.
        /// </summary>
        public override string Header
        {
            // The header is taken from the spinning disk sub view model, so it needs
            // PerformDependentViewModelsAction to have assigned m_spinningDisk first.
            // Device_PropertyChanged re-raises this property whenever the actual disk speed
            // changes.
            get { return m_spinningDisk.Header; }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public override string ToolTip
        {
            // Localized lookup with a fixed fallback text, used when the key has no translation.
            get { return Localizer.Instance.GetString("YokogawaCSUControl_LightPath_ToolTip", "Yokogawa CSU"); }
        }

        /// <summary>
        /// Has shutter.
        /// </summary>
        public bool HasShutter { get { return null != m_shutter; } }

        /// <summary>
        /// Has spinning disk.
        /// </summary>
        public bool HasSpinningDisk { get { return null != m_spinningDisk; } }

        /// <summary>
        /// Has dichroic changer.
        /// </summary>
        public bool HasDichroicChanger { get { return null != m_dichroicChanger; } }

        /// <summary>
        /// Has filter changer left.
        /// </summary>
        public bool HasFilterChangerLeft { get { return null != m_filterChangerLeft; } }

        /// <summary>
        /// Has filter changer top.
        /// </summary>
        public bool HasFilterChangerTop { get { return null != m_filterChangerTop; } }

        /// <summary>
        /// Has port changer.
        /// </summary>
        public bool HasPortChanger { get { return null != m_portChanger; } }

        /// <summary>
        /// Get/set the shutter viewmodel.
        /// </summary>
        public YokogawaCSUShutterViewModel Shutter
        {
            get { return m_shutter; }
            // Only assigned from PerformDependentViewModelsAction. HasShutter is computed from the
            // same field, but its notification is raised on a Configuration change in
            // Device_PropertyChanged, not here. The other sub view model setters below follow the
            // same pattern.
            internal set 
            { 
                m_shutter = value;
                OnPropertyChanged("Shutter");
            }
        }
        
        /// <summary>
        /// Get/set the spinning disk viewmodel.
        /// </summary>
        public YokogawaCSUSpinningDiskViewModel SpinningDisk
        {
            get { return m_spinningDisk; }
            internal set 
            { 
                m_spinningDisk = value;
                OnPropertyChanged("SpinningDisk");
            }
        }

        /// <summary>
        /// Get/set the dichroic changer viewmodel.
        /// </summary>
        public YokogawaCSUDichroicChangerViewModel DichroicChanger
        {
            get { return m_dichroicChanger; }
            internal set 
            { 
                m_dichroicChanger = value;
                OnPropertyChanged("DichroicChanger");
            }
        }

        /// <summary>
        /// Get/set the emission filter changer (left) viewmodel.
        /// </summary>
        public YokogawaCSUFilterChangerLeftViewModel FilterChangerLeft
        {
            get { return m_filterChangerLeft; }
            internal set 
            { 
                m_filterChangerLeft = value;
                OnPropertyChanged("FilterChangerLeft");
            }
        }

        /// <summary>
        /// Get/set the emission filter changer (top) viewmodel.
        /// </summary>
        public YokogawaCSUFilterChangerTopViewModel FilterChangerTop
        {
            get { return m_filterChangerTop; }
            internal set
            {
                m_filterChangerTop = value;
                OnPropertyChanged("FilterChangerTop");
            }
        }

        /// <summary>
        /// Get/set the port changer viewmodel.
        /// </summary>
        public YokogawaCSUPortChangerViewModel PortChanger
        {
            get { return m_portChanger; }
            internal set 
            { 
                m_portChanger = value;
                OnPropertyChanged("PortChanger");
            }
        }

        /// <summary>
        /// Get/set the CSU left port camera viewmodel.
        /// </summary>
        public CameraCSULeftViewModel CameraLeft
        {
            get { return m_camera_left; }
            // PerformDependentViewModelsAction writes m_camera_left directly, not through this
            // setter, so that assignment raises no CameraLeft or Camera notification.
            internal set 
            { 
                m_camera_left = value;
                OnPropertyChanged("CameraLeft");
            }
        }

        /// <summary>
        /// Get/set the CSU top port camera viewmodel.
        /// </summary>
        public CameraCSUTopViewModel CameraTop
        {
            get { return m_camera_top; }
            // As with CameraLeft, PerformDependentViewModelsAction bypasses this setter and writes
            // the field directly.
            internal set 
            { 
                m_camera_top = value;
                OnPropertyChanged("CameraTop");
            }
        }

        /// <summary>
        /// Access to the camera view model.
        /// </summary>
        public CameraViewModel Camera
        {
            get
            {
                // The left camera is preferred. For example, with both port cameras assigned,
                // Camera returns the left one; with only the top one it returns that; with neither
                // it returns null.
                if (null != CameraLeft)
                {
                    return CameraLeft;
                }
                else if (null != CameraTop)
                {
                    return CameraTop;
                }
                return null;
            }           
        }

        /// <summary>
        /// <see cref="IDeviceManager"/> object for control of the csu. 
        /// </summary>
        public IDeviceManager DeviceManager
        {
            get
            {
                // A manager attached to the device wins. Otherwise the process-wide singleton is
                // used. Device must be non-null for either branch.
                return Device.DeviceManagerObject == null ? Devices.DeviceManager.Instance : this.Device.DeviceManagerObject;
            }
        }

        /// <summary>
        /// Helper to return the merged configuration xml
        /// </summary>
        /// <see cref="Zenlelio.Micro.Devices.DeviceManager.GetMergedConfigurationXml"/>
        public string DataXml
        {
            get 
            {
                // Both singletons must exist, although only the device manager is called. If
                // either is missing the property yields null instead of XML.
                if (null != Devices.DeviceManager.Instance && null != Devices.Microscope.Instance)
                {
                    return Devices.DeviceManager.Instance.GetMergedConfigurationXml();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the light path mapping.
        /// </summary>
        public Devices.ViewModels.LightPathMapping LightPathMapping {
            get { return m_lightPathMapping; }
            private set {
                m_lightPathMapping = value;
                OnPropertyChanged("LightPathMapping");
            }
        }

        /// <summary>
        /// Gets the root device id.
        /// </summary>
        public Zenlelio.Micro.ComponentId RootDeviceId
        {
            // Fixed to the spinning disk component id, the same component whose sub view model
            // supplies Header.
            get { return Devices.ComponentIds.CSUSpinningDisk; }
        }

        /// <summary>
        /// Checks if csu is fully initialized
        /// </summary>
        public bool IsInitialized
        {
            get { return m_initialized; }
        }

        /// <summary>
        /// Get / set shutter is closed state
        /// </summary>
        public bool ShutterIsClosed
        {
            get
            {
                // Returns the setpoint held by the device, while ActualShutterIsClosed below
                // reports the state the device has reached.
                return this.Device.ShutterIsClosed;
            }
            set
            {
                // The comparison is against the setpoint, not the actual state, so writing the
                // value already requested does nothing and ApplyDevice is not called again.
                // Shutter changes pass false to ApplyDevice, whereas disk changes pass true.
                if (this.Device.ShutterIsClosed != value)
                {
                    this.Device.ShutterIsClosed = value;
                    ApplyDevice(false);
                }
            }
        }

         /// <summary>
        /// Get actual shutter is closed state
        /// </summary>
        public bool ActualShutterIsClosed
        {
            get
            {
                return this.Device.ActualShutterIsClosed;
            }
        }

        /// <summary>
        /// Get / set spinning disk is rotation setpoint
        /// </summary>
        public Int32 SpinningDiskRotationSpeed
        {
            get
            {
                // The device stores a Double, and the cast truncates toward zero. For example,
                // 1499.7 is read as 1499.
                return (Int32)this.Device.SpinningDiskRotationSpeed;
            }
            set
            {
                // Compares the stored Double with the converted Int32. With 1499.7 stored, setting
                // the value just read (1499) counts as a change: 1499.0 is written and
                // ApplyDevice(true) runs.
                if (this.Device.SpinningDiskRotationSpeed != (Double)value)
                {
                    this.Device.SpinningDiskRotationSpeed = (Double)value;
                    ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Get actual spinning disk is rotation setpoint
        /// </summary>
        public Int32 ActualSpinningDiskRotationSpeed
        {
            get
            {
                // Truncated to Int32 the same way as the setpoint, so both speeds show in whole
                // units.
                return (Int32)this.Device.ActualSpinningDiskRotationSpeed;
            }
        }

        /// <summary>
        /// Get / set spinning disk rotation is off state
        /// </summary>
        public bool SpinningDiskIsRotationOff
        {
            get
            {
                // The getter reports the actual rotation-off state, while the setter compares
                // against and writes the setpoint. Reading right after a set therefore returns
                // what the device reports, which need not equal the value just written.
                return this.Device.ActualSpinningDiskIsRotationOff;
            }
            set
            {
                if (this.Device.SpinningDiskIsRotationOff != value)
                {
                    this.Device.SpinningDiskIsRotationOff = value;
                    ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Shutter is motorized
        /// </summary>
        public bool ShutterIsEnabled
        {
            get
            {
                // Only the OneClick and Motorized modes count as enabled; every other
                // MotorizationMode yields false. These getters dereference each component
                // configuration without a null check, unlike FillSubsettableParameters, which
                // tests for null and IsAvailable.
                return Device.Configuration.Shutter.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.Shutter.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Spinning disk is motorized
        /// </summary>
        public bool SpinningDiskIsEnabled
        {
            get
            {
                // Same OneClick-or-Motorized rule, applied to the spinning disk configuration.
                return Device.Configuration.SpinningDisk.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.SpinningDisk.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }
 
        /// <summary>
        /// Dichroic changer is motorized
        /// </summary>
        public bool DichroicChangerIsEnabled
        {
            get
            {
                // Same rule for the dichroic changer configuration.
                return Device.Configuration.DichroicChanger.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.DichroicChanger.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Emission filter changer left is motorized
        /// </summary>
        public bool FilterChangerLeftIsEnabled
        {
            get
            {
                // Same rule for the left emission filter changer configuration.
                return Device.Configuration.FilterChangerLeft.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.FilterChangerLeft.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Emission filter changer top is motorized
        /// </summary>
        public bool FilterChangerTopIsEnabled
        {
            get
            {
                // Same rule for the top emission filter changer configuration.
                return Device.Configuration.FilterChangerTop.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.FilterChangerTop.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Port changer is motorized
        /// </summary>
        public bool PortChangerIsEnabled
        {
            get
            {
                // Same rule for the port changer configuration.
                return Device.Configuration.PortChanger.Motorization == DeviceConfiguration.MotorizationMode.OneClick ||
                       Device.Configuration.PortChanger.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Actual optical section depth
        /// </summary>
        public Double ActualOpticalSectionDepth
        {
            get
            {
                // A read-only passthrough of the device value; no notification for it is raised in
                // this class.
                return Device.ActualOpticalSectionDepth;
            }
        }

        /// <summary>
        /// Performs the delegated action on the dependent viewmodels.
        /// Called by the base class DeviceViewModelBase in the InitializeDependentViewModels
        /// </summary>
        /// <see cref="DeviceViewModelBase.InitializeDependentViewModels"/>
        /// <param name="viewModels">The collection of dependent viewmodels to call the action on.</param>
        public override void PerformDependentViewModelsAction(System.Collections.ObjectModel.ObservableCollection<Zenlelio.Micro.Devices.ViewModels.DeviceViewModelBase> viewModels)
        {
            // Dispatches on the runtime type in the order of the chain. If the collection holds
            // two view models of one type, the later one replaces the earlier. Types not listed
            // are ignored. A type that is absent leaves its field unchanged rather than resetting
            // it to null. The six sub view models go through their setters and raise
            // notifications, while the two cameras are written straight to their fields.
            foreach(DeviceViewModelBase vm in viewModels)
            {
                if (vm is YokogawaCSUShutterViewModel) { Shutter = vm as YokogawaCSUShutterViewModel; }
                else if (vm is YokogawaCSUSpinningDiskViewModel) { SpinningDisk = vm as YokogawaCSUSpinningDiskViewModel; }
                else if (vm is YokogawaCSUDichroicChangerViewModel) { DichroicChanger = vm as YokogawaCSUDichroicChangerViewModel; }
                else if (vm is YokogawaCSUFilterChangerLeftViewModel) { FilterChangerLeft = vm as YokogawaCSUFilterChangerLeftViewModel; }
                else if (vm is YokogawaCSUFilterChangerTopViewModel) { FilterChangerTop = vm as YokogawaCSUFilterChangerTopViewModel; }
                else if (vm is YokogawaCSUPortChangerViewModel) { PortChanger = vm as YokogawaCSUPortChangerViewModel; }
                else if (vm is CameraCSULeftViewModel) { m_camera_left = vm as CameraCSULeftViewModel; }
                else if (vm is CameraCSUTopViewModel) { m_camera_top = vm as CameraCSUTopViewModel; }
            }
        }

        /// <summary>
        /// Called when a device changes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler runs first, then at most one of the mapped names below is handled.
            // Each branch returns right after raising its notification, so the Configuration
            // branch runs only when no Actual* name matched.
            base.Device_PropertyChanged(sender, e);
            // An ordinal comparison, so only an exact, case-sensitive property name triggers a
            // branch.
            if (e.PropertyName.Equals("ActualSpinningDiskRotationSpeed", StringComparison.Ordinal))
            {
                // The ActualSpinningDiskRotationSpeed state was updated, inform header
                OnPropertyChanged("Header");
                return;
            }
            // Each reported actual changer position is turned into a notification for the matching
            // Selected*Item property on this view model, so bindings to the selection re-read it.
            if (e.PropertyName.Equals("ActualDichroicChangerPosition", StringComparison.Ordinal))
            {
                // The ActualDichroicChangerPosition state was updated, inform SelectedDichroicChangerItem
                OnPropertyChanged("SelectedDichroicChangerItem");
                return;
            } 
            if (e.PropertyName.Equals("ActualFilterChangerLeftPosition", StringComparison.Ordinal))
            {
                // The ActualFilterChangerLeftPosition state was updated, inform SelectedFilterChangerLeftItem
                OnPropertyChanged("SelectedFilterChangerLeftItem");
                return;
            }
            if (e.PropertyName.Equals("ActualFilterChangerTopPosition", StringComparison.Ordinal))
            {
                // The ActualFilterChangerTopPosition state was updated, inform SelectedFilterChangerTopitem
                OnPropertyChanged("SelectedFilterChangerTopItem");
                return;
            }
            if (e.PropertyName.Equals("ActualPortChangerPosition", StringComparison.Ordinal))
            {
                // The ActualPortChangerPosition state was updated, inform SelectedPortChangerItem
                OnPropertyChanged("SelectedPortChangerItem");
                return;
            }
            // A new configuration can change which components are available. The parameter subsets
            // are rebuilt first, then all six availability flags are re-announced so bound views
            // re-query them.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                FillSubsettableParameters();   
                OnPropertyChanged("HasShutter");
                OnPropertyChanged("HasSpinningDisk");
                OnPropertyChanged("HasDichroicChanger");
                OnPropertyChanged("HasFilterChangerLeft");
                OnPropertyChanged("HasFilterChangerTop");
                OnPropertyChanged("HasPortChanger");
            }
        }

        /// <summary>
        /// Called to FillSubsettableParameters
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // The base fills its own entries first. The Device check must come before the
            // Configuration check because Configuration itself dereferences Device. The early
            // return also skips CompleteFillSubsettableParameters.
            base.FillSubsettableParameters();
            if (null == Device || null == Configuration)
            {
                return;
            }

            // A component gets a parameter subset only when its configuration exists, is marked
            // available, and the device's target parameter group contains an entry for the
            // component id. A missing group silently skips the component.
            if (Configuration.Shutter != null && Configuration.Shutter.IsAvailable)
            {
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUShutter);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_Shutter", "Shutter");
                    // Indexer assignment replaces any existing entry with the same key. If two
                    // components ever localized to the same name, the later one below would
                    // overwrite the earlier.
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }

            if (Configuration.SpinningDisk != null && Configuration.SpinningDisk.IsAvailable)
            {
                // Same rule for the spinning disk: the configuration must be present and
                // available, and its parameter group must be found.
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUSpinningDisk);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_SpinningDisk", "Spinning Disk");
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }

            if (Configuration.DichroicChanger != null && Configuration.DichroicChanger.IsAvailable)
            {
                // Same rule for the dichroic changer.
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUDichroicChanger);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_DichroicChanger", "Dichroic Mirror");
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }

            if (Configuration.FilterChangerLeft != null && Configuration.FilterChangerLeft.IsAvailable)
            {
                // Same rule for the left emission filter changer.
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUFilterChangerLeft);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_EmissionFilterLeft", "Left Em. Filter");
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }

            if (Configuration.FilterChangerTop != null && Configuration.FilterChangerTop.IsAvailable)
            {
                // Same rule for the top emission filter changer.
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUFilterChangerTop);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_EmissionFilterTop", "Top Em. Filter");
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }

            if (Configuration.PortChanger != null && Configuration.PortChanger.IsAvailable)
            {
                // Same rule for the port changer.
                var parameters = Device.TargetParameterGroup.Find(Devices.ComponentIds.CSUPortChanger);
                if (null != parameters)
                {
                    var contextName = Localizer.Instance.GetString("YokogawaCSUControl_ParameterGroup_PortChanger", "Port Changer");
                    SubsettableParameters[contextName] = new ParametersSubset(parameters);
                }
            }
            // Runs only after all six components have been considered, so whatever it does sees
            // the full set added above.
            CompleteFillSubsettableParameters();
        }

        /// <summary>
        /// Initializes the light path button informations.
        /// </summary>
        protected override void InitializeLightPathButtonInformation() {
            // Configures how the unit appears as a light-path button. The control source and icon
            // source are given as semicolon-separated strings, and the popup headline is localized
            // with a fixed fallback.
            this.LightPathButtonInformation.AdvancedModeVisibility = System.Windows.Visibility.Visible;
            this.LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.TwoHeads_ActiveItemAtTop;

            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.YokogawaCSUControl";

            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightYokogawaDisk");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("YokogawaCSUControl_Popup_Headline", "Yokogawa CSU");
        }

        #region LightPathMapping
        /// <summary>
        /// Successor mappings are keyed by component id strings. Each lambda receives the device,
        /// its heading, the predecessor heading, the light-path type and an inversion flag. Only
        /// the device and the light-path type are used. Visibility mappings mark the listed
        /// components as hidden.
        /// </summary>
        private static Devices.ViewModels.LightPathMapping CreateLightPathMapping() {
            var mappingInfo = new Devices.ViewModels.LightPathMapping();

            mappingInfo.AddSuccessorMapping("MTBCSUDiskSpeed", (device, deviceHeading, predecessorHeading, lightPathType, isInverted) => {
                // The heading depends on which camera adapter lies upstream. For example, an
                // adapter whose primary id is "MTBCameraAdapter_MTBCSU_Left" lowercases to a
                // string containing "left" and gives UprightTrino_backward. Any other adapter, or
                // no adapter found at all, gives Quattro_left.
                var parentCameraAdapter = GetParentCameraAdapter(device);
                if (parentCameraAdapter != null && parentCameraAdapter.ComponentId.Primary.ToLower().Contains("left"))
                {
                    return new List<LightPathHeading>() { LightPathHeading.UprightTrino_backward };
                }
                return new List<LightPathHeading>() { LightPathHeading.Quattro_left };
            });
            mappingInfo.AddSuccessorMapping("MTBCSUDichroicChanger", (device, deviceHeading, predecessorHeading, lightPathType, isInverted) => {
                // Only the observation path uses the adapter check; every other light-path type
                // continues to the binocular tube heading.
                if (lightPathType == LightPathType.Observation)
                {
                    var parentCameraAdapter = GetParentCameraAdapter(device);
                    if (parentCameraAdapter != null && parentCameraAdapter.ComponentId.Primary.ToLower().Contains("left"))
                    {
                        return new List<LightPathHeading>() { LightPathHeading.UprightTrino_backward };
                    }
                    return new List<LightPathHeading>() { LightPathHeading.Quattro_left };
                }

                return new List<LightPathHeading>() { LightPathHeading.BinocularTube };
            });
            mappingInfo.AddSuccessorMapping("MTBCSUPortSwitch", (device, deviceHeading, predecessorHeading, lightPathType, isInverted) => {
                // One heading is added per successor, in successor order. A port switch without
                // successors yields an empty list.
                var successorHeadings = new List<LightPathHeading>();

                var lightPath = device.GetLightPath(lightPathType);
                foreach (var successor in lightPath.Successors)
                {
                    // Successors whose component id contains "top" by ComponentId.Contains with
                    // the true flag lead to the camera port. All others get the same left-adapter
                    // rule as the disk speed mapping.
                    if (successor.ComponentId.Contains("top", true))
                    {
                        successorHeadings.Add(LightPathHeading.CamPort);
                    }
                    else
                    {
                        // The upstream adapter lookup is repeated for every non-top successor and
                        // gives the same result each time, because it depends only on the switch
                        // device.
                        var parentCameraAdapter = GetParentCameraAdapter(device);
                        if (parentCameraAdapter != null && parentCameraAdapter.ComponentId.Primary.ToLower().Contains("left"))
                        {
                            successorHeadings.Add(LightPathHeading.UprightTrino_backward);
                            // The continue skips the Quattro_left fallback below, so each
                            // successor contributes exactly one heading.
                            continue;
                        }
                        successorHeadings.Add(LightPathHeading.Quattro_left);
                    }
                }
                return successorHeadings;
            });

            // The camera adapters of both ports are hidden in the diagram.
            mappingInfo.AddVisibilityMapping("MTBCameraAdapter_MTBCSU_Left", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCameraAdapter_MTBCSU_Top", Devices.ViewModels.LightPathMapping.HiddenMapping);

            // All six laser lines of both AOTF units and of the CSU itself are also registered as
            // hidden.
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine1", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine2", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine3", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine4", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine5", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF1LaserLine6", Devices.ViewModels.LightPathMapping.HiddenMapping);

            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine1", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine2", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine3", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine4", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine5", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBAOTF2LaserLine6", Devices.ViewModels.LightPathMapping.HiddenMapping);

            mappingInfo.AddVisibilityMapping("MTBCSULaserLine1", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCSULaserLine2", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCSULaserLine3", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCSULaserLine4", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCSULaserLine5", Devices.ViewModels.LightPathMapping.HiddenMapping);
            mappingInfo.AddVisibilityMapping("MTBCSULaserLine6", Devices.ViewModels.LightPathMapping.HiddenMapping);

            return mappingInfo;
        }

        /// <summary>
        /// Walks upstream along the observation path, one predecessor at a time, until it reaches a
        /// camera adapter. It returns null when the chain ends at a null device or at a device
        /// without an observation path. The observation path is followed even when the calling
        /// mapping was asked about another light-path type.
        /// </summary>
        private static Devices.LightPathDevice GetParentCameraAdapter(Devices.LightPathDevice device) {
            if (device is Mtb.CameraAdapter) {
                return device as Devices.LightPathDevice;
            }
            else if (device != null && device.ObservationPath != null) {
                return GetParentCameraAdapter(device.ObservationPath.Predecessor);
            }
            return null;
        }
        #endregion LightPathMapping

        /// <summary>
        /// Toggles the shutter.
        /// </summary>
        private void ToggleShutter()
        {
            // The new setpoint is the inverse of the actual state. For example, if the shutter is
            // reported closed, the setpoint becomes false (open). If the setpoint already equals
            // that target, the ShutterIsClosed setter sees no change and nothing is applied.
            ShutterIsClosed = !ActualShutterIsClosed;
        }

        #region callbacks
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, Zenlelio.Micro.EventArgs<bool> e)
        {
            // The flag follows the device manager's current initialization state, and every
            // property is then re-raised, just as in the constructor.
            m_initialized = Devices.DeviceManager.Instance.IsMicroscopeInitialized;
            RaiseAllPropertiesChanged();
        }
        #endregion callbacks
    }
}
