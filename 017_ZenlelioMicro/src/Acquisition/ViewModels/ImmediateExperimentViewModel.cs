/*
 * Drives the direct-imaging tab. It starts and stops live, snap, continuous acquisition,
 * autofocus, auto-exposure, movie and manual extended-focus tasks on the selected camera.
 * Acquisition itself is handed to the shared camera helper, and the running flags are read back
 * from it rather than stored here. The constructor wires events from the device managers, the
 * licensor and the camera helper, and registers a hardware context; only while that context is
 * active do the Start methods act, and losing it, or a fatal device error, stops the running
 * tasks. Selecting a camera rebuilds the list of cameras it may take as slave and carries any
 * previous link over where possible. Hardware setting files are loaded on creation and the current
 * one is remembered on close, and in camera-only mode captured documents get their instrument
 * metadata rewritten.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Cameras;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Class that is used, together with the <see cref="ImmediateExperiment"/> 
    /// toolbars, to start Direct microscope imaging experiments.
    /// </summary>
    [DataContextEntry("ImmediateExperimentViewModel")]
    public class ImmediateExperimentViewModel : ViewModelBase, IHardwareContextDelegate, IExperimentActionsViewModel
    {
        #region Fields

        /// <summary>
        /// The component ID of the initial selected camera.
        /// </summary>
        public static readonly ComponentId StandardDirectDeviceEntry = new ComponentId("Standard");

        #region Private fields

        /// <summary>
        /// Used only by LogDebugAutofocusParameters, which writes nothing unless debug logging is
        /// enabled.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ImmediateExperimentViewModel));

        /// <summary>
        /// The shared camera helper singleton. All live, snap, continuous and manual EDF running
        /// state lives there, so the Is...Running properties below read it instead of keeping their
        /// own flags.
        /// </summary>
        private ImmediateCameraHelper cameraHelper;

        /// <summary>
        /// True between Initialize and Uninitialize. ApplyHardwareSetting and GetHardwareSetting do
        /// nothing while it is false, and IsAnyImagingDeviceInitialized needs it as well.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Cameras the selected camera may take as slave. The SelectedImagingDevice setter rebuilds
        /// it, leaving out the selected camera itself and every camera whose slave chain already
        /// reaches it, so that no master/slave cycle can form.
        /// </summary>
        private ObservableCollection<Camera> linkableCameras = new ObservableCollection<Camera>();

        /// <summary>
        /// Switches transmitted and reflected light; ActiveStateChanged turns both off when this
        /// tab loses the hardware.
        /// </summary>
        private ImmediateTLRLActivator immediateTLRLActivator;

        /// <summary>
        /// Cached by SetIsAnyImagingDeviceInitialized: true when at least one imaging device
        /// reports IsAlive. Uninitialize resets it to false without scanning.
        /// </summary>
        private bool isAnyImagingDeviceAvailable;

        /// <summary>
        /// Raw device state; the public property also masks it with camera-only (LE) mode, which is
        /// why the debug log prints both.
        /// </summary>
        private bool isSoftwareAutofocusAvailable;
        private bool isHardwareAutofocusAvailable;

        /// <summary>
        /// Component ID of the imaging device used in the direct experiment.
        /// </summary>
        private ComponentId selectedImagingDevice;

        /// <summary>
        /// Created once in the constructor and kept for the lifetime of this object; only its
        /// Device is swapped when the selection changes. It is null only briefly inside the
        /// SelectedImagingDevice setter.
        /// </summary>
        private CameraViewModel activeCameraViewModel;
        private ImmediateAutofocusViewModel autofocusViewModel;
        /// <summary>
        /// The autofocus device from the microscope. It is null when none exists or after
        /// UninitializeAutoFocus, and StartAutoFocus and IsAutofocusRunning guard on that.
        /// </summary>
        private Autofocus autoFocus;
        /// <summary>
        /// Either the live DeviceManager or a HardwareSetting document while the settings editor is
        /// active. ApplyHardwareSetting and GetHardwareSetting act only when it holds a
        /// HardwareSetting.
        /// </summary>
        private IDeviceManager deviceManager;
        private LEModeViewModel leModeViewModel;
        private MovieRecorderViewModel movieRecorderViewModel;

        private ManualExtendedDepthOfFocusModel manualExtendedDepthOfFocusModel;

        private bool isSettingsEditor;
        /// <summary>
        /// Holds the camera's IsAutoExposure flag as it was before a one-shot auto-exposure snap
        /// forced it on; ActiveCamera_AcquireSnapImageCompleted writes it back.
        /// </summary>
        private bool isAutoSnap;

        /// <summary>
        /// The context with Id "Immediate". Its Active flag is what IsActive reports, and IsActive
        /// gates every Start method.
        /// </summary>
        private HardwareContext hardwareContext;
        /// <summary>
        /// The last asynchronous light-path request. Every Stop method cancels it, so a pending
        /// light-path change is not left running after its task stops;
        /// SetLightPathToActiveImagingDevice replaces it.
        /// </summary>
        private HardwareFunction setLightPathFunction;

        /// <summary>
        /// Recorder lock state saved before this class forces the lock on. AutoFocus_Completed,
        /// ActiveCamera_AcquireSnapImageCompleted, StopAutoFocus and ActiveStateChanged restore it.
        /// </summary>
        private bool isRecorderLocked;

        #endregion Private fields

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImmediateExperimentViewModel"/> class.
        /// </summary>
        public ImmediateExperimentViewModel()
        {
            // Runs before the Microscope check, so a current hardware setting document exists even
            // when no hardware was selected at startup.
            LoadHardwareSettings();
            ApplicationContext.Current.OnClosing += new CancelEventHandler(Application_OnClosing);

            this.immediateTLRLActivator = new ImmediateTLRLActivator();

            this.cameraHelper = ImmediateCameraHelper.Instance;

            this.activeCameraViewModel = new CameraViewModel();
            this.activeCameraViewModel.PropertyChanged += new PropertyChangedEventHandler(ActiveCameraViewModel_PropertyChanged);

            // only initialize if the Microscope instance was created
            // (maybe the application was just started without selecting any microscope hardware)
            if (Microscope.Instance == null)
            {
                // On this path no device events are wired and hardwareContext stays null. IsActive
                // therefore stays false and every Start method returns without doing anything.
                return;
            }
            HardwareInitializationProgress.Instance.EnsureProgress();

            AcquisitionDeviceManager.Instance.ImagingDevices.CollectionChanged += new NotifyCollectionChangedEventHandler(ImmediateImagingDevices_CollectionChanged);
            // The handler mirrors the manager's active device into SelectedImagingDevice, so
            // selection changes made elsewhere reach this tab.
            AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += new EventHandler(Microscope_ActiveImagingDeviceChanged);

            if (AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
            {
                SelectedImagingDevice = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId;
            }
            DeviceManager.Instance.MicroscopeInitializationStateChanged += new EventHandler<EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
            // If the microscope is already initialized, initialize now. Otherwise the event
            // subscribed on the line above calls Initialize and InitializeAutoFocus once
            // initialization finishes.
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                Initialize();
                InitializeAutoFocus();
            }

            this.cameraHelper.PropertyChanged += new PropertyChangedEventHandler(CameraHelper_PropertyChanged);
            ZENLicensor.Instance.PropertyChanged += new PropertyChangedEventHandler(Licensor_PropertyChanged);

            // Installs or clears the metadata delegate for the current licence;
            // Licensor_PropertyChanged repeats this whenever camera-only mode toggles.
            SetModifyMetadataForLEDelegate();

            // The context takes this object as its delegate, so ActiveStateChanged and
            // CanReleaseTo are called back here when hardware ownership moves.
            this.hardwareContext = new HardwareContext(this);
            this.hardwareContext.Id = "Immediate";
            this.hardwareContext.ActiveImagingDevice = AcquisitionDeviceManager.Instance.ActiveImagingDevice;
            HardwareContextViewModel.Instance.UpdateActiveContext();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the image acquisition camera devices.
        /// </summary>
        /// <value>The imaging devices.</value>
        public static ObservableCollection<ImagingDevice> ImagingDevices
        {
            get
            {
                // Without a microscope a new empty collection is returned on each read, so loops
                // over it do nothing and CanLinkCamera is false.
                return Microscope.Instance != null ? AcquisitionDeviceManager.Instance.ImagingDevices : new ObservableCollection<ImagingDevice>();
            }
        }

        /// <summary>
        /// Gets the camera helper.
        /// </summary>
        public ImmediateCameraHelper CameraHelper
        {
            get
            {
                return cameraHelper;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether settings editor is active.
        /// </summary>
        /// <value>
        /// This value indicates whether the direct experiment tab contents are actually bound
        /// to the settings editor or the normal imaging device interface.
        /// <c>true</c> if [is settings editor]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSettingsEditor
        {
            get
            {
                return this.isSettingsEditor;
            }

            set
            {
                // Acts only on a real transition. Switching on binds the tab to the currently
                // selected hardware setting document (null if the current item is not a
                // HardwareSetting); switching off rebinds it to the live device manager.
                if (value != this.isSettingsEditor)
                {
                    if (value)
                    {
                        // Assigned before isSettingsEditor becomes true, so the
                        // MicroscopeDeviceManager setter does not write the same document back as
                        // the current item.
                        MicroscopeDeviceManager = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem as HardwareSetting;
                    }
                    else
                    {
                        this.MicroscopeDeviceManager = DeviceManager.Instance;
                    }

                    this.isSettingsEditor = value;
                    OnPropertyChanged("IsSettingsEditor");
                }
            }
        }

        /// <summary>
        /// Gets the microscope configuration.
        /// </summary>
        public string MicroscopeConfiguration
        {
            get
            {
                if (DeviceManager.Instance == null || Microscope.Instance == null)
                {
                    return null;
                }
                // The merged configuration XML is rebuilt on every read;
                // Microscope_PropertyChanged raises this property when the microscope's
                // Configuration changes.
                return DeviceManager.Instance.GetMergedConfigurationXml();
            }
        }

        /// <summary>
        /// Gets and sets the device manager.
        /// </summary>
        public IDeviceManager MicroscopeDeviceManager
        {
            get
            {
                return this.deviceManager;
            }

            set
            {
                // There is no equality check, so every assignment raises a change. In editor mode
                // a HardwareSetting assigned here also becomes the category's current item, which
                // keeps the document manager and the tab in step.
                this.deviceManager = value;
                OnPropertyChanged("MicroscopeDeviceManager");

                if (isSettingsEditor && value is HardwareSetting)
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem = (HardwareSetting)value;
                }
            }
        }

        /// <summary>
        /// Gets the hardware settings.
        /// </summary>
        public HardwareSettingCollection HardwareSettings
        {
            get
            {
                return (HardwareSettingCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings];
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is LE mode.
        /// </summary>
        public bool IsLEMode
        {
            get
            {
                // Mirrors the licensor's camera-only flag; Licensor_PropertyChanged raises the
                // change for it.
                return ZENLicensor.Instance.IsEnabledCamerasOnly;
            }
        }

        /// <summary>
        /// Gets the LE mode view model.
        /// </summary>
        public LEModeViewModel LEModeViewModel
        {
            get
            {
                // Created on first read. ModifyMetadataForLE reads its selections, so a metadata
                // callback creates it if no view has done so yet.
                if (leModeViewModel == null)
                {
                    this.leModeViewModel = new LEModeViewModel();
                }
                return this.leModeViewModel;
            }
        }

        /// <summary>
        /// Gets the movie recorder view model.
        /// </summary>
        public MovieRecorderViewModel MovieRecorderViewModel
        {
            get
            {
                if (this.movieRecorderViewModel == null)
                {
                    // Created on first read. Until then IsMovieRunning is false and StopMovie does
                    // nothing; the subscription forwards IsMovieRunning changes.
                    this.movieRecorderViewModel = new MovieRecorderViewModel(this);
                    this.movieRecorderViewModel.PropertyChanged += new PropertyChangedEventHandler(MovieRecorderViewModel_PropertyChanged);
                }
                return this.movieRecorderViewModel;
            }
        }

        /// <summary>
        /// Gets the manual extended depth of focus model.
        /// </summary>
        public ManualExtendedDepthOfFocusModel ManualExtendedDepthOfFocusModel
        {
            get
            {
                if(this.manualExtendedDepthOfFocusModel == null)
                {
                    // Created on first read. Its property changes drive live view, manual EDF
                    // snaps and the document container layout through
                    // ManualExtendedDepthOfFocusModel_PropertyChanged.
                    this.manualExtendedDepthOfFocusModel = new ManualExtendedDepthOfFocusModel();
                    this.manualExtendedDepthOfFocusModel.PropertyChanged += new PropertyChangedEventHandler(ManualExtendedDepthOfFocusModel_PropertyChanged);
                }
                return this.manualExtendedDepthOfFocusModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is movie running.
        /// </summary>
        public bool IsMovieRunning
        {
            get { return this.movieRecorderViewModel != null && this.movieRecorderViewModel.IsMovieRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is movie running or manual EDF.
        /// </summary>
        public bool IsMovieOrManualEDFRuning
        {
            // A single flag that is true while a movie or either manual EDF mode runs, raised by
            // both the movie and the EDF handlers.
            get { return this.IsMovieRunning || this.IsManualEDFRunning || this.IsManualEDFZStackRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether manual EDF is running.
        /// </summary>
        public bool IsManualEDFRunning
        {
            get { return this.manualExtendedDepthOfFocusModel != null && this.manualExtendedDepthOfFocusModel.IsManualEDFRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether manual EDF Z-stack is running.
        /// </summary>
        public bool IsManualEDFZStackRunning
        {
            get { return this.manualExtendedDepthOfFocusModel != null && this.manualExtendedDepthOfFocusModel.IsManualEDFZStackRunning; }
        }

        /// <summary>
        /// Gets the autofocus view model that contains the autofocus parameters.
        /// </summary>
        public ImmediateAutofocusViewModel AutofocusViewModel
        {
            get
            {
                return this.autofocusViewModel;
            }

            private set
            {
                // Compares by reference, so only assigning a different instance or null raises a
                // change.
                if (!ReferenceEquals(this.autofocusViewModel, value))
                {
                    this.autofocusViewModel = value;
                    OnPropertyChanged("AutofocusViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the camera view model to control the active camera.
        /// </summary>
        public CameraViewModel ActiveCameraViewModel
        {
            get { return this.activeCameraViewModel; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }

            private set
            {
                if (this.isInitialized != value)
                {
                    this.isInitialized = value;
                    OnPropertyChanged("IsInitialized");
                }
            }
        }

        /// <summary>
        /// See <see cref="IHardwareContextDelegate.IsActive"/>.
        /// </summary>
        public bool IsActive
        {
            // False until the constructor has created the context and the context has been
            // activated.
            get { return this.hardwareContext != null && this.hardwareContext.Active; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public bool IsAnyImagingDeviceInitialized
        {
            // Both conditions are needed. Example: initialized, but every imaging device has
            // IsAlive false, gives false, which disables live, snap and continuous.
            get { return this.isInitialized && this.isAnyImagingDeviceAvailable; }
        }

        /// <summary>
        /// Gets the transmitted/reflected light activator.
        /// </summary>
        public ImmediateTLRLActivator ImmediateTLRLActivator
        {
            get { return this.immediateTLRLActivator; }
        }

        /// <summary>
        /// Gets a value indicating whether Software autofocus is available.
        /// </summary>
        public bool IsSoftwareAutofocusAvailable
        {
            // In camera-only mode software autofocus is reported unavailable whatever the device
            // says.
            get { return this.isSoftwareAutofocusAvailable && !this.IsLEMode; }

            // Also raises the visibility properties because both are derived from this value.
            private set
            {
                if (this.isSoftwareAutofocusAvailable != value)
                {
                    this.isSoftwareAutofocusAvailable = value;
                    OnPropertyChanged("IsSoftwareAutofocusAvailable");
                    OnPropertyChanged("IsSoftwareAutofocusVisible");
                    OnPropertyChanged("IsAutofocusVisible");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether Software autofocus is enabled.
        /// </summary>
        public bool IsSoftwareAutofocusEnabled
        {
            get { return this.IsSoftwareAutofocusAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether Hardware autofocus is available.
        /// </summary>
        public bool IsHardwareAutofocusAvailable
        {
            get { return this.isHardwareAutofocusAvailable; }

            private set
            {
                if (this.isHardwareAutofocusAvailable != value)
                {
                    this.isHardwareAutofocusAvailable = value;
                    OnPropertyChanged("IsHardwareAutofocusAvailable");
                    OnPropertyChanged("IsAutofocusVisible");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether AutoExposure is enabled.
        /// </summary>
        public bool IsAutoExposureEnabled
        {
            // True only when a camera is assigned and that device reports IsAdjustEnabled;
            // ActiveCameraViewModel_PropertyChanged raises it when IsAdjustEnabled changes.
            get { return this.activeCameraViewModel != null && activeCameraViewModel.Device != null && activeCameraViewModel.Device.IsAdjustEnabled; }
        }

        /// <summary>
        /// Gets a value indicating whether live is enabled.
        /// </summary>
        public bool IsLiveEnabled
        {
            get { return this.IsAnyImagingDeviceInitialized && cameraHelper.IsLiveEnabled; }
        }

        /// <summary>
        /// Gets a value indicating whether continuous acquisition is enabled.
        /// </summary>
        public bool IsContinuousEnabled
        {
            get { return this.IsAnyImagingDeviceInitialized; }
        }

        /// <summary>
        /// Gets a value indicating whether snap is enabled.
        /// </summary>
        public bool IsSnapEnabled
        {
            get { return this.IsAnyImagingDeviceInitialized; }
        }

        /// <summary>
        /// Gets a value indicating whether software focus button should be visible.
        /// </summary>
        public bool IsSoftwareAutofocusVisible
        {
            // Needs both the licence and the device. Example: software autofocus alive but
            // unlicensed gives false, yet IsAutofocusVisible can still be true through hardware
            // autofocus.
            get { return this.IsSoftwareAutofocusLicenseAvailable && this.IsSoftwareAutofocusAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether hardware focus button should be visible.
        /// </summary>
        public bool IsAutofocusVisible
        {
            get { return this.IsSoftwareAutofocusVisible || this.IsHardwareAutofocusAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether autoexposure button should be visible.
        /// </summary>
        public bool IsAutoExposureVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether live button should be visible.
        /// </summary>
        public bool IsLiveVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether continuous button should be visible.
        /// </summary>
        public bool IsContinuousVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether snap button should be visible.
        /// </summary>
        public bool IsSnapVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether autofocus is running.
        /// </summary>
        public bool IsAutofocusRunning
        {
            // Reads the device's ActualIsRunning; AutoFocus_PropertyChanged forwards changes of
            // that property.
            get { return autoFocus == null ? false : autoFocus.ActualIsRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether AutoExposure is running.
        /// </summary>
        public bool IsAutoExposureRunning
        {
            get { return this.activeCameraViewModel != null && this.activeCameraViewModel.IsAutoExposureRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether live is running.
        /// </summary>
        public bool IsLiveRunning
        {
            get
            {
                return this.cameraHelper.IsLiveRunning;
            }

            set
            {
                // currently, no-op is needed. The cameraHelper already contains the actual value.
            }
        }

        /// <summary>
        /// Gets a value indicating whether continuous is running.
        /// </summary>
        public bool IsContinuousRunning
        {
            get
            {
                return this.cameraHelper.IsContinuousAcquisitionRunning;
            }

            set
            {
                // currently, no-op is needed. The cameraHelper already contains the actual value.
            }
        }

        /// <summary>
        /// Gets a value indicating whether snap is running.
        /// </summary>
        public bool IsSnapRunning
        {
            get
            {
                return this.cameraHelper.IsSnapRunning;
            }

            set
            {
                // currently, no-op is needed. The cameraHelper already contains the actual value.
            }
        }

        /// <summary>
        /// Gets a value indicating whether MEDF snap is running.
        /// </summary>
        public bool IsMEDFSnapRunning
        {
            get
            {
                return this.cameraHelper.IsMEDFSnapRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether MEDF Zstack snap is running.
        /// </summary>
        public bool IsMEDFZStackSnapRunning
        {
            get
            {
                return this.cameraHelper.IsMEDFZStackSnapRunning;
            }
        }

        /// <summary>
        /// Gets or sets the selected imaging device.
        /// </summary>
        public ComponentId SelectedImagingDevice
        {
            get { return this.selectedImagingDevice; }

            set
            {
                // Guards the early constructor window; the camera view model is created before the
                // first assignment.
                if (activeCameraViewModel == null)
                {
                    return;
                }

                // Assigning the current ID does nothing, so reselecting a camera does not reset
                // its link.
                if (this.selectedImagingDevice != value)
                {
                    bool isLinked = false;
                    bool isSynchronized = false;
                    ComponentId linkedId = null;
                    bool resetLinkage = false;

                    Camera newCamera = null;
                    if (!ComponentId.IsNullOrEmpty(value))
                    {
                        foreach (Camera cam in ImagingDevices.OfType<Camera>())
                        {
                            if (cam.ComponentId == value)
                            {
                                newCamera = cam;
                                break;
                            }
                        }
                    }

                    if (newCamera != null)
                    {
                        // The previous link state is captured only when switching from an already
                        // selected camera. Setting IsCameraLinked false on the next lines unlinks
                        // the old camera, since the device is not yet swapped, and restarts live
                        // if it was running.
                        if (!ComponentId.IsNullOrEmpty(this.selectedImagingDevice))
                        {
                            isLinked = this.IsCameraLinked;
                            isSynchronized = this.IsCameraSynchronized;
                            linkedId = this.LinkedCamera;
                            this.IsCameraLinked = false;
                            resetLinkage = true;
                        }
                    }

                    // The selection is stored only for a known camera; an unknown ID becomes null
                    // here.
                    this.selectedImagingDevice = newCamera == null ? null : value;
                    if (this.hardwareContext != null)
                    {
                        this.hardwareContext.ActiveImagingDevice = newCamera;
                    }
                    this.activeCameraViewModel.Device = newCamera;
                    this.linkableCameras.Clear();

                    if (newCamera != null)
                    {
                        foreach (Camera cam in ImagingDevices.OfType<Camera>())
                        {
                            // Example: cameras A, B, C with B.SlaveCamera = A, and A is selected.
                            // B's chain B→A reaches A, so B is left out. C has no slave, so the
                            // loop ends with current null and C is added, giving [C].
                            if (cam.ComponentId != newCamera.ComponentId)
                            {
                                // Also do not allow the current camera to become master of another camera device which already is master of the current camera.
                                Camera current = cam.SlaveCamera;
                                while (current != null)
                                {
                                    if (current.ComponentId == newCamera.ComponentId)
                                    {
                                        break;
                                    }
                                    current = current.SlaveCamera;
                                }

                                if (current == null)
                                {
                                    this.linkableCameras.Add(cam);
                                }
                            }
                        }
                    }

                    // Carries the old camera's link over to the new one. Unlinked means clear the
                    // slave. Linked means use the previous slave if it is linkable, else the first
                    // camera of the same model, else the first in the list. Linked with nothing
                    // linkable ends unlinked.
                    if (resetLinkage)
                    {
                        if (!isLinked)
                        {
                            // Simply reset the old link. Do not try to link to an other camera.
                            newCamera.SlaveCamera = null;
                        }
                        else if (linkableCameras.Count > 0)
                        {
                            // Example: the old link went to C and the linkable list is [B, C], so
                            // index becomes 1 and C is used. If C was not in the list, the first
                            // camera of the active model is used, or index 0.
                            int index = -1;
                            // Try to find the exact matching camera.
                            for (int i = 0; i < linkableCameras.Count; i++)
                            {
                                if (linkedId == linkableCameras[i].ComponentId)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // Try to find a camera with the same model.
                            if (index < 0)
                            {
                                index = 0;
                                for (int i = 0; i < linkableCameras.Count; i++)
                                {
                                    if (linkableCameras[i].Configuration.Model == activeCameraViewModel.Device.Configuration.Model)
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                            }
                            newCamera.SlaveCamera = linkableCameras[index];
                        }
                        else
                        {
                            isLinked = false;
                            newCamera.SlaveCamera = null;
                        }
                        // Synchronization survives only if it was on before and a link still
                        // exists afterwards.
                        this.activeCameraViewModel.IsSynchronized = isSynchronized && isLinked;
                    }

                    CameraSettingCollection cameraSettings = ApplicationDocumentManager.Instance.Categories["CameraSetting"] as CameraSettingCollection;
                    // Points the camera settings document category at the newly selected camera,
                    // or at null when the selection was cleared.
                    cameraSettings.camera = newCamera;

                    // While the LinkableCameras change is raised, activeCameraViewModel is null.
                    // Properties read at that moment, such as IsCameraLinked and LinkedCamera,
                    // return their empty values, and their setters return early. The finally block
                    // restores the view model even if a handler throws.
                    CameraViewModel backupCameraViewModel = this.activeCameraViewModel;
                    try
                    {
                        this.activeCameraViewModel = null;
                        OnPropertyChanged("LinkableCameras");
                    }
                    finally
                    {
                        this.activeCameraViewModel = backupCameraViewModel;
                    }

                    OnPropertyChanged("IsCameraLinked");
                    OnPropertyChanged("IsAutoExposureEnabled");
                    OnPropertyChanged("IsActiveImagingDeviceAvailable");
                    OnPropertyChanged("IsManualEDFAvailable");
                    OnPropertyChanged("IsCameraSynchronized");
                    OnPropertyChanged("SelectedImagingDevice");
                    OnPropertyChanged("LinkedCamera");
                    OnPropertyChanged("CanSynchronizeCamera");
                    OnPropertyChanged("IsDualCameraCalibration");
                    OnPropertyChanged("IsDualCameraCalibrationEnabled");
                    OnPropertyChanged("ActiveCameraViewModel");

                    // Refreshes every binding on the camera view model for its new device.
                    this.activeCameraViewModel.RaiseAllPropertiesChanged();

                    if (Microscope.Instance != null)
                    {
                        // Pushes the selection to the acquisition device manager. If that raises
                        // ActiveImagingDeviceChanged, the handler reassigns the same ID, and the
                        // equality check at the top of this setter stops there.
                        AcquisitionDeviceManager.Instance.UpdateActiveImagingDevice(this.selectedImagingDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether dual camera calibration is enabled (may be hidden).
        /// </summary>
        public bool IsDualCameraCalibrationEnabled
        {
            get
            {
                return this.activeCameraViewModel != null && this.activeCameraViewModel.IsDualCameraCalibrationEnabled;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user wants to perform a dual camera calibration.
        /// </summary>
        /// <value> If true, the calibration images of the master and slave camera will be acquired. </value>
        public bool IsDualCameraCalibration
        {
            get
            {
                return this.activeCameraViewModel != null && this.activeCameraViewModel.IsDualCameraCalibration;
            }

            set
            {
                if (this.activeCameraViewModel != null)
                {
                    this.activeCameraViewModel.IsDualCameraCalibration = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the active imaging device is available.
        /// </summary>
        public bool IsActiveImagingDeviceAvailable
        {
            get
            {
                if (!ComponentId.IsNullOrEmpty(this.selectedImagingDevice) && Microscope.Instance != null)
                {
                    // Looks the device up by the ID's Primary part; a missing or dead device
                    // reports unavailable.
                    Device device = Microscope.Instance.GetDeviceByLocation(this.selectedImagingDevice.Primary);
                    if (device != null && device.IsAlive)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manual extended focus is available.
        /// </summary>
        public bool IsManualEDFAvailable
        {
            // Needs a selected device and the manual extended focus licence; LEModeViewModel is
            // not involved.
            get { return (this.selectedImagingDevice != null && ZENLicensor.Instance.IsEnabledManualExtendedFocus); }
        }

        /// <summary>
        /// Gets a value indicating whether LinkCamera is available.
        /// </summary>
        public bool CanLinkCamera
        {
            get
            {
                if (ImagingDevices == null)
                {
                    return false;
                }

                // Counts all imaging devices, not only cameras, so at least two are needed before
                // linking is offered.
                return ImagingDevices.Count > 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the camera can be synchronized with its slave camera.
        /// </summary>
        public bool CanSynchronizeCamera
        {
            get
            {
                return this.IsCameraLinked && this.activeCameraViewModel != null && this.activeCameraViewModel.CanSynchronize;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is activated for master/slave mode.
        /// </summary>
        public bool IsCameraSynchronized
        {
            get
            {
                // CanSynchronizeCamera already ensures activeCameraViewModel is non-null before
                // IsSynchronized is read.
                return this.CanSynchronizeCamera && this.activeCameraViewModel.IsSynchronized;
            }

            set
            {
                if (this.activeCameraViewModel != null)
                {
                    this.activeCameraViewModel.IsSynchronized = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the active camera is linked to a second one.
        /// </summary>
        public bool IsCameraLinked
        {
            get
            {
                if (this.activeCameraViewModel == null || this.activeCameraViewModel.Device == null)
                {
                    return false;
                }

                // "Linked" means only that the current device has a slave camera.
                return this.activeCameraViewModel.Device.SlaveCamera != null;
            }
            set
            {
                if (this.activeCameraViewModel == null || this.activeCameraViewModel.Device == null)
                {
                    return;
                }

                if (value != this.IsCameraLinked)
                {
                    // Live is stopped around the link change and restarted afterwards, so it never
                    // streams while the slave is being swapped.
                    bool restartLive = this.cameraHelper.IsLiveRunning;
                    if (restartLive)
                    {
                        this.cameraHelper.StopLive();
                    }

                    if (value)
                    {
                        // Turning the link on with an empty linkable list leaves the camera
                        // unlinked, though the change notifications below are still raised.
                        // Example: linkable [X model m2, Y model m1] with active model m1 picks Y;
                        // with no model match, X.
                        if (this.linkableCameras.Count > 0)
                        {
                            // We always use the first camera in the linkable camera list, since this function is unspecific anyway.
                            // Only try to select a camera of the same model as a preselection.
                            int index = 0;
                            for (int i = 0; i < linkableCameras.Count; i++)
                            {
                                if (linkableCameras[i].Configuration.Model == activeCameraViewModel.Device.Configuration.Model)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            activeCameraViewModel.Device.SlaveCamera = linkableCameras[index];
                        }
                    }
                    else
                    {
                        // Unlinking also turns dual camera calibration off, since it needs a slave
                        // camera.
                        this.activeCameraViewModel.IsDualCameraCalibration = false;
                        this.activeCameraViewModel.Device.SlaveCamera = null;
                    }

                    OnPropertyChanged("LinkedCamera");
                    OnPropertyChanged("IsCameraLinked");
                    OnPropertyChanged("CanSynchronizeCamera");
                    OnPropertyChanged("IsCameraSynchronized");
                    OnPropertyChanged("IsDualCameraCalibration");
                    OnPropertyChanged("IsDualCameraCalibrationEnabled");

                    if (restartLive)
                    {
                        this.cameraHelper.StartLive();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the linkable cameras.
        /// </summary>
        public ObservableCollection<Camera> LinkableCameras
        {
            get { return this.linkableCameras; }
        }

        /// <summary>
        /// Gets or sets the linked camera.
        /// </summary>
        public ComponentId LinkedCamera
        {
            get
            {
                if (this.activeCameraViewModel == null || this.activeCameraViewModel.Device == null || this.activeCameraViewModel.Device.SlaveCamera == null)
                {
                    return null;
                }

                return this.activeCameraViewModel.Device.SlaveCamera.ComponentId;
            }
            set
            {
                // Only retargets an existing link: with no slave the setter returns, so a first
                // link must come from IsCameraLinked. Null unlinks. An ID that matches no camera
                // leaves the slave unchanged but still raises the notifications.
                if (this.activeCameraViewModel == null || this.activeCameraViewModel.Device == null || this.activeCameraViewModel.Device.SlaveCamera == null)
                {
                    return;
                }

                if (value != this.LinkedCamera)
                {
                    // Live is paused around the slave change in the same way as in the
                    // IsCameraLinked setter.
                    bool restartLive = this.cameraHelper.IsLiveRunning;
                    if (restartLive)
                    {
                        this.cameraHelper.StopLive();
                    }

                    if (value != null)
                    {
                        foreach (Camera cam in ImagingDevices.OfType<Camera>())
                        {
                            if (cam.ComponentId == value)
                            {
                                activeCameraViewModel.Device.SlaveCamera = cam;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.activeCameraViewModel.Device.SlaveCamera = null;
                    }

                    OnPropertyChanged("IsCameraLinked");
                    OnPropertyChanged("IsCameraSynchronized");
                    OnPropertyChanged("LinkedCamera");
                    OnPropertyChanged("CanSynchronizeCamera");
                    OnPropertyChanged("IsDualCameraCalibration");
                    OnPropertyChanged("IsDualCameraCalibrationEnabled");

                    if (restartLive)
                    {
                        this.cameraHelper.StartLive();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the software autofocus is available due to license.
        /// </summary>
        /// <value><c>true</c> if available; otherwise, <c>false</c>.</value>
        public bool IsSoftwareAutofocusLicenseAvailable
        {
            get { return ZENLicensor.Instance.IsEnabledAutofocus; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts the settings editor.
        /// </summary>
        static public void StartSettingsEditor()
        {
            // Opens the settings editor window by its registered name; no state of this view model
            // is touched.
            WindowManager.Show("SettingsEditorWindow");
        }

        /// <summary>
        /// See <see cref="IHardwareContextDelegate.ActiveStateChanged(bool)" />.
        /// </summary>
        public void ActiveStateChanged(bool newState)
        {
            // The camera helper learns the new activity state before anything is stopped.
            ImmediateCameraHelper.Instance.SetActivity(newState);
            OnPropertyChanged("IsActive");

            // On losing the hardware, every task is stopped. When recording, the recorder's lock
            // state is saved and the lock forced on for the duration; the finally block restores
            // it even if a stop throws.
            if (!newState)
            {
                if (Recorder.Instance.IsRecording)
                {
                    this.isRecorderLocked = Recorder.Instance.IsLocked;
                    Recorder.Instance.IsLocked = true;
                }

                try
                {
                    StopAutoExposure();
                    StopAutoFocus();
                    StopLive();
                    StopSnap();
                    StopContinuous();

                    // Lights are switched off only when channel support is active and the
                    // IsSaveStateAllowed option (default true) allows it.
                    if (this.immediateTLRLActivator != null && !AcquisitionOptions.IsChannelSupportDeactivated && Options.Instance.GetValue("IsSaveStateAllowed", true))
                    {
                        this.immediateTLRLActivator.SetReflectedLight(false);
                        this.immediateTLRLActivator.SetTransmittedLight(false);
                    }
                    StopMovie();
                    StopManualEDF();
                }
                finally
                {
                    if (Recorder.Instance.IsRecording)
                    {
                        Recorder.Instance.IsLocked = this.isRecorderLocked;
                    }
                }
            }
        }

        /// <summary>
        /// See <see cref="IHardwareContextDelegate.CanReleaseTo(HardwareContext)" />.
        /// </summary>
        public bool CanReleaseTo(HardwareContext newContext)
        {
            // This tab never blocks another context from taking the hardware.
            return true;
        }

        /// <summary>
        /// Starts the autofocus.
        /// </summary>
        public void StartAutoFocus()
        {
            // Needs an autofocus device and an active context, then a selected device that passes
            // FocusHelper's check; any failure returns silently.
            if (this.autoFocus == null || !IsActive)
            {
                return;
            }

            if (ComponentId.IsNullOrEmpty(this.selectedImagingDevice) ||
                !FocusHelper.CheckAutoFocusPossibility(this.selectedImagingDevice, true))
            {
                return;
            }

            // A running autofocus is stopped first, so starting acts as a restart.
            if (this.IsAutofocusRunning)
            {
                autoFocus.Stop();
            }

            SetLightPathToActiveImagingDevice();

            // Make sure we don't subscribe twice.
            autoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);
            // Removing the handler before adding it keeps a single subscription;
            // AutoFocus_Completed removes itself when it fires.
            autoFocus.Completed += new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);

            // Set depth of focus. Depth of focus is used by software and hardware focus methods.
            this.autofocusViewModel.SoftwareAutofocusSetup.DepthOfFocus = this.autofocusViewModel.DepthOfFocus;

            // The strategy mode and sharpness measure set below change these clones only, not the
            // setups held by the autofocus view model.
            AutofocusParameters autofocusParameters = this.autofocusViewModel.AutofocusSetup.Clone();
            HardwareAutofocusParameters hardwareAutofocusParameters = this.autofocusViewModel.HardwareAutofocusSetup.Clone();
            SoftwareAutofocusParameters softwareAutofocusParameters = this.autofocusViewModel.SoftwareAutofocusSetup.Clone();

            // Set current autofocus method.
            autofocusParameters.StrategyMode = AutofocusMethodSelection.GetAutofocusStrategyMode(
                this.IsSoftwareAutofocusVisible,
                this.IsHardwareAutofocusAvailable,
                this.autofocusViewModel.CurrentAutofocusMethodSelection);

            // Adapts the sharpness measure set to the chosen method before the run starts.
            softwareAutofocusParameters.AdaptSharpnessMeasureSetFromMethod();

            autoFocus.Resynchronize();
            autoFocus.Start(autofocusParameters, hardwareAutofocusParameters, softwareAutofocusParameters);

            // Records the start and forces the recorder lock on; AutoFocus_Completed restores the
            // saved lock when the run finishes.
            if (Recorder.Instance.IsRecording)
            {
                RecordedAction recordedAction = new RecordedAction("StartAutoFocus", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                Recorder.Instance.TryRecordAction(recordedAction);
                this.isRecorderLocked = Recorder.Instance.IsLocked;
                Recorder.Instance.IsLocked = true;
            }
        }

        /// <summary>
        /// Stops the autofocus.
        /// </summary>
        public void StopAutoFocus()
        {
            // Every Stop method first cancels a pending light-path request.
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }

            if (this.IsAutofocusRunning)
            {
                this.autoFocus.Stop();

                // The saved lock is restored before the stop is recorded.
                if (Recorder.Instance.IsRecording)
                {
                    RecordedAction recordedAction = new RecordedAction("StopAutoFocus", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                    Recorder.Instance.IsLocked = this.isRecorderLocked;
                    Recorder.Instance.TryRecordAction(recordedAction);
                }
            }
        }

        /// <summary>
        /// Starts the live.
        /// </summary>
        public void StartLive()
        {
            if (!IsActive)
            {
                return;
            }

            // A missing or dead camera posts a localized error to the event log and starts
            // nothing; snap, auto-exposure and continuous use the same check.
            if (ActiveCameraViewModel.Device == null || !ActiveCameraViewModel.Device.IsAlive)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableTitle", "Camera not Available"),
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableMessage", "The selected camera is not available or not alive. Please choose a valid camera.")));
                return;
            }

            // The light-path request is sent asynchronously and live is started right after it,
            // without waiting for it to finish.
            SetLightPathToActiveImagingDevice();

            // Only live hands the helper the active camera explicitly before starting.
            this.cameraHelper.SetActiveCamera(ActiveCameraViewModel.Device);
            this.cameraHelper.StartLive();
        }

        /// <summary>
        /// Stops the live.
        /// </summary>
        public void StopLive()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }

            if (this.IsLiveRunning)
            {
                this.cameraHelper.StopLive();
            }
        }

        /// <summary>
        /// Starts the snap.
        /// </summary>
        public void StartSnap()
        {
            if (!IsActive)
            {
                return;
            }

            if (ActiveCameraViewModel.Device == null || !ActiveCameraViewModel.Device.IsAlive)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableTitle", "Camera not Available"),
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableMessage", "The selected camera is not available or not alive. Please choose a valid camera.")));
                return;
            }

            SetLightPathToActiveImagingDevice();
            this.cameraHelper.StartSnap();
        }

        /// <summary>
        /// Stops the snap.
        /// </summary>
        public void StopSnap()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }

            if (this.IsSnapRunning)
            {
                this.cameraHelper.StopSnap();
            }
        }

        /// <summary>
        /// Stops the MEDF.
        /// </summary>
        public void StopManualEDF()
        {
            if (this.manualExtendedDepthOfFocusModel != null && this.manualExtendedDepthOfFocusModel.IsManualEDFRunning)
            {
                this.manualExtendedDepthOfFocusModel.StopManualEDF();
            }
        }

        /// <summary>
        /// Stops the Movie.
        /// </summary>
        public void StopMovie()
        {
            if (this.movieRecorderViewModel != null && this.movieRecorderViewModel.IsMovieRunning)
            {
                this.movieRecorderViewModel.StopMovie();
            }
        }

        /// <summary>
        /// Starts the autoexposure.
        /// </summary>
        public void StartAutoExposure()
        {
            if (!IsActive)
            {
                return;
            }

            if (ActiveCameraViewModel.Device == null || !ActiveCameraViewModel.Device.IsAlive)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableTitle", "Camera not Available"),
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableMessage", "The selected camera is not available or not alive. Please choose a valid camera.")));

                return;
            }

            SetLightPathToActiveImagingDevice();

            if (Recorder.Instance.IsRecording)
            {
                RecordedAction recordedAction = new RecordedAction("StartAutoExposure", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                // Unlocks the recorder just long enough to record this action, then locks it
                // again.
                Recorder.Instance.IsLocked = false;
                Recorder.Instance.TryRecordAction(recordedAction);
                Recorder.Instance.IsLocked = true;
            }

            // While live or continuous runs, exposure is computed from that stream. Otherwise a
            // single snap runs with IsAutoExposure forced on, and the snap-completed handler puts
            // the previous flag back.
            if (this.IsLiveRunning || this.IsContinuousRunning)
            {
                this.activeCameraViewModel.CalculateExposureTime();
            }
            else
            {
                this.isAutoSnap = this.activeCameraViewModel.IsAutoExposure;
                this.activeCameraViewModel.IsAutoExposure = true;
                // Removing before adding keeps a single one-shot subscription.
                this.activeCameraViewModel.Device.AcquireSnapImageCompleted -= new EventHandler<SingleImageEventArgs>(ActiveCamera_AcquireSnapImageCompleted);
                this.activeCameraViewModel.Device.AcquireSnapImageCompleted += new EventHandler<SingleImageEventArgs>(ActiveCamera_AcquireSnapImageCompleted);
                StartSnap();
            }
        }

        /// <summary>
        /// Stops the autoexposure.
        /// </summary>
        public void StopAutoExposure()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }

            bool wasAutoExposureRunning = this.IsAutoExposureRunning;
            if (wasAutoExposureRunning)
            {
                this.activeCameraViewModel.StopCalculateExposureTime();
            }
            // Records the stop only if auto-exposure was reported running before the stop
            // request above.
            if (Recorder.Instance.IsRecording && wasAutoExposureRunning)
            {
                RecordedAction recordedAction = new RecordedAction("StopAutoExposure", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                Recorder.Instance.TryRecordAction(recordedAction);
            }
        }

        /// <summary>
        /// Starts the continuous.
        /// </summary>
        public void StartContinuous()
        {
            if (!IsActive)
            {
                return;
            }

            if (ActiveCameraViewModel.Device == null || !ActiveCameraViewModel.Device.IsAlive)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableTitle", "Camera not Available"),
                                                               Localizer.Instance.GetGroupedString("LocateGeneralControl", "CameraNotAvailableMessage", "The selected camera is not available or not alive. Please choose a valid camera.")));
                return;
            }

            SetLightPathToActiveImagingDevice();
            this.cameraHelper.StartContinuousAcquisition(true);
        }

        /// <summary>
        /// Stops the continuous.
        /// </summary>
        public void StopContinuous()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }

            if (this.IsContinuousRunning)
            {
                this.cameraHelper.StopContinuousAcquisition();
            }
        }

        /// <summary>
        /// Applies the settings.
        /// </summary>
        public void ApplyHardwareSetting()
        {
            // Needs an active context, initialization, and a HardwareSetting as device manager,
            // which means the settings editor is active.
            if (!IsActive)
            {
                return;
            }

            HardwareSetting hardwareSetting = this.deviceManager as HardwareSetting;
            if (!this.isInitialized || hardwareSetting == null)
            {
                return;
            }

            if (Recorder.Instance.IsRecording)
            {
                RecordedAction recordedAction = new RecordedAction("ApplyHardwareSetting", RecordedActionType.SettingsExecution, hardwareSetting);
                Recorder.Instance.TryRecordAction(recordedAction);
            }

            // Sends the setting document to the hardware service after the action has been
            // recorded.
            hardwareSetting.ApplyToService();
        }

        /// <summary>
        /// Gets the hardware setting.
        /// </summary>
        public void GetHardwareSetting()
        {
            // Unlike ApplyHardwareSetting it does not require an active context. It fills the
            // setting document from the current hardware state.
            HardwareSetting hardwareSetting = this.deviceManager as HardwareSetting;
            if (!this.isInitialized || hardwareSetting == null)
            {
                return;
            }

            if (Recorder.Instance.IsRecording)
            {
                RecordedAction recordedAction = new RecordedAction("GetHardwareSetting", RecordedActionType.SettingsExecution, hardwareSetting);
                Recorder.Instance.TryRecordAction(recordedAction);
            }

            SettingsEditorViewModel.UpdateWithActualHardware(hardwareSetting);
        }

        /// <summary>
        /// Modifies the metadata for le.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        internal void ModifyMetadataForLE(ImageDocument imageDocument)
        {
            // Runs only in camera-only mode; the camera helper calls it through the delegate set
            // by SetModifyMetadataForLEDelegate.
            if (IsLEMode && imageDocument != null)
            {
                // Every instrument list is cleared first; the microscope reference is dropped
                // together with the microscope entries.
                if (imageDocument.Metadata.Information.Instrument.HasDichroics)
                {
                    imageDocument.Metadata.Information.Instrument.Dichroics.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasFilters)
                {
                    imageDocument.Metadata.Information.Instrument.Filters.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasFilterSets)
                {
                    imageDocument.Metadata.Information.Instrument.FilterSets.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasLightsheetCondensers)
                {
                    imageDocument.Metadata.Information.Instrument.LightsheetCondensers.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasLightSources)
                {
                    imageDocument.Metadata.Information.Instrument.LightSources.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasMicroscopes)
                {
                    imageDocument.Metadata.Information.Instrument.Microscopes.Clear();
                    imageDocument.Metadata.Information.Image.MicroscopeRef = null;
                }
                if (imageDocument.Metadata.Information.Instrument.HasOTFs)
                {
                    imageDocument.Metadata.Information.Instrument.OTFs.Clear();
                }
                if (imageDocument.Metadata.Information.Instrument.HasObjectives)
                {
                    imageDocument.Metadata.Information.Instrument.Objectives.Clear();
                } if (imageDocument.Metadata.Information.Instrument.HasTubeLenses)
                {
                    imageDocument.Metadata.Information.Instrument.TubeLenses.Clear();
                }

                // A single objective with a fixed ID is built from the LE view model's selection,
                // where GetAtValue maps the selected value to its display text.
                InstrumentObjectiveMetadata objective = new InstrumentObjectiveMetadata();
                objective.Id = "Objective:1";
                objective.Name = this.LEModeViewModel.Objectives.GetAtValue(this.LEModeViewModel.SelectedObjective).Text;
                objective.NominalMagnification = this.LEModeViewModel.SelectedObjective;
                imageDocument.Metadata.Information.Instrument.Objectives.Add(objective);

                // Old objective settings are cleared, then pointed at the new objective by its ID.
                imageDocument.Metadata.Information.Image.ObjectiveSettings.Clear();
                imageDocument.Metadata.Information.Image.ObjectiveSettings.ObjectiveRef.Id = objective.Id;

                // The tube lens comes from the selected optovar magnification and is referenced by
                // its fixed ID below.
                InstrumentTubeLensMetadata tubeLens = new InstrumentTubeLensMetadata();
                tubeLens.Id = "TubeLens:1";
                tubeLens.Name = this.LEModeViewModel.OptovarMagnifications.GetAtValue(this.LEModeViewModel.SelectedOptovarMagnification).Text;
                tubeLens.Magnification = this.LEModeViewModel.SelectedOptovarMagnification;
                imageDocument.Metadata.Information.Instrument.TubeLenses.Add(tubeLens);

                imageDocument.Metadata.Information.Image.TubeLensReferences.Clear();
                imageDocument.Metadata.Information.Image.TubeLensReferences.AddReference(tubeLens.Id);

                // Every channel receives the selected reflector text and the localized default
                // channel name as its contrast method.
                foreach (DimensionChannelMetadata channel in imageDocument.Metadata.Information.Image.Dimensions.Channels)
                {
                    channel.Reflector = this.LEModeViewModel.Reflectors.GetAtValue(this.LEModeViewModel.SelectedReflector).Text;
                    channel.ContrastMethod = Localizer.Instance.GetGroupedString("AcquisitionOptionsControl", "AcquisitionTabWithoutChannelDefaultChannelName", "Unspecified");
                }

                // Detectors are not cleared; each one has its adapter model and magnification
                // overwritten with the selected camera adapter.
                foreach (InstrumentDetectorMetadata detector in imageDocument.Metadata.Information.Instrument.Detectors)
                {
                    detector.DetectorAdapter.Manufacturer.Model = this.LEModeViewModel.CameraAdapters.GetAtValue(this.LEModeViewModel.SelectedCameraAdapter).Text;
                    detector.DetectorAdapter.Magnification = this.LEModeViewModel.SelectedCameraAdapter;
                }
            }
        }

        /// <summary>
        /// Acts only when no current hardware setting exists. It tries, in order: the last used
        /// file stored in the initialization settings, the first data file found, and a new
        /// document saved as HardwareSetting1 in the user documents subfolder.
        /// </summary>
        private static void LoadHardwareSettings()
        {
            IDocumentCollection docCollection = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings];
            if (docCollection == null || docCollection.CurrentItem == null)
            {
                string lastUsedHardwareSetting = InitializationSettings.Instance.GetValue("DocumentManager", "ActiveHardwareSetting", string.Empty);
                HardwareSetting setting = null;
                // A stored path that does not name an existing file falls through to the search.
                if (File.Exists(lastUsedHardwareSetting))
                {
                    HardwareSetting lastUsedSetting = new HardwareSetting();
                    lastUsedSetting.Open(lastUsedHardwareSetting);
                    setting = lastUsedSetting;
                }
                if (setting == null)
                {
                    DocumentInfoCollection documents = new HardwareSettingCollection().FindDataFiles();
                    if (documents.Count > 0)
                    {
                        HardwareSetting doc = new HardwareSetting();
                        doc.Open(documents[0].FileInfo.FullName);
                        setting = doc;
                    }
                }
                if (setting == null)
                {
                    HardwareSetting doc = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CreateNewItem() as HardwareSetting;
                    if (doc != null)
                    {
                        string[] extensions = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].GetSaveFileExtensions();
                        if (extensions != null && extensions.Length > 0)
                        {
                            // The file name takes the category's first save extension, and the
                            // document is used only if it can be saved under that name.
                            string fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), HardwareSettingCollection.SubFolder, "HardwareSetting1");
                            fileName = Path.ChangeExtension(fileName, extensions[0]);
                            if (doc.CanSaveAs(fileName))
                            {
                                doc.SaveAs(fileName);
                                setting = doc;
                            }
                        }
                    }
                }
                // When every source fails, the category is left without a current item.
                if (setting != null)
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].Add(setting);
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem = setting;
                }
            }
        }

        /// <summary>
        /// Stores the current setting's file name, or null when none is current, for
        /// LoadHardwareSettings to try on the next start.
        /// </summary>
        private static void SaveCurrentHardwareSetting()
        {
            string settingFile = null;
            if (ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem != null)
            {
                settingFile = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem.FileName;
            }
            InitializationSettings.Instance.SetValue("DocumentManager", "ActiveHardwareSetting", settingFile);
        }

        /// <summary>
        /// Manual EDF snaps run only while the manual EDF mode is on and the context is active.
        /// </summary>
        private void StartManualEDFSnap ()
        {
            if (!IsManualEDFRunning || !IsActive)
            {
                return;
            }
            this.SetLightPathToActiveImagingDevice();
            this.cameraHelper.StartManualEDFSnap();
        }

        private void StartManualEDFZStackSnap()
        {
            if( !IsManualEDFZStackRunning || !IsActive )
            {
                return;
            }
            this.SetLightPathToActiveImagingDevice();
            this.cameraHelper.StartManualEDFZStackSnap();
        }

        /// <summary>
        /// Cancels the light path, then stops the helper's MEDF snap without checking whether one
        /// runs.
        /// </summary>
        private void StopManualEDFSnap()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }
            this.cameraHelper.StopMEDFSnap();
        }

        private void StopManualEDFZStackSnap()
        {
            if (setLightPathFunction != null)
            {
                setLightPathFunction.Cancel();
            }
            this.cameraHelper.StopMEDFZStackSnap();
        }

        /// <summary>
        /// Can run repeatedly, for example on every microscope initialization, so the old device's
        /// handler is removed before the device is looked up again.
        /// </summary>
        private void InitializeAutoFocus()
        {
            // Unsubscribe if it is already initialized.
            if (this.autoFocus != null)
            {
                autoFocus.PropertyChanged -= new PropertyChangedEventHandler(AutoFocus_PropertyChanged);
            }

            // Called only after microscope initialization, so Microscope.Instance exists here.
            autoFocus = Microscope.Instance.GetDeviceById(ComponentIds.Autofocus) as Autofocus;

            if (autoFocus != null && autoFocus.IsAlive)
            {
                // The autofocus view model is created once and kept across reinitializations.
                if (this.AutofocusViewModel == null)
                {
                    this.AutofocusViewModel = new ImmediateAutofocusViewModel(this);
                    this.AutofocusViewModel.PropertyChanged += new PropertyChangedEventHandler(AutofocusViewModel_PropertyChanged);
                }

                if (this.ActiveCameraViewModel != null)
                {
                    // UseAcquisitionROI is always the inverse of IsAutoExposureFrameRectangleUsed;
                    // AutofocusViewModel_PropertyChanged and ActiveCameraViewModel_PropertyChanged
                    // mirror any later change in either direction.
                    this.AutofocusViewModel.UseAcquisitionROI = !this.ActiveCameraViewModel.IsAutoExposureFrameRectangleUsed;
                }

                this.autoFocus.PropertyChanged += new PropertyChangedEventHandler(AutoFocus_PropertyChanged);

                // Update availability.
                this.IsSoftwareAutofocusAvailable = autoFocus.IsSoftwareAutofocusAlive;
                this.IsHardwareAutofocusAvailable = autoFocus.IsHardwareAutofocusAlive;
                OnPropertyChanged("IsAutofocusRunning");
            }
            else
            {
                // Without a live autofocus device both availabilities are false, so the autofocus
                // buttons are hidden.
                this.IsSoftwareAutofocusAvailable = false;
                this.IsHardwareAutofocusAvailable = false;
            }

            LogDebugAutofocusParameters("InitializeAutoFocus()");
        }

        /// <summary>
        /// Reverses InitializeAutoFocus and also drops the autofocus view model, so the next
        /// initialization builds a fresh one.
        /// </summary>
        private void UninitializeAutoFocus()
        {
            if (this.autoFocus != null)
            {
                this.autoFocus.PropertyChanged -= new PropertyChangedEventHandler(AutoFocus_PropertyChanged);
                this.autoFocus = null;
            }

            if (this.AutofocusViewModel != null)
            {
                this.AutofocusViewModel.PropertyChanged -= new PropertyChangedEventHandler(AutofocusViewModel_PropertyChanged);
                this.AutofocusViewModel = null;
            }

            // Update availability.
            this.IsSoftwareAutofocusAvailable = false;
            this.IsHardwareAutofocusAvailable = false;
        }

        private void AutofocusViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UseAcquisitionROI", StringComparison.Ordinal) && this.ActiveCameraViewModel != null)
            {
                this.ActiveCameraViewModel.IsAutoExposureFrameRectangleUsed = !this.AutofocusViewModel.UseAcquisitionROI;
            }
        }

        #region Microscope events

        private void AutoFocus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualIsRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsAutofocusRunning");
            }
        }

        private void Microscope_ActiveImagingDeviceChanged(object sender, EventArgs e)
        {
            // Mirrors the manager's active device, or clears the selection when it has none.
            if (AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
            {
                this.SelectedImagingDevice = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId;
            }
            else
            {
                SelectedImagingDevice = null;
            }

            // If live is running, the light path is redirected to the newly active device.
            if (this.IsLiveRunning)
            {
                this.SetLightPathToActiveImagingDevice();
            }
        }

        /// <summary>
        /// Keeps ConfigurationChanged subscribed exactly once for each device in the collection:
        /// added and replacing devices are subscribed (removing first), replaced and removed
        /// devices are unsubscribed.
        /// </summary>
        private void ImmediateImagingDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    ImagingDevice imagingDevice = item as ImagingDevice;
                    if (imagingDevice != null)
                    {
                        imagingDevice.ConfigurationChanged -= new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                        imagingDevice.ConfigurationChanged += new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object item in e.OldItems)
                {
                    ImagingDevice imagingDevice = item as ImagingDevice;
                    if (imagingDevice != null)
                    {
                        imagingDevice.ConfigurationChanged -= new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                    }
                }
                foreach (object item in e.NewItems)
                {
                    ImagingDevice imagingDevice = item as ImagingDevice;
                    if (imagingDevice != null)
                    {
                        imagingDevice.ConfigurationChanged -= new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                        imagingDevice.ConfigurationChanged += new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    ImagingDevice imagingDevice = item as ImagingDevice;
                    if (imagingDevice != null)
                    {
                        imagingDevice.ConfigurationChanged -= new EventHandler<EventArgs>(ImmediateImagingDevice_ConfigurationChanged);
                    }
                }
            }

            // Any change in the collection recomputes availability and refreshes the live and
            // linking buttons.
            SetIsAnyImagingDeviceInitialized();
            OnPropertyChanged("IsLiveEnabled");
            OnPropertyChanged("CanLinkCamera");   
        }

        private void ImmediateImagingDevice_ConfigurationChanged(object sender, EventArgs e)
        {
            SetIsAnyImagingDeviceInitialized();
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
        {
            // The event's data tells whether the microscope became initialized or uninitialized.
            if (e.Data)
            {
                Initialize();
                InitializeAutoFocus();
            }
            else
            {
                Uninitialize();
                UninitializeAutoFocus();
            }
        }

        #endregion Microscope events

        private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three licence flags below affect this view model; other property names are
            // ignored.
            switch (e.PropertyName)
            {
                case "IsEnabledCamerasOnly":
                    SetModifyMetadataForLEDelegate();
                    OnPropertyChanged("IsLEMode");
                    OnPropertyChanged("IsSoftwareAutofocusAvailable");
                    break;
                case "IsEnabledAutofocus":
                    OnPropertyChanged("IsSoftwareAutofocusLicenseAvailable");
                    OnPropertyChanged("IsSoftwareAutofocusVisible");
                    OnPropertyChanged("IsAutofocusVisible");
                    break;
                case "IsEnabledManualExtendedFocus":
                    OnPropertyChanged("IsManualEDFAvailable");
                    break;
            }
        }

        private void Initialize()
        {
            // Uninitialize runs first, so handlers are never doubled and tasks still running are
            // stopped.
            Uninitialize();

            MicroscopeDeviceManager = DeviceManager.Instance;
            OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged += new PropertyChangedEventHandler(Microscope_PropertyChanged);
                DeviceManager.Instance.ServiceResponseAvailable += new EventHandler<ServiceResponseAvailableEventArgs>(ServiceRequest_StateChanged);
            }

            // Set before availability is recomputed, because IsAnyImagingDeviceInitialized needs
            // both flags.
            IsInitialized = true;

            OnPropertyChanged("IsActiveImagingDeviceAvailable");
            SetIsAnyImagingDeviceInitialized();
            OnPropertyChanged("IsLiveEnabled");
        }

        private void Uninitialize()
        {
            // Running tasks are stopped one by one, each only if it is reported running.
            if (this.IsAutofocusRunning)
            {
                StopAutoFocus();
            }
            if (this.IsAutoExposureRunning)
            {
                StopAutoExposure();
            }
            if (this.IsLiveRunning)
            {
                StopLive();
            }
            if (this.IsContinuousRunning)
            {
                StopContinuous();
            }
            if (this.IsSnapRunning)
            {
                StopSnap();
            }

            MicroscopeDeviceManager = null;
            OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= new PropertyChangedEventHandler(Microscope_PropertyChanged);
                DeviceManager.Instance.ServiceResponseAvailable -= new EventHandler<ServiceResponseAvailableEventArgs>(ServiceRequest_StateChanged);
            }

            IsInitialized = false;

            OnPropertyChanged("IsActiveImagingDeviceAvailable");
            // The field is reset directly; no device scan is needed while uninitialized.
            this.isAnyImagingDeviceAvailable = false;
            OnPropertyChanged("IsAnyImagingDeviceInitialized");
            OnPropertyChanged("IsLiveEnabled");
        }

        /// <summary>
        /// Test every device and set accordingly.
        /// </summary>
        private void SetIsAnyImagingDeviceInitialized()
        {
            // Stops at the first alive device; an empty collection leaves the flag false.
            this.isAnyImagingDeviceAvailable = false;
            foreach (ImagingDevice device in AcquisitionDeviceManager.Instance.ImagingDevices)
            {
                if (device.IsAlive)
                {
                    this.isAnyImagingDeviceAvailable = true;
                    break;
                }
            }

            OnPropertyChanged("IsAnyImagingDeviceInitialized");
        }

        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
            {
                OnPropertyChanged("MicroscopeConfiguration");
            }
        }
              
        private void ServiceRequest_StateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only "ServiceRequestState" responses are handled, and only when their state is
            // Error.
            if (e.Response.Id != "ServiceRequestState")
            {
                return;
            }
            ServiceRequestState state = e.Response.GetPayload<ServiceRequestState>();

            if (state != null && state.State == ServiceRequestStateType.Error)
            {
                // Invoke runs the handler synchronously on the WPF UI thread, since it stops tasks
                // and posts messages to the event log.
                System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        HandleErrorResponseFromService(state.ComponentId, state.Error);
                    }));
            }
        }

        // The string errorText is assumed to be a valid XmlDocument containing an ICamera.CameraTaskException object in its root.
        private void HandleErrorResponseFromService(string componentId, string errorText)
        {
            // Errors from either autofocus component are skipped here.
            if (componentId == ComponentIds.Autofocus.Id || componentId == ComponentIds.SoftwareAutofocus.Id)
            {
                // Error response of autofocus is already processed. No more handling required.
                // Prevent showing the autofocus error dialog twice.
                return;
            }

            CameraTaskException exception = null;
            // Text that does not parse as a camera task exception gets a generic message carrying
            // the component ID and the raw text.
            if (!CameraTaskException.TryParse(errorText, out exception))
            {
                // Otherwise display generic message.
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                                                               Localizer.Instance.GetStringFormat("ServiceResponses_GenericDeviceError", "The ZEN Service reported an error for device '{0}'.", componentId),
                                                               errorText));
                return;
            }

            CameraErrorCategories errorCategory = exception.ErrorCategory;

            // Only the Fatal category is handled; other categories are ignored. A fatal error
            // stops live, movie, manual EDF, snap and continuous.
            if (errorCategory == CameraErrorCategories.Fatal)
            {
                // Something went very wrong. Currently, only a disconnection is handled.
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning,
                                                               Localizer.Instance.GetStringFormat("ServiceResponses_DeviceDisconnected", "The device {0} was disconnected. Running tasks will be stopped.", componentId),
                                                               errorText));

                if (this.IsLiveRunning)
                {
                    this.StopLive();
                }
                this.StopMovie();
                this.StopManualEDF();
                if (this.IsSnapRunning)
                {
                    this.StopSnap();
                }
                if (this.IsContinuousRunning)
                {
                    this.StopContinuous();
                }
            }
        }

        private void AutoFocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            // A one-shot subscription: StartAutoFocus adds it again for each run.
            autoFocus.Completed -= new EventHandler<AutofocusFinishedEventArgs>(AutoFocus_Completed);

            if (!e.IsCanceled)
            {
                // Example: focus not found with an empty error text falls into the else branch, so
                // a snap is still taken unless live or continuous is running. A cancelled run
                // takes no snap.
                if (!e.FocusFound && !String.IsNullOrEmpty(e.Error))
                {
                    UserInformation userInformation = new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), e.Error);
                    LocalEventLog.Instance.Add(userInformation);
                }
                else if (!this.IsLiveRunning && !this.IsContinuousRunning)
                {
                    StartSnap();
                }
            }
            if (Recorder.Instance.IsRecording)
            {
                // Restores the lock saved when autofocus was started.
                Recorder.Instance.IsLocked = this.isRecorderLocked;
            }
        }

        private void ActiveCamera_AcquireSnapImageCompleted(object sender, SingleImageEventArgs e)
        {
            // One-shot: the handler removes itself and restores the IsAutoExposure flag saved by
            // StartAutoExposure.
            this.activeCameraViewModel.Device.AcquireSnapImageCompleted -= new EventHandler<SingleImageEventArgs>(ActiveCamera_AcquireSnapImageCompleted);
            this.activeCameraViewModel.IsAutoExposure = this.isAutoSnap;
            if (Recorder.Instance.IsRecording)
            {
                Recorder.Instance.IsLocked = this.isRecorderLocked;
            }
        }

        private void SetLightPathToActiveImagingDevice()
        {
            // Cancel running functions
            if (setLightPathFunction != null)
            {
                // A previous request is cancelled and forgotten before a new one is built.
                setLightPathFunction.Cancel();
                setLightPathFunction = null;
            }

            // Create new parameters in an asynchronous function
            ParameterCollectionGroup lightPath = new ParameterCollectionGroup();
            // The helper collects, from the active camera down and starting with an empty prefix,
            // the parameters needed to route the light path to it.
            LightPathHelper.RecursiveLightPathSetter(ActiveCameraViewModel.Device, string.Empty, lightPath);

            // There is something to do!
            if (lightPath.Count > 0)
            {
                // A request is sent only when there is something to change; otherwise
                // setLightPathFunction stays null.
                ServiceRequest request = new ServiceRequest("ImmediateExperimentViewModel", "ApplyParameterCollectionsSync", lightPath);
                setLightPathFunction = new HardwareFunction(request);
                setLightPathFunction.ExecuteAsync();
            }
        }

        private void ActiveCameraViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards or translates camera view model changes into this view model's own property
            // names.
            if (e.PropertyName.Equals("IsAutoExposureRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName.Equals("IsAdjustEnabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsAutoExposureEnabled");
            }
            else if (e.PropertyName.Equals("SlaveCamera", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsCameraLinked");
            }
            else if (e.PropertyName.Equals("IsDualCameraCalibration", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsDualCameraCalibration");
            }
            else if (e.PropertyName.Equals("IsDualCameraCalibrationEnabled", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsDualCameraCalibrationEnabled");
            }
            else if (e.PropertyName.Equals("IsAutoExposureFrameRectangleUsed", StringComparison.Ordinal))
            {
                // Keeps the autofocus ROI flag the inverse of the camera's frame-rectangle flag.
                if (this.AutofocusViewModel != null)
                {
                    this.AutofocusViewModel.UseAcquisitionROI = !this.ActiveCameraViewModel.IsAutoExposureFrameRectangleUsed;
                }
            }
            else if (e.PropertyName.Equals("Device", StringComparison.Ordinal) ||
                e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsActiveImagingDeviceAvailable");
            }
            else if( e.PropertyName.Equals("TotalMagnification", StringComparison.Ordinal))
            {
                // A magnification change updates the scaling of the continuous snap document.
                this.CameraHelper.UpdateScalingForContinuousSnapDocument();
            }
        }

        private void CameraHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names that match this class's properties are forwarded as they are;
            // IsContinuousAcquisitionRunning is renamed to IsContinuousRunning.
            if (e.PropertyName.Equals("IsLiveEnabled", StringComparison.Ordinal) ||
                e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal) ||
                e.PropertyName.Equals("IsSnapEnabled", StringComparison.Ordinal) ||
                e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName.Equals("IsContinuousAcquisitionRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsContinuousRunning");
            }
            else if (e.PropertyName.Equals("IsMEDFSnapRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged(e.PropertyName);
                // When a manual EDF snap finishes, the EDF model's timer is started again.
                if (!this.cameraHelper.IsMEDFSnapRunning && this.manualExtendedDepthOfFocusModel != null)
                {
                    this.manualExtendedDepthOfFocusModel.StartTimer();
                }
            }
            else if (e.PropertyName.Equals("IsMEDFZStackSnapRunning", StringComparison.Ordinal))
            {
                OnPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName.Equals("IsMDEFDocumentChlosed", StringComparison.Ordinal))
            {
                this.manualExtendedDepthOfFocusModel.StopManualEDF();
            }
            else if (e.PropertyName.Equals("IsMDEFZStackDocumentChlosed", StringComparison.Ordinal))
            {
                this.manualExtendedDepthOfFocusModel.StopManualEDFZStack();
            }
        }

        private void SetModifyMetadataForLEDelegate()
        {
            // The delegate is installed only in camera-only mode, so the helper skips metadata
            // changes otherwise.
            if (IsLEMode)
            {
                ImmediateCameraHelper.Instance.ModifyImageDocumentForLEDelegate = new Action<ImageDocument>(ModifyMetadataForLE);
            }
            else
            {
                ImmediateCameraHelper.Instance.ModifyImageDocumentForLEDelegate = null;
            }
        }

        private void Application_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Persists the current setting file name when the application closes.
            SaveCurrentHardwareSetting();
        }

        private void MovieRecorderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Also raises the combined flag that depends on the movie state.
            if (e.PropertyName == "IsMovieRunning")
            {
                OnPropertyChanged("IsMovieRunning");
                OnPropertyChanged("IsMovieOrManualEDFRuning");
            }
        }

        private void ManualExtendedDepthOfFocusModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Entering manual EDF splits the document area into two collections, makes the second
            // current and starts live. Leaving reverses this: stops live and the EDF snap, and
            // returns to one collection with the first current.
            if( e.PropertyName == "IsManualEDFRunning" )
            {
                if( this.IsManualEDFRunning )
                {
                    DocumentContainerArea.Instance.DocumentContainerCollectionCount = 2;
                    DocumentContainerArea.Instance.DocumentContainerCollection2.IsCurrentCollection = true;
                    this.StartLive();
                    this.cameraHelper.SetManualEDFRunning();
                }
                else
                {
                    this.StopLive();
                    this.StopManualEDFSnap();
                    this.cameraHelper.SetManualEDFNotRunning();
                    DocumentContainerArea.Instance.DocumentContainerCollectionCount = 1;
                    DocumentContainerArea.Instance.DocumentContainerCollection1.IsCurrentCollection = true;
                }
                OnPropertyChanged( "IsManualEDFRunning" );
                OnPropertyChanged( "IsMovieOrManualEDFRuning" );
            }
            else if( e.PropertyName == "TriggerManualEDFSnap" )
            {
                // The first collection is made current before the snap, so the result goes there
                // and live stays in the second.
                DocumentContainerArea.Instance.DocumentContainerCollection1.IsCurrentCollection = true;
                this.StartManualEDFSnap();
            }
            else if( e.PropertyName == "IsManualEDFZStackRunning" )
            {
                // The Z-stack mode follows the same container and live pattern as manual EDF,
                // using the Z-stack helper calls.
                if( this.IsManualEDFZStackRunning )
                {
                    DocumentContainerArea.Instance.DocumentContainerCollectionCount = 2;
                    DocumentContainerArea.Instance.DocumentContainerCollection2.IsCurrentCollection = true;
                    this.StartLive();
                    this.cameraHelper.SetManualEDFZStackRunning();
                }
                else
                {
                    this.StopLive();
                    this.StopManualEDFZStackSnap();
                    this.cameraHelper.SetManualEDFNotRunning();
                    DocumentContainerArea.Instance.DocumentContainerCollectionCount = 1;
                    DocumentContainerArea.Instance.DocumentContainerCollection1.IsCurrentCollection = true;
                }
                OnPropertyChanged( "IsManualEDFZStackRunning" );
                OnPropertyChanged( "IsMovieOrManualEDFRuning" );
            }
            else if( e.PropertyName == "ManualEDFZStackExtendedFocus" )
            {
                this.cameraHelper.ManualEDFZStackExtendedFocus();
            }
            else if( e.PropertyName == "TriggerManualEDFZStackSnap" )
            {
                DocumentContainerArea.Instance.DocumentContainerCollection1.IsCurrentCollection = true;
                this.StartManualEDFZStackSnap();
            }
        }

        private void LogDebugAutofocusParameters(string methodName)
        {
            // Logs each raw field next to its property, so the effect of camera-only masking and
            // licensing can be compared.
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: IsLEMode: {1}", methodName, this.IsLEMode);
                Log.DebugFormat("{0}: isSoftwareAutofocusAvailable (field): {1}", methodName, isSoftwareAutofocusAvailable);
                Log.DebugFormat("{0}: IsSoftwareAutofocusAvailable (property): {1}", methodName, this.IsSoftwareAutofocusAvailable);
                Log.DebugFormat("{0}: IsSoftwareAutofocusLicenseAvailable: {1}", methodName, this.IsSoftwareAutofocusLicenseAvailable);
                Log.DebugFormat("{0}: IsSoftwareAutofocusVisible: {1}", methodName, this.IsSoftwareAutofocusVisible);

                Log.DebugFormat("{0}: isHardwareAutofocusAvailable (field): {1}", methodName, this.isHardwareAutofocusAvailable);
                Log.DebugFormat("{0}: IsHardwareAutofocusAvailable (property): {1}", methodName, this.IsHardwareAutofocusAvailable);
                Log.DebugFormat("{0}: IsAutofocusVisible (property): {1}", methodName, this.IsAutofocusVisible);
            }
        }

        #endregion Methods
    }
}
