/*
 * Drives a step-by-step editor for a slide-scanner scan profile. InitializeCore unpacks the slide,
 * offline flag and profile passed through CustomData, clones the profile into WorkScanProfile,
 * allocates the hardware context and cameras, and registers the profile's experiments with the
 * shared TransactedExperimentViewModel. The six step objects call back into this class to move the
 * slide scanner and stage, start label or preview acquisitions through ScanManager, run tissue
 * detection and smart setup, and switch cameras. Many setters raise PropertyChanged for several
 * related names so that all step controls bound to this object refresh together. FinishWizardCore
 * writes the edited clone either into the slide's adapted profile or over the original profile
 * file. OnWizardClosing then restores camera trigger parameters, the active camera and the active
 * experiment, and releases the hardware context and every view model.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Acquisition.Controls;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Cameras.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Mtb.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.LM;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using DocumentContainer = global::Zenlelio.Micro.Application.DocumentContainer;

    /// <summary>
    /// Registered under the wizard key "ScanProfileWizard". As the hardware-context delegate it
    /// answers the context created in the constructor. Both delegate members accept every request:
    /// ActiveStateChanged does nothing and CanReleaseTo always returns true.
    /// </summary>
    [Wizard("ScanProfileWizard")]
    public sealed class ScanProfileWizard : WizardBase, IHardwareContextDelegate, IScanProfileWizard, IScanProfileWizardNavigation
    {
        /// <summary>
        /// The hardware context identifier
        /// </summary>
        private const string HardwareContextId = "ScanProfileWizard";
        /// <summary>
        /// Target longest edge, in pixels, of the navigation thumbnail. SetNavigationImageSize
        /// divides it by the larger preview-image dimension and caps the factor at 1. For example,
        /// a 4000-pixel-wide preview gives a factor of 0.1, while a 300-pixel preview stays at 1.
        /// </summary>
        private const double navigationImageThumbnailWidth = 400;

        /// <summary>
        /// Debug messages are wrapped in IsDebugEnabled checks throughout, so their format
        /// arguments are only evaluated when debug logging is on.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));

        #region field section

        /// <summary>
        /// Created in the constructor with this object as delegate and tagged with
        /// HardwareContextId, which is the id HardwareAllocator.Activate uses in
        /// InitializeDocumentContainer. OnWizardClosing releases it if it is still active, disposes
        /// it and sets it to null.
        /// </summary>
        private HardwareContext hardwareContext;
        /// <summary>
        /// The experiment that was active when the wizard started. It is deactivated during the
        /// run, and OnWizardClosing reactivates it only if no other experiment is active by then.
        /// </summary>
        private DocumentBase originallyActivatedExperiment;
        private DocumentContainer documentContainer;
        /// <summary>
        /// The step instances are created by InitializeWizardSteps and nulled at the end of
        /// OnWizardClosing. Members that call into them, such as StartTempLabelandPreview,
        /// StartTissueDetection, UseRACCoarse or the ScanManager handler, need InitializeCore to
        /// have run first.
        /// </summary>
        private ScanProfileWizardStepScanType scanProfileStepScanType;
        private ScanProfileWizardStepLabelScan scanProfileStepLabelScan;
        private ScanProfileWizardStepPreviewScan scanProfileStepPreviewScan;
        private ScanProfileWizardStepTissueDetection scanProfileStepTissueDetection;
        private ScanProfileWizardStepFocusMap scanProfileStepFocusMap;
        private ScanProfileWizardStepScan scanProfileStepScan;
        /// <summary>
        /// The step to move to after a preview acquisition finishes. ScanManager_PropertyChanged
        /// passes it to TryMoveToWizardStep once the preview image has been opened.
        /// </summary>
        private WizardStepBase followingStep;
        /// <summary>
        /// Both cameras are resolved in InitializeDocumentContainer from the profile's PreviewScan
        /// and PreScan experiments. SelectedCamera and IsFluorescense can replace them later.
        /// Closing disconnects both and sets them to null.
        /// </summary>
        private Camera cameraPreview;
        private Camera cameraScan;
        /// <summary>
        /// The imaging device that was active before the wizard started. OnWizardClosing makes it
        /// active again when it is not null.
        /// </summary>
        private Camera activeCameraBackup;
        /// <summary>
        /// Snapshots of every pool camera's target and actual parameter groups, taken before the
        /// wizard rewrites the trigger settings. OnWizardClosing reads the saved Trigger value from
        /// here to restore each camera, then clears the collection.
        /// </summary>
        private Collection<Camera> AcquisitionCamerasBackup;
        /// <summary>
        /// Id of the camera last bound through SelectedCamera. It is only updated when a pool
        /// camera with that id exists.
        /// </summary>
        private ComponentId selectedCamera;
        private CameraViewModel cameraViewModel;
        private StageViewModel stageViewModel;
        private ReflectedLightPrescanLampViewModel reflectedLightPrescanLampViewModel;
        private TransmittedLightPrescanLampViewModel transmittedLightPrescanLampViewModel;
        private SlideItem slideItem;
        private bool offlineMode;
        /// <summary>
        /// Editable clone of the profile. The caller's or the slide's profile object only changes
        /// in FinishWizardCore. It is disposed and nulled in OnWizardClosing.
        /// </summary>
        private ScanProfile workScanProfile;
        /// <summary>
        /// Set in InitializeDocumentContainer to a rectangle spanning the preview camera's maximum
        /// frame size.
        /// </summary>
        private Rect prescanCameraLiveROI;
        /// <summary>
        /// The label and preview ROIs are pixel rectangles. AdaptCommonData stores them as
        /// invariant strings in the profile fields for the current slide format.
        /// MoveStageToPosition and GetNavigationImagePositionFromStage use the preview ROI's origin
        /// and size to map between the navigation image and pixel coordinates.
        /// </summary>
        private Rect labelROIRect;
        private Rect prescanROIRect;
        private ImageDocument previewImage;
        private bool isPreviewImageAvailable;
        /// <summary>
        /// Cached navigation thumbnail. It is reset to null whenever PreviewImage changes, so the
        /// NavigationPreview getter rebuilds it on its next read.
        /// </summary>
        private BitmapSource navigationPreview;
        /// <summary>
        /// The last size passed to SetNavigationImageSize. GetNavigationImagePositionFromStage uses
        /// it to scale pixel positions into the navigation image, so it must be set before marker
        /// updates give sensible values.
        /// </summary>
        private Size navigationImageSize;
        private double navigationImagePositionX;
        private double navigationImagePositionY;
        private GraphicElementCollection workElementCollection;
        private GraphicLayerCollection workGraphicLayerCollection;
        private TransactedExperimentViewModel transactedExperimentViewModel;
        private FocusMapViewModel focusMapViewModel;
        private MultiMethodEdfViewModel edfViewModel;
        /// <summary>
        /// The normalized frame type. When no slide data was passed, 75x50 frames are recorded as
        /// Slide25x45mm, an unknown type as SlideUnknown, and a missing slide as SlotEmpty. With
        /// slide data it is the slide's own frame type.
        /// </summary>
        private SlideScannerTrayTypes currentSlideType;
        /// <summary>
        /// The slide at the scanner's current label or preview position, looked up only when no
        /// SlideData was passed in. Wherever SlideData is null, barcode, label image, tissue
        /// detection and stage mapping fall back to it.
        /// </summary>
        private SlideItem currentSlide;
        /// <summary>
        /// The temporary target path for a label or preview acquisition. After a preview it is
        /// replaced by ScanManager.ResultLocation. DeleteTempFiles removes the file at that path.
        /// </summary>
        private string tempImageFile;
        /// <summary>
        /// The constructor starts this at the fine focus map. FocusMapType's setter changes it and
        /// points the focus-map view model at the matching experiment.
        /// </summary>
        private PolluxExperimentType focusMapType;
        /// <summary>
        /// True when the slide had no adapted profile at start. InitializeCore then creates one
        /// from Profile2Use, and OnWizardClosed sets it back to null if the wizard was canceled.
        /// </summary>
        private bool slideWithoutAdaptedProfile;
        /// <summary>
        /// The camera target parameters of the current step. SelectedCamera writes
        /// AutomaticTriggerControl, Trigger and TriggerMode into it and pushes it to the chosen
        /// camera. OnWizardClosing clears it and sets it to null.
        /// </summary>
        private ParameterCollection cameraParameterCollectionofCurrentStep;
        /// <summary>
        /// The stage position saved by StoreCurrentStagePosition. (0, 0) means nothing is stored,
        /// and RestoreLastKnownStagePosition then moves to the preview ROI centre instead.
        /// </summary>
        private double storedStageX;
        private double storedStageY;
        private bool isAutoExposureActive;
        /// <summary>
        /// The wizard's half of AllConfigurationsSettled. It is false while a slide-scanner move
        /// started by EnsureRightStagePosition is in progress, and the settle handlers set it back
        /// to true.
        /// </summary>
        private bool allConfigurationsSettled;
        /// <summary>
        /// The focus-map experiments swapped out when UseRACCoarse or UseRACFine toggles. Toggling
        /// back reinstates them instead of loading another template.
        /// </summary>
        private HardwareExperiment storedFocusMapCoarse;
        private HardwareExperiment storedFocusMapFine;
        /// <summary>
        /// Experiments GetNewFocusMapExperiment registered or replaced. UnInitializeViewModels
        /// removes every entry from the shared experiment list on closing.
        /// </summary>
        private List<HardwareExperiment> generatedHardwareExperiments;
        private string lastGeneratedSnapImage;
        /// <summary>
        /// Read from ScanManager on first access and cached. AdjustTDSettings clears and refreshes
        /// the ScanManager list on closing, but this cached reference is kept.
        /// </summary>
        private PreScanSettingCollection tissueDetectionSettings;
        private PreScanSetting selectedTDSetting;
        /// <summary>
        /// While true, the next non-null SelectedTDSetting overwrites the chosen stored setting
        /// with the profile's current values instead of copying that setting into the profile.
        /// </summary>
        private bool newTDSettingCreation;
        private bool resetToNewNeccessary;
        /// <summary>
        /// The objective position chosen by ValidateObjectiveConfiguration or read while smart
        /// setup is running. It is written into the before-hardware setting when smart setup ends
        /// without an active objective entry.
        /// </summary>
        private string configuredObjectivePosition;
        private string configuredObjectiveName;
        /// <summary>
        /// The white-balance offset saved when the camera profile is switched on, and written back
        /// when it is switched off.
        /// </summary>
        private double applyCameraProfileWboffBackup;
        /// <summary>
        /// The preview camera's frame rectangle at start. FinishWizardCore and OnWizardClosing
        /// write it back.
        /// </summary>
        private Rect originalCameraFrame = default(Rect);
        /// <summary>
        /// Every image name reported through ImageDocumentDelegateHandler. DeleteTempFiles tries to
        /// delete each of them. The list is never cleared, so repeated calls retry the same paths.
        /// </summary>
        private List<string> generatedSnapImages = new List<string>();
        /// <summary>
        /// -1 means no default has been recorded yet. InitializeEdfViewModel stores the EDF
        /// parameter's original default the first time it overrides that default with 3.
        /// </summary>
        private int lengthscaleSystemDefault = -1;
        private int smoothingSystemDefault = -1;
        /// <summary>
        /// Starts enabled. Only the setter and getter are shown here, so its effect depends on the
        /// steps that read it.
        /// </summary>
        private bool tissueDetectionLiveUpdate = true;
        /// <summary>
        /// White balance saved when the camera profile is switched on. If the profile is switched
        /// off before it was ever switched on here, (1, 1, 1) is written back.
        /// </summary>
        private CameraWhiteBalanceValues applyCameraProfileWbBackup = new CameraWhiteBalanceValues(1, 1, 1);

        #endregion

        #region ctor

        /// <summary>
        /// Builds the wizard shell: the main control type, localized title, hardware context, step
        /// navigation modes and the default focus-map type. It also hooks the focus-map view model.
        /// No profile exists yet; that comes in InitializeCore.
        /// </summary>
        public ScanProfileWizard()
            : base(typeof(ScanProfileWizardMainControl), Localizer.Instance.GetString("ScanProfileWizard_WizardName", "Advanced Scan Profile Wizard"))
        {
            ObjectObserver.Instance.Register(this);

            // create a new context for this wizard        
            this.hardwareContext = new HardwareContext(false, this);

            if (this.hardwareContext != null)
            {
                this.hardwareContext.Id = HardwareContextId;
            }

            // Steps can only be reached with Next and Previous. They are shown grouped as a guided
            // walkthrough with a progress display.
            this.StepSelectionMode = WizardStepSelectionMode.NextAndPreviousOnly;
            this.StepsPresentationMode = WizardStepsPresentationMode.GuidedWalkThroughGrouped;
            this.ProgressMode = WizardProgressMode.Enabled;

            this.focusMapType = PolluxExperimentType.FocusMapFine;

            #region get access to transacted experimnets

            // Fetches the shared TransactedExperimentViewModel from the application object
            // dictionary. The wizard adds its experiments to that instance and removes them on
            // closing instead of creating its own view model.
            this.transactedExperimentViewModel = (TransactedExperimentViewModel)((ObjectDataProvider)ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data;

            #endregion

            #region subscribe to FocusMapViewModel PropertyChanged events

            // Reading FocusMapViewModel here creates it. The handler re-raises
            // AllConfigurationsSettled whenever the view model's own flag changes. OnWizardClosing
            // detaches it.
            this.FocusMapViewModel.PropertyChanged += this.FocusMapViewModel_PropertyChanged;

            #endregion
        }

        #endregion

        /// <summary>
        /// The experiment types of the focus map step.
        /// </summary>
        public enum PolluxExperimentType
        {
            /// <summary>
            /// Each value picks the profile experiment the focus-map view model edits:
            /// FocusMapExperiment, FocusMapFineExperiment or ScanExperiment (see FocusMapType). The
            /// numeric values themselves are not used in the shown code.
            /// </summary>
            FocusMapCoarse = 0,
            FocusMapFine = 1,
            Scan = 2,
        }

        #region public method section

        #region get hardware functions

        /// <summary>
        /// Gets the imaging devices pool
        /// </summary>
        public static ObservableCollection<Camera> AcquisitionCameras
        {
            // A new collection is built on every read, so callers may enumerate or modify it
            // without touching the device pool.
            get { return new ObservableCollection<Camera>(MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>()); }
        }

        /// <summary>
        /// Gets the imaging devices pool
        /// </summary>
        public static ObservableCollection<Camera> MountedAcquisitionCameras
        {
            get
            {
                // Same snapshot as AcquisitionCameras, without cameras whose configuration id
                // contains "CameraUnmounted". The loop walks backwards so RemoveAt does not skip
                // the entry that moves into the freed index.
                ObservableCollection<Camera> cameras = new ObservableCollection<Camera>(MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>());
                for (int index = cameras.Count - 1; index >= 0; index--)
                {
                    if (cameras[index].Configuration.Id.Contains("CameraUnmounted"))
                    {
                        cameras.RemoveAt(index);
                    }
                }

                return cameras;
            }
        }

        /// <summary>
        /// Gets the available resolutions.
        /// </summary>
        /// <value>The available resolutions.</value>
        public CameraItemCollection Resolutions
        {
            get
            {
                // Returns an empty collection rather than null when no camera is bound, so bound
                // lists always get an enumerable source.
                if (this.cameraViewModel.Device == null)
                {
                    return new CameraItemCollection();
                }

                return this.cameraViewModel.Device.Resolutions;
            }
        }

        /// <summary>
        /// Gets if the resolutions are available. The combobox is only for the fluorescence use case or the main profile step.
        /// </summary>
        /// <value>Is the resolution available.</value>
        public bool IsResolutionAvailable
        {
            get
            {
                // True only in the scan step, for non-fluorescence profiles, when a bound camera
                // reports that resolutions are available. Every other step hides the choice.
                if (!this.WorkScanProfile.IsFluorescense && this.CurrentStep is ScanProfileWizardStepScan && this.cameraViewModel.Device != null && this.cameraViewModel.Device.IsResolutionAvailable)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        /// <value>The resolution.</value>
        public int Resolution
        {
            get
            {
                if (this.cameraViewModel.Device == null)
                {
                    return 0;
                }
                return this.cameraViewModel.Device.Resolution;
            }

            set
            {
                // Without a bound camera the value is dropped and no change is raised. Otherwise
                // the camera is applied synchronously before the notification, so bindings read
                // back the device's value.
                if (this.cameraViewModel.Device == null)
                {
                    return;
                }
                this.cameraViewModel.Device.Resolution = value;

                this.cameraViewModel.Device.ApplySync(500);
                this.OnPropertyChanged("Resolution");
            }
        }

        /// <summary>
        /// Gets the imaging devices pool
        /// </summary>
        public static ObservableCollection<Camera> LocateCameras
        {
            // Reads AcquisitionDeviceManager instead of the multi-imaging pool and yields an empty
            // list while no Microscope instance exists. SetRightCameraPort uses this list to reach
            // a camera's observation path.
            get { return Microscope.Instance != null ? new ObservableCollection<Camera>(AcquisitionDeviceManager.Instance.ImagingDevices.OfType<Camera>()) : new ObservableCollection<Camera>(); }
        }

        public ScanProfileWizardStepTissueDetection ScanProfileWizardStepTissueDetection
        {
            get
            {
                return this.scanProfileStepTissueDetection;
            }
        }
        #endregion

        #region DocumentContainer section

        /// <summary>
        /// Gets the document container.
        /// </summary>
        /// <value>The document container.</value>
        public DocumentContainer DocumentContainer
        {
            get
            {
                return this.documentContainer;
            }

            set
            {
                // Raising HasDocumentContainer as well keeps bindings on that derived flag in step
                // with the container.
                if (this.documentContainer != value)
                {
                    this.documentContainer = value;
                    this.OnPropertyChanged("DocumentContainer");
                    this.OnPropertyChanged("HasDocumentContainer");
                }
            }
        }

        /// <summary>
        /// Gets the flag, if a document contaier has been initialized.
        /// </summary>
        /// <value>If a document contaier has been initialized.</value>
        public bool HasDocumentContainer
        {
            get
            {
                return this.DocumentContainer != null;
            }
        }

        #endregion

        #region offline mode section

        /// <summary>
        /// To distinguish, if the wizard is used in online or offline use case. This information comes from the tool chain.
        /// </summary>
        public bool IsOfflineMode
        {
            get
            {
                // Set once in InitializeCore from the second item of CustomData. It has no setter,
                // so it cannot change during a run.
                return this.offlineMode;
            }
        }
        #endregion

        #region IsAutoExposureActive

        public bool IsAutoExposureActive
        {
            get
            {
                return this.isAutoExposureActive;
            }

            set
            {
                this.isAutoExposureActive = value;
                this.OnPropertyChanged("IsAutoExposureActive");
            }
        }

        #endregion

        #region TD settings list

        /// <summary>
        /// Gets the calculated TissueDetection settings of all prescan settings with valid settings from ScanManager.
        /// </summary>
        public PreScanSettingCollection TissueDetectionSettings
        {
            get
            {
                // Loaded lazily. The change notification is raised inside the getter on the first
                // read only.
                if (this.tissueDetectionSettings == null)
                {
                    this.tissueDetectionSettings = ScanManager.Instance.TissueDetectionSettings;
                    this.OnPropertyChanged("TissueDetectionSettings");
                }

                return this.tissueDetectionSettings;
            }
        }

        /// <summary>
        /// Gets or sets the actual selected TissueDetectionSetting.
        /// </summary>
        public PreScanSetting SelectedTDSetting
        {
            get
            {
                return this.selectedTDSetting;
            }

            set
            {
                // The field is always updated, even for null. With NewTDSettingCreation set, the
                // chosen entry is overwritten from the profile's current tissue-detection values
                // and saved, and the flag drops so only that one selection does this. Otherwise a
                // selection that differs from the profile's settings is assigned to the profile.
                // An equal selection leaves the profile's object untouched.
                this.selectedTDSetting = value;

                if (value != null)
                {
                    if (this.NewTDSettingCreation)
                    {
                        this.NewTDSettingCreation = false;
                        this.selectedTDSetting.SetupFrom(this.WorkScanProfile.TissueDetectionSettings);
                        this.selectedTDSetting.Save();
                    }
                    else if (!this.selectedTDSetting.Equals(this.WorkScanProfile.TissueDetectionSettings))
                    {
                        this.WorkScanProfile.TissueDetectionSettings = this.selectedTDSetting;
                    }
                }

                this.OnPropertyChanged("SelectedTDSetting");
            }
        }

        #endregion

        #region ViewInfos

        /// <summary>
        /// Gets the view infos from the document container.
        /// </summary>
        /// <value>The view infos from the document container.</value>
        public ViewInfoCollection ViewInfos
        {
            get
            {
                // Null until a document container is assigned.
                if (this.DocumentContainer == null)
                {
                    return null;
                }

                return this.DocumentContainer.ViewInfos;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the following step after scan preview (only in fluorescense mode).
        /// </summary>
        /// <value>The following step.</value>
        public WizardStepBase FollowingStep
        {
            get
            {
                return this.followingStep;
            }

            set
            {
                this.followingStep = value;
            }
        }

        #region TransactedExperimentVM section

        /// <summary>
        /// Gets an instance of a TransactedExperimentViewModel.
        /// </summary>
        /// <value>The instance of a TransactedExperimentViewModel.</value>
        public TransactedExperimentViewModel TransactedExperimentVM
        {
            get
            {
                return this.transactedExperimentViewModel;
            }
        }
        #endregion

        #region get/set selected camera

        /// <summary>
        /// Gets or sets the current camera.
        /// </summary>
        /// <value>The current camera.</value>
        public ComponentId CurrentCamera
        {
            get
            {
                return this.SelectedCamera;
            }

            set
            {
                // Routes the new camera to the current step's SetNewCamera. The focus-map, scan
                // and preview steps handle it. In any other step the value is ignored. The getter
                // simply returns SelectedCamera.
                WizardStepBase currentStep = this.CurrentStep;
                if (currentStep is ScanProfileWizardStepFocusMap)
                {
                    ScanProfileWizardStepFocusMap step = currentStep as ScanProfileWizardStepFocusMap;
                    step.SetNewCamera(value);
                }
                else if (currentStep is ScanProfileWizardStepScan)
                {
                    ScanProfileWizardStepScan step = currentStep as ScanProfileWizardStepScan;
                    step.SetNewCamera(value);
                }
                else if (currentStep is ScanProfileWizardStepPreviewScan)
                {
                    ScanProfileWizardStepPreviewScan step = currentStep as ScanProfileWizardStepPreviewScan;
                    step.SetNewCamera(value);
                }
            }
        }
        /// <summary>
        /// Gets or sets the Selected Camera.
        /// </summary>
        /// <value>The Selected Camera.</value>
        public ComponentId SelectedCamera
        {
            get
            {
                return this.selectedCamera;
            }

            set
            {
                // Both cameras leave live mode before anything is rebound. For the scan camera the
                // code also waits 500 ms and switches the trigger pulse generator off. It passes
                // false, so the focus-map experiment stays attached.
                if (this.CameraScan.IsLiveRunning)
                {
                    this.CameraScan.StopLive();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizard: SelectedCamera: StopLive for CameraScan");
                    }

                    System.Threading.Thread.Sleep(500);
                    this.StopTriggeredContinuousCamera(false);
                }

                if (this.CameraPreview.IsLiveRunning)
                {
                    this.CameraPreview.StopLive();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizard: SelectedCamera: StopLive for CameraPreview!");
                    }
                }

                // An empty id, or an id no pool camera carries, leaves the binding unchanged, but
                // live has already been stopped above.
                if (!ComponentId.IsNullOrEmpty(value))
                {
                    foreach (Camera camera in AcquisitionCameras)
                    {
                        if (camera.ComponentId == value)
                        {
                            // Auto exposure starts enabled for any new camera. The scan branch
                            // below withdraws it again when the camera runs triggered.
                            this.CameraViewModel.IsAutoExposureAllowed = true;

                            this.CameraViewModel.Device = camera;
                            this.selectedCamera = value;

                            #region handling for camera preview
                            // Component ids containing this marker string are treated as the
                            // preview camera and started in untriggered live. Every other camera
                            // becomes the scan camera.
                            if (value.Contains("AVTGuppy"))
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("ScanProfileWizard: SelectedCamera: {0}", camera.Name);
                                }

                                this.CameraPreview = camera;

                                #region adjust general camera settings (set always to false synchron, if camera available)
                                // Same resynchronize, connect and ApplyAll sequence as in the scan
                                // branch below, but the step's trigger parameters are left as they
                                // are for the preview camera.
                                ParameterCollectionGroup groupPrel = new ParameterCollectionGroup();

                                foreach (Parameter p in this.CameraParameterCollection)
                                {
                                    p.Status = ParameterStatus.Valid;
                                }

                                groupPrel.Add(this.CameraParameterCollection);
                                this.CameraPreview.ResynchronizeActualParameters(groupPrel);
                                this.CameraPreview.ResynchronizeInternal();

                                // Connects on demand and logs a warning, so ApplyAll and StartLive
                                // reach the device.
                                if (!this.CameraPreview.IsConnected)
                                {
                                    log.WarnFormat("ScanProfileWizard: SelectedCamera: {0} camera not connected!", this.CameraPreview.Name);
                                    this.CameraPreview.Connect();
                                }

                                this.CameraPreview.ApplyAll();
                                #endregion

                                this.CameraPreview.StartLive();
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("ScanProfileWizard: SelectedCamera: StartLive!");
                                }
                            }
                            else
                            {
                                #region handling for camera scan
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("ScanProfileWizard: SelectedCamera: {0}", camera.Name);
                                }

                                // The field is assigned directly because CameraScan has no setter.
                                // Its ComponentId is also passed to the focus-map view model,
                                // which uses it for triggered focus runs.
                                this.cameraScan = camera;
                                this.FocusMapViewModel.CameraScanComponentId = camera.ComponentId;

                                // TriggeredCamera depends on the current step, so rebinding the
                                // same camera in another step can yield the opposite trigger
                                // setup.
                                bool isCameraTriggered = this.TriggeredCamera;

                                // Auto exposure and automatic trigger control are both set to the
                                // inverse of triggered use. For example, in the scan step of a
                                // non-fluorescence profile both end up false.
                                this.CameraViewModel.IsAutoExposureAllowed = !isCameraTriggered;
                                Parameter p1 = this.CameraParameterCollection.Find("AutomaticTriggerControl");
                                if (p1 != null)
                                {
                                    p1.SetValue(!isCameraTriggered);
                                }
                                else
                                {
                                    p1 = new Parameter("AutomaticTriggerControl", !isCameraTriggered);
                                    this.CameraParameterCollection.Add(p1);
                                }

                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("ScanProfileWizard: SelectedCamera: AutomaticTriggerControl set to {0}!", p1.ToBooleanValue(isCameraTriggered));
                                }

                                // An existing Trigger entry is set to the triggered state of the
                                // current step.
                                p1 = this.CameraParameterCollection.Find("Trigger");
                                if (p1 != null)
                                {
                                    p1.SetValue(isCameraTriggered);
                                    if (log.IsDebugEnabled)
                                    {
                                        log.DebugFormat("ScanProfileWizard: SelectedCamera: TriggerParameterKey set to {0}!", p1.ToBooleanValue(!isCameraTriggered));
                                    }
                                }
                                else
                                {
                                    p1 = new Parameter("Trigger", !isCameraTriggered);
                                    this.CameraParameterCollection.Add(p1);
                                }

                                // Triggered use also needs a TriggerMode entry. Its value is
                                // chosen by matching the camera model string against four known
                                // model names. Any other model keeps the entry's existing value,
                                // which is 0 when the entry was just added.
                                if (isCameraTriggered)
                                {
                                    p1 = this.CameraParameterCollection.Find("TriggerMode");
                                    if (p1 == null)
                                    {
                                        p1 = new Parameter("TriggerMode", 0);
                                        this.CameraParameterCollection.Add(p1);
                                    }

                                    if (p1 != null)
                                    {
                                        if (camera.Configuration.Model.Contains("Hitachi"))
                                        {
                                            p1.SetValue(2);
                                        }
                                        else if (camera.Configuration.Model.Contains("CydaViaMR"))
                                        {
                                            p1.SetValue(1);
                                        }
                                        else if (camera.Configuration.Model.Contains("CydaViaIC"))
                                        {
                                            p1.SetValue(0);
                                        }
                                        else if (camera.Configuration.Model.Contains("C11440"))
                                        {
                                            p1.SetValue(3);
                                        }

                                        if (log.IsDebugEnabled)
                                        {
                                            log.DebugFormat("ScanProfileWizard: SelectedCamera: TriggerModeParameterKey set to {0}!", p1.ToInt32Value(4));
                                        }
                                    }
                                }

                                // set camera always to false synchron, if camera available (otherwise get methods didn't called for actual values!!)
                                ParameterCollectionGroup group = new ParameterCollectionGroup();

                                foreach (Parameter p in this.CameraParameterCollection)
                                {
                                    p.Status = ParameterStatus.Valid;
                                }

                                group.Add(this.CameraParameterCollection);
                                // The group built from the step's parameters becomes the camera's
                                // actual state before ApplyAll pushes the target values.
                                this.CameraScan.ResynchronizeActualParameters(group);
                                this.CameraScan.ResynchronizeInternal();

                                if (!this.CameraScan.IsConnected)
                                {
                                    log.WarnFormat("ScanProfileWizard: SelectedCamera: {0} camera not connected!", this.CameraScan.Name);
                                    this.CameraScan.Connect();
                                }

                                this.CameraScan.ApplyAll();
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("ScanProfileWizard: SelectedCamera: ApplyAll for {0}!", this.CameraScan.Name);
                                }

                                // A triggered camera needs the pulse generator configured and
                                // running before live starts. An untriggered scan camera is not
                                // put into live here at all.
                                if (isCameraTriggered)
                                {
                                    this.ConfigureAndStartTriggeredLiveMode(this.cameraScan);
                                    this.CameraScan.StartLive();
                                    if (log.IsDebugEnabled)
                                    {
                                        log.Debug("ScanProfileWizard: SelectedCamera: StartLive with triggered camera!");
                                    }
                                }
                                #endregion
                            }
                            #endregion

                            // Moves the camera port changer to the mirror position that feeds the
                            // newly bound camera (see SetRightCameraPort).
                            this.SetRightCameraPort();

                            // forward events        
                            this.OnPropertyChanged("SelectedCamera");
                            this.OnPropertyChanged("UsedCamera");
                            this.OnPropertyChanged("IsMonochromeCamera");
                            this.OnPropertyChanged("IsApplyCameraProfile");
                            this.OnPropertyChanged("IsPreviewCamera");
                            this.OnPropertyChanged("TriggeredCamera");
                            this.OnPropertyChanged("CurrentCamera");
                            this.OnPropertyChanged("IsResolutionAvailable");
                            this.OnPropertyChanged("Resolutions");

                            // Only the first pool camera with a matching id is used.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera target ParameterCollection.
        /// </summary>
        /// <value>The camera target ParameterCollection.</value>
        public ParameterCollection CameraParameterCollection
        {
            get
            {
                return this.cameraParameterCollectionofCurrentStep;
            }

            set
            {
                this.cameraParameterCollectionofCurrentStep = value;
            }
        }
        #endregion

        #region get camera settings

        /// <summary>
        /// Gets the CameraViewModel.
        /// </summary>
        /// <value>The CameraViewModel.</value>
        public CameraViewModel CameraViewModel
        {
            get
            {
                // Created lazily. OnWizardClosing disconnects its device, disposes it and sets it
                // to null, and a read after that creates a fresh, unbound view model.
                if (this.cameraViewModel == null)
                {
                    this.cameraViewModel = new CameraViewModel();
                }

                return this.cameraViewModel;
            }
        }

        #region apply camera settings

        /// <summary>
        /// Gets or sets flag if camera profile should be applied.
        /// </summary>
        public bool ApplyCameraProfile
        {
            get
            {
                return this.CameraViewModel != null && this.CameraViewModel.Device != null && this.CameraViewModel.Device.ApplyCameraProfile;
            }

            set
            {
                // Acts only on a real change of a bound camera, and only when the profile file
                // exists. For a missing file it logs, shows a warning box and re-raises
                // IsApplyCameraProfile so that bindings reread the unchanged state.
                if (this.CameraViewModel != null && this.CameraViewModel.Device != null && this.CameraViewModel.Device.ApplyCameraProfile != value)
                {
                    if (File.Exists(this.CameraProfile))
                    {
                        // Switching the profile on saves the current white balance and offset,
                        // resets the white balance and zeroes the offset. Switching it off writes
                        // the saved pair back. The device flag is applied synchronously only after
                        // this.
                        if (value)
                        {
                            this.applyCameraProfileWbBackup = this.CameraViewModel.WhiteBalance;
                            this.applyCameraProfileWboffBackup = this.CameraViewModel.WhiteBalanceOffset;
                            this.CameraViewModel.ResetWhiteBalance();
                            this.CameraViewModel.WhiteBalanceOffset = 0.0;
                        }
                        else
                        {
                            this.CameraViewModel.WhiteBalance = this.applyCameraProfileWbBackup;
                            this.CameraViewModel.WhiteBalanceOffset = this.applyCameraProfileWboffBackup;
                        }

                        this.CameraViewModel.Device.ApplyCameraProfile = value;
                        this.CameraViewModel.Device.ApplySync(500);
                        this.OnPropertyChanged("ApplyCameraProfile");
                        this.OnPropertyChanged("IsApplyCameraProfile");
                    }
                    else
                    {
                        log.ErrorFormat("File {0} did not exist.", this.CameraProfile);
                        ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScanProfileWizard_FileNotFound", "File '{0}' not found.", this.CameraProfile), Localizer.Instance.GetString("ScanProfileWizard_Warning", "Warning!"), MessageBoxButton.OK);
                        this.OnPropertyChanged("IsApplyCameraProfile");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera profile.
        /// </summary>
        /// <value>The camera profile.</value>
        public string CameraProfile
        {
            get
            {
                // Returns an empty string instead of null, so File.Exists in ApplyCameraProfile
                // and the IsCameraProfile check never receive null from here.
                if (this.CameraViewModel.Device != null && this.CameraViewModel.Device.CameraProfile != null)
                {
                    return this.CameraViewModel.Device.CameraProfile;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                // The device's profile is only replaced when it already holds a non-null value
                // that differs from the new one. It is then applied synchronously, and both
                // CameraProfile and IsCameraProfile are raised.
                if (this.CameraViewModel.Device.CameraProfile != null && this.CameraViewModel.Device.CameraProfile != value)
                {
                    this.CameraViewModel.Device.CameraProfile = value;
                    this.CameraViewModel.Device.ApplySync(500);
                    this.OnPropertyChanged("CameraProfile");
                    this.OnPropertyChanged("IsCameraProfile");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether camera is monochrome.
        /// </summary>
        public bool IsMonochromeCamera
        {
            get
            {
                // Reported as monochrome when no view model exists. Otherwise it is the inverse of
                // whether the camera offers a color mode.
                return this.CameraViewModel == null ? true : !this.CameraViewModel.IsColorModeAvailable;
            }
        }
        #endregion

        /// <summary>
        /// Gets if a camera profile is set.
        /// </summary>
        public bool IsCameraProfile
        {
            get
            {
                // True when no camera is bound. Otherwise it is true only when the bound camera
                // has a non-empty profile path.
                return this.CameraViewModel == null || this.CameraViewModel.Device == null ? true : !string.IsNullOrEmpty(this.CameraViewModel.Device.CameraProfile);
            }
        }

        /// <summary>
        /// Gets if apply camera profile is set.
        /// </summary>
        public bool IsApplyCameraProfile
        {
            get
            {
                // True when no camera is bound or when the bound camera's profile is not applied.
                // For a bound camera it is therefore the inverse of ApplyCameraProfile.
                return this.CameraViewModel == null || this.CameraViewModel.Device == null ? true : this.CameraViewModel.Device.ApplyCameraProfile == false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Selected Camera is a Preview camera.
        /// </summary>
        public bool IsPreviewCamera
        {
            // The same marker-string test SelectedCamera uses to route a camera into the preview
            // branch.
            get { return this.CameraViewModel != null && this.CameraViewModel.Device != null && this.CameraViewModel.Device.ComponentId.Contains("AVTGuppy"); }
        }

        #region get FocusMapViewModel

        /// <summary>
        /// Gets the FocusMapViewModel.
        /// </summary>
        /// <value>The FocusMapViewModel.</value>
        public FocusMapViewModel FocusMapViewModel
        {
            get
            {
                // Created on first use and shared by every step until OnWizardClosing disposes it
                // and sets the field to null.
                return this.focusMapViewModel ?? (this.focusMapViewModel = new FocusMapViewModel());
            }
        }

        #endregion

        #region get/set CameraPreview
        /// <summary>
        /// Gets or sets CameraPreview.
        /// </summary>
        /// <value>The CameraPreview.</value>
        public Camera CameraPreview
        {
            get
            {
                return this.cameraPreview;
            }

            set
            {
                // Raises only on a real change. SelectedCamera assigns through here, while
                // InitializeDocumentContainer sets the field directly without notification.
                if (this.cameraPreview != value)
                {
                    this.cameraPreview = value;
                    this.OnPropertyChanged("CameraPreview");
                }
            }
        }

        /// <summary>
        /// Gets CameraScan.
        /// </summary>
        /// <value>The CameraScan.</value>
        public Camera CameraScan
        {
            get
            {
                return this.cameraScan;
            }
        }

        public int WhiteValue
        {
            get
            {
                int whiteValue;
                // Full-scale count for the bit depth of the scan camera when the profile makes a
                // prescan preview, otherwise of the preview camera. For example, 12 valid bits
                // give 2^12 = 4096. It needs both WorkScanProfile and the chosen camera to be set.
                if (this.WorkScanProfile.MakePrescanPreview)
                {
                    whiteValue = (int)Math.Pow(2, this.CameraScan.ValidBits);
                }
                else
                {
                    whiteValue = (int)Math.Pow(2, this.CameraPreview.ValidBits);
                }

                return whiteValue;
            }
        }
        #endregion

        #region TissueDetection section

        /// <summary>
        /// Gets or sets flag, if a new TissueDetection setting should be created.
        /// </summary>
        public bool NewTDSettingCreation
        {
            get
            {
                return this.newTDSettingCreation;
            }

            set
            {
                this.newTDSettingCreation = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tissue detection should be made if an image document available and the tissue detection settings have been changed.
        /// </summary>
        public bool TissueDetectionLiveUpdate
        {
            get
            {
                return this.tissueDetectionLiveUpdate;
            }

            set
            {
                this.tissueDetectionLiveUpdate = value;

                this.OnPropertyChanged("TissueDetectionLiveUpdate");
            }
        }
        #endregion

        /// <summary>
        /// Gets/sets a flag indicating whether it is nessessary to reset slide data to new. Can be used to display hints to the user.
        /// </summary>
        public bool ResetToNewNeccessary
        {
            get
            {
                return this.resetToNewNeccessary;
            }

            set
            {
                this.resetToNewNeccessary = value;
            }
        }

        #region get viewmodel for stage and lamps

        /// <summary>
        /// Gets the StageViewModel.
        /// </summary>
        /// <value>The StageViewModel.</value>
        public StageViewModel StageViewModel
        {
            get
            {
                // Created on first read, bound to the device at location "MTBStage" and connected.
                // Later reads reuse it until OnWizardClosing disconnects and disposes it.
                if (this.stageViewModel == null)
                {
                    this.stageViewModel = new StageViewModel();
                    this.stageViewModel.Device = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
                    this.stageViewModel.Device.ConnectComplete();
                }

                return this.stageViewModel;
            }
        }

        /// <summary>
        /// Gets the ReflectedLightPrescanLampViewModel.
        /// </summary>
        /// <value>The ReflectedLightPrescanLampViewModel.</value>
        public ReflectedLightPrescanLampViewModel ReflectedLightPrescanLampViewModel
        {
            get
            {
                // Same lazy pattern for the reflected-light prescan lamp at location
                // "MTBRLPrescanLamp". It is disposed, but not disconnected, on closing.
                if (this.reflectedLightPrescanLampViewModel == null)
                {
                    this.reflectedLightPrescanLampViewModel = new ReflectedLightPrescanLampViewModel();
                    this.reflectedLightPrescanLampViewModel.Device = Microscope.Instance.GetDeviceByLocation("MTBRLPrescanLamp") as ReflectedLightPrescanLamp;
                    this.reflectedLightPrescanLampViewModel.Device.ConnectComplete();
                }

                return this.reflectedLightPrescanLampViewModel;
            }
        }

        /// <summary>
        /// Gets the TransmittedLightPrescanLampViewModel.
        /// </summary>
        /// <value>The TransmittedLightPrescanLampViewModel.</value>
        public TransmittedLightPrescanLampViewModel TransmittedLightPrescanLampViewModel
        {
            get
            {
                // Same lazy pattern for the transmitted-light prescan lamp at location
                // "MTBTLPrescanLamp".
                if (this.transmittedLightPrescanLampViewModel == null)
                {
                    this.transmittedLightPrescanLampViewModel = new TransmittedLightPrescanLampViewModel();
                    this.transmittedLightPrescanLampViewModel.Device = Microscope.Instance.GetDeviceByLocation("MTBTLPrescanLamp") as TransmittedLightPrescanLamp;
                    this.transmittedLightPrescanLampViewModel.Device.ConnectComplete();
                }

                return this.transmittedLightPrescanLampViewModel;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the scan profile for editing.
        /// </summary>
        /// <value>The scan profile.</value>
        public ScanProfile WorkScanProfile
        {
            get
            {
                return this.workScanProfile;
            }

            set
            {
                // A null value is ignored and the previous profile stays. InitializeEdfViewModel
                // reads the new profile's common data, so it must run after the assignment.
                if (value != null)
                {
                    this.workScanProfile = value;
                    this.InitializeEdfViewModel(); // keep order of source code lines
                }
            }
        }

        public MultiMethodEdfViewModel EdfViewModel
        {
            get
            {
                // Created lazily, and loaded from the profile only when PostProcessEDF is on.
                // InitializeEdfViewModel itself reads EdfViewModel. So the first call from the
                // WorkScanProfile setter creates the model here, loads it through a nested
                // InitializeEdfViewModel call when PostProcessEDF is on, and is then loaded again
                // by the outer call.
                if (this.edfViewModel == null)
                {
                    this.edfViewModel = new MultiMethodEdfViewModel();

                    if (this.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
                    {
                        this.InitializeEdfViewModel();
                    }
                }

                return this.edfViewModel;
            }

            set
            {
                // A null value is ignored. The change notification fires only for a non-null
                // assignment.
                if (value != null)
                {
                    this.edfViewModel = value;
                    this.OnPropertyChanged("EdfViewModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the tissue detection mode.
        /// </summary>
        public TissueDetectionModes TissueDetectionMode
        {
            get
            {
                return this.WorkScanProfile.TissueDetectionMode;
            }

            set
            {
                // The mode feeds several derived properties: method text, automatic flag, marker
                // recognition, prescan preview and both RAC flags. All of them are raised
                // together.
                if (this.WorkScanProfile.TissueDetectionMode != value)
                {
                    this.WorkScanProfile.TissueDetectionMode = value;

                    this.OnPropertyChanged("TissueDetectionMode");
                    this.OnPropertyChanged("TissueDetectionMethod");
                    this.OnPropertyChanged("UseAutomaticTissueDetection");
                    this.OnPropertyChanged("IsMarkerRecognition");
                    this.OnPropertyChanged("MakePrescanPreview");
                    this.OnPropertyChanged("UseRACCoarse");
                    this.OnPropertyChanged("UseRACFine");
                }
            }
        }

        /// <summary>
        /// Gets the actual selected tissue detection method.
        /// </summary>
        public string TissueDetectionMethod
        {
            get
            {
                // Localized display text for the method. An unlisted method value yields the
                // localized "Unknown".
                switch (this.WorkScanProfile.TissueDetectionMethod)
                {
                    case TissueDetectionMethods.ThresholdBased:
                        {
                            return Localizer.Instance.GetString("ScanProfileWizard_TDMethodThreshold", "Threshold based");
                        }

                    case TissueDetectionMethods.MarkerRecognition:
                        {
                            return Localizer.Instance.GetString("ScanProfileWizard_TDMethodMarker", "Marker recognition");
                        }

                    case TissueDetectionMethods.GeneratedGrid:
                        {
                            return Localizer.Instance.GetString("ScanProfileWizard_TDMethodGrid", "Use Grid definition");
                        }

                    default:
                        {
                            return Localizer.Instance.GetString("ScanProfileWizard_TDMethodUnknown", "Unknown");
                        }
                }
            }
        }

        /// <summary>
        /// Gets the UseAutomaticTissueDetection flag.
        /// </summary>
        public bool UseAutomaticTissueDetection
        {
            get
            {
                // Relies on enum order: every mode declared before Manually counts as
                // automatic tissue detection.
                return this.WorkScanProfile.TissueDetectionMode < TissueDetectionModes.Manually;
            }
        }

        /// <summary>
        /// Gets the flag IsDebugEnabled.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                return this.WorkScanProfile.Debug;
            }
        }

        #region use RAC coarse section

        /// <summary>
        /// Gets or sets a flag, if to use the RAC for coarse focus.
        /// </summary>
        public bool UseRACCoarse
        {
            get
            {
                return this.WorkScanProfile.UseRACCoarse;
            }

            set
            {
                // Swaps focus-map experiments on a real change. The current experiment goes into
                // storedFocusMapCoarse, and the one stored by the previous toggle is put back. On
                // the first toggle a template is loaded instead. Example: start with A, switch on
                // → template B loaded, A stored; switch off → A back, B stored.
                if (this.WorkScanProfile.UseRACCoarse != value)
                {
                    HardwareExperiment tempExp = this.WorkScanProfile.FocusMapExperiment;
                    // The flag is set before GetNewFocusMapExperiment runs, because that method
                    // picks the template from the new value.
                    this.WorkScanProfile.UseRACCoarse = value;

                    if (this.storedFocusMapCoarse != null)
                    {
                        this.WorkScanProfile.FocusMapExperiment = this.storedFocusMapCoarse;
                    }
                    else
                    {
                        this.GetNewFocusMapExperiment(true);
                    }

                    this.storedFocusMapCoarse = tempExp;
                    this.OnPropertyChanged("UseRACCoarse");
                    // With a prescan preview, the preview step's prescan parameter collection is
                    // cleared after the experiment swap.
                    if (this.WorkScanProfile.MakePrescanPreview)
                    {
                        this.scanProfileStepPreviewScan.CameraPrescanParameterCollection = null;
                    }
                }
            }
        }
        #endregion

        #region use RAC fine section

        /// <summary>
        /// Gets or sets a flag, if to use the RAC for fine focus.
        /// </summary>
        public bool UseRACFine
        {
            get
            {
                return this.WorkScanProfile.UseRACFine;
            }


            set
            {
                // Same swap scheme as UseRACCoarse, applied to the fine focus-map experiment
                // through storedFocusMapFine.
                if (this.WorkScanProfile.UseRACFine != value)
                {
                    HardwareExperiment tempExp = this.WorkScanProfile.FocusMapFineExperiment;
                    this.WorkScanProfile.UseRACFine = value;

                    if (this.storedFocusMapFine != null)
                    {
                        this.WorkScanProfile.FocusMapFineExperiment = this.storedFocusMapFine;
                    }
                    else
                    {
                        this.GetNewFocusMapExperiment(false);
                    }

                    this.storedFocusMapFine = tempExp;
                    this.OnPropertyChanged("UseRACFine");
                }
            }
        }
        #endregion

        #region get TissueDetection preview image

        /// <summary>
        /// Gets or sets a value indicating whether TissueDetection preview image is available.
        /// </summary>
        public bool IsPreviewImageAvailable
        {
            get
            {
                return this.isPreviewImageAvailable;
            }

            set
            {
                this.isPreviewImageAvailable = value;
                this.OnPropertyChanged("IsPreviewImageAvailable");
            }
        }
        #endregion

        #region IsZStack

        /// <summary>
        /// Gets or sets a value indicating whether Z-Stack should be made or best focus position only.
        /// </summary>
        public bool IsZStack
        {
            get
            {
                return this.WorkScanProfile.MakeZStack;
            }

            set
            {
                if (this.IsZStack != value)
                {
                    // Fluorescence profiles only toggle the transacted Z-stack view model and the
                    // profile flag.
                    if (this.IsFluorescense)
                    {
                        this.TransactedExperimentVM.ZStackViewModel.IsActivated = value;
                        this.WorkScanProfile.MakeZStack = value;
                    }
                    else
                    {
                        // Brightfield profiles need the PreScan experiment's first block to be an
                        // acquisition block with both a line-scan and a focus-map setup. If
                        // anything is missing, nothing changes except the notifications below.
                        HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                        if (experiment != null)
                        {
                            AcquisitionBlock acqBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                            if (acqBlock != null)
                            {
                                DimensionSetup lsetup = acqBlock.GetDimensionSetup(typeof(LineScanSetup));
                                DimensionSetup fsetup = acqBlock.GetDimensionSetup(typeof(FocusMapSetup));
                                if (lsetup != null && fsetup != null)
                                {
                                    // apply settings transacted
                                    this.FocusMapViewModel.Experiment = null;
                                    FocusMapSetup fmsetup = fsetup as FocusMapSetup;
                                    LineScanSetup lscsetup = lsetup as LineScanSetup;
                                    if (fmsetup != null && lscsetup != null)
                                    {
                                        // Carries the flash intensity from the setup that is
                                        // active now to the one about to be activated. The old
                                        // MakeZStack value is read before the flag flips.
                                        if (this.WorkScanProfile.MakeZStack)
                                        {
                                            lscsetup.TlFlashIntensity = fmsetup.TlFlashIntensity;
                                        }
                                        else
                                        {
                                            fmsetup.TlFlashIntensity = lscsetup.TlFlashIntensity;
                                        }
                                    }

                                    // After the flip exactly one setup is active: line scan
                                    // without a Z-stack, focus map with it. The experiment stays
                                    // detached from the focus-map view model during the change and
                                    // is reattached afterwards.
                                    this.WorkScanProfile.MakeZStack = value;
                                    lsetup.IsActivated = !this.WorkScanProfile.MakeZStack;
                                    fsetup.IsActivated = this.WorkScanProfile.MakeZStack;
                                    this.FocusMapViewModel.Experiment = experiment;
                                }
                            }
                        }
                    }

                    // while Z-Stack is deactivated then PostProcessEDF is deactivated automatically
                    if (!this.IsZStack && this.PostProcessEDF)
                    {
                        // This goes through the PostProcessEDF setter, so the EDF flag in the
                        // profile's common data is cleared as well.
                        this.PostProcessEDF = false;
                    }

                    this.OnPropertyChanged("IsZStack");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value, that indicates whether EDF correction should be directly applied to scanned image.
        /// Used for developer measurement only.
        /// </summary>
        public bool PostProcessEDF
        {
            get
            {
                return this.WorkScanProfile.ScanProfileCommonData.PostProcessEDF;
            }

            set
            {
                // Switching off leaves the EDF view model's values untouched. FinishWizardCore
                // saves them into the profile only while this flag is on.
                if (this.WorkScanProfile.ScanProfileCommonData.PostProcessEDF != value)
                {
                    this.WorkScanProfile.ScanProfileCommonData.PostProcessEDF = value;
                    if (value) // Create a new EDF ViewModel, after the PostProcessEDF flag has been changed to true.
                    {
                        this.InitializeEdfViewModel();
                    }

                    this.OnPropertyChanged("PostProcessEDF");
                }
            }
        }
        #endregion

        #region IsFluorescense section

        /// <summary>
        /// Gets or sets if the fluorescense content checkbox is set.
        /// </summary>
        public bool IsFluorescense
        {
            get
            {
                return this.WorkScanProfile.IsFluorescense;
            }

            set
            {
                if (this.WorkScanProfile.IsFluorescense != value)
                {
                    // WORKAROUND: to update the UI remove and reinsert scanexp if state changes
                    TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
                    // The flag changes while the PreScan experiment is out of the shared list. The
                    // EDF defaults, the derived prescan-preview flag and the focus-map RAC flag
                    // are updated before the experiment is added back.
                    this.WorkScanProfile.IsFluorescense = value;
                    this.InitializeEdfViewModel();
                    // A prescan preview is made only for fluorescence profiles whose fluorescence
                    // threshold base is Prescan.
                    this.WorkScanProfile.MakePrescanPreview = this.WorkScanProfile.IsFluorescense && this.WorkScanProfile.TdFluoThresholdBasedBase == TDFluoThresholdBase.Prescan;
                    this.FocusMapViewModel.UseRAC = this.WorkScanProfile.UseRACCoarse;
                    TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));

                    // Rebinds the scan camera to the one named by the profile's PreScan
                    // experiment. Failing that, it takes any camera whose id contains the
                    // port-changer suffix for the new mode: "_Left" for fluorescence, "_Front"
                    // otherwise. The loops do not break, so with several matches the last one
                    // wins.
                    bool foundCamera = false;
                    ComponentId selectedCam = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.PreScan);
                    foreach (Camera camera in AcquisitionCameras)
                    {
                        log.InfoFormat("ScanProfileWizard: camera found: {0}", camera.Name);
                        if (selectedCam == camera.ComponentId)
                        {
                            this.cameraScan = camera;
                            foundCamera = true;
                        }
                    }

                    if (!foundCamera)
                    {
                        log.ErrorFormat("ScanProfileWizard: scan camera not found: {0} !!", selectedCam.Secondary);
                        string camPostfix = this.WorkScanProfile.IsFluorescense ? "MTBCamera_MTBCameraPortChanger_Left" : "MTBCamera_MTBCameraPortChanger_Front";
                        // check, if the profile configured camera is not available on customer system, then use another
                        foreach (Camera camera in AcquisitionCameras)
                        {
                            if (camera.ComponentId.Contains(camPostfix))
                            {
                                foundCamera = true;
                                this.cameraScan = camera;
                                log.InfoFormat("ScanProfileWizard: use {0} as scan camera !!", this.cameraScan.ComponentId.Secondary);
                            }
                        }
                    }

                    // Without any matching camera the active imaging device stays unchanged and
                    // only an error is logged.
                    if (!foundCamera)
                    {
                        log.ErrorFormat("ScanProfileWizard: No appropriate scan camera not found: {0} !!", selectedCam.Secondary);
                    }
                    else
                    {
                        AcquisitionDeviceManager.Instance.ActiveImagingDevice = this.cameraScan;
                    }

                    this.OnPropertyChanged("IsFluorescense");
                    this.OnPropertyChanged("MakePrescanPreview");
                    this.OnPropertyChanged("UseRACCoarse");
                    this.OnPropertyChanged("UseRACFine");
                    this.OnPropertyChanged("IsZStack");
                    this.OnPropertyChanged("IsMarkerRecognition");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether fluorescense content checkbox is set for actual Focusmap type in focusmap step.
        /// </summary>
        public bool IsFluorescenseFocusMap
        {
            get
            {
                // Fluorescence applies to the preview step and to the coarse focus map only while
                // the coarse RAC is off, and to the fine focus map only while the fine RAC is off.
                // Every other step, and every non-fluorescence profile, gives false.
                bool fluo = false;
                if (this.IsFluorescense)
                {
                    WizardStepBase currentStep = this.CurrentStep;
                    if (currentStep is ScanProfileWizardStepPreviewScan)
                    {
                        fluo = !this.WorkScanProfile.UseRACCoarse;
                    }
                    else if (currentStep is ScanProfileWizardStepFocusMap)
                    {
                        if (((ScanProfileWizardStepFocusMap)currentStep).FocusMapType == PolluxExperimentType.FocusMapCoarse)
                        {
                            fluo = !this.WorkScanProfile.UseRACCoarse;
                        }
                        else
                        {
                            fluo = !this.WorkScanProfile.UseRACFine;
                        }
                    }
                }

                return fluo;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether IsMarkerRecognition checkbox is set.
        /// </summary>
        public bool IsMarkerRecognition
        {
            get
            {
                // Manual grid mode reports false whatever method is stored.
                return this.WorkScanProfile.TissueDetectionMode != TissueDetectionModes.Manually && this.WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.MarkerRecognition;
            }

            set
            {
                // Clearing the flag falls back to threshold-based detection. Setting it also turns
                // off automatic high-level sample detection.
                this.WorkScanProfile.TissueDetectionMethod = value ? TissueDetectionMethods.MarkerRecognition : TissueDetectionMethods.ThresholdBased;
                if (value)
                {
                    this.WorkScanProfile.AutomaticHighLevelSample = false;
                }

                this.OnPropertyChanged("IsMarkerRecognition");
                this.OnPropertyChanged("TissueDetectionMethod");
                this.OnPropertyChanged("MakePrescanPreview");
                this.OnPropertyChanged("AutomaticHighLevelSample");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsManuallyGrid checkbox is set.
        /// </summary>
        public bool IsManuallyGrid
        {
            get
            {
                return this.WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.GeneratedGrid;
            }

            set
            {
                // Clearing the flag sets threshold-based detection even if the method was marker
                // recognition before.
                this.WorkScanProfile.TissueDetectionMethod = value ? TissueDetectionMethods.GeneratedGrid : TissueDetectionMethods.ThresholdBased;

                this.OnPropertyChanged("IsManuallyGrid");
            }
        }

        #region slide and preview section

        /// <summary>
        /// Gets the slide data given to the wizard.
        /// </summary>
        public SlideItem SlideData
        {
            get
            {
                return this.slideItem;
            }
        }

        /// <summary>
        /// Gets the live ROI of the prescan camera.
        /// </summary>
        public Rect PrescanCameraLiveROI
        {
            get
            {
                return this.prescanCameraLiveROI;
            }

            private set
            {
                // Rect is a value type, so writing each component into the field is equivalent to
                // assigning the whole rectangle. No change notification is raised.
                this.prescanCameraLiveROI.X = value.X;
                this.prescanCameraLiveROI.Y = value.Y;
                this.prescanCameraLiveROI.Width = value.Width;
                this.prescanCameraLiveROI.Height = value.Height;
            }
        }

        /// <summary>
        /// Gets or sets the label ROI.
        /// </summary>
        public Rect LabelROIRect
        {
            get
            {
                return this.labelROIRect;
            }

            set
            {
                this.labelROIRect = value;
            }
        }

        /// <summary>
        /// Gets or sets the prescan ROI.
        /// </summary>
        public Rect PrescanROIRect
        {
            get
            {
                return this.prescanROIRect;
            }

            set
            {
                this.prescanROIRect = value;
            }
        }

        /// <summary>
        /// Gets or sets the preview image.
        /// </summary>
        public ImageDocument PreviewImage
        {
            get
            {
                return this.previewImage;
            }

            set
            {
                // Only the reference changes, and the cached thumbnail is dropped. The old
                // document is not closed here; OpenPreviewImage, StartTempLabelandPreview and
                // OnWizardClosing close it themselves first.
                if (this.previewImage != value)
                {
                    this.previewImage = value;
                    this.navigationPreview = null;
                }
            }
        }

        /// <summary>
        /// Gets the thumbnail of the preview image used for navigation.
        /// </summary>
        public BitmapSource NavigationPreview
        {
            get
            {
                // Built once per preview image. Without an image, a uniform Bgr24 placeholder of
                // the preview ROI's size is created and filled with 100 in each channel. A
                // document without sub-blocks yields null, and every later read tries again.
                if (this.navigationPreview == null)
                {
                    ImageAccessor accessor = null;
                    DisplaySetting displaySetting = null;
                    if (this.PreviewImage == null)
                    {
                        this.PreviewImage = new ImageDocument(PixelType.Bgr24, new SubsetBounds((int)this.PrescanROIRect.Width, (int)this.PrescanROIRect.Height));
                        this.PreviewImage.CreateAccessor().Fill(100f, 100f, 100f);
                    }

                    ImageSubBlockCollection subBlocks = this.PreviewImage.SubBlocks;
                    if (subBlocks != null && subBlocks.Count > 0)
                    {
                        accessor = subBlocks.CreateAccessor(subBlocks.Bounds);
                        accessor.SetContainerImageReference(this.PreviewImage);
                        displaySetting = this.PreviewImage.Metadata.DisplaySetting;
                        // The thumbnail is 400 pixels wide and uses the display setting stored in
                        // the image's metadata.
                        this.navigationPreview = accessor.GetThumbnail(400, displaySetting);
                    }
                }

                return this.navigationPreview;
            }
        }

        /// <summary>
        /// Gets the X position of the stage within the navigation image.
        /// </summary>
        public double NavigationImagePositionX
        {
            get
            {
                return this.navigationImagePositionX;
            }

            private set
            {
                // Raised only on a real change, so repeated stage updates at the same position do
                // not refresh bindings.
                if (this.navigationImagePositionX != value)
                {
                    this.navigationImagePositionX = value;
                    this.OnPropertyChanged("NavigationImagePositionX");
                }
            }
        }

        /// <summary>
        /// Gets the Y position of the stage within the navigation image.
        /// </summary>
        public double NavigationImagePositionY
        {
            get
            {
                return this.navigationImagePositionY;
            }

            private set
            {
                if (this.navigationImagePositionY != value)
                {
                    this.navigationImagePositionY = value;
                    this.OnPropertyChanged("NavigationImagePositionY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the work element collection.
        /// </summary>
        public GraphicElementCollection WorkElementCollection
        {
            get
            {
                return this.workElementCollection;
            }

            set
            {
                this.workElementCollection = value;
                this.OnPropertyChanged("WorkElementCollection");
            }
        }

        /// <summary>
        /// Gets or sets the work graphic layer collection.
        /// </summary>
        public GraphicLayerCollection WorkGraphicLayerCollection
        {
            get
            {
                // Created lazily with a single "Annotations" layer. InitializeCore adds cloned
                // grid elements to index 0 and relies on that layer existing.
                if (this.workGraphicLayerCollection == null)
                {
                    this.workGraphicLayerCollection = new GraphicLayerCollection();
                    GraphicLayer layer = new GraphicLayer("Annotations");
                    this.workGraphicLayerCollection.Add(layer);
                }

                return this.workGraphicLayerCollection;
            }

            set
            {
                this.workGraphicLayerCollection = value;
                this.OnPropertyChanged("WorkGraphicLayerCollection");
            }
        }

        /// <summary>
        /// Gets a value indicating whether slide data is available.
        /// </summary>
        public bool SlideAvailable
        {
            get
            {
                return this.SlideData != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a slide is in preview position.
        /// </summary>
        public bool SlideInPreviewPosition
        {
            get
            {
                // Decided from the slide type alone: true for the three known frame types, false
                // for SlotEmpty or SlideUnknown.
                return this.currentSlideType == SlideScannerTrayTypes.Slide25x45mm || this.currentSlideType == SlideScannerTrayTypes.Slide75x50mm || this.currentSlideType == SlideScannerTrayTypes.Slide50x75mm;
            }
        }

        /// <summary>
        /// Gets the current slide type.
        /// </summary>
        public SlideScannerTrayTypes CurrentSlideType
        {
            get
            {
                return this.currentSlideType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the camera is used triggered in the current step.
        /// </summary>
        public bool TriggeredCamera
        {
            get
            {
                // Triggered in the scan step for non-fluorescence profiles. In the preview step
                // only in prescan mode with the coarse RAC on. In the focus-map step when that
                // step requests a triggered camera. Anywhere else untriggered.
                WizardStepBase currentStep = this.CurrentStep;
                if (currentStep is ScanProfileWizardStepScan && !this.WorkScanProfile.IsFluorescense)
                {
                    return true;
                }

                if (currentStep is ScanProfileWizardStepPreviewScan)
                {
                    return ((ScanProfileWizardStepPreviewScan)currentStep).PrescanMode && this.WorkScanProfile.UseRACCoarse;
                }

                return currentStep is ScanProfileWizardStepFocusMap && ((ScanProfileWizardStepFocusMap)currentStep).UseTriggeredCamera;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current step is not the scan step.
        /// </summary>
        public bool IsNoScanStep
        {
            get
            {
                WizardStepBase currentStep = this.CurrentStep;
                return !(currentStep is ScanProfileWizardStepScan);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current step works in fluorescense mode.
        /// </summary>
        public bool IsFluorescenseStep
        {
            get
            {
                WizardStepBase currentStep = this.CurrentStep;
                // The scan step follows the profile's fluorescence flag. The preview and focus-map
                // steps follow IsFluorescenseFocusMap. All other steps give false.
                if (currentStep is ScanProfileWizardStepScan)
                {
                    return this.IsFluorescense;
                }

                return (currentStep is ScanProfileWizardStepPreviewScan || currentStep is ScanProfileWizardStepFocusMap) && this.IsFluorescenseFocusMap;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the sample is on the stage.
        /// </summary>
        public bool SampleOnStativ
        {
            get
            {
                WizardStepBase currentStep = this.CurrentStep;
                // True in the scan and focus-map steps, and in the preview step only while it is
                // in prescan mode.
                if (currentStep is ScanProfileWizardStepScan || currentStep is ScanProfileWizardStepFocusMap)
                {
                    return true;
                }

                return currentStep is ScanProfileWizardStepPreviewScan && ((ScanProfileWizardStepPreviewScan)currentStep).PrescanMode;
            }
        }

        /// <summary>
        /// Gets the name of the used camera.
        /// </summary>
        public string UsedCamera
        {
            get
            {
                if (this.CameraViewModel.Device == null)
                {
                    return string.Empty;
                }

                return this.CameraViewModel.Device.Name;
            }
        }

        /// <summary>
        /// Gets or sets the focus map type.
        /// </summary>
        public PolluxExperimentType FocusMapType
        {
            get
            {
                return this.focusMapType;
            }

            set
            {
                // Points the focus-map view model at the matching experiment and RAC flag. The
                // Scan type never uses RAC and marks the definition as scan focus. Before
                // InitializeCore sets a profile only the field changes, but the notifications
                // still fire.
                this.focusMapType = value;
                if (this.WorkScanProfile != null)
                {
                    switch (this.focusMapType)
                    {
                        case PolluxExperimentType.FocusMapCoarse:
                            this.FocusMapViewModel.UseRAC = this.WorkScanProfile.UseRACCoarse;
                            this.FocusMapViewModel.Experiment = this.WorkScanProfile.FocusMapExperiment;
                            this.FocusMapViewModel.IsScanFocusDefinition = false;
                            break;

                        case PolluxExperimentType.FocusMapFine:
                            this.FocusMapViewModel.UseRAC = this.WorkScanProfile.UseRACFine;
                            this.FocusMapViewModel.Experiment = this.WorkScanProfile.FocusMapFineExperiment;
                            this.FocusMapViewModel.IsScanFocusDefinition = false;
                            break;

                        case PolluxExperimentType.Scan:
                            this.FocusMapViewModel.UseRAC = false;
                            this.FocusMapViewModel.Experiment = this.WorkScanProfile.ScanExperiment;
                            this.FocusMapViewModel.IsScanFocusDefinition = true;
                            break;
                    }
                }

                this.OnPropertyChanged("FocusMapType");
                this.OnPropertyChanged("IsFluorescenseFocusMap");
                this.OnPropertyChanged("FmMagicOffset");
                this.OnPropertyChanged("IsFluorescenseStep");
                this.OnPropertyChanged("IsNoScanStep");
                this.OnPropertyChanged("TriggeredCamera");
            }
        }

        /// <summary>
        /// Gets the label orientations.
        /// </summary>
        public LabelOrientationCollection LabelOrientations
        {
            get
            {
                return ScanManager.Instance.LabelOrientations;
            }
        }

        /// <summary>
        /// Gets the recognized barcode.
        /// </summary>
        public string RecognizedBarcode
        {
            get
            {
                // SlideData takes precedence over currentSlide. With neither, the fixed text "not
                // available" is returned.
                if (this.SlideData != null)
                {
                    return this.SlideData.RecognizedBarcode;
                }

                if (this.currentSlide != null)
                {
                    return this.currentSlide.RecognizedBarcode;
                }

                return "not available";
            }
        }

        /// <summary>
        /// Gets the barcode and OCR recognition information.
        /// </summary>
        public string RecognitionInformation
        {
            get
            {
                // Builds a barcode section and an OCR section for whichever results are non-empty.
                // For example, only an OCR result "X12" gives "OCR:\nX12". With neither, "not
                // available" is returned.
                string information = string.Empty;
                SlideItem slide = this.SlideData != null ? this.SlideData : this.currentSlide;
                if (slide != null)
                {
                    if (!slide.RecognizedBarcodeInformation.Equals(string.Empty))
                    {
                        information = "Barcode:\n" + slide.RecognizedBarcodeInformation + "\n";
                    }

                    if (!slide.OCRResult.Equals(string.Empty))
                    {
                        information = information + "OCR:\n" + slide.OCRResult;
                    }
                }

                if (!information.Equals(string.Empty))
                {
                    return information;
                }

                return "not available";
            }
        }

        /// <summary>
        /// Gets the label image.
        /// </summary>
        public BitmapSource LabelImage
        {
            get
            {
                // Null when no slide is known, so bound images simply show nothing.
                if (this.SlideData != null)
                {
                    return this.SlideData.LabelImage;
                }

                if (this.currentSlide != null)
                {
                    return this.currentSlide.LabelImage;
                }

                return null;
            }
        }

        #endregion

        #region special section
        
        /// <summary>
        /// Gets or sets a value indicating whether all configurations are settled.
        /// </summary>
        public bool AllConfigurationsSettled
        {
            get
            {
                // Settled only when both the focus-map view model and the wizard's own flag are
                // true. The setter changes only the wizard's half and also re-raises SystemIsIdle.
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanProfileWizard-FocusMapViewModel AllConfigurationsSettled: {0} , {1}", this.allConfigurationsSettled, this.FocusMapViewModel.AllConfigurationsSettled);
                }

                return this.FocusMapViewModel.AllConfigurationsSettled && this.allConfigurationsSettled;
            }

            set
            {
                this.allConfigurationsSettled = value;

                this.OnPropertyChanged("AllConfigurationsSettled");
                this.OnPropertyChanged("SystemIsIdle");
            }
        }

        private List<HardwareExperiment> GeneratedHardwareExperiments
        {
            get
            {
                // Created on first use, so UnInitializeViewModels can enumerate it even when no
                // template was ever loaded.
                if (this.generatedHardwareExperiments == null)
                {
                    this.generatedHardwareExperiments = new List<HardwareExperiment>();
                }

                return this.generatedHardwareExperiments;
            }
        }

        public string LastGeneratedSnapImage
        {
            get 
            {
                // Returns an empty string once the file no longer exists, for example after
                // DeleteTempFiles. File.Exists also returns false for a null path.
                if (!File.Exists(this.lastGeneratedSnapImage))
                {
                    return string.Empty;
                }

                return this.lastGeneratedSnapImage;
            }

            set 
            {
                this.lastGeneratedSnapImage = value;
            }
        }
        #endregion

        #region special properties section

        /// <summary>
        /// Gets a value indicating whether system is idle.
        /// </summary>
        public bool SystemIsIdle
        {
            get
            {
                // Idle only when ScanManager is both initialized and idle.
                // ScanManager_PropertyChanged re-raises this whenever ScanManager reports IsIdle.
                return ScanManager.Instance.IsInitialized && ScanManager.Instance.IsIdle;
            }
        }

        /// <summary>
        /// Gets the status information string to be displayed.
        /// </summary>
        public string StatusInformation
        {
            // Always empty for this wizard.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the status information string about position to be displayed.
        /// </summary>
        public string StatusInformationPosition
        {
            // Always empty for this wizard.
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets a value indicating whether previous slide is available.
        /// </summary>
        public bool IsPreviousSlideAvailable
        {
            // Moving between slides is never offered inside this wizard; both availability flags
            // are constant false.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether next slide is available.
        /// </summary>
        public bool IsNextSlideAvailable
        {
            get { return false; }
        }

        public double FmMagicOffset
        {
            get
            {
                // Exposed only during the fine focus-map step, where it lives on the line-scan
                // setup of the PreScan experiment's first block. Any other step reads 0.
                WizardStepBase currentStep = this.CurrentStep;
                if (currentStep is ScanProfileWizardStepFocusMap && ((ScanProfileWizardStepFocusMap)currentStep).FocusMapType == PolluxExperimentType.FocusMapFine)
                {
                    HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    if(experiment != null)
                    {
                        AcquisitionBlock acqBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                        if (acqBlock != null)
                        {
                            DimensionSetup lsetup = acqBlock.GetDimensionSetup(typeof(LineScanSetup));
                            if (lsetup != null)
                            {
                                return ((LineScanSetup)lsetup).FmapMagicOffset;
                            }
                        }
                    }
                }

                return 0;
            }

            set
            {
                WizardStepBase currentStep = this.CurrentStep;
                // Writes outside the fine focus-map step, or without the line-scan setup, are
                // ignored. A change is raised only when the stored value actually differs.
                if (currentStep is ScanProfileWizardStepFocusMap && ((ScanProfileWizardStepFocusMap)currentStep).FocusMapType == PolluxExperimentType.FocusMapFine)
                {
                    HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    if (experiment != null)
                    {
                        AcquisitionBlock acqBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                        if (acqBlock != null)
                        {
                            DimensionSetup lsetup = acqBlock.GetDimensionSetup(typeof(LineScanSetup));
                            if (lsetup != null)
                            {
                                if (((LineScanSetup)lsetup).FmapMagicOffset != value)
                                {
                                    ((LineScanSetup)lsetup).FmapMagicOffset = value;
                                    this.OnPropertyChanged("FmMagicOffset");
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets a list of groups do not allowed access the AxioScanProfile wizard
        /// </summary>
        public List<long> GroupsWithNoAxioScanProfileAccess
        {
            get
            {
                // Group ids denied access to the scan-profile document category. An empty list is
                // returned when that category is not registered.
                if (GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanProfile"))
                {
                    return GUIAccessRights.Instance.DocumentCategories["AxioScanProfile"].NoAccess;
                }
                else
                {
                    return new List<long>();
                }
            }
        }
        #region navigation preview section

        #region private field section

        private double previewImageScaleNavigation;
        #endregion

        #region PreviewImageScaleNavigation

        /// <summary>
        /// Gets or sets the factor to convert from image pixel to preview image.
        /// </summary>
        public double PreviewImageScaleNavigation
        {
            get { return this.previewImageScaleNavigation; }

            set
            {
                this.previewImageScaleNavigation = value;
                this.OnPropertyChanged("PreviewImageScaleNavigation");
            }
        }

        #endregion

        #endregion
        #endregion

        #region IScanProfileWizard Members

        /// <summary>
        /// Gets the wizard description as displayed in the client application.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                // The wording depends on where the result will go. Without slide data the text
                // says the profile is saved to the file system for all future slides. With slide
                // data it names the tray and slide positions and warns that the changes apply to
                // that slide only.
                StringBuilder sb = new StringBuilder();
                sb.Append(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate", "Navigate through the wizard steps to adapt the selected scan profile"));
                if (this.SlideData == null)
                {
                    sb.Append(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtFileSystem", " and save it on file system for all slides using this profile in future."));
                }
                else
                {
                    sb.AppendFormat(
                        "{0}{1}{2}{3}.",
                        Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly", " for slide on tray position "),
                        this.SlideData.FrameOnTrayPos,
                        Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly2", " and slide position "),
                        this.SlideData.SlideOnFramePos);
                    sb.AppendLine();
                    sb.AppendLine(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly3", "All changes you made will be used on this slide only!"));
                }

                return sb.ToString();
            }
        }

        private string currentStatusText = string.Empty;
        /// <summary>
        /// Gets or sets the current status text.
        /// </summary>
        /// <value>The current status text.</value>
        public string CurrentStatusText
        {
            get
            {
                // An empty text is replaced with the localized default hint, but only in the
                // scan-type step. The assignment goes through the setter, so the getter itself
                // raises a change notification on that first read.
                if (this.currentStatusText.Equals(string.Empty))
                {
                    WizardStepBase currentStep = this.CurrentStep;
                    if (currentStep is ScanProfileWizardStepScanType)
                    {
                        this.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusScanType", "Please adjust the main configuration points of this scan profile on this page.");
                    }
                }

                return this.currentStatusText;
            }

            set
            {
                this.currentStatusText = value;
                this.OnPropertyChanged("CurrentStatusText");
            }
        }

        /// <summary>
        /// Gets or sets the help id.
        /// </summary>
        /// <value>The help id.</value>
        public string HelpId
        {
            get
            {
                // Reads and writes the current step's help id, so a current step must exist.
                return this.CurrentStep.HelpId;
            }

            set
            {
                this.CurrentStep.HelpId = value;
                this.OnPropertyChanged("HelpId");
            }
        }

        #endregion

        #region IHardwareContextDelegate Members

        /// <summary>
        /// Gets or sets the ActiveStateChanged.
        /// </summary>
        /// <param name="newState">New value of the active state.</param>
        void IHardwareContextDelegate.ActiveStateChanged(bool newState)
        {
        }

        /// <summary>
        /// Gets or sets the CanReleaseTo.
        /// </summary>
        /// <param name="newContext">The new context whose overlapping hardware needs should be allocated.</param>
        /// <returns>Flag for CanReleaseTo.</returns>
        bool IHardwareContextDelegate.CanReleaseTo(HardwareContext newContext)
        {
            // Any context may take the hardware; the wizard never refuses.
            return true;
        }

        #endregion
        #region GetImage2dView
        public Image2dViewModel GetImage2dView()
        {
            // Null without a document container. Otherwise this is the viewer registered for
            // Image2dViewModel, or null if that viewer has another type.
            if (this.DocumentContainer == null)
            {
                return null;
            }

            return this.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
        }
        #endregion
        #region ValidateExperimentDataofStep
        public void ValidateExperimentDataofStep(PolluxExperimentType type)
        {
            // Maps the current step to an experiment. The fluorescence preview step uses Coarse.
            // The focus-map step follows the type argument, and Scan is ignored. The scan step
            // uses PreScan. Each chosen experiment is validated and then given an objective
            // position. A non-fluorescence preview step and all other steps do nothing.
            WizardStepBase currentStep = this.CurrentStep;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanProfileWizard: ValidateExperimentDataofStep: {0}.", currentStep.Title);
            }

            if (currentStep is ScanProfileWizardStepPreviewScan && this.IsFluorescense)
            {
                this.ValidateExperimentData(ScanExperiments.FocusMap);
                this.ValidateObjectiveConfiguration(ScanExperiments.FocusMap);
            }
            else if (currentStep is ScanProfileWizardStepFocusMap)
            {
                if (type == PolluxExperimentType.FocusMapCoarse)
                {
                    this.ValidateExperimentData(ScanExperiments.FocusMap);
                    this.ValidateObjectiveConfiguration(ScanExperiments.FocusMap);
                }
                else if (type == PolluxExperimentType.FocusMapFine)
                {
                    this.ValidateExperimentData(ScanExperiments.FocusMapFine);
                    this.ValidateObjectiveConfiguration(ScanExperiments.FocusMapFine);
                }
            }
            else if (currentStep is ScanProfileWizardStepScan)
            {
                this.ValidateExperimentData(ScanExperiments.PreScan);
                this.ValidateObjectiveConfiguration(ScanExperiments.PreScan);
            }
        }
        #endregion

        #region StartTempLabelandPreview
        /// <summary>
        /// Starts the temporary label and preview.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="progressMessage">The progress message.</param>
        public void StartTempLabelandPreview(string request, string progressMessage)
        {
            this.ShowProgress(progressMessage);

            // Old temp files go first. A fresh temp file is created only to reserve a unique name,
            // then deleted, keeping the path with ".tmp" changed to ".czi". For example,
            // "tmp4F2.tmp" becomes "tmp4F2.czi" for the acquisition to write.
            this.DeleteTempFiles();
            string tempFile = Path.GetTempFileName();
            this.tempImageFile = tempFile.Replace(".tmp", ".czi");
            File.Delete(tempFile);

            switch (request)
            {
                case "Label":
                    {
                        // Previous recognition results are cleared on SlideData or, without it, on
                        // currentSlide. With neither there is no slide to scan, so the progress is
                        // hidden and no request starts.
                        if (this.SlideData != null)
                        {
                            this.SlideData.RecognizedBarcode = string.Empty;
                            this.SlideData.RecognizedBarcodeInformation = string.Empty;
                            this.SlideData.OCRResult = string.Empty;
                            this.SlideData.LabelImage = null;
                        }
                        else
                        {
                            if (this.currentSlide != null)
                            {
                                this.currentSlide.RecognizedBarcode = string.Empty;
                                this.currentSlide.RecognizedBarcodeInformation = string.Empty;
                                this.currentSlide.OCRResult = string.Empty;
                                this.currentSlide.LabelImage = null;
                            }
                            else
                            {
                                this.HideProgress();
                                return;
                            }
                        }

                        this.OnPropertyChanged("RecognitionInformation");
                        this.OnPropertyChanged("LabelImage");

                        // The annotation layer stays hidden and the step's data are stored while
                        // the label scan runs. The finish handler shows the layer again.
                        this.scanProfileStepLabelScan.AnnotationLayerVisibility = Visibility.Hidden;
                        this.scanProfileStepLabelScan.StoreData();
                        break;
                    }

                case "Preview":
                    {
                        // The current preview is closed and dropped, so the image opened when the
                        // request finishes replaces it and bindings show nothing in between.
                        if (this.PreviewImage != null)
                        {
                            this.PreviewImage.Close();
                            this.IsPreviewImageAvailable = false;
                            this.PreviewImage = null;
                        }

                        break;
                    }
            }
            
            // ScanManager receives a clone, so later edits in the wizard do not reach the running
            // request. The handler is removed before it is added so it is attached once; it
            // detaches itself when the request finishes.
            ScanProfile profile = this.WorkScanProfile.Clone() as ScanProfile;
            ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
            ScanManager.Instance.PropertyChanged += this.ScanManager_PropertyChanged;
            ScanManager.Instance.StartWizardRequest(request, profile, this.tempImageFile);
        }
        #endregion

        #region start tissue detection

        public void TestTissueDetection()
        {
            // Only the Automatic and Interactive modes start a detection run here. Every other
            // mode does nothing.
            if (this.WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Automatic || this.WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Interactive)
            {
                this.StartTissueDetection("Tissue detection running");
            }
        }

        /// <summary>
        /// Starts the tissue detection, if a preview image is available.
        /// </summary>
        /// <param name="progressMessage">The progress message.</param>
        public void StartTissueDetection(string progressMessage)
        {

            this.ShowProgress(progressMessage);

            // Old layers are cleared before processing, so results from earlier runs do not pile
            // up. Without any slide, only the progress is shown and hidden.
            if (this.PreviewImage != null)
            {
                this.PreviewImage.Metadata.Layers.Clear(); // remove all layers
            }

            SlideItem slide = this.SlideData != null ? this.SlideData : (this.currentSlide != null ? this.currentSlide : null);
            if (slide != null)
            {
                // Processing adds layers to the preview. Only the layer named "Annotation" is made
                // visible.
                slide.ProcessSlidePreviewImage(this.PreviewImage, this.WorkScanProfile);

                foreach (GraphicLayer layer in this.PreviewImage.Metadata.Layers)
                {
                    layer.Visibility = layer.Name.Equals("Annotation") ? Visibility.Visible : Visibility.Hidden;
                }

                // The image view's control settings are stored before the step swaps in the new
                // document.
                this.scanProfileStepTissueDetection.StoreControlSettings(this.GetImage2dView());
                this.scanProfileStepTissueDetection.SetNewDocument();
            }

            this.HideProgress();
        }

        /// <summary>
        /// Opens the preview image document.
        /// </summary>
        /// <param name="previewImage">The preview image to be opened.</param>
        public void OpenPreviewImage(string previewImage)
        {
            // A null or missing path leaves the current preview untouched.
            if (previewImage != null && File.Exists(previewImage))
            {
                if (this.PreviewImage != null)
                {
                    this.PreviewImage.Close();
                }

                // Opened with load-on-demand, then cloned. The clone becomes the preview, and the
                // opened document is closed in finally, also when opening throws.
                ImageDocument imageDoc = new ImageDocument();
                ImageOpeningOptions options = new ImageOpeningOptions();
                options.IsLoadOnDemand = true;
                try
                {
                    imageDoc.Open(previewImage, options);
                    this.PreviewImage = imageDoc.Clone();
                    this.IsPreviewImageAvailable = true;

                    foreach (GraphicLayer layer in this.PreviewImage.Metadata.Layers)
                    {
                        if (layer.Name.Equals("Annotation"))
                        {
                            layer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            layer.Visibility = Visibility.Hidden;
                        }
                    }
                }
                catch(Exception)
                {
                    log.Error("ScanProfileWizard: exception doring open preview image!!");
                }
                finally
                {
                    imageDoc.Close();
                }
            }
        }
        #endregion

        #region EnsureRightStagePosition
        /// <summary>
        /// Ensures that stage is moved to right position for selected wizard step.
        /// </summary>
        public void EnsureRightStagePosition()
        {   

            // Target positions are encoded as a base enum value plus slide index minus one. For
            // slide 3, the label step and a non-prescan preview step target Label+2, while the
            // focus-map, scan and prescan preview steps target Preview+2. Without any slide,
            // nothing moves and the state counts as settled.
            int frame = 0;
            int slide = 0;
            if (this.SlideData != null)
            {
                slide = this.SlideData.SlideOnFramePos;
                frame = this.SlideData.FrameOnTrayPos;
            }
            else if (this.currentSlide != null)
            {
                slide = this.currentSlide.SlideOnFramePos;
                frame = this.currentSlide.FrameOnTrayPos;
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizard: EnsureRightStagePosition1: this.AllConfigurationsSettled = true!");
                }

                this.AllConfigurationsSettled = true; 
                return;
            }

            WizardStepBase step = this.CurrentStep;
            SlideScannerPositions pos = ScanManager.Instance.SlideScanner.ActualSlideScannerPosition;

            if (step is ScanProfileWizardStepLabelScan || (step is ScanProfileWizardStepPreviewScan && !((ScanProfileWizardStepPreviewScan)step).PrescanMode))
            {
                // While a move is needed, AllConfigurationsSettled stays false until
                // SlideScannerPositionSettled fires. The handler is removed before it is added, so
                // repeated calls attach it only once.
                if (pos != SlideScannerPositions.Slide1 + (slide - 1))
                {
                    this.AllConfigurationsSettled = false;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= this.SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += this.SlideScannerPositionSettled;
                    ScanManager.Instance.InteractiveMoveToPreview(frame, slide);
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizard: EnsureRightStagePosition2: this.AllConfigurationsSettled = true!");
                    }

                    this.AllConfigurationsSettled = true;
                }
            }
            else if (step is ScanProfileWizardStepFocusMap || step is ScanProfileWizardStepScan || (step is ScanProfileWizardStepPreviewScan && ((ScanProfileWizardStepPreviewScan)step).PrescanMode))
            {
                // Focus-map, scan and prescan preview steps need the slide under the objective,
                // which InteractiveMoveToScan provides. Scan-type and tissue-detection steps match
                // neither branch and change nothing.
                if (pos != SlideScannerPositions.LeftRow1 + (slide - 1))
                {
                    this.AllConfigurationsSettled = false;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= this.SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += this.SlideScannerPositionSettled;
                    ScanManager.Instance.InteractiveMoveToScan(frame, slide);
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("ScanProfileWizard: EnsureRightStagePosition3: this.AllConfigurationsSettled = true!");
                    }

                    this.AllConfigurationsSettled = true;
                }
            }
        }
        #endregion

        #region RaisePropertyChanged
        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyNames">The property names.</param>
        public void RaisePropertyChanged(string[] propertyNames)
        {
            // Lets steps trigger notifications for several properties of this wizard at once, in
            // the given order.
            foreach (string name in propertyNames)
            {
                this.OnPropertyChanged(name);
            }
        }
        #endregion

        #region MoveStageToPosition
        /// <summary>
        /// Moves the stage to position.
        /// </summary>
        /// <param name="pointWithinNavigationImage">The point within navigation image.</param>
        /// <param name="navigationImageSize">Size of the navigation image.</param>
        public void MoveStageToPosition(Point pointWithinNavigationImage, Size navigationImageSize)
        {
            // Maps a click in the navigation image to pixel coordinates. When the slide's
            // prescan-to-slide matrix is the identity, or there is no SlideData, the point is
            // scaled to the preview ROI and offset by its origin. Example: ROI at (100, 50) sized
            // 2000x1000, shown at 400x200, click (200, 100) → (1000, 500) → pixel (1100, 550).
            Point pointPixelCoordinates = pointWithinNavigationImage;
            bool prescanBased = true;
            if (this.SlideData != null)
            {
                prescanBased = this.SlideData.ConvertionMatrixPrescan2Slide.IsIdentity;
            }

            if (prescanBased)
            {
                pointWithinNavigationImage.X = pointWithinNavigationImage.X * (this.PrescanROIRect.Width / navigationImageSize.Width);
                pointWithinNavigationImage.Y = pointWithinNavigationImage.Y * (this.PrescanROIRect.Height / navigationImageSize.Height);
                pointPixelCoordinates.X = this.PrescanROIRect.X + pointWithinNavigationImage.X;
                pointPixelCoordinates.Y = this.PrescanROIRect.Y + pointWithinNavigationImage.Y;
            }
            else
            {
                // Otherwise the point is scaled to the prescan image bounds and used without an
                // ROI offset. This branch needs SlideData, which is always true here because
                // prescanBased can only become false when SlideData exists.
                pointWithinNavigationImage.X *= this.SlideData.BoundsPrescanImage.SizeX / navigationImageSize.Width;
                pointWithinNavigationImage.Y *= this.SlideData.BoundsPrescanImage.SizeY / navigationImageSize.Height;
                pointPixelCoordinates.X = pointWithinNavigationImage.X;
                pointPixelCoordinates.Y = pointWithinNavigationImage.Y;
            }

            // The slide converts pixels to stage coordinates. Without any slide the target stays
            // (0, 0). A converted result of exactly (0, 0) is also treated as "no target", and
            // nothing moves.
            Point targetPointXYStage = new Point(0, 0);
            double height = 28000;
            if (this.SlideData != null)
            {
                targetPointXYStage = this.SlideData.ConvertPixelToStageCoordinates(pointPixelCoordinates, !prescanBased);
                height = (this.SlideData.SlideOnFrameType == SlideScannerTrayTypes.Slide50x75mm) ? 56000 : 28000;
            }
            else if (this.currentSlide != null)
            {
                targetPointXYStage = this.currentSlide.ConvertPixelToStageCoordinates(pointPixelCoordinates, !prescanBased);
                height = (this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide50x75mm) ? 56000 : 28000;
            }

            if (!targetPointXYStage.Equals(new Point(0, 0)))
            {
                // Each axis is applied only inside its range: X strictly between -57000 and 2200,
                // Y from 0 up to but excluding 28000, or 56000 for 50x75 frames. An out-of-range
                // axis keeps its current position, and Apply sends whatever was set.
                if (targetPointXYStage.X < 2200 && targetPointXYStage.X > -57000)
                {
                    this.StageViewModel.Device.PositionX = targetPointXYStage.X;
                }

                if (targetPointXYStage.Y < height && targetPointXYStage.Y >= 0)
                {
                    this.StageViewModel.Device.PositionY = targetPointXYStage.Y;
                }

                this.StageViewModel.Device.Apply();
            }
        }
        #endregion

        #region StopTriggeredContinuousCamera
        /// <summary>
        /// Stops the triggered continuous camera.
        /// </summary>
        /// <param name="saveParameters">save (or reset) E25 node parameter for SmartSetup</param>
        public void StopTriggeredContinuousCamera(bool saveParameters)
        {
            // With saveParameters the focus-map view model's experiment is detached first. Either
            // way, the pulse-generator-off configuration is sent to the trigger service.
            if (saveParameters)
            {
                this.FocusMapViewModel.Experiment = null;
            }

            ScanManager.Instance.TriggerHelper.PulsGeneratorOff.ApplyToService();
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizard: StopTriggeredContinuousCamera: PulsGenerator off!");
            }
        }
        #endregion

        #region store DisplaySettings into ChannelSetup
        /// <summary>
        /// Stores the display settings.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="channelSetting">The channel setting.</param>
        public void StoreDisplaySettings(ChannelSetup channel, ChannelSetting channelSetting)
        {
            // Copies display settings from a live channel setting into an experiment channel. The
            // color is always copied. Gamma must be positive. Negative thresholds and black or
            // white values mean "not set" and are skipped.
            channel.PseudoColor = channelSetting.Color;

            // Gamma
            if (channelSetting.Gamma > 0)
            {
                channel.DisplayGamma = channelSetting.Gamma;
            }

            if (channelSetting.LowerBestFitThreshold >= 0)
            {
                channel.DisplayLowerBestFit = channelSetting.LowerBestFitThreshold;
            }

            if (channelSetting.UpperBestFitThreshold >= 0)
            {
                channel.DisplayUpperBestFit = channelSetting.UpperBestFitThreshold;
            }

            // The auto-apply mode and flag are copied whenever at least one best-fit threshold was
            // copied.
            if (channelSetting.LowerBestFitThreshold >= 0 || channelSetting.UpperBestFitThreshold >= 0)
            {
                // OldLowerBestFitValue and OldUpperBestFitValue only correct, if the best fit dialog has been called
                channel.DisplayAutoApplyMode = channelSetting.AutoApplyMode;
                channel.DisplayIsAutoApplyEnabled = channelSetting.IsAutoApplyEnabled;
            }

            // Black
            if (channelSetting.Low >= 0)
            {
                channel.DisplayLow = channelSetting.Low;
            }

            // White
            if (channelSetting.High >= 0)
            {
                channel.DisplayHigh = channelSetting.High;
            }
        }
        #endregion

        #region SetLiveImageDisplaySettings
        /// <summary>
        /// Sets the live image display settings.
        /// </summary>
        /// <param name="channelSetting">The channel setting.</param>
        /// <param name="channel">The channel.</param>
        public void SetLiveImageDisplaySettings(ChannelSetting channelSetting, ChannelSetup channel)
        {
            // The reverse of StoreDisplaySettings. Here a gamma of 0 is copied as well, and the
            // display range is initialized from the channel's stored bit count when that count is
            // not negative.
            channelSetting.Color = channel.PseudoColor;

            // set gamma
            if (channel.DisplayGamma >= 0)
            {
                channelSetting.Gamma = channel.DisplayGamma;
            }

            if (channel.DisplayLowerBestFit >= 0)
            {
                channelSetting.SetLowerBestFitThreshold(channel.DisplayLowerBestFit);
            }

            if (channel.DisplayUpperBestFit >= 0)
            {
                channelSetting.SetUpperBestFitThreshold(channel.DisplayUpperBestFit);
            }

            if (channel.DisplayLowerBestFit >= 0 || channel.DisplayUpperBestFit >= 0)
            {
                // OldLowerBestFitValue and OldUpperBestFitValue only correct, if the best fit dialog has been called
                channelSetting.SetAutoApplyMode(channel.DisplayAutoApplyMode);
                channelSetting.IsAutoApplyEnabled = channel.DisplayIsAutoApplyEnabled;
            }

            // set black
            if (channel.DisplayLow >= 0)
            {
                channelSetting.Low = channel.DisplayLow;
            }

            // set white
            if (channel.DisplayHigh >= 0)
            {
                channelSetting.High = channel.DisplayHigh;
            }
            
            if (channel.DisplayComponentBitCount >= 0)
            {
               channelSetting.InitializeRange(channel.DisplayComponentBitCount);
            }
        }
        #endregion
        #region GoLast
        
        /// <summary>
        /// These pass-throughs let step controls drive focus-map navigation, support-point setting
        /// and autofocus through the wizard interface.
        /// </summary>
        public void GoLast()
        {
            this.FocusMapViewModel.GoLast();
        }
        #endregion
        #region GoCenter
        public void GoCenter()
        {
            this.FocusMapViewModel.GoCenter();
        }
        #endregion
        #region GoFirst
        public void GoFirst()
        {
            this.FocusMapViewModel.GoFirst();
        }
        #endregion
        #region SetLast

        public void SetLast()
        {
            this.FocusMapViewModel.SetLast();
        }
        #endregion
        #region SetCenter
        public void SetCenter()
        {
            this.FocusMapViewModel.SetCenter();
        }
        #endregion
        #region SeFirst
        public void SetFirst()
        {
            this.FocusMapViewModel.SetFirst();
        }
        #endregion
        #region SetOptimalZDistance
        public void SetOptimalZDistance()
        {
            this.FocusMapViewModel.SetOptimalZDistance();
        }
        #endregion
        #region RunAutoFocus
        public void RunAutoFocus()
        {
            this.FocusMapViewModel.RunAutoFocus();
        }
        #endregion
        #endregion

        #region SmartSetup
        public void StartSmartSetup()
        {
            // Subscribes once to the transacted view model so that the start and end of smart
            // setup can be handled (see TransactedExperimentVM_PropertyChanged). The remembered
            // objective is cleared first so that no value from an earlier run leaks into this one.
            this.TransactedExperimentVM.PropertyChanged -= this.TransactedExperimentVM_PropertyChanged;
            this.TransactedExperimentVM.PropertyChanged += this.TransactedExperimentVM_PropertyChanged;
            this.configuredObjectiveName = string.Empty;
            this.configuredObjectivePosition = string.Empty;
            this.TransactedExperimentVM.StartSmartSetup();

            // After starting, configurations count as settled only when the first track has at
            // least one channel. Without any track they are unsettled.
            if (this.TransactedExperimentVM.MultiTrackViewModel.TrackViewModels.Count > 0)
            {
                this.FocusMapViewModel.AllConfigurationsSettled = this.TransactedExperimentVM.MultiTrackViewModel.TrackViewModels[0].ChannelViewModels.Count > 0;
            }
            else
            {
                this.FocusMapViewModel.AllConfigurationsSettled = false;
            }
        }
        #endregion

        #region StartAutoFocus
        public void StartAutoFocus()
        {
            // Registers ImageDocumentDelegateHandler once, so images produced by the autofocus run
            // are recorded for display and cleanup.
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea += this.ImageDocumentDelegateHandler;
            this.TransactedExperimentVM.StartAutoFocus();
        }
        #endregion

        #region StopAutoFocus
        public void StopAutoFocus()
        {
            this.TransactedExperimentVM.StopAutoFocus();
        }
        #endregion

        #region StartLive
        public void StartLive()
        {
            this.TransactedExperimentVM.StartLive();
        }
        #endregion

        #region StopLive
        public void StopLive()
        {
            this.TransactedExperimentVM.StopLive();
        }
        #endregion

        #region StartSnap
        public void StartSnap()
        {
            // Live is stopped before snapping. As with autofocus, the image handler is attached
            // once so the snapped image is recorded.
            if (this.TransactedExperimentVM.IsLiveRunning)
            {
                this.StopLive();
            }

            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea += this.ImageDocumentDelegateHandler;
            this.TransactedExperimentVM.StartSnap();
        }

        public bool ImageDocumentDelegateHandler(string imageDocumentName)
        {
            // Records the image for LastGeneratedSnapImage and for later deletion by
            // DeleteTempFiles. The method returns false on every call.
            this.LastGeneratedSnapImage = imageDocumentName;
            this.generatedSnapImages.Add(imageDocumentName);
            return false;
        }
        #endregion

        #region StopSnap
        public void StopSnap()
        {
            this.TransactedExperimentVM.StopSnap();
        }
        #endregion

        #region StoreCurrentStagePosition
        public void StoreCurrentStagePosition()
        {
            // Only stored while the scanner position is at or past LeftRow1 (the scan positions) in enum order.
            // Otherwise the previous values stay.
            if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= SlideScannerPositions.LeftRow1)
            {
                this.storedStageX = this.StageViewModel.ActualPositionX;
                this.storedStageY = this.StageViewModel.ActualPositionY;
            }
        }
        #endregion
        #region CreateTissueDetectionElement
        public void CreateTissueDetectionElement()
        {
            // Delegates to the tissue-detection step, passing the work elements and the current
            // preview image.
            this.scanProfileStepTissueDetection.CreateElement(this.WorkElementCollection, this.PreviewImage);
        }
        #endregion
        #region DeleteTempFiles
        internal void DeleteTempFiles()
        {
            // try to delete temp scan images if exists
            if (File.Exists(this.tempImageFile))
            {
                File.Delete(this.tempImageFile);
            }

            // try to delete generated snap images if exists
            foreach (string generatedSnapImage in this.generatedSnapImages)
            {
                try
                {
                    if (File.Exists(generatedSnapImage))
                    {
                        File.Delete(generatedSnapImage);
                    }
                }
                catch (Exception exc)
                {
                    log.ErrorFormat("ScanProfileWizard: DeleteTempFiles: exception occoured {0} !!", exc);
                }
            }
        }
        #endregion
        #region AdjustTDSettings
        /// <summary>
        /// Try to properly adjust TD settings.
        /// </summary>
        internal void AdjustTDSettings()
        {
            // Drops ScanManager's tissue-detection list and refreshes it from its source.
            // OnWizardClosing calls this after resetting the modified flags.
            ScanManager.Instance.TissueDetectionSettings.Clear();
            ScanManager.Instance.TissueDetectionSettings.Refresh(FindFileModes.None);
        }
        #endregion
        #region ValidateExperimentData
        internal void ValidateExperimentData(ScanExperiments type)
        {
            // When ScanManager accepts the profile for this experiment type, it returns a string
            // in temp that is passed on to the trigger card configuration. If it rejects the
            // profile, the experiment is left untouched.
            string temp = string.Empty;
            if (ScanManager.Instance.ValidateExperimentData(this.WorkScanProfile, type, true, out temp))
            {
                HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(type);

                foreach (HardwareSetting hwSetting in experiment.HardwareSettingsPool)
                {
                    if (hwSetting.Name.Equals(experiment.BeforeHardwareSettingName))
                    {
                        // The trigger card entry of the before-hardware setting is replaced. The
                        // fluorescence configuration is used when the experiment runs fluorescent:
                        // coarse or fine without RAC, or PreScan for any fluorescence profile.
                        // Otherwise the configuration is built from the focus-map view model's
                        // timings. Other experiment types count as non-fluorescent.
                        hwSetting.ParameterCollections.Remove(ComponentIds.TriggerCard);
                        ParameterCollection parCol = null;
                        bool isFluo = false;
                        switch (type)
                        {
                            case ScanExperiments.FocusMap:
                                isFluo = this.IsFluorescense && !this.UseRACCoarse;
                                break;
                            case ScanExperiments.FocusMapFine:    
                                isFluo = this.IsFluorescense && !this.UseRACFine;
                                break;
                            case ScanExperiments.PreScan:
                                isFluo = this.IsFluorescense;
                                break;
                        }

                        if (isFluo)
                        {
                            parCol = ScanManager.Instance.TriggerHelper.CreateFluorescenseTriggerCardConfiguration();
                        }
                        else
                        {
                            parCol = ScanManager.Instance.TriggerHelper.CreateTriggerCardConfiguration(this.FocusMapViewModel.IsFocusMapSetup, temp, this.FocusMapViewModel.ExposureTriggerDuration, this.FocusMapViewModel.LampPulseDuration, this.FocusMapViewModel.LampDelay);
                        }

                        hwSetting.ParameterCollections.Add(parCol);
                    }
                }
            }
        }
        #endregion

        #region public method section

        #region SetNavigationImageSize

        /// <summary>
        /// Sets the size of the navigation image.
        /// </summary>
        /// <param name="navigationImageSize">Size of the navigation image.</param>
        public void SetNavigationImageSize(Size navigationImageSize)
        {
            this.navigationImageSize = navigationImageSize;
            if (this.PreviewImage != null)
            {
                this.PreviewImageScaleNavigation = Math.Min(1, navigationImageThumbnailWidth / Math.Max(this.PreviewImage.Bounds.SizeX, this.PreviewImage.Bounds.SizeY));
            }
        }

        #endregion

        #region EnableNavigationImagePositionUpdates

        /// <summary>
        /// Enables the navigation image position updates.
        /// </summary>
        public void EnableNavigationImagePositionUpdates()
        {
            this.StageViewModel.PropertyChanged -= this.StageViewModel_PropertyChanged;
            this.StageViewModel.PropertyChanged += this.StageViewModel_PropertyChanged;
        }

        #endregion

        #region DisableNavigationImagePositionUpdates

        /// <summary>
        /// Disables the navigation image position updates.
        /// </summary>
        public void DisableNavigationImagePositionUpdates()
        {
            if (this.stageViewModel != null)
            {
                this.stageViewModel.PropertyChanged -= this.StageViewModel_PropertyChanged;
            }
        }

        #endregion

        #region UpdateNavigationImagePosition

        /// <summary>
        /// Updates the navigation image position.
        /// </summary>
        public void UpdateNavigationImagePosition()
        {
            Point imagePositionFromStage = this.GetNavigationImagePositionFromStage();
            this.NavigationImagePositionX = imagePositionFromStage.X;
            this.NavigationImagePositionY = imagePositionFromStage.Y;
        }
        #endregion
        #endregion

        #region private method section

        #region get experiment data of current step
        /// <summary>
        /// Gets the experiment data of current step.
        /// </summary>
        /// <param name="experimentType">Type of the experiment.</param>
        /// <returns>Return the experiment.</returns>
        public HardwareExperiment GetExperimentDataofCurrentStep(ref ScanExperiments experimentType)
        {
            // Returns null for steps without an experiment and for the Scan focus-map type, and
            // then leaves experimentType as the caller set it.
            // TransactedExperimentVM_PropertyChanged starts with PreviewScan, for example.
            WizardStepBase currentStep = this.CurrentStep;
            HardwareExperiment experiment = null;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanProfileWizard: GetExperimentDataofCurrentStep: {0}.", currentStep.Title);
            }

            if (currentStep is ScanProfileWizardStepPreviewScan)
            {
                if(this.IsFluorescense)
                {
                    experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
                    experimentType = ScanExperiments.FocusMap;
                }
                else
                {
                    experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    experimentType = ScanExperiments.PreScan;
                }
            }
            else if (currentStep is ScanProfileWizardStepFocusMap)
            {
                if (this.FocusMapType == PolluxExperimentType.FocusMapCoarse)
                {
                    experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
                    experimentType = ScanExperiments.FocusMap;
                }
                else if (this.FocusMapType == PolluxExperimentType.FocusMapFine)
                {
                    experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);
                    experimentType = ScanExperiments.FocusMapFine;
                }
            }
            else if (currentStep is ScanProfileWizardStepScan)
            {
                experiment = this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                experimentType = ScanExperiments.PreScan;
            }

            return experiment;
        }
        #endregion
        #region ValidateObjectiveConfiguration

        internal void ValidateObjectiveConfiguration(ScanExperiments type)
        {
            // Only fluorescence profiles are changed. Coarse uses objective position "1", fine and
            // PreScan use "3". Coarse or fine with RAC on, and any other type, return early
            // without touching the experiment.
            if (this.IsFluorescense)
            {
                switch (type)
                {
                    case ScanExperiments.FocusMap:
                        if (this.UseRACCoarse)
                        {
                            return;
                        }

                        this.configuredObjectivePosition = "1";
                        break;

                    case ScanExperiments.FocusMapFine:
                        if (this.UseRACFine)
                        {
                            return;
                        }

                        this.configuredObjectivePosition = "3";
                        break;

                    case ScanExperiments.PreScan:
                        this.configuredObjectivePosition = "3";
                        break;
                    default:
                        return;
                }

                HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(type);
                HardwareSetting hSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                // An objective entry is added only when the before-hardware setting has none. Its
                // position name comes from the focus-map view model's objective changer, and an
                // unreadable position falls back to 1. An existing entry is left as it is.
                if (hSetting != null)
                {
                    ParameterCollection parCol = hSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                    if (parCol == null)
                    {
                        parCol = new ParameterCollection(ComponentIds.ObjectiveChanger);

                        Parameter p = new Parameter("Position", this.configuredObjectivePosition);
                        p.IsActivated = true;
                        parCol.Add(p);

                        Parameter pName = new Parameter("PositionName", this.FocusMapViewModel.ObjectiveChanger.GetPositionName(p.ToInt32Value(1)));
                        pName.IsActivated = true;
                        parCol.Add(pName);

                        parCol.IsActivated = true;
                        hSetting.ApplyParameters(parCol);
                    }
                }
            }
        }
        #endregion
        #region InitializeCore
        /// <summary>
        /// Handles the initialization logic of a wizard. Derived classes can override this to inject their own behavior.
        /// </summary>
        /// <returns>
        /// The InitializeWizardResult
        /// </returns> 
        protected override InitializeWizardResult InitializeCore()
        {
            // Refuses to start until ScanManager is initialized. The caller receives a problem
            // result with the explanatory text.
            if (!ScanManager.Instance.IsInitialized)
            {
                return new InitializeWizardResult(WizardCallerHint.Problem, "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please wait and try again.");
            }

            StringBuilder startConsoleText = new StringBuilder(256);
            startConsoleText.AppendLine("Start of AdvancedScanProfileWizard.\n");

            // CustomData carries the slide (or null), the offline flag and the profile (or null).
            // The start summary names the slide's Profile2Use when no profile was passed.
            Tuple<SlideItem, bool, ScanProfile> itms = this.CustomData as Tuple<SlideItem, bool, ScanProfile>;
            this.slideItem = itms.Item1;
            startConsoleText.AppendFormat("Slide: {0}\n", itms.Item1 == null ? "no slide data given," : (itms.Item1.FrameOnTrayPos + "-" + itms.Item1.SlideOnFramePos));
            this.offlineMode = itms.Item2;
            startConsoleText.AppendFormat("{0} mode,\n", itms.Item2 ? "Offline" : "Online");
            this.OnPropertyChanged("IsOfflineMode");
            this.currentSlide = null;
            this.IsPreviewImageAvailable = false;

            ScanProfile profile = itms.Item3;
            startConsoleText.AppendFormat("Profile: {0}\n", itms.Item3 != null ? itms.Item3.Name : this.slideItem.Profile2Use.Name);
            log.Info(startConsoleText);

            if (this.SlideData == null)
            {
                // Without slide data the given profile is cloned. For a manual-grid profile with
                // stored elements, each element is cloned into both the work collection and the
                // annotation layer.
                if (profile != null)
                {
                    this.WorkScanProfile = profile.Clone() as ScanProfile;
                    if (this.WorkScanProfile.ScanProfileCommonData.TissueDetectionMode == TissueDetectionModes.Manually && this.WorkScanProfile.ScanProfileCommonData.WorkElementCollection != null && this.WorkScanProfile.ScanProfileCommonData.WorkElementCollection.Count > 0)
                    {
                        this.WorkElementCollection = new GraphicElementCollection();
                        foreach (GraphicElement element in this.WorkScanProfile.ScanProfileCommonData.WorkElementCollection)
                        {
                            GraphicElement elementClone = element.Clone();
                            this.WorkElementCollection.Add(elementClone);
                            this.WorkGraphicLayerCollection[0].Elements.Add(elementClone);
                        }
                    }
                }

                // The loaded slide is found from the scanner's position. The slide index is the
                // position's offset from the Label or Preview base value plus one. Any other
                // position leaves currentSlide null and the type SlotEmpty.
                switch (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition)
                {
                    case SlideScannerPositions.Slide1:
                    case SlideScannerPositions.Slide2:
                    case SlideScannerPositions.Slide3:
                    case SlideScannerPositions.Slide4:
                        this.currentSlide = ScanManager.Instance.GetSlideItem(ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray, (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.Slide1 + 1);
                        if (this.currentSlide != null)
                        {
                            // A 75x50 frame is recorded as 25x45. An unknown frame type becomes
                            // SlideUnknown, and a missing slide SlotEmpty.
                            if (this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide25x45mm || this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide75x50mm)
                            {
                                this.currentSlideType = SlideScannerTrayTypes.Slide25x45mm;
                            }
                            else if (this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide50x75mm)
                            {
                                this.currentSlideType = SlideScannerTrayTypes.Slide50x75mm;
                            }
                            else
                            {
                                this.currentSlideType = SlideScannerTrayTypes.SlideUnknown;
                            }
                        }
                        else
                        {
                            this.currentSlideType = SlideScannerTrayTypes.SlotEmpty;
                        }

                        break;

                    case SlideScannerPositions.LeftRow1:
                    case SlideScannerPositions.CenterRow1:
                    case SlideScannerPositions.RightRow1:
                    case SlideScannerPositions.Palette1:
                        this.currentSlide = ScanManager.Instance.GetSlideItem(ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray, (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.LeftRow1 + 1);
                        if (this.currentSlide != null)
                        {
                            if (this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide25x45mm || this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide75x50mm)
                            {
                                this.currentSlideType = SlideScannerTrayTypes.Slide25x45mm;
                            }
                            else if (this.currentSlide.SlideOnFrameType == SlideScannerTrayTypes.Slide50x75mm)
                            {
                                this.currentSlideType = SlideScannerTrayTypes.Slide50x75mm;
                            }
                            else
                            {
                                this.currentSlideType = SlideScannerTrayTypes.SlideUnknown;
                            }
                        }
                        else
                        {
                            this.currentSlideType = SlideScannerTrayTypes.SlotEmpty;
                        }

                        break;

                    default:
                        this.currentSlideType = SlideScannerTrayTypes.SlotEmpty;
                        break;
                }

                if (this.currentSlide != null)
                {
                    // A slide that is at least Slide_Previewed is expected to have a preview image.
                    this.IsPreviewImageAvailable = this.currentSlide.SlideProcessingState >= SlideState.Slide_Previewed;
                }
            }
            else
            {
                this.currentSlideType = this.SlideData.SlideOnFrameType;
                this.slideWithoutAdaptedProfile = this.SlideData.AdaptedProfile2Use == null;
                // With slide data the wizard works on a clone of the slide's adapted profile. If
                // the slide has none, the adapted profile is first created from Profile2Use and
                // adapted. If the slide has neither, WorkScanProfile stays unset.
                if (!this.slideWithoutAdaptedProfile)
                {
                    this.WorkScanProfile = this.SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
                }
                else if (this.SlideData.Profile2Use != null)
                {
                    this.SlideData.AdaptedProfile2Use = this.SlideData.Profile2Use.Clone() as ScanProfile;
                    this.SlideData.AdaptProfile();
                    this.WorkScanProfile = this.SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
                }

                // The slide's graphic elements are cloned into the work collection and annotation
                // layer, so edits do not touch the slide until FinishWizardCore copies them back.
                this.WorkElementCollection = new GraphicElementCollection();
                if (this.SlideData.WorkElementCollection != null)
                {
                    foreach (GraphicElement element in this.SlideData.WorkElementCollection)
                    {
                        GraphicElement elementClone = element.Clone();
                        this.WorkElementCollection.Add(elementClone);
                        this.WorkGraphicLayerCollection[0].Elements.Add(elementClone);
                    }
                }
            }

            #region stop inactivate experiment
            // Any active experiment is deactivated while the wizard runs and remembered for
            // OnWizardClosing.
            if (TransactedExperimentViewModel.ActiveExperiment != null)
            {
                this.originallyActivatedExperiment = TransactedExperimentViewModel.ActiveExperiment;
                TransactedExperimentViewModel.ActiveExperiment = null;
            }
            #endregion

            #region try to initialize the document container
            // A non-null result means the hardware or a camera could not be set up, and it is
            // handed back unchanged.
            InitializeWizardResult result = this.InitializeDocumentContainer();
            if (result != null)
            {
                return result;
            }
            #endregion

            result = new InitializeWizardResult();

            // The focus-map RAC flag starts from the profile's fluorescence flag, and the view
            // model starts out settled.
            this.FocusMapViewModel.UseRAC = this.WorkScanProfile.IsFluorescense;
            this.FocusMapViewModel.AllConfigurationsSettled = true;
            // The experiments are registered with the shared view model before the steps are
            // built.
            this.InitializeExperimentViewModel();
            this.InitializeWizardSteps();

            // A slide that is already recognized opens directly in the tissue-detection step with
            // its preview marked available. Otherwise the wizard starts at the scan-type step.
            if (this.SlideData != null && this.SlideData.SlideProcessingState >= SlideState.Slide_Previewed)
            {
                result.InitialWizardStep = this.scanProfileStepTissueDetection;
                this.IsPreviewImageAvailable = true;
            }
            else
            {
                result.InitialWizardStep = this.scanProfileStepScanType;
            }

            // The stored tissue-detection setting that matches the profile is selected before the
            // profile is watched, so later property changes mark that setting as modified.
            this.SetupTissueDetectionSettings();
            this.WorkScanProfile.PropertyChanged += this.OnWorkScanProfilePropertyChanged;

            return result;
        }
        #endregion
        #region FinishWizardCore
        /// <summary>
        /// Executes wizard tasks after the user has completed the wizard and prepares to leave this object.
        /// Override this to implement additional actions after closing the wizard.
        /// </summary>
        /// <returns>
        /// Describes the Wizard result.
        /// </returns>
        protected override FinishWizardResult FinishWizardCore()
        {
            // EDF values are pulled from the view model into the profile before the profile is
            // copied anywhere.
            if (this.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
            {
                this.SaveEdfParametersToCommonData();
            }

            if (this.SlideData != null)
            {
                // For a slide, wizard-only parameters are removed and a clone becomes the slide's
                // adapted profile. The ROIs for the slide format are then written into that clone.
                this.WorkScanProfile.RemoveWizardParameters();
                this.SlideData.AdaptedProfile2Use = this.WorkScanProfile.Clone() as ScanProfile;
                this.AdaptCommonData(this.SlideData.AdaptedProfile2Use);
                this.SlideData.HasModifiedProfile = true;
                // After a label or preview ROI change, the user must confirm a reset of the slide.
                // Cancel returns immediately, and the adapted profile has already been replaced by
                // then.
                if (this.ResetToNewNeccessary)
                {
                    if (ExtendedMessageBox.Show(Localizer.Instance.GetString("ScanProfileWizard_MessageResetToNew", "Label- or Preview-ROI was changed! Images and recognized data are no longer valid!\n\nPress OK and the slide state will be set to New or Cancel to abort!"), Localizer.Instance.GetString("ScanProfileWizard_Warning", "Warning!"), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return new FinishWizardResult();
                    }

                    this.SlideData.Reset();
                }
                else if (this.SlideData.SlideProcessingState == SlideState.Slide_Previewed)
                {
                    this.SlideData.SlideProcessingState = SlideState.Slide_Preview_InWork;
                }

                // The slide's graphics are replaced by clones of the work elements drawn with
                // stroke thickness 2, added to both the element list and the slide's first preview
                // layer.
                this.SlideData.WorkElementCollection.Clear();
                GraphicLayer layer = this.SlideData.PreviewGraphicLayerCollection[0];
                if (layer != null)
                {
                    layer.Elements.Clear();
                }

                foreach (GraphicElement element in this.WorkElementCollection)
                {

                    GraphicElement elementClone = element.Clone();
                    elementClone.StrokeThickness = 2.0;
                    this.SlideData.WorkElementCollection.Add(elementClone);
                    if (layer != null)
                    {
                        layer.Elements.Add(elementClone);
                    }
                }

                this.SlideData.PreviewGraphicLayerCollection = this.SlideData.PreviewGraphicLayerCollection;
                // When elements exist, a prescan-preview profile whose slide state lies from
                // Slide_Preview_InWork up to, not including, Slide_Scan_InWork has its old detection data and
                // tile regions cleared. Otherwise detection data are recomputed from the preview
                // ROI.
                if (this.SlideData.WorkElementCollection.Count > 0)
                {
                    if (this.SlideData.AdaptedProfile2Use.MakePrescanPreview && this.SlideData.SlideProcessingState >= SlideState.Slide_Preview_InWork && this.SlideData.SlideProcessingState < SlideState.Slide_Scan_InWork)
                    {
                        // remove old tissue detection data
                        this.SlideData.ProcessSlideTissueDetectionData(null);
                        this.SlideData.TileRegions.Clear();
                    }
                    else
                    {
                        this.SlideData.ProcessSlideTissueDetectionData(this.PrescanROIRect, this.SlideData.AdaptedProfile2Use.MakePrescanPreview);
                    }
                }
            }
            else
            {
                // Without a slide, the caller's profile object is overwritten from the work clone,
                // given the ROIs and cloned grid elements, stripped of wizard parameters and
                // saved. The file path is read before the work profile is copied in.
                Tuple<SlideItem, bool, ScanProfile> itms = this.CustomData as Tuple<SlideItem, bool, ScanProfile>;
                ScanProfile profile = itms.Item3;
                if (profile != null)
                {
                    string pathAndName = profile.FileInfo.FullName;
                    this.WorkScanProfile.Clone(profile);
                    this.AdaptCommonData(profile);
                    profile.ScanProfileCommonData.WorkElementCollection = new GraphicElementCollection();
                    if (this.WorkElementCollection != null)
                    {
                        foreach (GraphicElement element in this.WorkElementCollection)
                        {
                            GraphicElement elementClone = element.Clone();
                            profile.ScanProfileCommonData.WorkElementCollection.Add(elementClone);
                        }
                    }

                    profile.RemoveWizardParameters();

                    profile.SaveAs(pathAndName);
                }
            }

            // Restore values for previewcamera
            if (this.CameraPreview != null)
            {
                // The preview camera's frame is reset in memory here. OnWizardClosing also applies
                // it to the device.
                this.CameraPreview.FrameRectangle = this.originalCameraFrame;
            }

            return new FinishWizardResult();
        }

        #endregion

        #region OnWizardClosing
        /// <summary>
        /// Called during wizard closing steps. Derived classes can override this to inject additional behavior.
        /// </summary>
        /// <param name="closeOptions">The close options.</param>
        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            // Every event the wizard subscribed to is detached first, so no handler runs against
            // state that is being torn down.
            ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= this.SlideScannerPositionSettled;

            this.WorkScanProfile.PropertyChanged -= this.OnWorkScanProfilePropertyChanged;
            this.focusMapViewModel.PropertyChanged -= this.FocusMapViewModel_PropertyChanged;

            // Clears the modified markers that OnWizardProfilePropertyChanged set during this run.
            foreach (PreScanSetting setting in this.TissueDetectionSettings)
            {
                setting.IsModified = false;
            }

            this.DeleteTempFiles();
            this.AdjustTDSettings();
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;
            // The wizard's experiments are removed while WorkScanProfile still exists, because the
            // removal looks them up through it.
            this.UnInitializeViewModels();

            #region reactivate experiment
            // if there is no active experiment but an experiment has been activated before calling AdvancedScanProfile, in closing step this active experiment is restored
            if (this.originallyActivatedExperiment == null && TransactedExperimentViewModel.ActiveExperiment != null)
            {
                // An experiment activated during the run is remembered as well and then
                // deactivated. Near the end it is reactivated only if nothing else is active by
                // then.
                this.originallyActivatedExperiment = TransactedExperimentViewModel.ActiveExperiment;
            }

            TransactedExperimentViewModel.ActiveExperiment = null;
            #endregion

            // stop live from all cameras
            Parameter para;
            // Each pool camera leaves live mode, gets automatic trigger control back, and gets its
            // Trigger parameter restored from the backup. If the backup has no such parameter,
            // false is used. The camera is then connected if needed and applied synchronously.
            foreach (Camera camera in AcquisitionCameras)
            {
                if (camera.IsLiveRunning)
                {
                    camera.StopLive();
                }

                bool isTriggered = false;
                foreach (Camera backupCamera in this.AcquisitionCamerasBackup)
                {
                    if (backupCamera.ComponentId == camera.ComponentId)
                    {
                        para = backupCamera.ActualParameterGroup.Find(backupCamera.ComponentId, "Trigger");
                        if (para == null)
                        {
                            break;
                        }

                        isTriggered = para.ToBooleanValue(false);
                        break;
                    }
                }

                para = camera.TargetParameterGroup.Find(camera.ComponentId, "AutomaticTriggerControl");
                if (para != null && !para.ToBooleanValue(false))
                {
                    para.SetValue(true);
                }

                para = camera.TargetParameterGroup.Find(camera.ComponentId, "Trigger");
                if (para != null)
                {
                    para.SetValue(isTriggered);
                }

                if (!camera.IsConnected)
                {
                    log.WarnFormat("ScanProfileWizard: SelectedCamera: {0} camera not connected!", camera.Name);
                    camera.Connect();
                }

                camera.ApplySync(500);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanProfileWizard: OnWizardClosing: AutomaticTriggerControl set to true and TriggerParameterKey set to false for camera {0}!", camera.Name);
                }
            }

            // The backups are no longer needed once every camera has been restored.
            this.AcquisitionCamerasBackup.Clear();

            // The device that was active before the wizard becomes active again.
            if (this.activeCameraBackup != null)
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDevice = this.activeCameraBackup;
            }

            if (this.cameraParameterCollectionofCurrentStep != null)
            {
                this.cameraParameterCollectionofCurrentStep.Clear();
                this.cameraParameterCollectionofCurrentStep = null;
            }

            // The image view from the document container is disposed, if one exists.
            Image2dViewModel image2dView = this.GetImage2dView();
            if (image2dView != null)
            {
                image2dView.Dispose();
                image2dView = null;
            }

            if (this.originallyActivatedExperiment != null && TransactedExperimentViewModel.ActiveExperiment == null)
            {
                TransactedExperimentViewModel.ActiveExperiment = this.originallyActivatedExperiment;
            }

            if (this.workElementCollection != null)
            {
                this.workElementCollection.Clear();
                this.workElementCollection = null;
            }

            if (this.workGraphicLayerCollection != null)
            {
                this.workGraphicLayerCollection.Clear();
                this.workGraphicLayerCollection = null;
            }

            // WorkScanProfile is disposed here. Members that read it fail after closing, so
            // everything above that needs the profile must run first.
            this.workScanProfile.Dispose();
            this.workScanProfile = null;

            if(this.PreviewImage != null)
            {
                this.PreviewImage.Close();
                this.PreviewImage = null;
            }

            // The active hardware context is refreshed before this wizard's context is released.
            HardwareContextViewModel.Instance.UpdateActiveContext();

            // release hardware used
            if (this.hardwareContext.Active)
            {
                // check if the hardware has actually been grabbed by anything else, if so, just release without hugging.
                if (this.hardwareContext.CanReleaseTo(null))
                {
                    // Released only while the context is active and agrees to release. Since
                    // CanReleaseTo always returns true, every active context is released.
                    HardwareAllocator.Instance.Release(this.hardwareContext);
                }
            }

            // release hardware context
            this.hardwareContext.Dispose();
            // Nulling the field leaves no reference for a later close.
            this.hardwareContext = null;

            // The preview camera frame is restored and applied before the camera is disconnected.
            if (this.CameraPreview != null)
            {
                this.CameraPreview.FrameRectangle = this.originalCameraFrame;
                this.CameraPreview.ApplySync(500);
                this.cameraPreview.Disconnect();
                this.cameraPreview = null;
            }

            if (this.CameraScan != null)
            {
                this.cameraScan.Disconnect();
                this.cameraScan = null;
            }

            // The camera view model's device is disconnected and the view model disposed. A later
            // read of CameraViewModel creates a new, unbound one.
            if (this.cameraViewModel != null)
            {
                DisconnectDevice(this.cameraViewModel.Device);
                DisposeDeviceViewModel(this.cameraViewModel);
                this.cameraViewModel = null;
            }

            // The stage's handlers are removed before the device is disconnected and the view
            // model disposed.
            if (this.stageViewModel != null)
            {
                this.StageViewModel.PropertyChanged -= this.StageViewModel_PropertyChanged;
                this.StageViewModel.Device.ActualPositionSettled -= this.Stage_ActualPositionSettled;

                DisconnectDevice(this.stageViewModel.Device);
                DisposeDeviceViewModel(this.stageViewModel);
                this.stageViewModel = null;
            }

            // The focus-map and lamp view models are disposed if they implement IDisposable, then
            // dropped.
            DisposeDeviceViewModel(this.focusMapViewModel);
            DisposeDeviceViewModel(this.reflectedLightPrescanLampViewModel);
            DisposeDeviceViewModel(this.transmittedLightPrescanLampViewModel);

            this.focusMapViewModel = null;
            this.reflectedLightPrescanLampViewModel = null;
            this.transmittedLightPrescanLampViewModel = null;
            this.edfViewModel = null;

            // Dropping the step references ends every member that calls into the steps.
            this.scanProfileStepScanType = null;
            this.scanProfileStepLabelScan = null;
            this.scanProfileStepPreviewScan = null;
            this.scanProfileStepTissueDetection = null;
            this.scanProfileStepFocusMap = null;
            this.scanProfileStepScan = null;

            base.OnWizardClosing(closeOptions);
        }
        #endregion
        #region OnWizardClosed
        /// <summary>
        /// Called after the wizard has closed. Derived classes can override this to provide additional behavior.
        /// </summary>
        /// <param name="closeOptions">The close options.</param>
        protected override void OnWizardClosed(WizardCloseOptions closeOptions)
        {
            // On cancel, an adapted profile that was created only for this run is removed from the
            // slide again.
            if (closeOptions.WasCanceled && this.slideWithoutAdaptedProfile)
            {
                this.SlideData.AdaptedProfile2Use = null;
            }

            log.InfoFormat("AdvancedScanProfileWizard was closed after {0}.", closeOptions.WasCanceled ? "cancel" : "finish");
        }
        #endregion

        #region AdaptCommonData
        private void AdaptCommonData(ScanProfile profile)
        {
            // The label and preview ROIs are written as invariant strings: into the 1x3 fields for
            // 25x45 and 75x50 frames, and into the 2x3 fields for 50x75 frames. Any other type
            // writes nothing.
            switch (this.currentSlideType)
            {
                case SlideScannerTrayTypes.Slide25x45mm:
                case SlideScannerTrayTypes.Slide75x50mm:
                    profile.ScanProfileCommonData.RectLabelROI1x3 = PropertyConverter.GetInvariantStringFromRect(this.LabelROIRect);
                    profile.ScanProfileCommonData.RectPreviewROI1x3 = PropertyConverter.GetInvariantStringFromRect(this.PrescanROIRect);
                    break;

                case SlideScannerTrayTypes.Slide50x75mm:
                    profile.ScanProfileCommonData.RectLabelROI2x3 = PropertyConverter.GetInvariantStringFromRect(this.LabelROIRect);
                    profile.ScanProfileCommonData.RectPreviewROI2x3 = PropertyConverter.GetInvariantStringFromRect(this.PrescanROIRect);
                    break;
            }
        }
        #endregion
        #region private method INI section
        private void InitializeExperimentViewModel()
        {
            // The profile's four experiments are added to the shared list. UnInitializeViewModels
            // removes the same four.
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
        }
        #endregion
        #region private method UnINI section
        private void UnInitializeViewModels()
        {
            // The four profile experiments and every template experiment from
            // GeneratedHardwareExperiments are removed. Then the transacted view model is closed
            // and the focus-map view model cleaned up.
            TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine));
            TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));

            foreach (HardwareExperiment experiment in this.GeneratedHardwareExperiments)
            {
                TransactedExperimentViewModel.Experiments.Remove(experiment);
            }

            this.TransactedExperimentVM.Close();
            this.focusMapViewModel.CleanUp();
        }
        #endregion
        #region command event handlers
        private void ScanManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Label request finished: the handler detaches itself, the preview camera leaves live
            // mode, the step reapplies its hardware, the annotation layer is shown again and the
            // recognition bindings are refreshed.
            if (e.PropertyName.Equals("WizardRequestLabelFinished", System.StringComparison.Ordinal))
            {
                ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;

                this.CameraPreview.StopLive();

                this.scanProfileStepLabelScan.SetupHardware();

                this.scanProfileStepLabelScan.AnnotationLayerVisibility = Visibility.Visible;
                this.HideProgress();
                this.OnPropertyChanged("RecognitionInformation");
                this.OnPropertyChanged("LabelImage");
            }
            else if (e.PropertyName.Equals("WizardRequestPreviewFinished", System.StringComparison.Ordinal))
            {
                ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;

                // Preview request finished: the result path comes from ScanManager, the image is
                // opened, and ResultLocation is cleared so it is not reused. tempImageFile is null
                // if no request was started through StartTempLabelandPreview.
                if (this.tempImageFile != null)
                {
                    this.tempImageFile = ScanManager.Instance.ResultLocation;
                    this.OpenPreviewImage(this.tempImageFile);
                    ScanManager.Instance.ResultLocation = string.Empty;
                }

                this.CameraPreview.StopLive();

                this.HideProgress();
                // NewPreviewAvailable depends only on tempImageFile being set. The wizard then
                // moves on to FollowingStep.
                this.scanProfileStepPreviewScan.NewPreviewAvailable = this.tempImageFile != null;

                this.TryMoveToWizardStep(this.FollowingStep);
            }
            else if (e.PropertyName.Equals("IsIdle", System.StringComparison.Ordinal))
            {
                this.OnPropertyChanged("SystemIsIdle");
            }
        }

        private void FocusMapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the view model's flag under the wizard's own AllConfigurationsSettled,
            // which combines both halves.
            if (e.PropertyName.Equals("AllConfigurationsSettled", System.StringComparison.Ordinal))
            {
                this.OnPropertyChanged("AllConfigurationsSettled");
            }
        }

        private void SlideScannerPositionSettled(object sender, EventArgs e)
        {
            // At any scan position (LeftRow1 or past), the handler detaches and the stage returns to
            // its last known position. Settling then waits for the stage.
            if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= SlideScannerPositions.LeftRow1)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= this.SlideScannerPositionSettled;
                this.RestoreLastKnownStagePosition();
            }

            // At the preview positions Slide1 to Slide4, the handler detaches and the state is marked settled.
            // Any other position keeps the handler attached for the next settle event.
            if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition <= SlideScannerPositions.Slide4 && ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= SlideScannerPositions.Slide1)
            {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= this.SlideScannerPositionSettled;
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizard: SlideScannerPositionSettled: this.AllConfigurationsSettled = true!");
                }

                this.AllConfigurationsSettled = true;
            }
        }
        #endregion
        #region private method section

        private void ConfigureAndStartTriggeredLiveMode(Camera camera)
        {
            // The delay stays -1 for models not listed below, so the pulse generator is never
            // started for them.
            int delayBetweenExpouseOpenAndClose = -1;
            if (!camera.IsConnected)
            {
                log.WarnFormat("ScanProfileWizard: ConfigureAndStartTriggeredLiveMode: {0} camera not connected!", camera.Name);
                camera.Connect();
            }

            // Read maximum possible frame rate of camera and add 10% extra delay
            Parameter par = camera.TargetParameterGroup.Find(camera.ComponentId, "MaxTriggerFrameRate");
            
            // The delay is 1000 divided by the camera's maximum trigger frame rate, plus 10%,
            // truncated. For example, 25 gives 40 × 1.1 = 44. An unreadable value falls back to
            // 10, giving 110. Without the parameter the delay stays 0 and each model uses its
            // fixed default.
            double frameMaxRate = 0;
            int delayCalculatedByFrameRate = 0;
            if (par != null)
            {
                frameMaxRate = par.ToDoubleValue(10);
                double calcDelay = 1000 / frameMaxRate;
                delayCalculatedByFrameRate = (int)(calcDelay * 1.1);
            }

            // Each known model sets its exposure trigger duration and bounds the lamp delay. Some
            // models also pull exposure time into a window. For example, the second branch keeps
            // the lamp delay at least 700 and resets an exposure above 10 or below 0.6 to 10
            // before applying.
            if (camera.Configuration.Model.Contains("Hitachi"))
            {
                delayBetweenExpouseOpenAndClose = delayCalculatedByFrameRate > 0 ? delayCalculatedByFrameRate : 40;
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay > 350 ? 10 : this.FocusMapViewModel.LampDelay;
                this.FocusMapViewModel.ExposureTriggerDuration = 200;
            }
            else if (camera.Configuration.Model.Contains("CydaViaMR"))
            {
                delayBetweenExpouseOpenAndClose = delayCalculatedByFrameRate > 0 ? delayCalculatedByFrameRate : 100;
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 700 ? 700 : this.FocusMapViewModel.LampDelay;
                this.FocusMapViewModel.ExposureTriggerDuration = 200;
                Parameter par4 = camera.TargetParameterGroup.Find(camera.ComponentId, "ExposureTime");
                if (par4 != null && (par4.ToDoubleValue(20) > 10 || par4.ToDoubleValue(20) < 0.6))
                {
                    par4.SetValue(10.0);
                    camera.ApplyAll();
                }
            }
            else if (camera.Configuration.Model.Contains("CydaViaIC"))
            {
                delayBetweenExpouseOpenAndClose = delayCalculatedByFrameRate > 0 ? delayCalculatedByFrameRate : 100;
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 20 ? 20 : this.FocusMapViewModel.LampDelay;
                this.FocusMapViewModel.ExposureTriggerDuration = 5000;
            }
            else if (camera.Configuration.Model.Contains("C11440"))
            {
                delayBetweenExpouseOpenAndClose = delayCalculatedByFrameRate > 0 ? delayCalculatedByFrameRate : 100;
                this.FocusMapViewModel.ExposureTriggerDuration = 11;
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 10100 ? 10100 : this.FocusMapViewModel.LampDelay;

                Parameter p = camera.TargetParameterGroup.Find(camera.ComponentId, "ExposureTime");
                if (p != null)
                {
                    if (p.ToDoubleValue(20) > 100 || p.ToDoubleValue(20) < 10.5)
                    {
                        p.SetValue(10.5);
                        camera.ApplyAll();
                    }
                }
            }

            // The pulse generator starts with the focus-map view model's flash intensity and
            // timings, the computed delay, and 65535 as the last argument.
            if (delayBetweenExpouseOpenAndClose > 0)
            {
                ScanManager.Instance.TriggerHelper.StartTriggeredContinuousMode(this.FocusMapViewModel.TLFlashIntensity, this.FocusMapViewModel.ExposureTriggerDuration, delayBetweenExpouseOpenAndClose, this.FocusMapViewModel.LampPulseDuration, this.FocusMapViewModel.LampDelay, 65535);
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizard: ConfigureAndStartTriggeredLiveMode: PulsGenerator on!");
                }
            }
        }

        private void SetRightCameraPort()
        {
            // Finds the bound camera in LocateCameras by id and takes the component before it on
            // the observation path. Then it selects the first port-changer mirror whose successor
            // is that component. A bound camera is required.
            Camera tempCam = null;
            foreach (Camera camera in ScanProfileWizard.LocateCameras)
            {
                if (camera.ComponentId.Id == this.CameraViewModel.Device.ComponentId.Id)
                {
                    tempCam = camera;
                    break;
                }
            }

            if (tempCam != null && tempCam.ObservationPath.Predecessor != null)
            {
                string tempID = tempCam.ObservationPath.Predecessor.ComponentId.Id;

                foreach (ChangerElementConfiguration conf in this.FocusMapViewModel.CameraPortChangerViewModel.Device.Configuration.ChangerElements)
                {
                    MirrorConfiguration mconf = conf as MirrorConfiguration;
                    if (mconf != null)
                    {
                        if (mconf.SuccessorId.Equals(tempID, System.StringComparison.Ordinal))
                        {   
                            int pos = mconf.Position;
                            string name = this.FocusMapViewModel.CameraPortChangerViewModel.Device.GetPositionName(pos);
                            this.FocusMapViewModel.SetConfiguredCameraPortChangerPosition(name, pos);
                            break;
                        }
                    }
                }
            }
        }

        private void RestoreLastKnownStagePosition()
        {
            // At a scan position (LeftRow1 or past), the wizard waits for the stage to settle and moves to the stored
            // position. With nothing stored it moves to the preview ROI centre; the ROI size is
            // passed as navigation size, so the scale is 1 and the point maps to (ROI.X + W/2,
            // ROI.Y + H/2). Elsewhere the state is settled at once.
            if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= SlideScannerPositions.LeftRow1)
            {
                this.StageViewModel.Device.ActualPositionSettled -= this.Stage_ActualPositionSettled;
                this.StageViewModel.Device.ActualPositionSettled += this.Stage_ActualPositionSettled;
                if (this.storedStageX == 0 && this.storedStageY == 0)
                {
                    this.MoveStageToPosition(new Point(this.PrescanROIRect.Width / 2, this.PrescanROIRect.Height / 2), this.PrescanROIRect.Size);
                }
                else
                {
                    this.StageViewModel.Device.PositionX = this.storedStageX;
                    this.StageViewModel.Device.PositionY = this.storedStageY;
                    this.StageViewModel.Device.Apply();
                }
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizard: RestoreLastKnownStagePosition: this.AllConfigurationsSettled = true!");
                }

                this.AllConfigurationsSettled = true;
            }
        }

        private void InitializeWizardSteps()
        {
            // The order of AddStep below is the order the steps appear and are navigated in.
            this.scanProfileStepScanType = new ScanProfileWizardStepScanType(this, typeof(ScanProfileWizardStepScanTypeControl), Localizer.Instance.GetString("ScanProfileWizard_StepScanType", "Profile Type"));
            this.scanProfileStepLabelScan = new ScanProfileWizardStepLabelScan(this, typeof(ScanProfileWizardStepLabelScanControl), Localizer.Instance.GetString("ScanProfileWizard_StepLabelScan", "Label Area Settings"));
            this.scanProfileStepPreviewScan = new ScanProfileWizardStepPreviewScan(this, typeof(ScanProfileWizardStepPreviewScanControl), Localizer.Instance.GetString("ScanProfileWizard_StepPreviewScan", "Preview Area Settings"));
            this.scanProfileStepTissueDetection = new ScanProfileWizardStepTissueDetection(this, typeof(ScanProfileWizardStepTissueDetectionControl), Localizer.Instance.GetString("ScanProfileWizard_StepTissueDetection", "Tissue Detection Settings"));
            this.scanProfileStepFocusMap = new ScanProfileWizardStepFocusMap(this, typeof(ScanProfileWizardStepFocusMapControl), Localizer.Instance.GetString("ScanProfileWizard_StepFocusMap", "Focus Map Settings"));
            this.scanProfileStepScan = new ScanProfileWizardStepScan(this, typeof(ScanProfileWizardStepScanControl), Localizer.Instance.GetString("ScanProfileWizard_StepScan", "Scan Settings"));

            this.AddStep(this.scanProfileStepScanType);
            this.AddStep(this.scanProfileStepLabelScan);
            this.AddStep(this.scanProfileStepPreviewScan);
            this.AddStep(this.scanProfileStepTissueDetection);
            this.AddStep(this.scanProfileStepFocusMap);
            this.AddStep(this.scanProfileStepScan);
        }

        private InitializeWizardResult InitializeDocumentContainer()
        {
            #region try to allocate hardware
            // Hardware is allocated first. A refusal returns a problem result before any camera is
            // touched.
            if (!HardwareAllocator.Instance.Activate(ScanProfileWizard.HardwareContextId))
            {
                return new InitializeWizardResult(WizardCallerHint.Problem, "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please stop it first.");
            }
            #endregion

            #region stop fluorescence illumination
            // Fluorescence illumination is switched off, and ScanManager events are subscribed
            // once.
            ScanManager.Instance.StopFluorescenseIllumination();
            #endregion

            #region subscribe to ScanManager PropertyChanged event
            ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
            ScanManager.Instance.PropertyChanged += this.ScanManager_PropertyChanged;
            #endregion

            #region try to initialize cameras
            ComponentId selCamPreview = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.PreScan);
            ComponentId selCamScan = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.PreScan);
            bool previewCamFound = false;
            bool scanCamFound = false;
            ComponentId tempId = null;

            this.AcquisitionCamerasBackup = new Collection<Camera>();

            // Before anything changes, each pool camera is backed up and matched against the
            // profile's preview and scan camera ids. It is then resynchronized, given automatic
            // trigger control, set to untriggered mode if it is mounted, and applied.
            this.activeCameraBackup = AcquisitionDeviceManager.Instance.ActiveImagingDevice as Camera;

            foreach (Camera camera in AcquisitionCameras)
            {
                log.InfoFormat("ScanProfileWizard: camera found: {0}", camera.Name);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("TargetParameterGroup: {0}", camera.TargetParameterGroup.GetXmlString(camera.TargetParameterGroup.GetType().Name));
                    log.DebugFormat("ActualParameterGroup: {0}", camera.ActualParameterGroup.GetXmlString(camera.ActualParameterGroup.GetType().Name));
                }

                Camera backup = new Camera(camera.ComponentId);
                backup.TargetParameterGroup.Merge(camera.TargetParameterGroup);
                backup.ActualParameterGroup.Merge(camera.ActualParameterGroup);
                this.AcquisitionCamerasBackup.Add(backup);

                tempId = camera.ComponentId;
                if (selCamPreview == tempId)
                {
                    previewCamFound = true;
                    this.cameraPreview = camera;
                }

                if (selCamScan == tempId)
                {
                    scanCamFound = true;
                    this.cameraScan = camera;
                }

                bool hasSetTrigger = false;

                camera.Resynchronize();

                Parameter par = camera.TargetParameterGroup.Find(camera.ComponentId, "AutomaticTriggerControl");
                if (par != null)
                {
                    par.SetValue(true);
                }
                else
                {
                    log.ErrorFormat("Parameter AutomaticTriggerControlParameterKey not found for cam: {0}", camera.ComponentId);
                }

                if (!camera.Configuration.Id.Contains("CameraUnmounted"))
                {
                    par = camera.TargetParameterGroup.Find(camera.ComponentId, "Trigger");
                    if (par != null)
                    {
                        par.SetValue(false);
                        hasSetTrigger = true;
                    }
                    else
                    {
                        log.ErrorFormat("Parameter TriggerParameterKey not found for cam: {0}", camera.ComponentId);
                    }
                }

                camera.Apply();
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanProfileWizard: InitializeDocumentContainer: AutomaticTriggerControl set to false and TriggerParameterKey set to {1} for camera {0}!", camera.Name, hasSetTrigger.ToString());
                }
            }

            // A missing scan camera falls back to any camera carrying the port-changer suffix for
            // the profile's mode, and the last match wins. Without one the wizard refuses to
            // start.
            if (!scanCamFound)
            {
                if (selCamScan != null)
                {
                    log.ErrorFormat("ScanProfileWizard: scan camera not found: {0} !!", selCamScan.Secondary);
                }
                else
                {
                    log.Error("ScanProfileWizard: no scan camera found in profile!!");
                }

                string camPostfix = this.WorkScanProfile.IsFluorescense ? "MTBCamera_MTBCameraPortChanger_Left" : "MTBCamera_MTBCameraPortChanger_Front";
                // check, if the profile configured camera is not available on customer system, then use another
                foreach (Camera camera in AcquisitionCameras)
                {
                    if (camera.ComponentId.Contains(camPostfix))
                    {
                        scanCamFound = true;
                        this.cameraScan = camera;
                        log.InfoFormat("ScanProfileWizard: use {0} as scan camera !!", this.cameraScan.ComponentId.Secondary);
                    }
                }

                if (!scanCamFound)
                {
                    return new InitializeWizardResult(WizardCallerHint.Problem, "Configured Scan camera not available on this system!");
                }
            }

            // A missing preview camera is fatal only while some imaging device is active.
            if (!previewCamFound && AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
            {
                log.ErrorFormat("ScanProfileWizard: preview camera not found: {0} !!", selCamPreview.Secondary);
                return new InitializeWizardResult(WizardCallerHint.Problem, "Configured preview camera not available on this system!");
            }

            // The scan camera becomes the active device for the rest of the run.
            AcquisitionDeviceManager.Instance.ActiveImagingDevice = this.cameraScan;
            #endregion

            #region try to initialize image preview

            // store values for previewcamera
            this.originalCameraFrame = this.CameraPreview.FrameRectangle;
            // The live ROI spans the preview camera's full frame.
            this.prescanCameraLiveROI = new Rect(this.CameraPreview.MaxFrameSize);
            string filePath = null;
            // A named slide loads its prescan image. Otherwise OpenPreviewImage receives null and
            // no preview is opened.
            if (this.SlideData != null && !string.IsNullOrEmpty(this.SlideData.Name))
            {
                filePath = this.SlideData.ImageFile(ScanImages.Prescan, false);
            }

            this.OpenPreviewImage(filePath);
            #endregion
            return null;
        }

        private Point GetNavigationImagePositionFromStage()
        {
            // The reverse of MoveStageToPosition. The slide converts the stage position to pixels,
            // the preview ROI origin is subtracted, and the result is scaled to the navigation
            // image. Example: ROI (100, 50) sized 2000x1000 with navigation 400x200 maps pixel
            // (1100, 550) → (1000, 500) → (200, 100). Without any slide the pixel point stays (0,
            // 0).
            bool prescanBased = true;
            if (this.SlideData != null)
            {
                prescanBased = this.SlideData.ConvertionMatrixPrescan2Slide.IsIdentity;
            }
            
            Point workingPosition = new Point(this.StageViewModel.ActualPositionX, this.StageViewModel.ActualPositionY);
            Point pointPixelCoordinates = new Point();

            if (this.SlideData != null)
            {
                pointPixelCoordinates = this.SlideData.ConvertStageToPixelCoordinates(workingPosition, !prescanBased);
            }
            else if (this.currentSlide != null)
            {
                pointPixelCoordinates = this.currentSlide.ConvertStageToPixelCoordinates(workingPosition, !prescanBased);
            }

            Point workingFinishPixelPosition = new Point();

            if (prescanBased)
            {
                workingFinishPixelPosition.X = pointPixelCoordinates.X - this.PrescanROIRect.X;
                workingFinishPixelPosition.Y = pointPixelCoordinates.Y - this.PrescanROIRect.Y;

                workingFinishPixelPosition.X = workingFinishPixelPosition.X * (this.navigationImageSize.Width / this.PrescanROIRect.Width);
                workingFinishPixelPosition.Y = workingFinishPixelPosition.Y * (this.navigationImageSize.Height / this.PrescanROIRect.Height);
            }
            else
            {
                workingFinishPixelPosition.X = pointPixelCoordinates.X;
                workingFinishPixelPosition.Y = pointPixelCoordinates.Y;

                workingFinishPixelPosition.X *= this.navigationImageSize.Width / this.SlideData.BoundsPrescanImage.SizeX;
                workingFinishPixelPosition.Y *= this.navigationImageSize.Height / this.SlideData.BoundsPrescanImage.SizeY;
            }

            return workingFinishPixelPosition;
        }

        private void InitializeEdfViewModel()
        {
            #region create a new EDF ViewModel
            ScanProfileCommonData profileData = this.WorkScanProfile.ScanProfileCommonData;
            // Reading EdfViewModel may create the model and load it through a nested call (see the
            // getter).
            ICollectionView viewEdfParams = CollectionViewSource.GetDefaultView(this.EdfViewModel.Parameters);
            if (profileData != null && viewEdfParams != null && !viewEdfParams.IsEmpty)
            {
                // Walks the default collection view from first to last and copies each known
                // parameter's value from the profile's common data by name. Parameters with other
                // names keep their values.
                viewEdfParams.MoveCurrentToFirst();
                while (viewEdfParams.CurrentItem != null)
                {
                    SingleFunctionParameterViewModel pvm = viewEdfParams.CurrentItem as SingleFunctionParameterViewModel;
                    if (pvm != null)
                    {
                        if (string.Compare(pvm.Name, "FusionMethod") == 0)
                        {
                            // The fusion method's default becomes Variance for non-fluorescence
                            // profiles and StackAlignment for fluorescence ones.
                            pvm.Value = profileData.Edf_Method;
                            if (!profileData.IsFluorescense)
                            {
                                pvm.Metadata.DefaultValue = ExtendedFocusMethod.Variance;
                            }
                            else
                            {
                                pvm.Metadata.DefaultValue = ExtendedFocusMethod.StackAlignment;
                            }
                        }
                        else if (string.Compare(pvm.Name, "Method") == 0)
                        {
                            pvm.Value = profileData.Edf_Method;
                        }
                        else if (string.Compare(pvm.Name, "StackAlignment") == 0 || string.Compare(pvm.Name, "EDFZStackAlignment") == 0)
                        {
                            pvm.Value = profileData.Edf_StackAlignment;
                        }
                        else if (string.Compare(pvm.Name, "EDFLengthScale") == 0)
                        {
                            pvm.Value = profileData.Edf_LengthScale;
                            // For non-fluorescence Variance the length-scale default becomes 3, and the
                            // original default is recorded the first time.
                            if (!this.IsFluorescense && profileData.Edf_Method == ExtendedFocusMethod.Variance)
                            {
                                if (this.lengthscaleSystemDefault == -1 && profileData.Edf_Method == ExtendedFocusMethod.Variance)
                                {
                                    this.lengthscaleSystemDefault = (int)pvm.Metadata.DefaultValue;
                                }

                                pvm.Metadata.DefaultValue = 3;
                            }
                            else
                            {
                                // restore default for fluorescence mode
                                if (this.lengthscaleSystemDefault == -1 && profileData.Edf_Method == ExtendedFocusMethod.Variance)
                                {
                                    pvm.Metadata.DefaultValue = this.lengthscaleSystemDefault;
                                }
                            }
                        }
                        else if (string.Compare(pvm.Name, "EDFSmoothing") == 0)
                        {
                            pvm.Value = profileData.Edf_Smoothing;
                            // The smoothing default becomes 3 for any non-fluorescence method, and
                            // the original default is recorded the first time only when the method
                            // is Variance.
                            if (!this.IsFluorescense)
                            {
                                if (this.smoothingSystemDefault == -1 && profileData.Edf_Method == ExtendedFocusMethod.Variance)
                                {
                                    this.smoothingSystemDefault = (int)pvm.Metadata.DefaultValue;
                                }

                                pvm.Metadata.DefaultValue = 3;
                            }
                            else
                            {
                                // restore default for fluorescence mode
                                if (this.smoothingSystemDefault == -1 && profileData.Edf_Method == ExtendedFocusMethod.Variance)
                                {
                                    pvm.Metadata.DefaultValue = this.smoothingSystemDefault;
                                }
                            }
                        }
                        else if (string.Compare(pvm.Name, "EDFReconstructionFactor") == 0)
                        {
                            pvm.Value = profileData.Edf_ReconstructionFactor;
                        }
                        else if (string.Compare(pvm.Name, "EDFDecayFlickerCorrection") == 0)
                        {
                            pvm.Value = profileData.Edf_DecayFlickerCorrection;
                        }
                    }

                    viewEdfParams.MoveCurrentToNext();
                }

                // Raised only when the view had parameters to walk.
                this.OnPropertyChanged("EdfViewModel");
            }
            #endregion
        }

        public void SaveEdfParametersToCommonData()
        {
            ScanProfileCommonData profileData = this.WorkScanProfile.ScanProfileCommonData;
            ICollectionView viewEdfParams = CollectionViewSource.GetDefaultView(this.EdfViewModel.Parameters);
            // Serializes the full parameter set into EdfFunctionParameters, then copies the known
            // values back into the individual EDF fields. Each cast expects the parameter to hold
            // the matching type.
            if (profileData != null && viewEdfParams != null && !viewEdfParams.IsEmpty)
            {
                XStorage store = new XStorage("FunctionParameters");

                this.EdfViewModel.SaveToXml(store);
                profileData.EdfFunctionParameters = store == null ? null : store.Clone();
                viewEdfParams.MoveCurrentToFirst();
                while (viewEdfParams.CurrentItem != null)
                {
                    SingleFunctionParameterViewModel pvm = viewEdfParams.CurrentItem as SingleFunctionParameterViewModel;
                    if (pvm != null)
                    {
                        if (string.Compare(pvm.Name, "FusionMethod") == 0)
                        {
                            ExtendedFocusMethod fusion = (ExtendedFocusMethod)pvm.Value;
                            profileData.Edf_Method = fusion;
                        }
                        else if (string.Compare(pvm.Name, "StackAlignment") == 0 || string.Compare(pvm.Name, "EDFZStackAlignment") == 0)
                        {
                            AlignmentQuality quality = (AlignmentQuality)pvm.Value;
                            profileData.Edf_StackAlignment = quality;
                        }
                        else if (string.Compare(pvm.Name, "EDFLengthScale") == 0)
                        {
                            profileData.Edf_LengthScale = (int)pvm.Value;
                        }
                        else if (string.Compare(pvm.Name, "EDFSmoothing") == 0)
                        {
                            profileData.Edf_Smoothing = (int)pvm.Value;
                        }
                        else if (string.Compare(pvm.Name, "EDFReconstructionFactor") == 0)
                        {
                            profileData.Edf_ReconstructionFactor = (double)pvm.Value;
                        }
                        else if (string.Compare(pvm.Name, "EDFDecayFlickerCorrection") == 0)
                        {
                            profileData.Edf_DecayFlickerCorrection = (bool)pvm.Value;
                        }
                    }

                    viewEdfParams.MoveCurrentToNext();
                }
            }
        }

        private void SetupTissueDetectionSettings()
        {
            // The selection is cleared first. Then the first stored setting equal to the profile's
            // is selected and also assigned to the profile, so both point to the same object and
            // the modified flags stay in step.
            this.SelectedTDSetting = null;
            foreach (PreScanSetting setting in this.TissueDetectionSettings)
            {
                if (this.WorkScanProfile.TissueDetectionSettings.Equals(setting))
                {
                    this.SelectedTDSetting = setting;
                    this.WorkScanProfile.TissueDetectionSettings = setting;
                    break;
                }
            }
        }
        #endregion
        #region private method GetNewFocusMapExperiment
        /// <summary>
        /// Sets the fm experiment.
        /// </summary>
        /// <param name="coarseFocusMap">Define one of two focus map experiments to replaced by an RAC FM based.</param>
        private void GetNewFocusMapExperiment(bool coarseFocusMap)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizard: GetNewFocusMapExperiment");
            }

            // Templates come from the common-templates folder's profile subfolder. A missing file
            // or a load error leaves the profile's experiment unchanged; errors are only logged.
            string expFileFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
            if (coarseFocusMap)
            {
                if (this.UseRACCoarse)
                {
                    try
                    {
                        string filename = Path.Combine(expFileFolder, "PolluxTLFocusMapTemplate.czspt");
                        if (File.Exists(filename))
                        {
                            HardwareExperiment experiment = new HardwareExperiment();
                            experiment.LoadFromXmlFile(filename);
                            // Both the replaced experiment and the new one go into
                            // GeneratedHardwareExperiments, and the new one is also registered in
                            // the shared list, so UnInitializeViewModels can remove both.
                            this.GeneratedHardwareExperiments.Add(this.WorkScanProfile.FocusMapExperiment);
                            this.WorkScanProfile.FocusMapExperiment = experiment;
                            TransactedExperimentViewModel.Experiments.Add(experiment);
                            this.GeneratedHardwareExperiments.Add(experiment);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", exc);
                    }
                }
                else
                {
                    try
                    {
                        string filename = Path.Combine(expFileFolder, "PolluxRLFocusMapTemplate.czspt");
                        if (File.Exists(filename))
                        {
                            HardwareExperiment experiment = new HardwareExperiment();
                            experiment.LoadFromXmlFile(filename);
                            AcquisitionBlock acqBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                            FocusSetup setup = acqBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                            // The non-RAC coarse template stops after determining support points
                            // unless the profile makes a prescan preview.
                            setup.FocusStrategy.BreakAfterSupportPointsDetermination = !this.WorkScanProfile.MakePrescanPreview;
                            this.GeneratedHardwareExperiments.Add(this.WorkScanProfile.FocusMapExperiment);
                            this.WorkScanProfile.FocusMapExperiment = experiment;
                            TransactedExperimentViewModel.Experiments.Add(experiment);
                            this.GeneratedHardwareExperiments.Add(experiment);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", exc);
                    }
                }
            }
            else
            {
                if (this.UseRACFine)
                {
                    try
                    {
                        string filename = Path.Combine(expFileFolder, "PolluxTLFocusMapFineTemplate.czspt");
                        if (File.Exists(filename))
                        {
                            HardwareExperiment experiment = new HardwareExperiment();
                            experiment.LoadFromXmlFile(filename);
                            this.GeneratedHardwareExperiments.Add(this.WorkScanProfile.FocusMapFineExperiment);
                            this.WorkScanProfile.FocusMapFineExperiment = experiment;
                            TransactedExperimentViewModel.Experiments.Add(experiment);
                            this.GeneratedHardwareExperiments.Add(experiment);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", exc);
                    }
                }
                else
                {
                    try
                    {
                        string filename = Path.Combine(expFileFolder, "PolluxRLFocusMapTemplate.czspt");
                        if (File.Exists(filename))
                        {
                            HardwareExperiment experiment = new HardwareExperiment();
                            experiment.LoadFromXmlFile(filename);
                            // The non-RAC fine template is given objective position "3" in its
                            // before-hardware setting, adding the entry and parameter if they are
                            // missing, and always stops after support points.
                            foreach (HardwareSetting hwSetting in experiment.HardwareSettingsPool)
                            {
                                if (hwSetting.Name.Equals(experiment.BeforeHardwareSettingName))
                                {
                                    ParameterCollection parCol = hwSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                                    if (parCol == null)
                                    {
                                        parCol = new ParameterCollection(ComponentIds.ObjectiveChanger);
                                        parCol.IsEventRoutingEnabled = true;
                                        hwSetting.ParameterCollections.Add(parCol);
                                    }

                                    Parameter p = parCol.Find("Position");
                                    if (p == null)
                                    {
                                        p = new Parameter("Position");
                                        parCol.Add(p);
                                    }

                                    p.Value = "3";
                                    break;
                                }
                            }

                            AcquisitionBlock acqBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                            FocusSetup setup = acqBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                            setup.FocusStrategy.BreakAfterSupportPointsDetermination = true;
                            this.GeneratedHardwareExperiments.Add(this.WorkScanProfile.FocusMapFineExperiment);
                            this.WorkScanProfile.FocusMapFineExperiment = experiment;
                            TransactedExperimentViewModel.Experiments.Add(experiment);
                            this.GeneratedHardwareExperiments.Add(experiment);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", exc);
                    }
                }
            }
        }
        #endregion
        #region CheckAllConfigSettled4FMViewModel
        /// <summary>
        /// Checks if necessary ObjectiveChanger Parameters were initialized by factory set in wizard.script file. 
        /// </summary>
        public void CheckAllConfigSettled4FMViewModel()
        {
            // Marks the focus map settled when its before-hardware setting has no
            // objective-changer entry. Otherwise, or without that setting, the flag is left as it
            // is. The view model must have an experiment.
            HardwareSetting hwSetting = this.FocusMapViewModel.Experiment.HardwareSettingsPool.TryFindItemByName(this.FocusMapViewModel.Experiment.BeforeHardwareSettingName);
            if (hwSetting != null)
            { 
                ParameterCollection parCol = hwSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                if (parCol == null)
                {
                    this.FocusMapViewModel.AllConfigurationsSettled = true;
                }
            }
        }
        #endregion
        #region private method DisconnectDevice
        private static void DisconnectDevice(LightPathDevice device)
        {
            // Null devices are ignored.
            if (device != null)
            {
                device.Disconnect();
                device = null;
            }
        }
        #endregion
        #region private DisposeDeviceViewModel
        private static void DisposeDeviceViewModel(object deviceViewModel)
        {
            // Only view models that implement IDisposable are disposed. Null and non-disposable
            // ones are ignored.
            if (deviceViewModel != null)
            {
                var disposable = deviceViewModel as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        #endregion
        #region private method RemoveMetaAndReadOnlyParameters
        /// <summary>
        /// Removes the meta and read only parameters.
        /// </summary>
        /// <param name="paramCollection">The param collection.</param>
        public void RemoveMetaAndReadOnlyParameters(ref ParameterCollection paramCollection)
        {
            // Removes read-only parameters whose name contains a dot, walking backwards so the
            // indexes stay valid. For example, a read-only "A.B" is removed, while a writable
            // "A.B" or a read-only "Gain" stays.
            for (int i = paramCollection.Count - 1; i >= 0; i--)
            {
                if (paramCollection[i].Name.Contains(".") && paramCollection[i].IsReadOnly)
                {
                    paramCollection.RemoveAt(i);
                }
            }
        }
        #endregion
        #region command event handler
        private void OnWorkScanProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For tissue-detection tuning properties only, the profile settings' modified state is
            // mirrored onto the selected stored setting.
            switch (e.PropertyName)
            {
                case "MaxGreyLevelBlack":
                case "MaxGreyLevelGlass":
                case "MinGreyLevelGlass":
                case "BorderRight":
                case "BorderTop":
                case "BorderLeft":
                case "BorderBottom":
                case "MaxElongation":
                case "MinRegionSize":
                case "OverThePeakFactor":
                case "AirBorderDilate":
                case "HighLevelSample":
                case "AutomaticHighLevelSample":
                case "TissueRegionDilation":
                    if (this.SelectedTDSetting != null)
                    {
                        this.SelectedTDSetting.IsModified = this.WorkScanProfile.TissueDetectionSettings.IsModified;
                    }

                    break;
            }
        }

        private void StageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in either stage axis moves the navigation marker.
            switch (e.PropertyName)
            {
                case "ActualPositionX":
                case "ActualPositionY":
                    this.UpdateNavigationImagePosition();
                    break;
            }
        }

        private void Stage_ActualPositionSettled(object sender, EventArgs e)
        {
            // Acts only while the scanner is between LeftRow1 and Palette1 (the scan positions). It then detaches, runs
            // focusing if the focus map is ready, marks the state settled and refreshes
            // SampleOnStativ.
            if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= SlideScannerPositions.LeftRow1 && ScanManager.Instance.SlideScanner.ActualSlideScannerPosition <= SlideScannerPositions.Palette1)
            {
                this.StageViewModel.Device.ActualPositionSettled -= this.Stage_ActualPositionSettled;
                if (this.FocusMapViewModel.AllConfigurationsSettled)
                {
                    this.FocusMapViewModel.GoFocus();
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanProfileWizard: Stage_ActualPositionSettled: this.AllConfigurationsSettled = true!");
                }

                this.AllConfigurationsSettled = true;

                this.OnPropertyChanged("SampleOnStativ");
            }
        }

        private void TransactedExperimentVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Smart setup start and end are handled for the current step's experiment. A
            // non-fluorescence preview step yields PreviewScan, which logs an error on start and
            // keeps the previous position.
            if (e.PropertyName.Equals("IsSmartSetupActive", System.StringComparison.Ordinal))
            {
                ScanExperiments expType = ScanExperiments.PreScan;
                HardwareExperiment experiment = this.GetExperimentDataofCurrentStep(ref expType);

                if (!this.TransactedExperimentVM.IsSmartSetupActive)
                {
                    // On end the handler detaches. If the before-hardware setting has no active
                    // objective entry, the chosen position and its name are written into it, with
                    // 1 used when the position cannot be read.
                    this.TransactedExperimentVM.PropertyChanged -= this.TransactedExperimentVM_PropertyChanged;

                    HardwareSetting hSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                    if (hSetting != null)
                    {
                        ParameterCollection parCol = hSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                        if (parCol == null || !parCol.IsActivated)
                        {
                            if (parCol == null)
                            {
                                parCol = new ParameterCollection(ComponentIds.ObjectiveChanger);
                            }
                            
                            Parameter p = parCol.Find("Position");
                            if (p == null)
                            {
                                p = new Parameter("Position", this.configuredObjectivePosition);
                                p.IsActivated = true;
                                parCol.Add(p);
                            }
                            else
                            {
                                p.Value = this.configuredObjectivePosition;
                                p.IsActivated = true;
                            }

                            Parameter p1 = parCol.Find("PositionName");
                            if (p1 == null)
                            {
                                p1 = new Parameter("PositionName", this.FocusMapViewModel.ObjectiveChanger.GetPositionName(p.ToInt32Value(1)));
                                p1.IsActivated = true;
                                parCol.Add(p1);
                            }
                            else
                            {
                                p1.Value = this.FocusMapViewModel.ObjectiveChanger.GetPositionName(p.ToInt32Value(1));
                                p1.IsActivated = true;
                            }

                            parCol.IsActivated = true;
                            hSetting.ApplyParameters(parCol);
                        }

                        // When the before-hardware setting is not the one named "HardwareBefore",
                        // any objective entry in a setting of that name is removed, so only one
                        // setting carries the objective.
                        if (!hSetting.Name.Equals("HardwareBefore", System.StringComparison.Ordinal))
                        {
                            HardwareSetting checkHwSetting = experiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
                            if (checkHwSetting != null)
                            {
                                ParameterCollection checkParCol = checkHwSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                                if (checkParCol != null)
                                {
                                    checkHwSetting.ParameterCollections.Remove(ComponentIds.ObjectiveChanger);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On start, an active objective entry's position and name are remembered.
                    // Without one, position "1" is chosen for coarse and "3" for fine or PreScan.
                    if (experiment != null)
                    {
                        HardwareSetting hSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                        if (hSetting != null)
                        {
                            ParameterCollection parCol = hSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);

                            if (parCol == null || !parCol.IsActivated)
                            {
                                switch (expType)
                                {
                                    case ScanExperiments.FocusMap:
                                        this.configuredObjectivePosition = "1";
                                        break;

                                    case ScanExperiments.FocusMapFine:
                                        this.configuredObjectivePosition = "3";
                                        break;

                                    case ScanExperiments.PreScan:
                                        this.configuredObjectivePosition = "3";
                                        break;
                                    default:
                                        log.Error("ScanProfileWizard: TransactedExperimentVM_PropertyChanged wrong experiment type!");
                                        break;
                                }
                            }
                            else
                            {
                                Parameter pConfiguredObjectiveName = parCol.Find("PositionName");
                                Parameter pConfiguredObjectivePosition = parCol.Find("Position");

                                if (pConfiguredObjectivePosition != null)
                                {
                                    this.configuredObjectivePosition = pConfiguredObjectivePosition.Value;
                                }

                                if (pConfiguredObjectiveName != null)
                                {
                                    this.configuredObjectiveName = pConfiguredObjectiveName.Value;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
