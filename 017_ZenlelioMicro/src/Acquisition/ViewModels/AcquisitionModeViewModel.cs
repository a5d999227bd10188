/*
 * Keeps one experiment's acquisition block in step with the hardware: its run-mode flags, its
 * chosen detector with the detector's stored parameters, and the views of the two add-on devices.
 * The classic, mixed and hardware check boxes are read from and written to bits of the current
 * AcquisitionBlock.RunMode. Choosing a non-classic mode can send the experiment to the experiment
 * service, and the ExperimentValidation response fills the possible-mode flags and may switch the
 * mode. Pool imaging devices that the channels reference are hooked through delegates that copy
 * their parameter changes into the setup, and are unhooked while a validation runs. Setup and
 * experiment events trigger reselecting the detector, rebuilding the camera view model and
 * relinking dual-camera pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Devices.ViewModels;
using VivaTomeHardware = Zenlelio.Micro.Devices.VivaTome.VivaTomeHardware;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// ViewModel for acquisition mode setting.
    /// </summary>
    public class AcquisitionModeViewModel : SetupViewModelBase
    {
        /// <summary>
        /// The camera view model.
        /// </summary>
        private CameraViewModel selectedCameraViewModel;

        /// <summary>
        /// The yokogawa CSU view model.
        /// </summary>
        private YokogawaCSUSpinningDiskViewModel yokogawaCSUSpinningDiskViewModel;

        /// <summary>
        /// If true spinning disk is setuped. 
        /// </summary>
        private bool isSpinningDiskAvailable;

        /// <summary>
        /// If true the camera of the spinning disk is selected. 
        /// </summary>
        private bool isSpinningDiskCameraSelected;

        /// <summary>
        /// The VivaTome view model.
        /// </summary>
        private VivaTomeViewModel vivaTomeViewModel;

        /// <summary>
        /// If true VivaTome is setuped. 
        /// </summary>
        private bool isVivaTomeAvailable;

        /// <summary>
        /// If true the camera of the VivaTome is selected. 
        /// </summary>
        private bool isVivaTomeCameraSelected;

        /// <summary>
        /// The track for refresh overview.
        /// </summary>
        private Acquisition.TrackSetup refreshOverviewTrack;

        /// <summary>
        /// The channel mode parameters of all channels.
        /// </summary>
        private Dictionary<string, List<ImagingDevice>> allChannelImagingDevices = new Dictionary<string, List<ImagingDevice>>();

        /// <summary>
        /// The imaging devices used over all channels.
        /// </summary>
        private ObservableCollection<ImagingDevice> usedImagingDevices = new ObservableCollection<ImagingDevice>();

        /// <summary>
        /// Indicates if the fast acquisition mode is visible.
        /// </summary>
        private bool isFastAcquisitionVisible;

        /// <summary>
        /// Indicates if classic mode is checked.
        /// </summary>
        private bool isClassicChecked = true;

        /// <summary>
        /// Indicates if mixed mode is checked.
        /// </summary>
        private bool isMixedChecked;

        /// <summary>
        /// Indicates if hardware mode is checked.
        /// </summary>
        private bool isHardwareChecked;

        /// <summary>
        /// Indicates if a new validation of the experiment is needed.
        /// </summary>
        private bool needsExperimentValidation = true;

        /// <summary>
        /// The validation information, if one happened.
        /// </summary>
        private string validationInformation;

        /// <summary>
        /// The current validation data from the last validation of the experiment.
        /// </summary>
        private ExperimentValidationData validationData;

        /// <summary>
        /// Indicates if the classic mode is possible.
        /// </summary>
        private bool classicIsPossible;

        /// <summary>
        /// Indicates if the mixed mode is possible.
        /// </summary>
        private bool mixedIsPossible;

        /// <summary>
        /// Indicates if the hardware mode is possible.
        /// </summary>
        private bool hardwareIsPossible;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionModeViewModel"/> class.
        /// </summary>
        /// <param name="owner">The experiment view model owning this acquisition mode view model.</param>
        public AcquisitionModeViewModel(TransactedExperimentViewModel owner)
        {
            this.OwnerViewModel = owner;
            // The pool subscription is never removed in the shown code, so a pool change reaches
            // this instance for as long as the helper singleton holds it. The handler clears and
            // rebuilds usedImagingDevices.
            MultiImagingDeviceHelper.Instance.ImagingDevicesPoolChanged += this.MultiImagingDeviceHelper_ImagingDevicesPoolChanged;

            if (DeviceManager.Instance != null)
            {
                // Removing the handler before adding it keeps this instance subscribed only once.
                // Validation results arrive only through this handler; ValidateExperiment itself
                // returns nothing.
                DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentValidationChanged;
                DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ExperimentValidationChanged;
            }

            // If the microscope is already initialized, Initialize runs now. Otherwise it runs
            // later from the initialization event, which is subscribed either way so a later
            // re-initialization also refreshes the add-on views and the fast-acquisition flag.
            if (ApplicationContext.Current.IsDeviceManagerAvailable)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
                if (DeviceManager.Instance.IsMicroscopeInitialized)
                {
                    this.Initialize();
                }
            }
        }

        #region Properties
        /// <summary>
        /// Gets or sets the setups for this view model. A setup is always an AcquisitionMode setup.
        /// </summary>
        /// <value>The setup.</value>
        public new AcquisitionModeSetup Setup
        {
            get
            {
                // A plain cast, so reading Setup throws InvalidCastException if the base class
                // holds a setup of another type. A null base setup passes through as null.
                return (AcquisitionModeSetup)base.Setup;
            }

            set
            {
                base.Setup = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected imaging device for initial acquisition mode.
        /// </summary>
        public ComponentId SelectedImagingDevice
        {
            get
            {
                if (this.Setup == null)
                {
                    return null;
                }

                return this.Setup.SelectedImagingDevice;
            }

            set
            {
                // A null value is ignored, so a binding cannot clear the selection through this
                // setter; SetSelectedImagingDeviceFromChannel writes Setup.SelectedImagingDevice
                // directly when it must clear it. A non-null value needs Setup to be set. The
                // reaction to the new id runs in Setup_PropertyChanged when the setup reports
                // SelectedImagingDevice.
                if (value != null)
                {
                    this.Setup.SelectedImagingDevice = value;
                }

                // IsDualCamera is raised even when the value was null and nothing changed, because
                // its answer also depends on the channel layout and the camera links.
                this.OnPropertyChanged("IsDualCamera");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected imaging device is part of any dual camera.
        /// </summary>
        public bool IsDualCamera
        {
            get
            {
                if (this.Setup == null)
                {
                    return false;
                }

                // Goes through IsCameraUsedInDualSystem, which needs a current acquisition block
                // with a multi-track setup to find a second camera. Without one, the answer is
                // always false.
                return this.IsCameraUsedInDualSystem(this.Setup.SelectedImagingDevice);
            }
        }

        /// <summary>
        /// Gets the imaging devices.
        /// </summary>
        public ObservableCollection<ImagingDevice> ImagingDevices
        {
            get
            {
                return this.usedImagingDevices;
            }
        }

        /// <summary>
        /// Gets the camera view model.
        /// </summary>
        public CameraViewModel SelectedCameraViewModel
        {
            get
            {
                // Created on first read and never replaced afterwards, so the PropertyChanged
                // subscription and both delegates are attached exactly once. The pre and post
                // delegates bracket each setting change made through the view model with the
                // "Before" and "After" hardware functions of ExecuteBeforeSetting and
                // ExecuteAfterSetting.
                if (this.selectedCameraViewModel == null)
                {
                    this.selectedCameraViewModel = new CameraViewModel();
                    this.selectedCameraViewModel.PreExecutionDelegate = this.ExecuteBeforeSetting;
                    this.selectedCameraViewModel.PostExecutionDelegate = this.ExecuteAfterSetting;
                    this.selectedCameraViewModel.IsModificationRaised = true;
                    this.selectedCameraViewModel.PropertyChanged += this.SelectedCameraViewModel_PropertyChanged;
                }

                return this.selectedCameraViewModel;
            }
        }

        /// <summary>
        /// Gets the ViewModel of the yokogawa CSU spining disk.
        /// </summary>
        /// <value>The YokogawaCSU spining disk ViewModel.</value>
        public YokogawaCSUSpinningDiskViewModel YokogawaCSUSpinningDiskViewModel
        {
            get
            {
                // When no spinning-disk device is present, SetYokogawaCSUSpinningDiskViewModel
                // leaves the field null. Each read then repeats the device check and returns null,
                // so bindings must accept a null view model.
                if (this.yokogawaCSUSpinningDiskViewModel == null)
                {
                    this.SetYokogawaCSUSpinningDiskViewModel();
                }

                return this.yokogawaCSUSpinningDiskViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the spinning disk view is visible or not.
        /// </summary>
        /// <value>True or false.</value>
        public bool IsSpinningDiskVisible
        {
            get
            {
                // Reads the field rather than the property, so checking visibility never creates
                // the view model. All four conditions must hold: device present, one of its two
                // cameras selected, view model existing and motorized.
                return this.isSpinningDiskAvailable && this.isSpinningDiskCameraSelected && this.yokogawaCSUSpinningDiskViewModel != null && this.yokogawaCSUSpinningDiskViewModel.IsMotorized;
            }
        }

        /// <summary>
        /// Gets the ViewModel of the Viva Tome.
        /// </summary>
        public VivaTomeViewModel VivaTomeViewModel
        {
            get
            {
                if (this.vivaTomeViewModel == null)
                {
                    this.SetVivaTomeViewModel();
                }

                return this.vivaTomeViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the VivaTome view is visible or not.
        /// </summary>
        public bool IsVivaTomeVisible
        {
            get
            {
                // Both flags are recomputed only in SetVivaTomeViewModel and
                // SetIsVivaTomeCameraSelected, which also raise IsVivaTomeVisible.
                return this.isVivaTomeAvailable && this.isVivaTomeCameraSelected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is allowed to get actual immediate camera settings.
        /// </summary>
        public bool IsGetImmediateCameraSettingsEnabled
        {
            get
            {
                // Constant true. The notifications raised for this name in SetCameraViewModel and
                // Microscope_ActiveImmediateCameraChanged only make bindings read it again.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the camera settings are enabled.
        /// </summary>
        public bool IsCameraSettingEnabled
        {
            get
            {
                // Reads the field, not SelectedCameraViewModel, so before the camera view model
                // exists the answer is false without creating it. The selected device must also be
                // connected and alive; a selection kept from a device that later died disables the
                // settings.
                if (this.usedImagingDevices.Count == 0 ||
                    ComponentId.IsNullOrEmpty(this.SelectedImagingDevice) ||
                    this.selectedCameraViewModel == null ||
                    this.selectedCameraViewModel.Device == null ||
                    !this.selectedCameraViewModel.Device.IsAlive)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the FastAcquistion is visible or not.
        /// </summary>
        public bool IsFastAcquisitionVisible
        {
            get
            {
                return this.isFastAcquisitionVisible;
            }

            private set
            {
                // Hiding fast acquisition pushes the mode back to classic through the public
                // setter. That clears the high- and low-level run-mode bits and erases the last
                // validation data, because that setter passes true for erasing.
                if (this.isFastAcquisitionVisible != value)
                {
                    this.isFastAcquisitionVisible = value;
                    if (!this.isFastAcquisitionVisible)
                    {
                        this.IsClassicChecked = true;
                    }

                    this.OnPropertyChanged("IsFastAcquisitionVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in classic mode is set or not.
        /// </summary>
        public bool IsClassicChecked
        {
            get
            {
                // The getter re-derives the flag from the run-mode bits before returning it and
                // passes false, so reading never erases validation data. With (High, Low,
                // Software) bits: (0,0,any) gives classic; (1,1,1) gives mixed in IsMixedChecked;
                // (1,1,0) gives hardware in IsHardwareChecked. A block with only one of High or
                // Low set shows none of the three checked.
                this.SetClassicChecked(!this.HighLevelProtocolCreationEnabled && !this.LowLevelProtocolCreationEnabled, false);
                return this.isClassicChecked;
            }

            set
            {
                this.SetClassicChecked(value, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in mixed mode is set or not.
        /// </summary>
        public bool IsMixedChecked
        {
            get
            {
                // The getter writes through its own setter. When the bits spell mixed, the setter
                // sets the same bits again and unchecks classic and hardware. When they do not,
                // only the field is cleared. Reading can therefore raise change events.
                this.IsMixedChecked = this.HighLevelProtocolCreationEnabled && this.LowLevelProtocolCreationEnabled && this.SoftwareTriggeredEnabled;
                return this.isMixedChecked;
            }

            set
            {
                // Only a real change acts. Checking mixed sets all three bits before unchecking
                // the other two modes, so the classic and hardware getters already see the mixed
                // bit pattern. Hardware is cleared without validation. Unchecking mixed leaves the
                // run-mode bits as they are.
                if (value != this.isMixedChecked)
                {
                    this.isMixedChecked = value;
                    if (this.isMixedChecked)
                    {
                        this.HighLevelProtocolCreationEnabled = true;
                        this.LowLevelProtocolCreationEnabled = true;
                        this.SoftwareTriggeredEnabled = true;
                        this.IsClassicChecked = false;
                        this.SetIsHardwareChecked(false, false);
                    }

                    this.OnPropertyChanged("IsMixedChecked");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in hardware mode is set or not.
        /// </summary>
        public bool IsHardwareChecked
        {
            get
            {
                // The hardware bit pattern is High and Low set with Software clear. It is passed
                // with false, so a getter read never triggers ValidateExperiment.
                this.SetIsHardwareChecked(this.HighLevelProtocolCreationEnabled && this.LowLevelProtocolCreationEnabled && !this.SoftwareTriggeredEnabled, false);
                return this.isHardwareChecked;
            }

            set
            {
                // A user check of hardware may start a validation, but only when
                // HardwareIsPossible is not already known to be true; see SetIsHardwareChecked.
                this.SetIsHardwareChecked(value, true);
            }
        }

        /// <summary>
        /// Gets the validation state for classic mode
        /// </summary>
        public AcquisitionModeValidationState ClassicValidationState
        {
            get
            {
                // A checked classic mode is shown Ok even while a validation is pending, because
                // classic never needs one.
                if (this.IsClassicChecked)
                {
                    // Since the element is checked it must be valid!
                    return AcquisitionModeValidationState.Ok;
                }

                return this.GetValidationState(this.ClassicIsPossible);
            }
        }

        /// <summary>
        /// Gets the validation state for mixed mode
        /// </summary>
        public AcquisitionModeValidationState MixedValidationState
        {
            get
            {
                // Unknown while a validation is pending, otherwise Ok or Error from
                // MixedIsPossible. A checked mixed mode is not forced to Ok, unlike classic.
                return this.GetValidationState(this.MixedIsPossible);
            }
        }

        /// <summary>
        /// Gets the validation state for hardware mode
        /// </summary>
        public AcquisitionModeValidationState HardwareValidationState
        {
            get
            {
                // Same mapping through GetValidationState, from HardwareIsPossible.
                return this.GetValidationState(this.HardwareIsPossible);
            }
        }

        /// <summary>
        /// Gets or sets the validation information found during the experiment validation.
        /// </summary>
        public string ValidationInformation
        {
            get
            {
                return this.validationInformation;
            }

            set
            {
                if (this.validationInformation != value)
                {
                    this.validationInformation = value;
                    this.OnPropertyChanged("ValidationInformation");
                }
            }
        }

        /// <summary>
        /// Gets or sets the validation data from the last experiment validation.
        /// </summary>
        public ExperimentValidationData ValidationData
        {
            get
            {
                return this.validationData;
            }

            set
            {
                if (this.validationData != value)
                {
                    this.validationData = value;
                    this.OnPropertyChanged("ValidationData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an experiment validation is needed.
        /// </summary>
        public bool NeedsExperimentValidation
        {
            get
            {
                // Classic mode masks the stored flag, so the flag can stay true underneath and
                // reappears as soon as another mode is checked.
                return this.needsExperimentValidation && !this.IsClassicChecked;
            }

            set
            {
                // The mixed state is read before the field changes, so it still reflects the old
                // pending flag. Example: mixed is checked and a validation is pending, so
                // MixedValidationState is Unknown, not Ok. Any assignment here, including false
                // from the validation response, then switches to hardware mode without a new
                // validation.
                if (this.IsMixedChecked && this.MixedValidationState != AcquisitionModeValidationState.Ok)
                {
                    this.SetIsHardwareChecked(true, false);
                }

                // The field is always assigned and all four notifications always fire, even when
                // the value did not change. A new experiment or a modification therefore always
                // refreshes the three state icons.
                this.needsExperimentValidation = value;
                this.OnPropertyChanged("NeedsExperimentValidation");
                this.OnPropertyChanged("ClassicValidationState");
                this.OnPropertyChanged("MixedValidationState");
                this.OnPropertyChanged("HardwareValidationState");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in classic mode is possible for the current experiment and devices.
        /// </summary>
        private bool ClassicIsPossible
        {
            get
            {
                return this.classicIsPossible;
            }

            set
            {
                // Each possible-flag raises only the state that depends on it.
                // ClassicValidationState can still stay Ok while classic is checked, whatever this
                // flag says.
                if (this.classicIsPossible != value)
                {
                    this.classicIsPossible = value;
                    this.OnPropertyChanged("ClassicValidationState");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in mixed mode is possible for the current experiment and devices.
        /// </summary>
        private bool MixedIsPossible
        {
            get
            {
                return this.mixedIsPossible;
            }

            set
            {
                // Only a change raises MixedValidationState, so setting the same result twice is
                // silent.
                if (this.mixedIsPossible != value)
                {
                    this.mixedIsPossible = value;
                    this.OnPropertyChanged("MixedValidationState");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of experiments in hardware mode is possible for the current experiment and devices.
        /// </summary>
        private bool HardwareIsPossible
        {
            get
            {
                return this.hardwareIsPossible;
            }

            set
            {
                // Only a change raises HardwareValidationState.
                if (this.hardwareIsPossible != value)
                {
                    this.hardwareIsPossible = value;
                    this.OnPropertyChanged("HardwareValidationState");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of high level protocols is enabled or not.
        /// </summary>
        private bool HighLevelProtocolCreationEnabled
        {
            get
            {
                // Reads the HighLevelProtocolCreation bit of the current block. Without an
                // acquisition block, it reads false.
                return this.GetRunMode(AcquisitionBlockRunMode.HighLevelProtocolCreation);
            }

            set
            {
                // SetRunMode does nothing without an acquisition block, but all notifications
                // still fire. Bindings then re-read the mode getters, and those re-derive their
                // flags from the unchanged bits.
                this.SetRunMode(value, AcquisitionBlockRunMode.HighLevelProtocolCreation);
                this.OnPropertyChanged("HighLevelProtocolCreationEnabled");
                this.OnPropertyChanged("LowLevelProtocolEnabled");
                this.OnPropertyChanged("IsClassicChecked");
                this.OnPropertyChanged("IsMixedChecked");
                this.OnPropertyChanged("IsHardwareChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether creation of low level protocols is enabled or not.
        /// </summary>
        private bool LowLevelProtocolCreationEnabled
        {
            get
            {
                return this.GetRunMode(AcquisitionBlockRunMode.LowLevelProtocolCreation);
            }

            set
            {
                // Same notifications as the high-level flag, so changing either protocol bit
                // refreshes all three mode check boxes.
                this.SetRunMode(value, AcquisitionBlockRunMode.LowLevelProtocolCreation);
                this.OnPropertyChanged("LowLevelProtocolCreationEnabled");
                this.OnPropertyChanged("LowLevelProtocolEnabled");
                this.OnPropertyChanged("IsClassicChecked");
                this.OnPropertyChanged("IsMixedChecked");
                this.OnPropertyChanged("IsHardwareChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the XYZ scanner uses software trigger or not.
        /// </summary>
        private bool SoftwareTriggeredEnabled
        {
            get
            {
                return this.GetRunMode(AcquisitionBlockRunMode.SoftwareTriggered);
            }

            set
            {
                // Unlike the two protocol flags, this one raises only its own name. Its effect on
                // mixed and hardware shows the next time their getters are read.
                this.SetRunMode(value, AcquisitionBlockRunMode.SoftwareTriggered);
                this.OnPropertyChanged("SoftwareTriggeredEnabled");
            }
        }
        #endregion

        /// <summary>
        /// Sets the newValue and asks for experiment validation if requested.
        /// </summary>
        /// <param name="newValue">The newValue to be set.</param>
        /// <param name="validateExperiment">If the experiment should be validated (depending on the newValue).</param>
        public void SetIsHardwareChecked(bool newValue, bool validateExperiment)
        {
            // Acts only on a change. Checking sets High and Low, clears Software, then unchecks
            // classic and mixed. Validation starts only when requested and hardware is not already
            // known possible. Example: HardwareIsPossible is false and validateExperiment is true,
            // so ValidateExperiment sends a request. Unchecking only clears the field and leaves
            // the bits.
            if (newValue != this.isHardwareChecked)
            {
                this.isHardwareChecked = newValue;
                if (this.isHardwareChecked)
                {
                    this.HighLevelProtocolCreationEnabled = true;
                    this.LowLevelProtocolCreationEnabled = true;
                    this.SoftwareTriggeredEnabled = false;
                    this.IsClassicChecked = false;
                    this.IsMixedChecked = false;

                    if (!this.HardwareIsPossible)
                    {
                        if (validateExperiment)
                        {
                            this.ValidateExperiment();
                        }
                    }
                }

                this.OnPropertyChanged("IsHardwareChecked");
            }
        }

        /// <summary>
        /// Gets the imaging device for the given component id.
        /// </summary>
        /// <param name="imagingDeviceId">The component id of the imaging device.</param>
        /// <returns>The imaging device if found or <c>null</c>.</returns>
        public ImagingDevice GetImagingDevice(ComponentId imagingDeviceId)
        {
            // Linear search of the whole pool by ComponentId equality, not limited to used
            // devices; the first match wins. The found device is resynchronized before it is
            // returned. No match returns null.
            foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
            {
                if (imagingDevice.ComponentId == imagingDeviceId)
                {
                    imagingDevice.ResynchronizeInternal();
                    return imagingDevice;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the currently acquisition-wise active imaging device for the given camera.
        /// The camera is determined by the camera component id. In case of a dual camera system,
        /// the slave camera is returned.
        /// </summary>
        /// <param name="cameraId">The camera component id.</param>
        /// <returns>The camera that is currently defined as actual live camera or <c>null</c>.</returns>
        public ImagingDevice GetAcquisitionLiveCamera(ComponentId cameraId)
        {
            // The device must match the id and be alive. If another pool camera has the found
            // device as its SlaveCamera, that other camera is resynchronized and returned instead.
            // Otherwise the device itself is returned. A dead or unknown id gives null.
            foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
            {
                if (imagingDevice.ComponentId == cameraId && imagingDevice.IsAlive)
                {
                    foreach (Camera camera in MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>())
                    {
                        if (camera != imagingDevice && camera.SlaveCamera == imagingDevice)
                        {
                            camera.ResynchronizeInternal();
                            return camera;
                        }
                    }

                    imagingDevice.ResynchronizeInternal();
                    return imagingDevice;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the actual imaging device settings.
        /// </summary>
        public void GetImmediateImagingDeviceSettings()
        {
            // The live values are merged into the setup's stored collection for the selected
            // device in place, and meta parameters are removed from it, before that collection is
            // pushed to the device. If the selected device is not among the used devices, the
            // setup is still updated but nothing is applied and the experiment is not marked
            // modified.
            ParameterCollection actualParameters = MultiImagingDeviceHelper.GetImmediateImagingDeviceParameters(this.SelectedImagingDevice);
            ParameterCollection imagingDeviceParameters = this.Setup.DetectorsParameterGroup.Find(this.SelectedImagingDevice);

            if (actualParameters != null && imagingDeviceParameters != null)
            {
                imagingDeviceParameters.Merge(actualParameters);
                AcquisitionModeSetup.RemoveAllMetaParameter(imagingDeviceParameters, true);

                foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
                {
                    if (imagingDevice.ComponentId == this.SelectedImagingDevice)
                    {
                        this.GetImmediateImagingDeviceSettingsHelper(imagingDevice, imagingDeviceParameters);
                        // The experiment is marked modified only after the merged parameters have
                        // been applied, and only for the one matching device; break stops after
                        // it.
                        this.HardwareExperiment.SetModified();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Calls the reset of imaging device parameters of the selected camera.
        /// </summary>
        public void ResetCameraParameters()
        {
            if (this.selectedCameraViewModel != null)
            {
                // Does nothing until SelectedCameraViewModel has been read at least once, because
                // it checks the field.
                this.selectedCameraViewModel.ResetCameraParameters();
            }
        }

        /// <summary>
        /// Updates the dual camera calibration list of the selected camera.
        /// </summary>
        public void UpdateDualCameraCalibrationList()
        {
            if (this.selectedCameraViewModel != null)
            {
                // The two flags are passed as they stand to
                // RefreshDualCameraCalibrationIfNecessary. Nothing happens before the camera view
                // model exists.
                this.selectedCameraViewModel.RefreshDualCameraCalibrationIfNecessary(false, true);
            }
        }

        /// <summary>
        /// Sends an acquisition mode experiment in short form to Experiment service.
        /// </summary>
        public void ValidateExperiment()
        {
            // Only non-classic modes with a current acquisition block are validated; otherwise
            // nothing is sent and no response arrives.
            if (!this.IsClassicChecked && (this.HardwareExperiment != null) && (this.HardwareExperiment.CurrentExperimentBlock != null) && (this.HardwareExperiment.CurrentExperimentBlock is AcquisitionBlock))
            {
                // The experiment returned by GetShortenedExperiment gets the validation run flag
                // and the force flags for both protocol levels. Every block but the current one is
                // deactivated, so the service validates just this block.
                HardwareExperiment hardwareExperiment = HardwareExperimentFactory.GetShortenedExperiment(this.HardwareExperiment);
                hardwareExperiment.RunMode = hardwareExperiment.RunMode | ExperimentRunMode.ExperimentValidation;
                hardwareExperiment.CurrentExperimentBlock.RunMode |= AcquisitionBlockRunMode.ForceHighLevelProtocolCreation;
                hardwareExperiment.CurrentExperimentBlock.RunMode |= AcquisitionBlockRunMode.ForceLowLevelProtocolCreation;

                foreach (ExperimentBlockBase experimentBlock in hardwareExperiment.ExperimentBlocks)
                {
                    if (hardwareExperiment.CurrentExperimentBlock != experimentBlock)
                    {
                        experimentBlock.IsActivated = false;
                    }
                }

                ExperimentCommand command = new ExperimentCommand(ExperimentManager.ControllerId, hardwareExperiment);
                ServiceRequest request = new ServiceRequest(string.Empty, "ExecuteExperiment", command);
                // The command's ExperimentId equals the request's SenderId, built from the request
                // id. The response is matched later by its Id "ExperimentValidation", not by this
                // sender id.
                request.SenderId = "Experiment_#" + request.RequestId;
                command.ExperimentId = request.SenderId;
                // The used cameras are unhooked and disconnected before the request goes out.
                // DeviceManager_ExperimentValidationChanged hooks and reconnects them when a
                // response with a payload arrives, without re-applying parameters. Without such a
                // response, they stay disconnected until another hook call.
                this.HookCameraEvents(false, false);
                DeviceManager.Instance.SendServiceRequest(request);
            }
        }
        
        /// <summary>
        /// Retrieves the "Active" state from the hardware context via OwnerViewModel as TransactedExperimentViewModel.
        /// </summary>
        /// <returns>
        /// The "Active" state from the hardware context via OwnerViewModel as TransactedExperimentViewModel.
        /// </returns>
        private bool GetActivityOfTransacted()
        {
            // The constructor takes a TransactedExperimentViewModel, but OwnerViewModel is read as
            // the base type. Any other owner type gives false, which EstablishUsedImagingDevices
            // treats as "don't hook handlers".
            TransactedExperimentViewModel experiment = this.OwnerViewModel as TransactedExperimentViewModel;

            if (experiment == null)
            {
                return false;
            }

            return experiment.HardwareContext.Active;
        }

        /// <summary>
        /// Sets SelectedImagingDevice according to the imaging device of the current selected channel in multi setup.
        /// If no valid imaging device could be retrieved, a used imaging device is selected.
        /// </summary>
        /// <param name="reorganizeImagingDevice">If set to <c>true</c> creates a new used imaging device pool from all
        /// DataGrabber once more. Otherwise uses the current pool.</param>
        internal void SetSelectedImagingDeviceFromChannel(bool reorganizeImagingDevice)
        {
            // Nothing happens without an experiment or a setup. With reorganizeImagingDevice set,
            // the used device list is rebuilt first, and the dual-camera map is rebuilt at the end
            // once the selection is final.
            if (this.HardwareExperiment == null || this.Setup == null)
            {
                return;
            }

            if (reorganizeImagingDevice)
            {
                this.EstablishUsedImagingDevices(this.GetActivityOfTransacted());
            }

            if (AcquisitionOptions.IsChannelSupportDeactivated)
            {
                // With channel support off, the current selection is kept if it is alive anywhere
                // in the pool, even when it is not a used device. Otherwise the first alive used
                // device is taken. With no alive used device, the old selection stays.
                bool selectedImagingDeviceFound = false;

                // first check if one is defined
                foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
                {
                    if (imagingDevice.ComponentId == this.SelectedImagingDevice && imagingDevice.IsAlive)
                    {
                        selectedImagingDeviceFound = true;
                        break;
                    }
                }

                // nothing defined, we take the first
                if (!selectedImagingDeviceFound && this.usedImagingDevices.Count > 0)
                {
                    foreach (ImagingDevice singleImagingDevice in this.usedImagingDevices)
                    {
                        if (singleImagingDevice.IsAlive)
                        {
                            this.SelectedImagingDevice = singleImagingDevice.ComponentId;
                            break;
                        }
                    }
                }
            }
            else
            {
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    return;
                }

                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup == null)
                {
                    return;
                }

                // foundAtLeastOneDevice means at least one channel exists, whether or not it has a
                // grabber. foundASelection means some channel is selected.
                // foundImagingDeviceSelection means a selected channel's grabber device is alive
                // and used.
                bool foundImagingDeviceSelection = false;
                bool foundASelection = false;
                bool foundAtLeastOneDevice = false;

                foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                {
                    foreach (ChannelSetup channelSetup in trackSetup.Channels)
                    {
                        foundAtLeastOneDevice = true;
                        if (channelSetup.IsSelected)
                        {
                            foundASelection = true;
                            // The first selected channel, in track then channel order, whose
                            // grabber device is alive and among the used devices decides the
                            // selection. It stops the search even when it already equals the
                            // current selection.
                            foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
                            {
                                DataGrabberSetup dataGrabberSetup = channelSetup.DataGrabberSetup;
                                {
                                    // first... if there is one that is already part of selection, just use that
                                    if (dataGrabberSetup != null && imagingDevice.ComponentId == dataGrabberSetup.SelectedImagingDevice && imagingDevice.IsAlive)
                                    {
                                        foundImagingDeviceSelection = true;
                                        if (!ComponentId.IsNullOrEmpty(this.SelectedImagingDevice) && this.SelectedImagingDevice == imagingDevice.ComponentId)
                                        {
                                            // we are fine, nothing to do...
                                            break;
                                        }

                                        this.SelectedImagingDevice = imagingDevice.ComponentId;
                                        // These breaks leave only the device loop. The two checks
                                        // below then end the channel and track loops.
                                        break;
                                    }
                                }
                            }
                        }

                        if (foundImagingDeviceSelection)
                        {
                            break;
                        }
                    }

                    if (foundImagingDeviceSelection)
                    {
                        break;
                    }
                }

                // no selected channel or no imaging device found in selected channels, so search all.
                if (!foundAtLeastOneDevice || (foundASelection && !foundImagingDeviceSelection))
                {
                    // Example: the channels exist but the selected ones use only dead cameras, so
                    // foundASelection is true and foundImagingDeviceSelection is false, and the
                    // first alive used device is taken. With no used devices, the selection is
                    // cleared on Setup directly, because the property setter ignores null.
                    if (this.usedImagingDevices == null || this.usedImagingDevices.Count == 0)
                    {
                        this.Setup.SelectedImagingDevice = null;
                    }
                    else if (!foundImagingDeviceSelection || ComponentId.IsNullOrEmpty(this.SelectedImagingDevice))
                    {
                        foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
                        {
                            if (imagingDevice.IsAlive)
                            {
                                this.SelectedImagingDevice = imagingDevice.ComponentId;
                                break;
                            }
                        }
                    }
                }
                else if (foundAtLeastOneDevice && ComponentId.IsNullOrEmpty(this.SelectedImagingDevice) && this.usedImagingDevices.Count > 0)
                {
                    // Channels exist but none is selected. A non-empty selection is kept as it is;
                    // an empty one gets the first alive used device.
                    foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
                    {
                        if (imagingDevice.IsAlive)
                        {
                            this.SelectedImagingDevice = imagingDevice.ComponentId;
                            break;
                        }
                    }
                }
            }

            if (reorganizeImagingDevice)
            {
                // Relinking runs after the selection is final, because SetCameraLinks only pairs
                // groups that contain SelectedImagingDevice.
                this.CollectLinkableChannelCameras();
            }
        }

        /// <summary>
        /// Called when the StandardMode has changed.
        /// </summary>
        /// <param name="isActive">If true it is the standard mode, if false it is some other mode.</param>
        internal void OnActiveStateChanged(bool isActive)
        {
            if (isActive)
            {
                // On activation, the stored setup parameters go to every pool device that has
                // them, not only the used ones, and pairs are relinked. HookCameraEvents then
                // applies them again to the used devices, so those devices receive them twice.
                this.ApplyAllParameters(MultiImagingDeviceHelper.Instance.ImagingDevicesPool, false);
                this.SetCameraLinks();
            }

            // Deactivation only unhooks and disconnects the used devices; links and parameters are
            // left as they are.
            this.HookCameraEvents(isActive, true);
        }

        /// <summary>
        /// Hooks or unhooks the event handlers for the cameras.
        /// </summary>
        /// <param name="hook">If true the events are hooked else unhooked.</param>
        /// <param name="applyParameters">If true the current gui set parameters are applied to the camera.</param>
        internal void HookCameraEvents(bool hook, bool applyParameters)
        {
            ParameterCollectionGroup currentHardwareState = null;
            if (hook)
            {
                // The actual hardware parameters are fetched once per hook call, not per device,
                // and only when hooking.
                currentHardwareState = DeviceManager.Instance.GetActualParameterGroup();
            }

            foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
            {
                if (hook)
                {
                    // Handlers are set before Connect and the magnification resync, so parameter
                    // events raised while connecting already reach the setup. Unhooking removes
                    // the handlers first, so the disconnect does not write into it.
                    this.SetHandlers(imagingDevice);
                    imagingDevice.Connect();
                    this.ResyncEssentialReadonlyParameters(currentHardwareState, imagingDevice);
                }
                else
                {
                    this.UnsetHandlers(imagingDevice);
                    imagingDevice.Disconnect();
                }
            }

            if (hook)
            {
                // The stored parameters are pushed after every device is connected. The validation
                // response passes false here to keep the hardware as it was.
                if (applyParameters)
                {
                    this.ApplyAllParameters(this.usedImagingDevices, false);
                }
            }
        }

        /// <summary>
        /// Sets the handlers for the specified imaging device.
        /// </summary>
        /// <param name="imagingDevice">The imaging device.</param>
        internal void SetHandlers(ImagingDevice imagingDevice)
        {
            // The delegates are single-target assignments, so repeated SetHandlers replaces them
            // instead of stacking. PropertyChanged is removed before it is added for the same
            // reason, which is why callers can pair UnsetHandlers and SetHandlers freely.
            imagingDevice.TargetParametersChangedDelegate = this.OnImagingDeviceTargetParametersChanged;
            imagingDevice.ActualParametersChangedDelegate = this.OnImagingDeviceActualParametersChanged;
            imagingDevice.ApplyDelegate = this.OnCameraParametersApplied;

            imagingDevice.PropertyChanged -= this.UsedImagingDevice_PropertyChanged;
            imagingDevice.PropertyChanged += this.UsedImagingDevice_PropertyChanged;
        }

        /// <summary>
        /// Unsets the handlers for the specified imaging device.
        /// </summary>
        /// <param name="imagingDevice">The imaging device.</param>
        internal void UnsetHandlers(ImagingDevice imagingDevice)
        {
            // While these are null, target, actual and apply events of the device are not copied
            // into the setup. Several methods clear them around bulk merges to stop the merge from
            // echoing back.
            imagingDevice.TargetParametersChangedDelegate = null;
            imagingDevice.ActualParametersChangedDelegate = null;
            imagingDevice.ApplyDelegate = null;

            imagingDevice.PropertyChanged -= this.UsedImagingDevice_PropertyChanged;
        }

        /// <summary>
        /// Called when the HardwareExperiment has changed.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                // Only acquisition blocks carry this setup; for other blocks the previous Setup
                // stays. A newly assigned experiment marks validation as needed, since an older
                // result no longer applies.
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    this.Setup = (AcquisitionModeSetup)acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup));
                    this.NeedsExperimentValidation = true;
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the HardwareExperiment.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void HardwareExperiment_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new current block or a replaced setup reloads Setup. A switch of the standard mode
            // rebuilds the device list and the camera view model. Any modification requires a new
            // validation. A changed run mode refreshes the three check boxes.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) || e.PropertyName.Equals("AcquisitionModeSetup", StringComparison.Ordinal))
            {
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    this.Setup = (AcquisitionModeSetup)acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup));
                    this.NeedsExperimentValidation = true;
                }
            }
            else if (e.PropertyName.Equals("IsStandardMode", StringComparison.Ordinal))
            {
                // ViewModel switched - better refresh
                this.SetSelectedImagingDeviceFromChannel(true);
                this.SetCameraViewModel();
            }
            else if (e.PropertyName.Equals("ModificationId", StringComparison.Ordinal))
            {
                this.NeedsExperimentValidation = true;
            }
            else if (e.PropertyName.Equals("AcquisitionBlockRunMode", StringComparison.Ordinal))
            {
                this.OnAcquisitionBlockRunModeChanged();
            }
        }

        /// <summary>
        /// Called when the setup changed.
        /// </summary>
        protected override void OnSetupChanged()
        {
            // The selection is settled first, because the camera view model and both add-on camera
            // flags read SelectedImagingDevice. The base handler runs last.
            this.SetSelectedImagingDeviceFromChannel(true);

            this.SetCameraViewModel();
            this.SetYokogawaCSUSpinningDiskViewModel();
            this.SetVivaTomeViewModel();
            base.OnSetupChanged();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Setup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void Setup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler runs first. A selection change then retargets the camera view model
            // and recomputes both add-on camera flags.
            base.Setup_PropertyChanged(sender, e);
            if (e.PropertyName.Equals("SelectedImagingDevice", StringComparison.Ordinal))
            {
                this.SetCameraViewModel();
                this.SetIsSpinningDiskCameraSelected();
                this.SetIsVivaTomeCameraSelected();

                // With channel support off and exactly one track with one channel, the selection
                // is mirrored into that channel's grabber. The paired Deactivate and Activate
                // calls share the same tag string, and finally keeps them paired even if the
                // assignment throws.
                if (AcquisitionOptions.IsChannelSupportDeactivated && this.HardwareExperiment != null)
                {
                    AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                    if (acquisitionBlock != null)
                    {
                        MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                        if (multiTrackSetup != null && multiTrackSetup.Tracks.Count == 1 && multiTrackSetup.Tracks[0].Channels.Count == 1)
                        {
                            DataGrabberSetup cameraFrameSetup = multiTrackSetup.Tracks[0].Channels[0].DataGrabberSetup;
                            if (cameraFrameSetup != null && cameraFrameSetup.SelectedImagingDevice != this.SelectedImagingDevice)
                            {
                                try
                                {
                                    this.DeactivateExperimentModification("AcquisitionModeViewModel.Setup_PropertyChanged");
                                    cameraFrameSetup.SelectedImagingDevice = this.SelectedImagingDevice;
                                }
                                finally
                                {
                                    this.ActivateExperimentModification("AcquisitionModeViewModel.Setup_PropertyChanged");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the component id is part of the given dual camera.
        /// </summary>
        /// <param name="imagingDevices">The channel imaging devices.</param>
        /// <param name="componentId">The component id.</param>
        /// <returns>true, if the selected camera is part of the given channel.</returns>
        private static bool ContainsComponentId(List<ImagingDevice> imagingDevices, ComponentId componentId)
        {
            // Compares with the ComponentId == operator; the first match returns true. An empty
            // list gives false.
            foreach (ImagingDevice imagingDevice in imagingDevices)
            {
                if (imagingDevice.ComponentId == componentId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resyncs the readonly parameters of the magnifier if they are not known yet.  
        /// No entry for the TotalMagnification results in the following GUI situation:
        /// The TotalMagnification is displayed 0 while the current HardwareState contains a json string.
        /// No entry for the TheoreticalTotalMagnification results in the following GUI situation:
        /// The switch switches back since the TotalMagnification doesn't correlate with the theoretical values.
        /// </summary>
        /// <param name="currentHardwareState">Present parameters of the microscope.</param>
        /// <param name="imagingDevice">The concerned imaging device.</param>
        private void ResyncEssentialReadonlyParameters(ParameterCollectionGroup currentHardwareState, ImagingDevice imagingDevice)
        {
            // Missing state, an empty state, a null device or no collection for the device returns
            // without change.
            if (currentHardwareState == null || currentHardwareState.Count == 0 || imagingDevice == null)
            {
                return;
            }

            ParameterCollection parameters = currentHardwareState.Find(imagingDevice.ComponentId);
            if (parameters == null || parameters.Count == 0)
            {
                return;
            }

            // Only the two magnification parameters are copied into a new collection under the
            // device's id. Example: the state has TotalMagnification but not
            // TheoreticalTotalMagnification, so the resync gets a group with that single
            // parameter. With neither present, nothing is resynchronized.
            ParameterCollection chosenParameters = new ParameterCollection(imagingDevice.ComponentId);

            Parameter parameter = parameters.Find("TotalMagnification");
            if (parameter != null)
            {
                chosenParameters.Add(parameter);
            }

            Parameter secondParameter = parameters.Find("TheoreticalTotalMagnification");
            if (secondParameter != null)
            {
                chosenParameters.Add(secondParameter);
            }

            if (chosenParameters.Count > 0)
            {
                ParameterCollectionGroup actualParameterGroup = new ParameterCollectionGroup();
                actualParameterGroup.Add(chosenParameters);
                imagingDevice.ResynchronizeActualParameters(actualParameterGroup);
            }
        }
        
        /// <summary>
        /// Applies the given camera settings to the corresponding cameras.
        /// If optimizeParameters is true the method checks if the new parameters differ from the parameters already
        /// applied to the camera to avoid superfluous sending to the hardware service.
        /// This invalidates the target parameter group as well as the actual parameter group.
        /// </summary>
        /// <param name="imagingDevices">The imaging devices to be applied.</param>
        /// <param name="optimizeParameters">If set to <c>true</c> the parameters are checked to differ.</param>
        private void ApplyAllParameters(ObservableCollection<ImagingDevice> imagingDevices, bool optimizeParameters)
        {
            // The Deactivate call here is not in a try/finally, so its Activate runs only when the
            // method completes. Setup must be set.
            this.DeactivateExperimentModification("AcquisitionModeViewModel.ApplyAllParameters");

            ParameterCollectionGroup applyParameters = new ParameterCollectionGroup();
            ParameterCollection tempParameters;
            foreach (ImagingDevice imagingDevice in imagingDevices)
            {
                tempParameters = null;

                // All callers in this file pass false. In that mode the device's full stored
                // collection is used and its whole TargetParameterGroup is sent. With true, only
                // the parameters that GetRequiredParameters reports as differing are sent.
                if (optimizeParameters)
                {
                    tempParameters = this.GetRequiredParameters(imagingDevice, this.Setup.DetectorsParameterGroup.Find(imagingDevice.ComponentId));
                }
                else
                {
                    tempParameters = this.Setup.DetectorsParameterGroup.Find(imagingDevice.ComponentId);
                }

                if (tempParameters != null && tempParameters.Count > 0)
                {
                    foreach (Parameter parameter in tempParameters)
                    {
                        // Every collected parameter is marked Set before it is merged into the
                        // device.
                        parameter.Status = ParameterStatus.Valid;
                    }

                    // Handlers are removed while both groups are force-merged, so the merge does
                    // not trigger OnImagingDeviceTargetParametersChanged or
                    // OnImagingDeviceActualParametersChanged to write these values back into the
                    // setup.
                    this.UnsetHandlers(imagingDevice);
                    imagingDevice.ActualParameterGroup.Merge(tempParameters, true); // force override
                    imagingDevice.TargetParameterGroup.Merge(tempParameters, true); // force override
                    this.SetHandlers(imagingDevice);

                    if (optimizeParameters)
                    {
                        applyParameters.Merge(tempParameters);
                    }
                    else
                    {
                        applyParameters.Merge(imagingDevice.TargetParameterGroup);
                    }
                }
            }

            // A single request carries the parameters of all devices. Nothing is sent when
            // hardware use is not allowed or no device had stored parameters, but the device
            // groups were still updated above.
            if (TransactedExperimentViewModel.IsHardwareUsageAllowed && applyParameters.Count > 0)
            {
                ServiceRequest applyParamsRequest = new ServiceRequest("AcquisitionModeViewModel_ApplyAllParameters", "ApplyParameterCollectionsAsync", applyParameters);
                DeviceManager.Instance.SendServiceRequest(applyParamsRequest);
            }

            this.ActivateExperimentModification("AcquisitionModeViewModel.ApplyAllParameters");
        }

        /// <summary>
        /// Returns only those parameters which need to be applied. Therefore it checks a copy of the current parameters.
        /// </summary>
        /// <param name="imagingDevice">The imaging device.</param>
        /// <param name="mergeableParameters">The mergeable parameters.</param>
        /// <returns>
        /// Only those parameters which need to be applied.
        /// </returns>
        private ParameterCollection GetRequiredParameters(ImagingDevice imagingDevice, ParameterCollection mergeableParameters)
        {
            // A null device, a null collection or an empty collection gives null, which
            // ApplyAllParameters treats as nothing to send.
            if (imagingDevice == null || mergeableParameters == null || mergeableParameters.Count == 0)
            {
                return null;
            }

            ParameterCollection optimizedParameters = null;
            Parameter targetParameter, actualParameter;
            foreach (Parameter parameter in mergeableParameters)
            {
                // Both the target lookup (false) and the actual lookup (true) are made with the
                // collection's own id. A parameter is kept when either lookup misses it or either
                // value differs. Example: the stored ExposureTime equals the target but the actual
                // value differs, so it is kept. The collection is created lazily, so no difference
                // gives null, not an empty collection.
                targetParameter = imagingDevice.FindParameter(mergeableParameters.Id, parameter.Name, false);
                actualParameter = imagingDevice.FindParameter(mergeableParameters.Id, parameter.Name, true);
                if (targetParameter == null || targetParameter.Value != parameter.Value || actualParameter == null || actualParameter.Value != parameter.Value)
                {
                    if (optimizedParameters == null)
                    {
                        optimizedParameters = new ParameterCollection(mergeableParameters.Id);
                    }

                    optimizedParameters.Add(parameter);
                }
            }

            return optimizedParameters;
        }
        
        /// <summary>
        /// Collects all imaging devices used in any acquisition mode.
        /// Organizes the pair of the imaging devices in dual camera mode.
        /// </summary>
        private void CollectLinkableChannelCameras()
        {
            // Returns at once without dual-camera hardware. Otherwise every camera in the previous
            // map is unlinked first, with its handlers removed so the reset of SlaveCamera and
            // IsSynchronized does not reach UsedImagingDevice_PropertyChanged.
            if (!MultiImagingDeviceHelper.Instance.IsDualCameraAvailable)
            {
                return;
            }

            foreach (KeyValuePair<string, List<ImagingDevice>> channelImagingDevice in this.allChannelImagingDevices)
            {
                foreach (ImagingDevice imagingDevice in channelImagingDevice.Value)
                {
                    this.UnsetHandlers(imagingDevice);
                }

                foreach (Camera camera in channelImagingDevice.Value.OfType<Camera>())
                {
                    camera.IsSynchronized = false;
                    camera.SlaveCamera = null;
                }

                foreach (ImagingDevice imagingDevice in channelImagingDevice.Value)
                {
                    this.SetHandlers(imagingDevice);
                }
            }

            // The map is rebuilt from scratch, so groups for removed channels or tracks disappear.
            this.allChannelImagingDevices.Clear();
            
            if (!MultiImagingDeviceHelper.Instance.IsDualCameraAvailable)
            {
                return;
            }

            if (this.HardwareExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

            if (acquisitionBlock == null)
            {
                return;
            }

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (multiTrackSetup == null)
            {
                return;
            }

            foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
            {
                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    DataGrabberSetup cameraFrameSetup = channelSetup.DataGrabberSetup;
                    if (cameraFrameSetup == null)
                    {
                        continue;
                    }

                    // Channels without a grabber, or whose device is not in the pool, are skipped.
                    // GetImagingDevice also resynchronizes each device it finds.
                    ImagingDevice imagingDevice = this.GetImagingDevice(cameraFrameSetup.SelectedImagingDevice);
                    if (imagingDevice == null)
                    {
                        continue;
                    }

                    // The key groups devices by track index and configuration model. Example:
                    // track 0 uses two cameras of model "M", so both land under "Track0M". A
                    // camera used by two channels of one track is added once, and cameras of
                    // different models in one track are never grouped.
                    string slaveCameraComponentId = "Track" + multiTrackSetup.Tracks.IndexOf(trackSetup) + imagingDevice.Configuration.Model;
                    
                    if (!this.allChannelImagingDevices.ContainsKey(slaveCameraComponentId))
                    {
                        this.allChannelImagingDevices.Add(slaveCameraComponentId, new List<ImagingDevice>());
                    }

                    if (!this.allChannelImagingDevices[slaveCameraComponentId].Contains(imagingDevice))
                    {
                        this.allChannelImagingDevices[slaveCameraComponentId].Add(imagingDevice);
                    }
                }
            }

            // Links are built only after the whole map is complete, so each group is chained in
            // channel order.
            this.SetCameraLinks();
        }

        /// <summary>
        /// Sets the camera links for the CameraViewModel, to get access to the current master or slave for setting the master or slave values.
        /// </summary>
        private void SetCameraLinks()
        {
            // Unlike CollectLinkableChannelCameras, this resets every camera in the pool, not only
            // the mapped ones. Handlers are removed first, so the reset raises nothing into this
            // view model.
            if (!MultiImagingDeviceHelper.Instance.IsDualCameraAvailable)
            {
                return;
            }

            foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
            {
                this.UnsetHandlers(imagingDevice);
            }

            foreach (Camera camera in MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>())
            {
                camera.IsSynchronized = false;
                camera.SlaveCamera = null;
            }

            foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
            {
                this.SetHandlers(imagingDevice);
            }

            foreach (KeyValuePair<string, List<ImagingDevice>> channelImagingDevice in this.allChannelImagingDevices)
            {
                // Only groups with more than one device that contain the selected device are
                // chained. Each camera becomes master of the next: a group [A, B, C] gives
                // A.SlaveCamera = B and B.SlaveCamera = C. Non-camera devices in a group are
                // dropped by OfType.
                if (channelImagingDevice.Value.Count > 1 && ContainsComponentId(channelImagingDevice.Value, this.SelectedImagingDevice))
                {
                    IList<Camera> listOfCameras = channelImagingDevice.Value.OfType<Camera>().ToList();

                    for (int i = 0; i < listOfCameras.Count; i++)
                    {
                        // Because every link was reset just above, AreAlreadyLinked only sees
                        // links made earlier in this same pass.
                        if (i > 0 && !this.AreAlreadyLinked(listOfCameras[i - 1], listOfCameras[i]))
                        {
                            this.UnsetHandlers(listOfCameras[i - 1]);
                            listOfCameras[i - 1].SlaveCamera = listOfCameras[i];
                            // IsSynchronized is set on the master only when the assignment left a
                            // non-null SlaveCamera. The slave's handlers are off meanwhile, so its
                            // change events do not reach this view model.
                            if (listOfCameras[i - 1].SlaveCamera != null)
                            {
                                this.UnsetHandlers(listOfCameras[i - 1].SlaveCamera);
                                listOfCameras[i - 1].IsSynchronized = true;
                                this.SetHandlers(listOfCameras[i - 1].SlaveCamera);
                            }

                            this.SetHandlers(listOfCameras[i - 1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the components applied via 'LinkTo' and figures out, if the given cameras are already linked.
        /// If one of the cameras is part of any different pair, it is interpreted as 'already linked'.
        /// </summary>
        /// <param name="cameraFirst">The camera first.</param>
        /// <param name="cameraSecond">The camera second.</param>
        /// <returns>True if already linked.</returns>
        private bool AreAlreadyLinked(Camera cameraFirst, Camera cameraSecond)
        {
            // Checks both directions, so a pair is linked whichever of the two is the master.
            if ((cameraFirst != null && cameraFirst.SlaveCamera == cameraSecond) || (cameraSecond != null && cameraSecond.SlaveCamera == cameraFirst))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the <see cref="MultiImagingDeviceHelper.ImagingDevicesPoolChanged"/> event of
        /// <see cref="MultiImagingDeviceHelper.Instance"/>. Resets the used imaging devices and establishes them once more.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Specifies the changes to the collection.</param>
        private void MultiImagingDeviceHelper_ImagingDevicesPoolChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers are removed from the old used devices and the list is emptied first. The
            // rebuild then compares against an empty list, so it reports a change whenever the new
            // list is non-empty. If the microscope is not yet initialized, the rebuild returns
            // early and the list stays empty.
            foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
            {
                this.UnsetHandlers(imagingDevice);
            }

            this.usedImagingDevices.Clear();

            try
            {
                // The selection and device rebuild run between paired calls with the same tag;
                // finally keeps them paired on exceptions. The camera view model is retargeted
                // afterwards, outside that pair.
                this.DeactivateExperimentModification("AcquisitionModeViewModel.MultiImagingDeviceHelper_ImagingDevicesPoolChanged");

                this.SetSelectedImagingDeviceFromChannel(true);
            }
            finally
            {
                this.ActivateExperimentModification("AcquisitionModeViewModel.MultiImagingDeviceHelper_ImagingDevicesPoolChanged");
            }

            this.SetCameraViewModel();
        }

        /// <summary>
        /// Determines whether the specified device is the part of related to this acquisition mode.
        /// </summary>
        /// <param name="device">The device to check.</param>
        /// <returns><c>true</c>, if the device is the part of related to this acquisition mode. Otherwise <c>false</c>.</returns>
        private bool CheckDevice(Device device)
        {
            // Reference comparison against the used devices only. Pool devices that got handlers
            // from SetCameraLinks or OnActiveStateChanged but are not used are filtered out here,
            // so their changes never reach the setup.
            foreach (ImagingDevice imagingDevice in this.usedImagingDevices)
            {
                if (imagingDevice == device)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Handles the TargetParametersChanged event of the used <see cref="ImagingDevice"/>.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="changedParameter">The changed parameter.</param>
        private void OnImagingDeviceTargetParametersChanged(Device device, Parameter changedParameter)
        {
            if (this.CheckDevice(device))
            {
                // Only the single changed parameter is merged into the device's stored collection,
                // keyed by the device's id.
                this.Setup.DetectorsParameterGroup.Merge(device.ComponentId, changedParameter);
            }
        }

        /// <summary>
        /// Handles the ActualParametersChanged event of the used <see cref="ImagingDevice"/>.
        /// </summary>
        /// <param name="device">The device.</param>
        private void OnImagingDeviceActualParametersChanged(Device device)
        {
            if (this.CheckDevice(device))
            {
                // The whole actual group is merged into the all-parameters group, which
                // EstablishUsedImagingDevices also fills for each used device.
                this.Setup.DetectorsAllParametersGroup.Merge(device.ActualParameterGroup);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the used <see cref="ImagingDevice"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void UsedImagingDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every device property is forwarded with a "Camera_" prefix, so bindings on this view
            // model can follow it. Changes of the link properties also refresh IsDualCamera.
            this.OnPropertyChanged("Camera_" + e.PropertyName);
            if (e.PropertyName == "SlaveCamera" || e.PropertyName == "MasterCamera")
            {
                this.OnPropertyChanged("IsDualCamera");
            }

            if (HardwareExperiment == null)
            {
                return;
            }

            // With channel support off, the change is mirrored into the single channel's camera
            // frame setup. sender as Camera gives null for non-camera devices, and the helper
            // returns on null.
            if (AcquisitionOptions.IsChannelSupportDeactivated)
            {
                this.DoSpecialNoChannelModeSettings(sender as Camera, e.PropertyName);
            }
        }

        /// <summary>
        /// Called when the Apply process of the Camera has finished.
        /// </summary>
        /// <param name="appliedParameterCollections">The applied parameter collections.</param>
        private void OnCameraParametersApplied(ParameterCollectionGroup appliedParameterCollections)
        {
            if (HardwareExperiment == null)
            {
                return;
            }

            // Only small applies, one collection with at most two parameters, are propagated. For
            // each synchronized parameter, every group in which the applying device sits at index
            // 1 or later gets a clone on all its other members. Example: group [A, B] and B
            // applies ExposureTime, so A receives it. If A applies, nothing is copied.
            if (appliedParameterCollections.Count == 1 && appliedParameterCollections[0].Count <= 2)
            {
                foreach (Parameter parameter in appliedParameterCollections[0])
                {
                    if (Camera.ParametersToSynchronize.Contains(parameter.Name))
                    {
                        foreach (KeyValuePair<string, List<ImagingDevice>> device in this.allChannelImagingDevices)
                        {
                            IList<ImagingDevice> listOfDevices = device.Value.OfType<ImagingDevice>().ToList();
                            bool isApplyDevice = false;
                            for (int i = 0; i < listOfDevices.Count; i++)
                            {
                                if (i > 0 && appliedParameterCollections[0].Id == listOfDevices[i].ComponentId)
                                {
                                    isApplyDevice = true;
                                    break;
                                }
                            }

                            if (isApplyDevice)
                            {
                                for (int i = 0; i < listOfDevices.Count; i++)
                                {
                                    if (appliedParameterCollections[0].Id != listOfDevices[i].ComponentId)
                                    {
                                        // Each receiving device gets its own clone. It is stored
                                        // in the setup, marked dirty, and merged into that
                                        // device's target group. Handlers are null while Merge and
                                        // Apply run on it, so its own apply callback is not set
                                        // during that call.
                                        Parameter newParameter = parameter.Clone();
                                        this.Setup.DetectorsParameterGroup.Merge(listOfDevices[i].ComponentId, newParameter);
                                        newParameter.IsDirty = true;

                                        this.UnsetHandlers(listOfDevices[i]);
                                        listOfDevices[i].TargetParameterGroup.Merge(listOfDevices[i].ComponentId, newParameter);
                                        listOfDevices[i].Apply();
                                        this.SetHandlers(listOfDevices[i]);
                                    }
                                }
                            }
                        }
                    }
                }

                // Every small apply marks the experiment modified, even when no parameter was
                // synchronized.
                HardwareExperiment.SetModified();
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SelectedCameraViewModel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void SelectedCameraViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes of IsAutoExposureRunning are handled, and only with channel support
            // off. The handler is attached only to SelectedCameraViewModel, so the sender is
            // always that view model.
            if (AcquisitionOptions.IsChannelSupportDeactivated && e.PropertyName == "IsAutoExposureRunning")
            {
                this.DoSpecialNoChannelModeSettings((CameraViewModel)sender, e.PropertyName);
            }
        }

        /// <summary>
        /// Gets the immediate imaging device settings helper.
        /// </summary>
        /// <param name="imagingDevice">The imaging device.</param>
        /// <param name="parameters">The parameters.</param>
        private void GetImmediateImagingDeviceSettingsHelper(ImagingDevice imagingDevice, ParameterCollection parameters)
        {
            // A null device or an empty collection does nothing.
            if (imagingDevice == null || parameters == null || parameters.Count == 0)
            {
                return;
            }

            // Only the target delegate is removed during the merge, because the caller already
            // wrote these values into the setup. ApplyAll runs after it is restored.
            imagingDevice.TargetParametersChangedDelegate = null;
            imagingDevice.TargetParameterGroup.Merge(parameters);
            imagingDevice.TargetParametersChangedDelegate = this.OnImagingDeviceTargetParametersChanged;

            imagingDevice.ApplyAll();
        }

        /// <summary>
        /// Special settings for NoChannelMode or non-multisetup experiments.
        /// </summary>
        /// <param name="cameraViewModel">The camera ViewModel.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        private void DoSpecialNoChannelModeSettings(CameraViewModel cameraViewModel, string propertyName)
        {
            if (!AcquisitionOptions.IsChannelSupportDeactivated)
            {
                return;
            }

            if (propertyName == "IsAutoExposureRunning")
            {
                // When auto exposure ends, the final exposure time goes to the single channel's
                // camera frame setup. That happens only for one track with one channel and when
                // the view model's device is the selection. The time is also written to the stored
                // ExposureTime parameter whenever that parameter exists.
                if (!cameraViewModel.IsAutoExposureRunning)
                {
                    AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                    if (acquisitionBlock != null)
                    {
                        MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                        if (multiTrackSetup != null && multiTrackSetup.Tracks.Count == 1 && multiTrackSetup.Tracks[0].Channels.Count == 1 && cameraViewModel.Device.ComponentId == this.SelectedImagingDevice)
                        {
                            CameraFrameSetup cameraFrameSetup = multiTrackSetup.Tracks[0].Channels[0].DataGrabberSetup as CameraFrameSetup;
                            if (cameraFrameSetup != null)
                            {
                                cameraFrameSetup.ExposureTime = cameraViewModel.ExposureTime;
                            }
                        }
                    }

                    Parameter exposureTimeParameter = this.Setup.DetectorsParameterGroup.Find(this.SelectedImagingDevice, "ExposureTime");
                    if (exposureTimeParameter != null)
                    {
                        exposureTimeParameter.SetValue(cameraViewModel.ExposureTime);
                    }
                }

                // The owner is told the running flag on both start and end. The flag is read from
                // SelectedCameraViewModel, the same object as the sender.
                TransactedExperimentViewModel owner = this.OwnerViewModel as TransactedExperimentViewModel;
                if (owner != null)
                {
                    owner.SetIsAutoExposureRunning(this.SelectedCameraViewModel.IsAutoExposureRunning);
                }
            }
        }

        /// <summary>
        /// Special camera handling thru UI setting our model. This should only happen,
        /// if channel mode is off - otherwise we want to save the setting inside the data grabber.
        /// This may become invalid, if the BC is still there, but should give no real harm for 
        /// the overall Z1 protocol.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="propertyName">Name of the changed property.</param>
        private void DoSpecialNoChannelModeSettings(Camera camera, string propertyName)
        {
            if (!AcquisitionOptions.IsChannelSupportDeactivated || camera == null)
            {
                return;
            }

            // Changes are copied only for one track with one channel whose grabber is a
            // CameraFrameSetup, and only when the changed camera is the selected device. Other
            // cameras are ignored.
            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock != null)
            {
                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && multiTrackSetup.Tracks.Count == 1 && multiTrackSetup.Tracks[0].Channels.Count == 1 && camera.ComponentId == this.SelectedImagingDevice)
                {
                    CameraFrameSetup cameraFrameSetup = multiTrackSetup.Tracks[0].Channels[0].DataGrabberSetup as CameraFrameSetup;
                    if (cameraFrameSetup != null)
                    {
                        // Each known property name copies one field. Example: an "EMGain" change
                        // copies only EMGain. These single copies are not bracketed by the
                        // modification calls.
                        if (propertyName == "ExposureTime")
                        {
                            cameraFrameSetup.ExposureTime = camera.ExposureTime;
                        }
                        else if (propertyName == "Adjust")
                        {
                            cameraFrameSetup.ExposureAdjust = camera.Adjust;
                        }
                        else if (propertyName == "IsAutoExposure")
                        {
                            cameraFrameSetup.IsAutoExposureChecked = camera.IsAutoExposure;
                        }
                        else if (propertyName == "EMGain")
                        {
                            cameraFrameSetup.EMGain = camera.EMGain;
                        }
                        else if (propertyName == "IsShadingReference")
                        {
                            cameraFrameSetup.IsShadingReferenceUsed = camera.IsShadingReference;
                        }
                        else if (string.IsNullOrEmpty(propertyName))
                        {
                            this.DeactivateExperimentModification("AcquisitionModeViewModel.DoSpecialNoChannelModeSettings");
                            cameraFrameSetup.ExposureTime = camera.ExposureTime;
                            cameraFrameSetup.ExposureAdjust = camera.Adjust;
                            cameraFrameSetup.IsAutoExposureChecked = camera.IsAutoExposure;
                            cameraFrameSetup.EMGain = camera.EMGain;
                            cameraFrameSetup.IsShadingReferenceUsed = camera.IsShadingReference;
                            this.ActivateExperimentModification("AcquisitionModeViewModel.DoSpecialNoChannelModeSettings");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles active mode changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void Microscope_ActiveImmediateCameraChanged(object sender, EventArgs e)
        {
            // Only refreshes the binding; the property itself is constant.
            this.OnPropertyChanged("IsGetImmediateCameraSettingsEnabled");
        }

        /// <summary>
        /// Sets the view model of the yokogawa CSU devcie.
        /// </summary>
        private void SetYokogawaCSUSpinningDiskViewModel()
        {
            // Presence is decided by the pool device "MTBCSUDiskSpeed". The view model and its
            // device are reused across calls; an existing device is disconnected and a missing one
            // is created.
            if (Microscope.Instance != null && Microscope.Instance.HasDevice("MTBCSUDiskSpeed"))
            {
                if (this.yokogawaCSUSpinningDiskViewModel == null)
                {
                    this.yokogawaCSUSpinningDiskViewModel = new YokogawaCSUSpinningDiskViewModel();
                }

                if (this.yokogawaCSUSpinningDiskViewModel.Device != null)
                {
                    this.yokogawaCSUSpinningDiskViewModel.Device.Disconnect();
                }
                else
                {
                    this.yokogawaCSUSpinningDiskViewModel.Device = new YokogawaCSUSpinningDisk();
                }

                // The device is connected once without arguments and disconnected at once.
                // Unwanted parameters are then stripped from both of its groups, before the real
                // connection below with the setup's additional device settings.
                this.yokogawaCSUSpinningDiskViewModel.Device.ConnectComplete();
                this.yokogawaCSUSpinningDiskViewModel.Device.Disconnect();

                AcquisitionModeSetup.RemoveUnwantedDeviceParameters(this.yokogawaCSUSpinningDiskViewModel.Device.ActualParameterGroup);
                AcquisitionModeSetup.RemoveUnwantedDeviceParameters(this.yokogawaCSUSpinningDiskViewModel.Device.TargetParameterGroup);

                try
                {
                    // Setup must be set here, because its AdditionalDevicesSetting is read. The
                    // paired calls with the same tag surround the connection and activation;
                    // finally keeps them paired.
                    this.DeactivateExperimentModification("AcquisitionModeViewModel.SetYokogawaCSUSpinningDiskViewModel");
                    this.yokogawaCSUSpinningDiskViewModel.Device.ConnectComplete(this.Setup.AdditionalDevicesSetting);
                    this.yokogawaCSUSpinningDiskViewModel.Device.IsActivated = true;
                }
                finally
                {
                    this.ActivateExperimentModification("AcquisitionModeViewModel.SetYokogawaCSUSpinningDiskViewModel");
                }

                this.yokogawaCSUSpinningDiskViewModel.RaiseAllPropertiesChanged();
                this.OnPropertyChanged("YokogawaCSUSpinningDiskViewModel");
                this.isSpinningDiskAvailable = true;
            }
            else
            {
                // Without the device, any existing device is disconnected and dropped, and the
                // view model is released, so the property getter returns null.
                if (this.yokogawaCSUSpinningDiskViewModel != null && this.yokogawaCSUSpinningDiskViewModel.Device != null)
                {
                    this.yokogawaCSUSpinningDiskViewModel.Device.Disconnect();
                    this.yokogawaCSUSpinningDiskViewModel.Device = null;
                }

                this.yokogawaCSUSpinningDiskViewModel = null;
                this.isSpinningDiskAvailable = false;
            }

            // Runs in both branches, so the camera flag and IsSpinningDiskVisible are refreshed
            // after every availability check.
            this.SetIsSpinningDiskCameraSelected();
        }

        /// <summary>
        /// Sets the view model of the Viva Tome devcie.
        /// </summary>
        private void SetVivaTomeViewModel()
        {
            if (Microscope.Instance != null && Microscope.Instance.HasDevice("VivaTome"))
            {
                if (this.vivaTomeViewModel == null)
                {
                    // DisableSubsettableParameters is set only when the view model is created. A
                    // reused view model keeps whatever value it has by then.
                    this.vivaTomeViewModel = new VivaTomeViewModel();
                    this.vivaTomeViewModel.DisableSubsettableParameters = true;
                }

                if (this.vivaTomeViewModel.Device != null)
                {
                    this.vivaTomeViewModel.Device.Disconnect();
                }
                else
                {
                    this.vivaTomeViewModel.Device = new VivaTomeHardware();
                }

                // Same sequence as the spinning-disk setup: connect without arguments, disconnect,
                // strip both parameter groups, then connect with the setup's additional device
                // settings.
                this.vivaTomeViewModel.Device.ConnectComplete();
                this.vivaTomeViewModel.Device.Disconnect();

                AcquisitionModeSetup.RemoveUnwantedDeviceParameters(this.vivaTomeViewModel.Device.ActualParameterGroup);
                AcquisitionModeSetup.RemoveUnwantedDeviceParameters(this.vivaTomeViewModel.Device.TargetParameterGroup);

                try
                {
                    // Setup must be set, because its AdditionalDevicesSetting is read. The paired
                    // tag calls sit in try/finally.
                    this.DeactivateExperimentModification("AcquisitionModeViewModel.SetVivaTomeViewModel");
                    this.vivaTomeViewModel.Device.ConnectComplete(this.Setup.AdditionalDevicesSetting);
                    this.vivaTomeViewModel.Device.IsActivated = true;
                }
                finally
                {
                    this.ActivateExperimentModification("AcquisitionModeViewModel.SetVivaTomeViewModel");
                }

                this.vivaTomeViewModel.RaiseAllPropertiesChanged();
                this.OnPropertyChanged("VivaTomeViewModel");
                this.isVivaTomeAvailable = true;
            }
            else
            {
                // Without the device, the view model is dropped, so the property getter returns
                // null and IsVivaTomeVisible becomes false.
                if (this.vivaTomeViewModel != null && this.vivaTomeViewModel.Device != null)
                {
                    this.vivaTomeViewModel.Device.Disconnect();
                    this.vivaTomeViewModel.Device = null;
                }

                this.vivaTomeViewModel = null;
                this.isVivaTomeAvailable = false;
            }

            this.SetIsVivaTomeCameraSelected();
        }

        /// <summary>
        /// Sets the CameraViewModel according to the selected imaging device.
        /// </summary>
        private void SetCameraViewModel()
        {
            // Does nothing without a setup. Only a used camera matching the selection is assigned.
            // When none matches, the camera view model keeps its previous device, which can be a
            // camera that is no longer used.
            if (this.Setup == null)
            {
                return;
            }

            // Reading SelectedCameraViewModel here creates the camera view model on the first
            // call, with its delegates and subscription.
            foreach (Camera camera in this.usedImagingDevices.OfType<Camera>())
            {
                if (camera.ComponentId == this.SelectedImagingDevice && this.SelectedCameraViewModel.Device != camera)
                {
                    this.SelectedCameraViewModel.Device = camera;
                }
            }

            if (this.SelectedCameraViewModel.Device != null)
            {
                try
                {                    
                    this.DeactivateExperimentModification("AcquisitionModeViewModel.SetCameraViewModel");
                    // The routed change carries an empty property name, which
                    // DoSpecialNoChannelModeSettings(Camera, ...) treats as a full copy of all
                    // five camera fields. The paired tag calls surround it.
                    this.SelectedCameraViewModel.Device.RaiseRoutedPropertyChanged(string.Empty, this.SelectedCameraViewModel.Device);
                }
                finally
                {
                    this.ActivateExperimentModification("AcquisitionModeViewModel.SetCameraViewModel");
                }
            }

            // Both enable flags are raised whether or not the device changed.
            this.OnPropertyChanged("IsCameraSettingEnabled");
            this.OnPropertyChanged("IsGetImmediateCameraSettingsEnabled");
        }

        /// <summary>
        /// Executes the hardware function.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="executionTime">The execution time.</param>
        private void ExecuteHardwareFunction(Acquisition.TrackSetup track, Acquisition.ChannelSetup channel, string executionTime)
        {
            // The request applies, synchronously on the service side, the parameter collections
            // that GetMergedHardwareSetting builds for the given track, channel and execution
            // time. ExecuteAsync is started and not awaited, so this method returns before the
            // hardware has switched.
            ServiceRequest request = new ServiceRequest(
                "AcquisitionModeViewModel_ExecuteHardwareFunction",
                "ApplyParameterCollectionsSync", 
                TransactedExperimentViewModel.GetMergedHardwareSetting(this.HardwareExperiment, track, channel, executionTime, false).ParameterCollections);

            HardwareFunction function = new HardwareFunction(request);
            function.ExecuteAsync();
        }

        /// <summary>
        /// Determines whether the specified camera specified by its component id is part of a dual camera system.
        /// </summary>
        /// <param name="cameraId">The camera id.</param>
        /// <returns><c>true</c> if this camera is a part of a dual camera system; otherwise, <c>false</c>.</returns>
        private bool IsCameraUsedInDualSystem(ComponentId cameraId)
        {
            // A missing experiment or an empty id gives false. Microscope.Instance must exist,
            // because the device is looked up by the id's primary location.
            if (this.HardwareExperiment == null || ComponentId.IsNullOrEmpty(cameraId))
            {
                return false;
            }

            string deviceClassString = string.Empty;
            ImagingDevice testImagingDevice = Microscope.Instance.GetDeviceByLocation(cameraId.Primary) as ImagingDevice;
            if (testImagingDevice == null)
            {
                return false;
            }

            // The ref argument receives the dual device class of the first camera. It is compared
            // below with the class of each candidate second camera.
            bool isFirst = MultiImagingDeviceHelper.IsCameraAtAnyDualDevice(testImagingDevice, ref deviceClassString);

            if (!isFirst)
            {
                return false;
            }

            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock != null)
            {
                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && multiTrackSetup.Tracks.Count > 0)
                {
                    foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                    {
                        foreach (ChannelSetup channelSetup in trackSetup.Channels)
                        {
                            DataGrabberSetup cameraFrameSetup = channelSetup.DataGrabberSetup;
                            // Channels whose grabber uses the same primary location are skipped,
                            // so a camera never pairs with itself.
                            if (cameraFrameSetup == null || cameraFrameSetup.SelectedImagingDevice.Primary == cameraId.Primary)
                            {
                                continue;
                            }

                            ImagingDevice testSecondCamera = this.GetImagingDevice(cameraFrameSetup.SelectedImagingDevice);
                            if (testSecondCamera is Camera)
                            {
                                Camera secondCameraTest = testSecondCamera as Camera;
                                // A second camera counts only if it already has a master or slave
                                // link, and only if it is found in the same dual device class.
                                // Example: the selected camera X is in class D, and another
                                // channel uses Y, which is linked and also in class D, so the
                                // result is true.
                                if (secondCameraTest == null || secondCameraTest.MasterCamera != null || secondCameraTest.SlaveCamera != null)
                                {
                                    string deviceClassStringSecond = string.Empty;
                                    testSecondCamera = Microscope.Instance.GetDeviceByLocation(cameraFrameSetup.SelectedImagingDevice.Primary) as ImagingDevice;
                                    if (testSecondCamera != null)
                                    {
                                        bool isSecond = MultiImagingDeviceHelper.IsCameraAtAnyDualDevice(testSecondCamera, ref deviceClassStringSecond);
                                        if (isSecond && deviceClassString == deviceClassStringSecond)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// The Track where the camera of CameraViewModel is used or if no trackchannel setup is found, then the first track.
        /// </summary>
        /// <returns>For Refresh of live camera settings.</returns>
        private Tuple<TrackSetup, ChannelSetup> GetRefreshOverviewTrack()
        {
            // Returns null without an experiment, an acquisition block, tracks or a channel whose
            // grabber uses the selected device. Every track and channel pair that does is collected.
            if (HardwareExperiment == null)
            {
                return null;
            }

            Tuple<TrackSetup, ChannelSetup> result = null;

            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock != null)
            {
                MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && multiTrackSetup.Tracks.Count > 0)
                {
                    List<Tuple<TrackSetup, ChannelSetup>> hits = new List<Tuple<TrackSetup, ChannelSetup>>();
                    foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
                    {
                        foreach (ChannelSetup channelSetup in trackSetup.Channels)
                        {
                            DataGrabberSetup cameraFrameSetup = channelSetup.DataGrabberSetup;
                            if (cameraFrameSetup != null && cameraFrameSetup.SelectedImagingDevice == this.SelectedImagingDevice)
                            {
                                hits.Add(new Tuple<TrackSetup, ChannelSetup>(trackSetup, channelSetup));
                            }
                        }
                    }

                    // With one hit, that pair is used. With several, the first pair with both
                    // track and channel selected wins, else the first with both activated, else
                    // the first hit. Example: hits [(T1,C1) activated only, (T2,C2) both selected]
                    // gives (T2,C2).
                    if (hits.Count == 1)
                    {
                        result = hits[0];
                    }
                    else
                    {
                        // first search selected
                        if (result == null)
                        {
                            foreach (Tuple<TrackSetup, ChannelSetup> setups in hits)
                            {
                                if (setups.Item1.IsSelected && setups.Item2.IsSelected)
                                {
                                    result = setups;
                                    break;
                                }
                            }
                        }

                        // no selected one found so search active
                        if (result == null)
                        {
                            foreach (Tuple<TrackSetup, ChannelSetup> setups in hits)
                            {
                                if (setups.Item1.IsActivated && setups.Item2.IsActivated)
                                {
                                    result = setups;
                                    break;
                                }
                            }
                        }

                        // last take first
                        if (result == null && hits.Count > 0)
                        {
                            result = hits[0];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The before setting delegate.
        /// </summary>
        private void ExecuteBeforeSetting()
        {
            // Nothing runs with automatisms disabled. The track is stored in a field so that the
            // paired ExecuteAfterSetting uses the same track. The "Before" call also passes the
            // channel, while the "After" call passes null.
            if (!TransactedExperimentViewModel.AreAutomatismsEnabled)
            {
                return;
            }

            Tuple<TrackSetup, ChannelSetup> refreshOwner = this.GetRefreshOverviewTrack();
            if (refreshOwner == null)
            {
                return;
            }

            this.refreshOverviewTrack = refreshOwner.Item1;

            this.ExecuteHardwareFunction(this.refreshOverviewTrack, refreshOwner.Item2, "Before");
        }

        /// <summary>
        /// The after setting delegate.
        /// </summary>
        private void ExecuteAfterSetting()
        {
            if (!TransactedExperimentViewModel.AreAutomatismsEnabled)
            {
                return;
            }

            // The after setting runs now if allowed, otherwise it is handed over together with the
            // same track. The field is cleared in both cases, so the next pair starts from a fresh
            // before call.
            if (TransactedExperimentViewModel.AreAutomaticAfterSettingsAllowed)
            {
                this.ExecuteHardwareFunction(this.refreshOverviewTrack, null, "After");
            }
            else
            {
                // postponed because segment execution is running or ClassicExperimentGUI is still busy with finishing.
                TransactedExperimentViewModel.PostponeAfterSetting(this.HardwareExperiment, this.refreshOverviewTrack);
            }

            this.refreshOverviewTrack = null;
        }

        /// <summary>
        /// Retrieves needed data after the microscope is initialized.
        /// </summary>
        private void Initialize()
        {
            // Can run once from the constructor and again on every initialization event. The
            // subscription is removed before it is added to keep it single. Both add-on views are
            // rebuilt each time.
            if (Microscope.Instance != null)
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged -= this.Microscope_ActiveImmediateCameraChanged;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += this.Microscope_ActiveImmediateCameraChanged;
            }

            this.SetYokogawaCSUSpinningDiskViewModel();
            this.SetVivaTomeViewModel();

            this.SetIsFastAcquisitionVisible();
        }

        /// <summary>
        /// Checks the IO card and sets the state of the Fast display.
        /// </summary>
        private void SetIsFastAcquisitionVisible()
        {
            try
            {
                this.DeactivateExperimentModification("AcquisitionModeViewModel.SetIsFastAcquisitionVisible");

                // Visible only when the pool has an "IOCard" device and it is alive. Turning
                // invisible switches to classic mode, and that switch runs inside the paired tag
                // calls.
                this.IsFastAcquisitionVisible = Microscope.Instance != null && Microscope.Instance.HasDevice("IOCard") && Microscope.Instance.GetDeviceByLocation("IOCard").IsAlive;
            }
            finally
            {
                this.ActivateExperimentModification("AcquisitionModeViewModel.SetIsFastAcquisitionVisible");
            }
        }

        /// <summary>
        /// Handles the MicroscopeInitializationStateChanged event of the <see cref="DeviceManager"/> instance.
        /// Retrieves needed datas after the microscope is initialized.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An empty event arguments list.</param>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Runs Initialize on every initialization-state change, without checking whether the
            // microscope is now initialized.
            this.Initialize();
        }

        /// <summary>
        /// Reorganizes the pool <see cref="ImagingDevice"/> used over all channels.
        /// </summary>
        /// <remarks>Only imaging devices which are alive, that means that they are initialized, are considered.</remarks>
        private void EstablishUsedImagingDevices(bool hookEventHandlers)
        {
            // Returns without change before the microscope is initialized or without an experiment
            // or acquisition block, so callers keep the old list.
            if (!DeviceManager.Instance.IsMicroscopeInitialized || this.HardwareExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }
            
            List<ImagingDevice> newImagingDevices = new List<ImagingDevice>();
            ParameterCollection detectorsParameters;
            foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool)
            {
                // A device is used when it is alive and, with channel support on, referenced by
                // some channel's grabber. Excluded devices lose their handlers. Included devices
                // get handlers only when hookEventHandlers is true.
                if (!imagingDevice.IsAlive || (!AcquisitionOptions.IsChannelSupportDeactivated && !this.CheckUsage(imagingDevice.ComponentId)))
                {
                    this.UnsetHandlers(imagingDevice);
                }
                else
                {
                    if (hookEventHandlers)
                    {
                        // we should just do on activated state with "this.outerImagingDevices.Contains(imagingDevice)== false"
                        // but as things are, we only get state changed events on crossing from one block to another so if GUI
                        // is not used, we get no information on in or deselected
                        this.SetHandlers(imagingDevice);
                    }
                
                    newImagingDevices.Add(imagingDevice);

                    // collect all actual parameters of the imaging device for adding these under some circumstances of DataGrabber changes below
                    this.Setup.DetectorsAllParametersGroup.Merge(imagingDevice.ActualParameterGroup);

                    // Add id if necessary
                    detectorsParameters = this.Setup.DetectorsParameterGroup.Find(imagingDevice.ComponentId);
                    // A device without a stored collection gets a clone of its own target
                    // collection, with event routing enabled, added to the setup. This requires
                    // the device's target group to hold a collection under its own id.
                    if (detectorsParameters == null)
                    {
                        detectorsParameters = imagingDevice.TargetParameterGroup.Find(imagingDevice.ComponentId).Clone();
                        detectorsParameters.IsEventRoutingEnabled = true;
                        this.Setup.DetectorsParameterGroup.Add(detectorsParameters);
                    }
                }
            }

            // The comparison is order-sensitive. Example: used [A, B] and new [B, A] have equal
            // counts, but index 0 differs, so the list is rebuilt. The same collection instance is
            // refilled, so bindings to ImagingDevices keep their object.
            bool hasChanged = this.usedImagingDevices.Count != newImagingDevices.Count;
            {
                int i;
                for (i = 0; i < this.usedImagingDevices.Count && !hasChanged; i++)
                {
                    hasChanged = this.usedImagingDevices[i] != newImagingDevices[i];
                }

                if (hasChanged)
                {
                    this.usedImagingDevices.Clear();
                    foreach (ImagingDevice imagingDevice in newImagingDevices)
                    {
                        this.usedImagingDevices.Add(imagingDevice);
                    }

                    this.OnPropertyChanged("ImagingDevices");
                    this.OnPropertyChanged("SelectedImagingDevice");
                }

                // in case we reconnect we need to apply earlier parameters...
                this.ApplyAllParameters(this.usedImagingDevices, false);
            }
        }

        /// <summary>
        /// Checks if the camera represented by the imaging device is used in the current experiment.
        /// Only the very simple case is supported... using channel mode and no live-trigging.
        /// </summary>
        /// <param name="storedImagingDeviceComponentId">The stored imaging device component id (from DataGrabber).</param>
        /// <returns><c>true</c> if the camera is used at minimum once or channel support is disabled, otherwise <c>false</c>.</returns>
        private bool CheckUsage(ComponentId storedImagingDeviceComponentId)
        {
            // Only grabber selections in a multi-track setup count. Without one, every device
            // counts as unused, unless channel support is off, where this check is skipped.
            if (this.HardwareExperiment == null)
            {
                return false;
            }

            AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return false;
            }

            // do we have multi setup?
            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrackSetup == null)
            {
                return false;
            }

            foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
            {
                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    // is there a data grabber?
                    DataGrabberSetup cameraFrameSetup = channelSetup.DataGrabberSetup;
                    // Stops at the first channel whose grabber selects this id.
                    if (cameraFrameSetup != null && cameraFrameSetup.SelectedImagingDevice == storedImagingDeviceComponentId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Called if the experiment AcquisitionBlockRunMode is changed.
        /// </summary>
        private void OnAcquisitionBlockRunModeChanged()
        {
            // Only notifications; the three getters re-derive their flags from the changed bits
            // when bindings read them.
            this.OnPropertyChanged("IsClassicChecked");
            this.OnPropertyChanged("IsMixedChecked");
            this.OnPropertyChanged("IsHardwareChecked");
        }

        /// <summary>
        /// Sets the experiment run mode.
        /// </summary>
        /// <param name="value">If true the <c>mode</c> is set, else removed.</param>
        /// <param name="mode">The run mode to set.</param>
        private void SetRunMode(bool value, AcquisitionBlockRunMode mode)
        {
            // Sets or clears only the given bits and leaves the others. Example: RunMode =
            // HighLevel | Software and SetRunMode(false, Software) leaves HighLevel. Without an
            // acquisition block, nothing changes.
            if (this.HardwareExperiment != null && this.HardwareExperiment.CurrentExperimentBlock != null && this.HardwareExperiment.CurrentExperimentBlock is AcquisitionBlock)
            {
                if (value)
                {
                    (this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock).RunMode |= mode;
                }
                else
                {
                    (this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock).RunMode &= ~mode;
                }
            }
        }

        /// <summary>
        /// Gets the experiment run mode.
        /// </summary>
        /// <param name="mode">The run mode to get.</param>
        /// <returns><c>true</c> if the given <c>runmode</c> is set, otherwise <c>false</c>.</returns>
        private bool GetRunMode(AcquisitionBlockRunMode mode)
        {
            if (this.HardwareExperiment != null && this.HardwareExperiment.CurrentExperimentBlock != null && this.HardwareExperiment.CurrentExperimentBlock is AcquisitionBlock)
            {
                // All bits of mode must be set, so a value combining several flags reads true only
                // when every one is present.
                if ((((AcquisitionBlock)this.HardwareExperiment.CurrentExperimentBlock).RunMode & mode) == mode)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Sets the validationstate in GUI created from bool state.
        /// It is unknown, if validation is needed, ok if mode is valid for experiment or device, or error if invalid.
        /// </summary>
        /// <param name="isPossible">Value of current mode.</param>
        /// <returns>The state.</returns>
        private AcquisitionModeValidationState GetValidationState(bool isPossible)
        {
            // Reads the field, not NeedsExperimentValidation, so the classic masking of that
            // property does not apply here.
            if (this.needsExperimentValidation)
            {
                return AcquisitionModeValidationState.Unknown;
            }

            if (isPossible)
            {
                return AcquisitionModeValidationState.Ok;
            }

            return AcquisitionModeValidationState.Error;
        }

        /// <summary>
        /// Handles the ServiceResponseAvailable event of the DeviceManager.
        /// Will recognise the answers for ExperimentValidation and set the GUI mode according to experiment validation or software settings.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event argument containg a protocol answer.</param>
        private void DeviceManager_ExperimentValidationChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Every service response reaches this handler; all but "ExperimentValidation" are
            // ignored. A null payload changes nothing, and the cameras then stay disconnected.
            if (e.Response.Id != "ExperimentValidation")
            {
                return;
            }

            ExperimentValidationData data = e.Response.GetPayload<ExperimentValidationData>();
            if (data != null)
            {
                // The cameras are reconnected without re-applying parameters. Clearing
                // NeedsExperimentValidation through its setter still sees the old pending flag. So
                // if mixed is checked, it first switches to hardware; see the setter.
                this.HookCameraEvents(true, false);
                this.ValidationData = data;
                this.ValidationInformation = this.ValidationData.ToString();
                this.NeedsExperimentValidation = false;

                // An Ok or Classic result marks classic as possible and the other two as not
                // possible. Classic is checked without erasing the data just stored.
                if (this.ValidationData.Result == ExperimentValidationResult.Valid || this.ValidationData.Result == ExperimentValidationResult.Classic)
                {
                    this.ClassicIsPossible = true;
                    this.MixedIsPossible = false;
                    this.HardwareIsPossible = false;
                    this.SetClassicChecked(true, false);
                }
                else
                {
                    this.ClassicIsPossible = true;

                    // check if hardware is possible
                    bool isHardwarePossible = true;
                    // Hardware is possible only if every component computes SyncClock. An empty
                    // component list gives true here.
                    foreach (ExperimentValidationData.ComponentValidationData component in this.ValidationData.ComponentsValidations)
                    {
                        if (component.CalculatedTriggerMode != ExperimentTriggerMode.SyncClock)
                        {
                            isHardwarePossible = false;
                            break;
                        }
                    }

                    this.HardwareIsPossible = isHardwarePossible;

                    // check if mixed is possible
                    bool isMixedPossible = true;
                    int scansWithSoftwareTrigger = 0;
                    // Mixed needs every component on SoftwareTrigger or SyncClock and at least one
                    // on SoftwareTrigger. Example: [SyncClock, SoftwareTrigger] gives hardware
                    // false and mixed true, so mixed is checked. [SyncClock, SyncClock] gives
                    // hardware true and mixed false. An empty list also gives mixed false.
                    foreach (ExperimentValidationData.ComponentValidationData component in this.ValidationData.ComponentsValidations)
                    {
                        if (component.CalculatedTriggerMode != ExperimentTriggerMode.Software && component.CalculatedTriggerMode != ExperimentTriggerMode.SyncClock)
                        {
                            isMixedPossible = false;
                            break;
                        }

                        if (component.CalculatedTriggerMode == ExperimentTriggerMode.Software)
                        {
                            scansWithSoftwareTrigger++;
                        }
                    }

                    if (scansWithSoftwareTrigger == 0)
                    {
                        isMixedPossible = false;
                    }

                    this.MixedIsPossible = isMixedPossible;

                    if (isMixedPossible && !isHardwarePossible)
                    {
                        // Checking mixed resets the run-mode bits. The states are raised again
                        // because the mode change happened after NeedsExperimentValidation had
                        // already notified them. When hardware is possible, the mode stays as it
                        // is.
                        this.IsMixedChecked = true;

                        this.needsExperimentValidation = false;
                        this.OnPropertyChanged("ClassicValidationState");
                        this.OnPropertyChanged("MixedValidationState");
                        this.OnPropertyChanged("HardwareValidationState");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the classic mode.
        /// </summary>
        /// <param name="value">If set to true classic mode if selected.</param>
        /// <param name="eraseValidationInformation">If set to true the validation information gets erased.</param>
        private void SetClassicChecked(bool value, bool eraseValidationInformation)
        {
            // Acts only on a change. Checking classic clears the High and Low bits but leaves
            // Software, unchecks the other two modes, and erases validation data only when asked.
            // Unchecking only flips the field. NeedsExperimentValidation is raised because its
            // getter masks on classic.
            if (value != this.isClassicChecked)
            {
                this.isClassicChecked = value;
                if (this.isClassicChecked)
                {
                    this.HighLevelProtocolCreationEnabled = false;
                    this.LowLevelProtocolCreationEnabled = false;
                    this.IsMixedChecked = false;
                    this.SetIsHardwareChecked(false, false);
                    if (eraseValidationInformation)
                    {
                        this.ValidationInformation = string.Empty;
                        this.ValidationData = null;
                    }
                }

                this.OnPropertyChanged("IsClassicChecked");
                this.OnPropertyChanged("NeedsExperimentValidation");
            }
        }
        
        /// <summary>
        /// Sets the is spinning disk camera setected flag.
        /// </summary>
        private void SetIsSpinningDiskCameraSelected()
        {
            // True only when a setup exists and the selected primary location is one of the two
            // fixed camera names. Visibility is raised each time, even without a change.
            this.isSpinningDiskCameraSelected = this.Setup != null && !ComponentId.IsNullOrEmpty(this.SelectedImagingDevice) &&
                                                (this.SelectedImagingDevice.Primary == "MTBCamera_MTBCSU_Left" || this.SelectedImagingDevice.Primary == "MTBCamera_MTBCSU_Top");

            this.OnPropertyChanged("IsSpinningDiskVisible");
        }

        /// <summary>
        /// Sets the is Viva Tome camera selected flag.
        /// </summary>
        private void SetIsVivaTomeCameraSelected()
        {
            // True only for the single fixed camera location name. The flag feeds
            // IsVivaTomeVisible together with the device's availability.
            this.isVivaTomeCameraSelected = this.Setup != null && !ComponentId.IsNullOrEmpty(this.SelectedImagingDevice) &&
                this.SelectedImagingDevice.Primary == "MTBCamera_MTBElnerioSD62";

            this.OnPropertyChanged("IsVivaTomeVisible");
        }
    }
}
