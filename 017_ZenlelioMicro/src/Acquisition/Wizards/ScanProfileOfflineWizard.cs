/*
 * Runs a six-step wizard that adapts a scan profile for one slide. It edits a cloned working
 * profile and cloned region elements, then writes them back to the slide only when the wizard
 * finishes. InitializeCore reads the slide and offline flag from CustomData, then picks cameras,
 * opens the stored tissue-detection image and registers the profile's experiments with the shared
 * transacted experiment view model, before it builds the steps. Many properties change their
 * answer with the current step and with the fluorescence, Z-stack and RAC flags of the working
 * profile. FocusMapViewModel is switched between the coarse, fine and scan experiments to match.
 * OnWizardClosing reverses the registrations, the camera frame and the hardware-usage lock, and a
 * cancelled run also drops any adapted profile that InitializeCore created.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Takes care of the scan profile adaptation wizard.
    /// </summary>
    [WizardAttribute("ScanProfileOfflineWizard")]
    public sealed class ScanProfileOfflineWizard :
        WizardBase,
        IScanProfileWizard
    {

        #region wizard steps
        /// <summary>
        /// Created by InitializeWizardSteps and added to the wizard in the order declared here. The
        /// tissue detection step is also called directly by StartTissueDetection and
        /// CreateTissueDetectionElement, so those methods must not run before InitializeCore has
        /// built the steps.
        /// </summary>
        private ScanProfileOfflineWizardStepScanType scanProfileOfflineStepScanType;
        private ScanProfileOfflineWizardStepLabelScan scanProfileOfflineStepLabelScan;
        private ScanProfileOfflineWizardStepPreviewScan scanProfileOfflineStepPreviewScan;
        private ScanProfileOfflineWizardStepTissueDetection scanProfileOfflineStepTissueDetection;
        private ScanProfileOfflineWizardStepFocusMap scanProfileOfflineStepFocusMap;
        private ScanProfileOfflineWizardStepScan scanProfileOfflineStepScan;
        #endregion

        private static readonly Diagnostics.ILog2 log = Diagnostics.Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));
        private WizardStepBase followingStep;

        private DocumentContainer documentContainer;

        /// <summary>
        /// Chosen by InitializeDocumentContainer from the profile's preview and scan camera ids.
        /// The scan camera is chosen again whenever IsFluorescense is toggled. WhiteValue reads the
        /// bit depth of one of these two cameras.
        /// </summary>
        private Camera cameraPreview;
        private Camera cameraScan;
        private ComponentId selectedCamera;
        private CameraViewModel cameraViewModel;
        private StageViewModel stageViewModel;
        private ReflectedLightPrescanLampViewModel reflectedLightPrescanLampViewModel;
        private TransmittedLightPrescanLampViewModel transmittedLightPrescanLampViewModel;
        private SlideItem slideItem;
        private bool offlineMode;
        /// <summary>
        /// Working clone of the slide's adapted profile that every property edits in place.
        /// FinishWizardCore copies it back to the slide, so a cancelled wizard leaves the slide's
        /// profile untouched.
        /// </summary>
        private ScanProfile workScanProfile;
        private System.Windows.Rect prescanCameraLiveROI;
        private System.Windows.Rect prescanROIRect;
        /// <summary>
        /// Frame rectangle of the preview camera, captured at start-up. FinishWizardCore and
        /// OnWizardClosing write it back to the camera.
        /// </summary>
        private Rect originalCameraFrame = new Rect();
        private ImageDocument previewImage;
        private bool isPreviewImageAvailable;
        /// <summary>
        /// Cached thumbnail built by NavigationPreview. Assigning a different PreviewImage resets
        /// it to null, so the next read rebuilds it.
        /// </summary>
        private BitmapSource navigationPreview;
        private double navigationImagePositionX;
        private double navigationImagePositionY;
        private GraphicElementCollection workElementCollection;
        private TransactedExperimentViewModel transactedExperimentViewModel;
        private FocusMapViewModel focusMapViewModel;
        private MultiMethodEdfViewModel edfViewModel;
        private SlideScannerTrayTypes currentSlideType;
        public enum PolluxExperimentType
        {
            FocusMapCoarse,
            FocusMapFine,
            Scan
        }
        private ScanProfileWizard.PolluxExperimentType focusMapType;
        /// <summary>
        /// Every image name passed to ImageDocumentDelegateHandler is appended here, duplicates
        /// included.
        /// </summary>
        private List<string> generatedSnapImages = new List<string>();
        /// <summary>
        /// True when the slide had no adapted profile before the wizard created one. OnWizardClosed
        /// uses it to drop that profile again on cancel.
        /// </summary>
        private bool slideWithoutAdaptedProfile;
        private ParameterCollection cameraParameterCollectionofCurrentStep;
        /// <summary>
        /// Local half of AllConfigurationsSettled. The getter also requires the focus map view
        /// model to report settled.
        /// </summary>
        private bool allConfigurationsSettled;
        /// <summary>
        /// Holds the coarse focus map experiment that was in use before the last UseRACCoarse
        /// toggle, so that toggling back restores it instead of loading a template again.
        /// </summary>
        private HardwareExperiment storedFocusMapCoarse;
        private HardwareExperiment storedFocusMapFine;
        /// <summary>
        /// Lazily created through GeneratedHardwareExperiments. It collects both the replaced and
        /// the newly loaded focus map experiments from GetNewFocusMapExperiment, so
        /// UnInitializeViewModels can remove them all from the transacted experiment list.
        /// </summary>
        private List<HardwareExperiment> generatedHardwareExperiments;
        private string lastGeneratedSnapImage;
        private PreScanSettingCollection tissueDetectionSettings;
        private PreScanSetting selectedTDSetting;
        /// <summary>
        /// One-shot flag read by the SelectedTDSetting setter. While it is true, the next non-null
        /// setting assigned there is initialised from the working profile and saved, and the flag
        /// is then cleared.
        /// </summary>
        private bool newTDSettingCreation;
        /// <summary>
        /// Both fields hold -1 until InitializeEdfViewModel first captures the parameter's own
        /// default value for the Variance method. Any other value is that captured default,
        /// which can later be restored.
        /// </summary>
        private int lengthscaleSystemDefault = -1;
        private int smoothingSystemDefault = -1;
        private bool tissueDetectionLiveUpdate;
        /// <summary>
        /// Objective position and name shared by ValidateObjectiveConfiguration, StartSmartSetup
        /// and the smart setup handler. When smart setup ends, the handler writes these values into
        /// the experiment.
        /// </summary>
        private string configuredObjectivePosition;
        private string configuredObjectiveName;

        /// <summary>
        /// Registers the main control and a localized title, then sets free step access with a list
        /// and sidebar layout. The focus map type starts as fine.
        /// </summary>
        public ScanProfileOfflineWizard()
            : base(typeof(Acquisition.Controls.ScanProfileWizardMainControl), Localizer.Instance.GetString("ScanProfileWizard_OfflineWizardName", "Advanced Scan Profile Wizard"))
        {
            // pre set
            StepSelectionMode = Zenlelio.Micro.Application.Wizards.WizardStepSelectionMode.FreeSelection;
            StepsPresentationMode = Zenlelio.Micro.Application.Wizards.WizardStepsPresentationMode.List;
            ProgressMode = Zenlelio.Micro.Application.Wizards.WizardProgressMode.Sidebar;

            focusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapFine;
            // The transacted experiment view model comes from the global object namespace
            // dictionary. The as-cast leaves the field null if that entry holds another type.
            transactedExperimentViewModel = ((ObjectDataProvider)ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data as TransactedExperimentViewModel;
            // Reading FocusMapViewModel here creates it. The subscription forwards its
            // AllConfigurationsSettled changes to this wizard's bindings.
            FocusMapViewModel.PropertyChanged += new PropertyChangedEventHandler(this.FocusMapViewModel_PropertyChanged);
        }

        #region Properties

        /// <summary>
        /// Builds a new collection from the imaging device pool on every read, so each call is a
        /// fresh snapshot holding only the Camera devices.
        /// </summary>
        public static ObservableCollection<Camera> AcquisitionCameras
        {
            get
            {
                return new ObservableCollection<Camera>(MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>());
            }
        }

        /// <summary>
        /// Returns an empty collection when no microscope instance exists. Otherwise it returns the
        /// cameras among the acquisition device manager's imaging devices.
        /// </summary>
        public static ObservableCollection<Camera> LocateCameras
        {
            get
            {
                if (Microscope.Instance != null)
                {
                    return new ObservableCollection<Camera>(AcquisitionDeviceManager.Instance.ImagingDevices.OfType<Camera>());
                }
                else
                {
                    return new ObservableCollection<Camera>();
                }
            }
        }

        public ScanProfileOfflineWizardStepTissueDetection ScanProfileWizardStepTissueDetection { get { return scanProfileOfflineStepTissueDetection; } }

        /// <summary>
        /// Notifies both DocumentContainer and HasDocumentContainer, but only when a different
        /// container is assigned.
        /// </summary>
        public DocumentContainer DocumentContainer
        {
            get
            {
                return documentContainer;
            }
            set
            {
                if (documentContainer != value)
                {
                    documentContainer = value;
                    OnPropertyChanged("DocumentContainer");
                    OnPropertyChanged("HasDocumentContainer");
                }
            }
        }
        public bool HasDocumentContainer
        {
            get
            {
                return (DocumentContainer != null);
            }
        }

        public bool IsOfflineMode
        {
            get { return offlineMode; }
        }

        /// <summary>
        /// Loads the setting collection from the scan manager on first read and raises a change
        /// notification once. AdjustTDSettings later clears and refreshes this same collection
        /// object.
        /// </summary>
        public PreScanSettingCollection TissueDetectionSettings
        {
            get
            {
                if (tissueDetectionSettings == null)
                {
                    tissueDetectionSettings = ScanManager.Instance.TissueDetectionSettings;
                    OnPropertyChanged("TissueDetectionSettings");
                }
                return tissueDetectionSettings;
            }
        }

        /// <summary>
        /// Assigning null only stores it and raises a notification. A non-null value either becomes
        /// a newly created setting (see NewTDSettingCreation) or, when it differs from the
        /// profile's current settings, is adopted by the working profile.
        /// </summary>
        public PreScanSetting SelectedTDSetting
        {
            get
            {
                return selectedTDSetting;
            }
            set
            {
                selectedTDSetting = value;
                if (value != null)
                {
                    if (NewTDSettingCreation == true)
                    {
                        // setting is new!
                        NewTDSettingCreation = false;
                        // The new setting takes over the profile's current tissue detection values
                        // and is persisted at once. The flag is reset first, so only this one
                        // assignment is treated as new.
                        selectedTDSetting.SetupFrom(this.WorkScanProfile.TissueDetectionSettings);
                        selectedTDSetting.Save();
                    }
                    else if (!selectedTDSetting.Equals(this.WorkScanProfile.TissueDetectionSettings))
                    {
                        // setup settings!
                        WorkScanProfile.TissueDetectionSettings = selectedTDSetting;
                    }
                }
                OnPropertyChanged("SelectedTDSetting");
            }
        }

        public bool NewTDSettingCreation
        {
            get
            {
                return newTDSettingCreation;
            }
            set
            {
                newTDSettingCreation = value;
            }
        }

        public bool TissueDetectionLiveUpdate
        {
            get
            {
                return tissueDetectionLiveUpdate;
            }
            set
            {
                tissueDetectionLiveUpdate = value;
                OnPropertyChanged("TissueDetectionLiveUpdate");
            }
        }

        public ViewInfoCollection ViewInfos
        {
            get
            {
                return (DocumentContainer != null) ? DocumentContainer.ViewInfos : null;
            }
        }

        public WizardStepBase FollowingStep
        {
            get { return followingStep; }
            set { followingStep = value; }
        }

        public TransactedExperimentViewModel TransactedExperimentVM
        {
            get { return transactedExperimentViewModel; }
        }

        /// <summary>
        /// Null, empty and unknown ids are ignored without notification. A matching id from
        /// AcquisitionCameras becomes the camera view model's device, and every camera-dependent
        /// property is then re-notified.
        /// </summary>
        public ComponentId SelectedCamera
        {
            get
            {
                return selectedCamera;
            }
            set
            {
                if (!ComponentId.IsNullOrEmpty(value))
                {
                    foreach (ImagingDevice device in AcquisitionCameras)
                    {
                        if (device.ComponentId == value)
                        {
                            // The device is assigned before selectedCamera changes, so UsedCamera,
                            // IsMonochromeCamera and the other notified getters already see the
                            // new camera.
                            CameraViewModel.Device = device as Camera;
                            selectedCamera = value;
                            OnPropertyChanged("SelectedCamera");
                            OnPropertyChanged("UsedCamera");
                            OnPropertyChanged("IsMonochromeCamera");
                            OnPropertyChanged("IsPreviewCamera");
                            OnPropertyChanged("TriggeredCamera");
                            break;
                        }
                    }
                }
            }
        }

        public ParameterCollection CameraParameterCollection
        {
            get { return cameraParameterCollectionofCurrentStep; }
            set { cameraParameterCollectionofCurrentStep = value; }
        }

        public CameraViewModel CameraViewModel
        {
            get
            {
                if (cameraViewModel == null)
                {
                    cameraViewModel = new CameraViewModel();
                }
                return cameraViewModel;
            }
        }

        /// <summary>
        /// True when the camera view model reports no color mode. The null guard cannot trigger in
        /// practice, because the CameraViewModel getter always creates an instance.
        /// </summary>
        public bool IsMonochromeCamera
        {
            get { return (CameraViewModel == null) ? true : !CameraViewModel.IsColorModeAvailable; }
        }

        /// <summary>
        /// True only when a device is set and its component id contains a fixed model substring. A
        /// camera view model with no device counts as not a preview camera.
        /// </summary>
        public bool IsPreviewCamera
        {
            get { return (CameraViewModel != null) && (CameraViewModel.Device != null) && CameraViewModel.Device.ComponentId.Contains("AVTGuppy"); }
        }

        public FocusMapViewModel FocusMapViewModel
        {
            get { return focusMapViewModel ?? (focusMapViewModel = new FocusMapViewModel(true)); }
        }

        public Camera CameraPreview
        {
            get { return cameraPreview; }
            set
            {
                if (cameraPreview != value)
                {
                    cameraPreview = value;
                    OnPropertyChanged("CameraPreview");
                }
            }
        }

        public Camera CameraScan
        {
            get { return cameraScan; }
        }

        /// <summary>
        /// Takes the bit depth from the scan camera when the profile makes its prescan preview, and
        /// from the preview camera otherwise. Example: a valid bit depth of 12 gives 2^12 = 4096.
        /// </summary>
        public int WhiteValue
        {
            get
            {
                int whiteValue;
                if (WorkScanProfile.MakePrescanPreview)
                {
                    whiteValue = (int)Math.Pow(2, CameraScan.ValidBits);
                }
                else
                {
                    whiteValue = (int)Math.Pow(2, CameraPreview.ValidBits);
                }
                return whiteValue;
            }
        }

        /// <summary>
        /// The first read creates a stage device, connects it to the focus map view model and wraps
        /// it. Each later read connects the existing device to the focus map view model again.
        /// </summary>
        public StageViewModel StageViewModel
        {
            get
            {
                if (stageViewModel == null)
                {
                    stageViewModel = new StageViewModel();
                    Stage stage = new Stage();
                    FocusMapViewModel.ConnectDevice(stage);
                    stageViewModel.Device = stage;
                }
                else
                {
                    FocusMapViewModel.ConnectDevice(stageViewModel.Device);
                }
                return stageViewModel;
            }
        }

        /// <summary>
        /// Created and connected to the focus map view model once, on first read. Later reads
        /// return the same instance without reconnecting it.
        /// </summary>
        public ReflectedLightPrescanLampViewModel ReflectedLightPrescanLampViewModel
        {
            get
            {
                if (reflectedLightPrescanLampViewModel == null)
                {
                    reflectedLightPrescanLampViewModel = new ReflectedLightPrescanLampViewModel();
                    ReflectedLightPrescanLamp lamp = new ReflectedLightPrescanLamp();
                    FocusMapViewModel.ConnectDevice(lamp);
                    reflectedLightPrescanLampViewModel.Device = lamp;
                }
                return reflectedLightPrescanLampViewModel;
            }
        }

        public TransmittedLightPrescanLampViewModel TransmittedLightPrescanLampViewModel
        {
            get
            {
                if (transmittedLightPrescanLampViewModel == null)
                {
                    transmittedLightPrescanLampViewModel = new TransmittedLightPrescanLampViewModel();
                    TransmittedLightPrescanLamp lamp = new TransmittedLightPrescanLamp();
                    FocusMapViewModel.ConnectDevice(lamp);
                    transmittedLightPrescanLampViewModel.Device = lamp;
                }
                return transmittedLightPrescanLampViewModel;
            }
        }

        /// <summary>
        /// Null is ignored, so the profile can never be cleared through this setter. Each new
        /// profile immediately pushes its EDF values into the EDF parameter view model.
        /// </summary>
        public ScanProfile WorkScanProfile
        {
            get { return workScanProfile; }
            set
            {
                if (value != null)
                {
                    workScanProfile = value;
                    InitializeEdfViewModel();
                }
            }
        }

        /// <summary>
        /// Created lazily. The field is assigned before InitializeEdfViewModel runs, so that
        /// method's own read of EdfViewModel returns this instance instead of recursing. Assigning
        /// null is ignored.
        /// </summary>
        public MultiMethodEdfViewModel EdfViewModel
        {
            get
            {
                if (edfViewModel == null)
                {
                    edfViewModel = new MultiMethodEdfViewModel();
                    if (WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
                    {
                        InitializeEdfViewModel();
                    }
                }
                return edfViewModel;
            }
            set
            {
                if (value != null)
                {
                    edfViewModel = value;
                    OnPropertyChanged("EdfViewModel");
                }
            }
        }

        /// <summary>
        /// Changing the mode also affects the method text, automatic detection, marker recognition,
        /// prescan preview and both RAC flags, so all of them are re-notified.
        /// </summary>
        public TissueDetectionModes TissueDetectionMode
        {
            get
            {
                return WorkScanProfile.TissueDetectionMode;
            }
            set
            {
                if (WorkScanProfile.TissueDetectionMode != value)
                {
                    WorkScanProfile.TissueDetectionMode = value;
                    OnPropertyChanged("TissueDetectionMode");
                    OnPropertyChanged("TissueDetectionMethod");
                    OnPropertyChanged("UseAutomaticTissueDetection");
                    OnPropertyChanged("IsMarkerRecognition");
                    OnPropertyChanged("MakePrescanPreview");
                    OnPropertyChanged("UseRACCoarse");
                    OnPropertyChanged("UseRACFine");
                }
            }
        }

        /// <summary>
        /// Maps the profile's method to a localized label. Any method outside the three listed gets
        /// the Unknown label.
        /// </summary>
        public string TissueDetectionMethod
        {
            get
            {
                switch (WorkScanProfile.TissueDetectionMethod)
                {
                    case TissueDetectionMethods.ThresholdBased: return Localizer.Instance.GetString("ScanProfileWizard_TDMethodThreshold", "Threshold based");
                    case TissueDetectionMethods.MarkerRecognition: return Localizer.Instance.GetString("ScanProfileWizard_TDMethodMarker", "Marker recognition");
                    case TissueDetectionMethods.GeneratedGrid: return Localizer.Instance.GetString("ScanProfileWizard_TDMethodGrid", "Use Grid definition");
                    default: return Localizer.Instance.GetString("ScanProfileWizard_TDMethodUnknown", "Unknown");
                }
            }
        }

        /// <summary>
        /// True for the Interactive and Automatic modes and false for any other mode. TestTissueDetection
        /// uses the same two modes to decide whether to run.
        /// </summary>
        public bool UseAutomaticTissueDetection
        {
            get { return (TissueDetectionMode==TissueDetectionModes.Interactive || TissueDetectionMode==TissueDetectionModes.Automatic); }
        }

        /// <summary>
        /// Toggling swaps the profile's coarse focus map experiment with the stored one. The first
        /// toggle has nothing stored, so a template is loaded instead.
        /// </summary>
        public bool UseRACCoarse
        {
            get
            {
                return WorkScanProfile.UseRACCoarse;
            }
            set
            {
                if (WorkScanProfile.UseRACCoarse != value)
                {
                    HardwareExperiment present = WorkScanProfile.FocusMapExperiment;
                    WorkScanProfile.UseRACCoarse = value;
                    // GetNewFocusMapExperiment reads UseRACCoarse, which already holds the new
                    // value, so the template matching the new state is chosen. If the template
                    // file is missing, the experiment stays unchanged.
                    if (storedFocusMapCoarse != null)
                    {
                        WorkScanProfile.FocusMapExperiment = storedFocusMapCoarse;
                    }
                    else
                    {
                        GetNewFocusMapExperiment(true);
                    }
                    // The experiment active before the toggle is kept. Example: toggle on stores A
                    // and installs template B; toggling off restores A and stores B.
                    storedFocusMapCoarse = present;
                    OnPropertyChanged("UseRACCoarse");
                }
            }
        }

        /// <summary>
        /// Same swap as UseRACCoarse, applied to the fine focus map experiment and
        /// storedFocusMapFine.
        /// </summary>
        public bool UseRACFine
        {
            get
            {
                return WorkScanProfile.UseRACFine;
            }
            set
            {
                if (WorkScanProfile.UseRACFine != value)
                {
                    HardwareExperiment present = WorkScanProfile.FocusMapFineExperiment;
                    WorkScanProfile.UseRACFine = value;
                    if (storedFocusMapFine != null)
                    {
                        WorkScanProfile.FocusMapFineExperiment = storedFocusMapFine;
                    }
                    else
                    {
                        GetNewFocusMapExperiment(false);
                    }
                    storedFocusMapFine = present;
                    OnPropertyChanged("UseRACFine");
                }
            }
        }

        public bool IsPreviewImageAvailable
        {
            get { return isPreviewImageAvailable; }
            set
            {
                isPreviewImageAvailable = value;
                OnPropertyChanged("IsPreviewImageAvailable");
            }
        }

        /// <summary>
        /// Fluorescence profiles only flip the Z-stack view model and the profile flag. Other
        /// profiles switch the scan experiment's first acquisition block between line-scan and
        /// focus-map dimensions. If that block or either dimension is missing, the flag stays
        /// unchanged.
        /// </summary>
        public bool IsZStack
        {
            get
            {
                return WorkScanProfile.MakeZStack;
            }
            set
            {
                if (IsZStack != value)
                {
                    if (IsFluorescense)
                    {
                        TransactedExperimentVM.ZStackViewModel.IsActivated = value;
                        WorkScanProfile.MakeZStack = value;
                    }
                    else
                    {
                        HardwareExperiment experiment = WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
                        if (experiment != null)
                        {
                            // Only the first experiment block is examined, and only if it is an
                            // acquisition block.
                            AcquisitionBlock block = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                            if (block != null)
                            {
                                DimensionSetup xyDimens = block.GetDimensionSetup(typeof(LineScanSetup));
                                DimensionSetup zDimens = block.GetDimensionSetup(typeof(FocusMapSetup));
                                if ((xyDimens != null) && (zDimens != null))
                                {
                                    // The focus map view model is detached while the dimensions
                                    // change and reattached afterwards, so it is bound again to
                                    // the updated experiment.
                                    FocusMapViewModel.Experiment = null;
                                    FocusMapSetup setFocusDimen = zDimens as FocusMapSetup;
                                    LineScanSetup getFocusDimen = xyDimens as LineScanSetup;
                                    if ((setFocusDimen != null) && (getFocusDimen != null))
                                    {
                                        // The flash intensity is copied from the dimension that is
                                        // active now to the one that is about to become active.
                                        // Example: turning the stack on copies the line-scan
                                        // intensity into the focus-map setup.
                                        if (WorkScanProfile.MakeZStack)
                                        {
                                            getFocusDimen.TlFlashIntensity = setFocusDimen.TlFlashIntensity;
                                        }
                                        else
                                        {
                                            setFocusDimen.TlFlashIntensity = getFocusDimen.TlFlashIntensity;
                                        }
                                    }
                                    WorkScanProfile.MakeZStack = value;
                                    // Exactly one of the two dimensions ends up activated: focus
                                    // map when stacking, line scan otherwise.
                                    xyDimens.IsActivated = !WorkScanProfile.MakeZStack;
                                    zDimens.IsActivated = WorkScanProfile.MakeZStack;
                                    FocusMapViewModel.Experiment = experiment;
                                }
                            }
                        }
                    }
                    // EDF post-processing is never left enabled once the Z-stack is off. This is
                    // checked after the change, so if the change was refused, EDF is not affected.
                    if (!IsZStack && PostProcessEDF)
                    {
                        PostProcessEDF = false;
                    }
                    OnPropertyChanged("IsZStack");
                }
            }
        }

        /// <summary>
        /// Turning EDF on reloads the EDF parameter values from the common data. Turning it off
        /// leaves the parameter view model as it is.
        /// </summary>
        public bool PostProcessEDF
        {
            get
            {
                return WorkScanProfile.ScanProfileCommonData.PostProcessEDF;
            }
            set
            {
                if (WorkScanProfile.ScanProfileCommonData.PostProcessEDF != value)
                {
                    WorkScanProfile.ScanProfileCommonData.PostProcessEDF = value;
                    if (value)
                    {
                        InitializeEdfViewModel();
                    }
                    OnPropertyChanged("PostProcessEDF");
                }
            }
        }

        /// <summary>
        /// Toggling fluorescence changes the scan experiment and the derived flags, and then picks
        /// a scan camera for the new mode.
        /// </summary>
        public bool IsFluorescense
        {
            get
            {
                return WorkScanProfile.IsFluorescense;
            }
            set
            {
                if (WorkScanProfile.IsFluorescense != value)
                {
                    // The scan experiment is removed before the flag flips and added again
                    // afterwards, so the transacted list holds the experiment that GetExperiment
                    // returns for the new mode.
                    TransactedExperimentViewModel.Experiments.Remove(WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));
                    WorkScanProfile.IsFluorescense = value;
                    InitializeEdfViewModel();
                    // Prescan preview is derived: on only for fluorescence without marker
                    // recognition. The focus map view model's RAC flag follows the coarse RAC
                    // setting.
                    WorkScanProfile.MakePrescanPreview = WorkScanProfile.IsFluorescense && !IsMarkerRecognition;
                    FocusMapViewModel.UseRAC = WorkScanProfile.UseRACCoarse;
                    TransactedExperimentViewModel.Experiments.Add(WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));
                    OnPropertyChanged("IsFluorescense");
                    OnPropertyChanged("MakePrescanPreview");
                    OnPropertyChanged("UseRACCoarse");
                    OnPropertyChanged("UseRACFine");
                    OnPropertyChanged("IsZStack");
                    OnPropertyChanged("IsMarkerRecognition");
                    // Looks for the profile's scan camera among the acquisition cameras. The loop
                    // does not break, so if several devices match, the last one wins.
                    bool found = false;
                    ComponentId neededCamera = WorkScanProfile.GetSelectedCamera(ScanExperiments.ScanTL);
                    foreach (Camera device in AcquisitionCameras)
                    {
                        log.InfoFormat("ScanProfileOfflineWizard: camera found: {0}", device.Name);
                        if (neededCamera == device.ComponentId)
                        {
                            this.cameraScan = device;
                            found = true;
                        }
                    }
                    // Falls back to the first port-changer camera id whose name fits the new mode:
                    // the left port for fluorescence, the front port otherwise. If neither is
                    // found, cameraScan keeps its previous device and the failure is only logged.
                    if (found == false)
                    {
                        log.ErrorFormat("ScanProfileOfflineWizard: scan camera not found: {0} !!", neededCamera.Secondary);
                        string neededCameraComponentId = (WorkScanProfile.IsFluorescense)
                            ? "MTBCamera_MTBCameraPortChanger_Left"
                            : "MTBCamera_MTBCameraPortChanger_Front";
                        foreach (Camera device in AcquisitionCameras)
                        {
                            if (device.ComponentId.Contains(neededCameraComponentId))
                            {
                                found = true;
                                this.cameraScan = device;
                                log.InfoFormat("ScanProfileOfflineWizard: use {0} as scan camera !!", this.cameraScan.ComponentId.Secondary);
                            }
                        }
                        if (found == false)
                        {
                            log.ErrorFormat("ScanProfileOfflineWizard: No appropriate scan camera not found: {0} !!", neededCamera.Secondary);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The scan step follows IsFluorescense. The preview and focus map steps follow
        /// IsFluorescenseFocusMap. Every other step gives false.
        /// </summary>
        public bool IsFluorescenseStep
        {
            get
            {
                WizardStepBase step = CurrentStep;
                return
                    (step is ScanProfileOfflineWizardStepScan)
                    ? IsFluorescense
                    : ((step is ScanProfileOfflineWizardStepPreviewScan) || (step is ScanProfileOfflineWizardStepFocusMap)) && IsFluorescenseFocusMap;
            }
        }

        /// <summary>
        /// False unless the profile is fluorescence. Then it is true on the preview step, and on a
        /// coarse focus map step, when coarse RAC is off, and on a fine focus map step when fine
        /// RAC is off.
        /// </summary>
        public bool IsFluorescenseFocusMap
        {
            get
            {
                bool b = false;
                if (IsFluorescense)
                {
                    WizardStepBase step = CurrentStep;
                    if (step is ScanProfileOfflineWizardStepPreviewScan)
                    {
                        b = !WorkScanProfile.UseRACCoarse;
                    }
                    else if (step is ScanProfileOfflineWizardStepFocusMap)
                    {
                        if (((ScanProfileOfflineWizardStepFocusMap)step).FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                        {
                            b = !WorkScanProfile.UseRACCoarse;
                        }
                        else
                        {
                            b = !WorkScanProfile.UseRACFine;
                        }
                    }
                }
                return b;
            }
        }

        /// <summary>
        /// The getter is false in manual mode, whatever method is stored. Setting false selects
        /// Threshold. Setting true also switches off the automatic high-level sample.
        /// </summary>
        public bool IsMarkerRecognition
        {
            get
            {
                return (TissueDetectionMode != TissueDetectionModes.Manually) && (WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.MarkerRecognition);
            }
            set
            {
                WorkScanProfile.TissueDetectionMethod = value ? TissueDetectionMethods.MarkerRecognition : TissueDetectionMethods.ThresholdBased;
                if (value)
                {
                    WorkScanProfile.AutomaticHighLevelSample = false;
                }
                OnPropertyChanged("IsMarkerRecognition");
                OnPropertyChanged("TissueDetectionMethod");
                OnPropertyChanged("MakePrescanPreview");
                OnPropertyChanged("AutomaticHighLevelSample");
            }
        }

        /// <summary>
        /// Setting false selects Threshold even when the method was marker recognition. Example:
        /// with MarkerRecognition stored, IsManuallyGrid = false leaves Threshold.
        /// </summary>
        public bool IsManuallyGrid
        {
            get { return (WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.GeneratedGrid); }
            set
            {
                WorkScanProfile.TissueDetectionMethod = value ? TissueDetectionMethods.GeneratedGrid : TissueDetectionMethods.ThresholdBased;
                OnPropertyChanged("IsManuallyGrid");
            }
        }

        public SlideItem SlideData
        {
            get { return slideItem; }
        }

        /// <summary>
        /// The setter is private and copies the four components of the incoming rectangle. No
        /// change notification is raised.
        /// </summary>
        public System.Windows.Rect PrescanCameraLiveROI
        {
            get
            {
                return prescanCameraLiveROI;
            }
            private set
            {
                prescanCameraLiveROI.X = value.X;
                prescanCameraLiveROI.Y = value.Y;
                prescanCameraLiveROI.Width = value.Width;
                prescanCameraLiveROI.Height = value.Height;
            }
        }

        public System.Windows.Rect PrescanROIRect
        {
            get
            {
                return prescanROIRect;
            }
            set
            {
                prescanROIRect = value;
            }


        }

        /// <summary>
        /// Replacing the document clears the cached navigation thumbnail. Assigning the same
        /// document keeps the cache.
        /// </summary>
        public ImageDocument PreviewImage
        {
            get { return previewImage; }
            set
            {
                if (previewImage != value)
                {
                    previewImage = value;
                    navigationPreview = null;
                }
            }
        }

        /// <summary>
        /// True only when the scan manager is both initialised and idle.
        /// </summary>
        public bool SystemIsIdle
        {
            get { return ScanManager.Instance.IsInitialized && ScanManager.Instance.IsIdle; }
        }

        public string StatusInformation
        {
            get
            {
                return string.Empty;
            }
        }

        public string StatusInformationPosition
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Both slide navigation flags are fixed to false, so this wizard never offers moving to
        /// another slide.
        /// </summary>
        public bool IsPreviousSlideAvailable
        {
            get { return false; }
        }

        public bool IsNextSlideAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a 512 x 384 Gray8 placeholder image with a filled background and centered,
        /// localized offline text on its Annotation layer.
        /// </summary>
        public ImageDocument CreateOfflineImage()
        {
            int width = 512;
            int height = 384;

            ImageDocument offlineImage = new ImageDocument(PixelType.Gray8, new SubsetBounds(width, height));
            ImageAccessor accessor = offlineImage.CreateAccessor();
            accessor.Fill(133, 140, 157);
            GraphicLayer annotationLayer = offlineImage.Metadata.Layers.EnsureLayer("Annotation");

            TextGraphics textElement = new TextGraphics()
            {
                Text = Localizer.Instance.GetString("ScanProfileWizard_OfflineMode", "Offline Mode"),
                Foreground = Brushes.DarkGray,
                FontSize = 60,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Calibri"),
            };

            // The shadow is a clone of the text in a darker brush, centered 3 pixels right and 3
            // pixels down from the text.
            TextGraphics shadowElement = textElement.Clone() as TextGraphics;
            shadowElement.Foreground = Brushes.DimGray;

            textElement.AdjustElementSizeAndCenter(width / 2, height / 2, width, height);
            shadowElement.AdjustElementSizeAndCenter((width / 2) + 3, (height / 2) + 3, width, height);

            // The shadow is added before the text, so the text is drawn over it.
            annotationLayer.Elements.Add(shadowElement);
            annotationLayer.Elements.Add(textElement);

            return offlineImage;
        }

        /// <summary>
        /// Built only when the cache is empty. A preview image provides its sub-blocks and display
        /// settings. Without one, a gray image the size of PrescanROIRect is used.
        /// </summary>
        public BitmapSource NavigationPreview
        {
            get
            {
                if (navigationPreview == null)
                {
                    ImageAccessor imageAccessor = null;
                    DisplaySetting displaySettings = null;
                    if (PreviewImage != null)
                    {
                        ImageSubBlockCollection subBlocks = PreviewImage.SubBlocks;
                        // If the preview image has no sub-blocks, no accessor is created and the
                        // result stays null. Because nothing is cached, the next read tries again.
                        if (subBlocks != null && subBlocks.Count > 0)
                        {
                            imageAccessor = subBlocks.CreateAccessor(subBlocks.Bounds);
                            imageAccessor.SetContainerImageReference(PreviewImage);
                            displaySettings = PreviewImage.Metadata.DisplaySetting;
                        }
                    }
                    else
                    {
                        // The width and height of PrescanROIRect are truncated to int. Example:
                        // 1023.7 x 500.2 gives 1023 x 500 pixels.
                        ImageDocument whiteImage = new ImageDocument(PixelType.Gray8, new SubsetBounds((int)PrescanROIRect.Width, (int)PrescanROIRect.Height));
                        imageAccessor = whiteImage.CreateAccessor();
                        imageAccessor.Fill(100, 100, 100);
                    }

                    if (imageAccessor != null)
                    {
                        navigationPreview = imageAccessor.GetThumbnail(300, displaySettings);
                    }
                }
                return navigationPreview;
            }
        }

        public double NavigationImagePositionX
        {
            get
            {
                return navigationImagePositionX;
            }
            private set
            {
                if (navigationImagePositionX != value)
                {
                    navigationImagePositionX = value;
                    OnPropertyChanged("NavigationImagePositionX");
                }
            }
        }

        public double NavigationImagePositionY
        {
            get
            {
                return navigationImagePositionY;
            }
            private set
            {
                if (navigationImagePositionY != value)
                {
                    navigationImagePositionY = value;
                    OnPropertyChanged("NavigationImagePositionY");
                }
            }
        }

        public GraphicElementCollection WorkElementCollection
        {
            get
            {
                return workElementCollection;
            }
            set
            {
                workElementCollection = value;
            }
        }

        public bool SlideAvailable { get { return (SlideData != null); } }

        /// <summary>
        /// True only for the three listed tray types. The value comes from the slide's type,
        /// captured in InitializeCore.
        /// </summary>
        public bool SlideInPreviewPosition { get { return (currentSlideType == SlideScannerTrayTypes.Situated40mmMacroResearchSlides76mmTall) || (currentSlideType == SlideScannerTrayTypes.Situated40mmMacroResearchSlides76mmTallPrism) || (currentSlideType == SlideScannerTrayTypes.SlidesWithMicroLensBeeswarmHolder); } }

        public SlideScannerTrayTypes CurrentSlideType { get { return currentSlideType; } }


        /// <summary>
        /// The scan step uses the triggered camera for non-fluorescence. The preview step uses it
        /// in prescan mode with coarse RAC. The focus map step asks the step itself. Every other
        /// step gives false.
        /// </summary>
        public bool TriggeredCamera
        {
            get
            {
                WizardStepBase step = CurrentStep;
                if (step is ScanProfileOfflineWizardStepScan)
                {
                    return !WorkScanProfile.IsFluorescense;
                }
                else if (step is ScanProfileOfflineWizardStepPreviewScan)
                {
                    return ((ScanProfileOfflineWizardStepPreviewScan)step).PrescanMode && WorkScanProfile.UseRACCoarse;
                }
                else if (step is ScanProfileOfflineWizardStepFocusMap)
                {
                    return ((ScanProfileOfflineWizardStepFocusMap)step).UseTriggeredCamera;
                }
                return false;
            }
        }

        /// <summary>
        /// True on every step except the scan step, including before any step is current.
        /// </summary>
        public bool IsNoScanStep
        {
            get
            {
                WizardStepBase step = CurrentStep;
                return !(step is ScanProfileOfflineWizardStepScan);
            }
        }

        /// <summary>
        /// True on the scan and focus map steps, and on the preview step only in prescan mode.
        /// </summary>
        public bool SampleOnStativ
        {
            get
            {
                WizardStepBase step = CurrentStep;
                return (step is ScanProfileOfflineWizardStepScan) || (step is ScanProfileOfflineWizardStepFocusMap) || ((step is ScanProfileOfflineWizardStepPreviewScan) && ((ScanProfileOfflineWizardStepPreviewScan)step).PrescanMode);
            }
        }

        public string UsedCamera
        {
            get
            {
                if (CameraViewModel.Device == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CameraViewModel.Device.Name;
                }
            }
        }

        /// <summary>
        /// Points the focus map view model at the coarse, fine or scan experiment and sets its RAC
        /// flag to match. Without a working profile, only the value is stored. The notifications
        /// are raised in either case.
        /// </summary>
        public ScanProfileWizard.PolluxExperimentType FocusMapType
        {
            get { return focusMapType; }
            set
            {
                focusMapType = value;
                if (WorkScanProfile != null)
                {
                    switch (focusMapType)
                    {
                        case ScanProfileWizard.PolluxExperimentType.FocusMapCoarse:
                            FocusMapViewModel.UseRAC = WorkScanProfile.UseRACCoarse;
                            FocusMapViewModel.Experiment = WorkScanProfile.FocusMapExperiment;
                            FocusMapViewModel.IsScanFocusDefinition = false;
                            break;
                        case ScanProfileWizard.PolluxExperimentType.FocusMapFine:
                            FocusMapViewModel.UseRAC = WorkScanProfile.UseRACFine;
                            FocusMapViewModel.Experiment = WorkScanProfile.FocusMapFineExperiment;
                            FocusMapViewModel.IsScanFocusDefinition = false;
                            break;
                        // For the scan type, RAC is always off and the view model is flagged as
                        // editing the scan focus definition.
                        case ScanProfileWizard.PolluxExperimentType.Scan:
                            FocusMapViewModel.UseRAC = false;
                            FocusMapViewModel.Experiment = WorkScanProfile.ScanExperiment;
                            FocusMapViewModel.IsScanFocusDefinition = true;
                            break;
                    }
                }

                OnPropertyChanged("FocusMapType");
                OnPropertyChanged("IsFluorescenseFocusMap");
                OnPropertyChanged("FmMagicOffset");
                OnPropertyChanged("IsFluorescenseStep");
                OnPropertyChanged("IsNoScanStep");
            }
        }

        public LabelOrientationCollection LabelOrientations
        {
            get { return ScanManager.Instance.LabelOrientations; }
        }

        public string RecognizedBarcode
        {
            get
            {
                if (this.SlideData != null)
                {
                    return this.SlideData.RecognizedBarcode;
                }
                else
                {
                    return "not available";
                }
            }
        }

        /// <summary>
        /// Example: barcode info "X" and OCR "Y" give "Barcode:\nX\nOCR:\nY". Without slide data,
        /// the text is "not available".
        /// </summary>
        public string RecognitionInformation
        {
            get
            {
                string information = "not available";
                if (this.SlideData != null)
                {
                    if (!this.SlideData.RecognizedBarcodeInformation.Equals(String.Empty))
                    {
                        information = "Barcode:\n" + this.SlideData.RecognizedBarcodeInformation + "\n";
                    }
                    if (!this.SlideData.OCRResult.Equals(String.Empty))
                    {
                        information = (this.SlideData.RecognizedBarcodeInformation.Equals(String.Empty) ? String.Empty : information) + "OCR:\n" + this.SlideData.OCRResult;
                    }
                }
                return information;
            }
        }

        public BitmapSource LabelImage
        {
            get
            {
                if (this.SlideData != null)
                {
                    return this.SlideData.LabelImage;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Both this wizard's flag and the focus map view model must be settled. Changes on the
        /// view model side reach the UI through FocusMapViewModel_PropertyChanged.
        /// </summary>
        public bool AllConfigurationsSettled
        {
            get { return FocusMapViewModel.AllConfigurationsSettled && allConfigurationsSettled; }
            set
            {
                allConfigurationsSettled = value;
                this.OnPropertyChanged("AllConfigurationsSettled");
            }
        }

        /// <summary>
        /// Exists only on a fine focus map step: the value is read from the line-scan setup of the
        /// scan experiment's first block. On any other step the getter returns 0 and the setter
        /// does nothing.
        /// </summary>
        public double FmMagicOffset
        {
            get
            {
                WizardStepBase step = CurrentStep;
                if ((step is ScanProfileOfflineWizardStepFocusMap) && (((ScanProfileOfflineWizardStepFocusMap)step).FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine))
                {
                    HardwareExperiment experiment = WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
                    if (experiment != null)
                    {
                        AcquisitionBlock block = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                        if (block != null)
                        {
                            DimensionSetup setFocusDimen = block.GetDimensionSetup(typeof(LineScanSetup));
                            if (setFocusDimen != null)
                            {
                                return ((LineScanSetup)setFocusDimen).FmapMagicOffset;
                            }
                        }
                    }
                }
                return 0d;
            }
            set
            {
                WizardStepBase step = CurrentStep;
                if ((step is ScanProfileOfflineWizardStepFocusMap) && (((ScanProfileOfflineWizardStepFocusMap)step).FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine))
                {
                    HardwareExperiment experiment = WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
                    if (experiment != null)
                    {
                        AcquisitionBlock block = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                        if (block != null)
                        {
                            DimensionSetup setFocusDimen = block.GetDimensionSetup(typeof(LineScanSetup));
                            // The value is written and notified only when it differs from the
                            // stored one, so repeated equal assignments raise no events.
                            if ((setFocusDimen != null) && (((LineScanSetup)setFocusDimen).FmapMagicOffset != value))
                            {
                                ((LineScanSetup)setFocusDimen).FmapMagicOffset = value;
                                OnPropertyChanged("FmMagicOffset");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the no-access group ids of the scan profile document category from the
        /// access-rights configuration. When that category is not configured, a new empty list is
        /// returned.
        /// </summary>
        public List<long> GroupsWithNoAxioScanProfileAccess 
        {
            get
            {
                if (Application.GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanProfile"))
                {
                    return Application.GUIAccessRights.Instance.DocumentCategories["AxioScanProfile"].NoAccess;
                }
                else
                {
                    return new List<long>();
                }
            }
        }


        #endregion Properties

        #region private properties



        /// <summary>
        /// Created on first use, so UnInitializeViewModels can enumerate it even when no template
        /// was ever loaded.
        /// </summary>
        private List<HardwareExperiment> GeneratedHardwareExperiments
        {
            get
            {
                if (generatedHardwareExperiments == null)
                {
                    generatedHardwareExperiments = new List<HardwareExperiment>();
                }
                return generatedHardwareExperiments;
            }
        }

        /// <summary>
        /// Returns an empty string unless the stored path exists on disk. File.Exists is false for
        /// null, so an unset value also gives empty.
        /// </summary>
        public string LastGeneratedSnapImage
        {
            get
            {
                if (!File.Exists(lastGeneratedSnapImage))
                {
                    return string.Empty;
                }
                return lastGeneratedSnapImage;
            }
            set
            {
                lastGeneratedSnapImage = value;
            }
        }

        #endregion private properties

        #region Methods

        /// <summary>
        /// Returns the viewer registered for Image2dViewModel in the container's view infos, or
        /// null when there is no container or the viewer is of another type.
        /// </summary>
        public Image2dViewModel GetImage2dView()
        {
            return (DocumentContainer != null) ? DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel : null;
        }

        /// <summary>
        /// Always starts with the offline warning. Without slide data the text speaks of saving to
        /// the file system. With slide data it names the slide. Example: tray 2, slide 3 gives "
        /// for slide on tray position 2 and slide position 3."
        /// </summary>
        public string Description
        {
            get
            {
                StringBuilder description = new StringBuilder();
                description.AppendLine(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_OfflineMode", "!!! Offline Mode !!!    All hardware control (cameras, stage, ...) is disabled!"));
                description.AppendLine();
                description.Append(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate", "Navigate through the wizard steps to adapt the selected scan profile"));
                if (SlideData == null)
                {
                    description.Append(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtFileSystem", " and save it on file system for all slides using this profile in future."));
                }
                else
                {
                    description.AppendFormat(
                        "{0}{1}{2}{3}.",
                        Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly", " for slide on tray position "),
                        SlideData.FrameOnTrayPos,
                        Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly2", " and slide position "),
                        SlideData.SlideOnFramePos);
                    description.AppendLine();
                    description.AppendLine(Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_TextBlockNavigate_ExtSlideOnly3", "All changes you made will be used on this slide only!"));
                }
                return description.ToString();
            }
        }

        private string currentStatusText = String.Empty;
        public string CurrentStatusText
        {
            get { return currentStatusText; }
            set
            {
                currentStatusText = value;
                OnPropertyChanged("CurrentStatusText");
            }
        }

        /// <summary>
        /// Reads and writes the current step's help id, so a current step must exist.
        /// </summary>
        public string HelpId
        {
            get
            {
                return CurrentStep.HelpId;
            }
            set
            {
                CurrentStep.HelpId = value;
                OnPropertyChanged("HelpId");
            }
        }

        /// <summary>
        /// The preview step is validated only for fluorescence (as PreScan). A focus map step uses
        /// the passed type: coarse maps to PreScan and fine maps to FocusMap. The scan step maps to
        /// Scan. Other steps are left untouched.
        /// </summary>
        public void ValidateExperimentDataofStep(ScanProfileWizard.PolluxExperimentType type)
        {
            WizardStepBase step = CurrentStep;
            log.DebugFormat("ScanProfileOfflineWizard: ValidateExperimentDataofStep: {0}.", step.Title);

            if ((step is ScanProfileOfflineWizardStepPreviewScan) && IsFluorescense)
            {
                ValidateExperimentData(ScanExperiments.PreScan);
                ValidateObjectiveConfiguration(ScanExperiments.PreScan);
            }
            else if (step is ScanProfileOfflineWizardStepFocusMap)
            {
                if (type == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    ValidateExperimentData(ScanExperiments.PreScan);
                    ValidateObjectiveConfiguration(ScanExperiments.PreScan);
                }
                else if (type == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    ValidateExperimentData(ScanExperiments.FocusMap);
                    ValidateObjectiveConfiguration(ScanExperiments.FocusMap);
                }
            }
            else if (step is ScanProfileOfflineWizardStepScan)
            {
                ValidateExperimentData(ScanExperiments.ScanTL);
                ValidateObjectiveConfiguration(ScanExperiments.ScanTL);
            }
        }

        /// <summary>
        /// Runs detection only in Interactive or Automatic mode. Any other mode does nothing.
        /// </summary>
        public void TestTissueDetection()
        {
            if ((WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Interactive) || (WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Automatic))
            {
                StartTissueDetection("Tissue detection running");
            }
        }

        /// <summary>
        /// Reprocesses the preview image with the working profile and refreshes the tissue
        /// detection step. Without slide data, only the progress display is shown and hidden.
        /// </summary>
        public void StartTissueDetection(string progressMessage)
        {
            ShowProgress(progressMessage);
            // All layers are cleared first, so results of an earlier run never mix with the new
            // ones.
            PreviewImage.Metadata.Layers.Clear();
            SlideItem slideItem = (this.SlideData != null) ? this.SlideData : null;
            if (slideItem != null)
            {
                slideItem.ProcessSlidePreviewImage(PreviewImage, WorkScanProfile);
                foreach (GraphicLayer graphicLayer in PreviewImage.Metadata.Layers)
                {
                    // Only the Annotation layer stays visible. Every other layer produced by
                    // processing is hidden, the same rule OpenPreviewImage applies.
                    graphicLayer.Visibility = (graphicLayer.Name.Equals("Annotation")) ? Visibility.Visible : Visibility.Hidden;
                }
                // The view's control settings are stored before the step switches to the new
                // document, so they can carry over to it.
                scanProfileOfflineStepTissueDetection.StoreControlSettings(GetImage2dView());
                scanProfileOfflineStepTissueDetection.SetNewDocument();
            }
            HideProgress();
        }

        /// <summary>
        /// Does nothing for a null or missing path. Otherwise it closes the current preview image
        /// and loads the file into a clone. An opening error is caught and ignored, so
        /// IsPreviewImageAvailable is not set in that case.
        /// </summary>
        public void OpenPreviewImage(string previewImage)
        {
            if ((previewImage != null) && File.Exists(previewImage))
            {
                if (PreviewImage != null)
                {
                    PreviewImage.Close();
                }

                ImageDocument imageDocument = new ImageDocument();
                ImageOpeningOptions imageOpeningOptions = new ImageOpeningOptions();
                // The document is opened with load on demand, so pixel data is read when accessed
                // rather than up front.
                imageOpeningOptions.IsLoadOnDemand = true;

                try
                {
                    imageDocument.Open(previewImage, imageOpeningOptions);
                    // The clone becomes PreviewImage, which also clears the navigation thumbnail.
                    // The opened document itself is always closed in the finally block.
                    this.PreviewImage = imageDocument.Clone();

                    IsPreviewImageAvailable = true;
                    foreach (GraphicLayer graphicLayer in PreviewImage.Metadata.Layers)
                    {
                        if (graphicLayer.Name.Equals("Annotation"))
                        {
                            graphicLayer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            graphicLayer.Visibility = Visibility.Hidden;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    imageDocument.Close();
                }
            }
        }

        /// <summary>
        /// Raises one change notification per name, in array order, so other objects can refresh
        /// several wizard bindings at once.
        /// </summary>
        public void RaisePropertyChanged(string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// GoLast and the following Go, Set and SetOptimalZDistance methods only forward to the
        /// focus map view model with the same name.
        /// </summary>
        public void GoLast()
        {
            FocusMapViewModel.GoLast();
        }

        public void GoCenter()
        {
            FocusMapViewModel.GoCenter();
        }

        public void GoFirst()
        {
            FocusMapViewModel.GoFirst();
        }

        public void SetLast()
        {
            FocusMapViewModel.SetLast();
        }

        public void SetCenter()
        {
            FocusMapViewModel.SetCenter();
        }

        public void SetFirst()
        {
            FocusMapViewModel.SetFirst();
        }

        public void SetOptimalZDistance()
        {
            FocusMapViewModel.SetOptimalZDistance();
        }

        /// <summary>
        /// Clears the remembered objective, then starts smart setup. The handler captures the
        /// objective when setup becomes active and writes it back when setup ends.
        /// </summary>
        public void StartSmartSetup()
        {
            // Removing before adding keeps exactly one subscription, however often smart setup is
            // started. The handler removes itself once setup ends.
            transactedExperimentViewModel.PropertyChanged -= this.TransactedExperimentVM_PropertyChanged;
            transactedExperimentViewModel.PropertyChanged += this.TransactedExperimentVM_PropertyChanged;
            configuredObjectiveName = String.Empty;
            configuredObjectivePosition = String.Empty;
            transactedExperimentViewModel.StartSmartSetup();
        }

        //
        // IScanProfileWizard
        //
        public void StartAutoFocus()
        {
        }

        /// <summary>
        /// Like StartAutoFocus and the live and snap members here, the body is empty, so these
        /// calls perform no action in this wizard.
        /// </summary>
        public void StopAutoFocus()
        {
        }

        public void StartLive()
        {
        }

        public void StopLive()
        {
        }

        public void StartSnap()
        {
        }

        /// <summary>
        /// Records the image name as the last snap and in the history list, and always returns
        /// false.
        /// </summary>
        public bool ImageDocumentDelegateHandler(string imageDocumentName)
        {
            lastGeneratedSnapImage = imageDocumentName;
            generatedSnapImages.Add(imageDocumentName);
            return false;
        }

        public void StopSnap()
        {
        }

        /// <summary>
        /// Delegates to the tissue detection step with the wizard's working elements and current
        /// preview image.
        /// </summary>
        public void CreateTissueDetectionElement()
        {
            scanProfileOfflineStepTissueDetection.CreateElement(WorkElementCollection, PreviewImage);
        }


        /// <summary>
        /// Drops the collection's contents and reloads them through Refresh, discarding any unsaved
        /// in-memory changes to the settings.
        /// </summary>
        internal void AdjustTDSettings()
        {
            TissueDetectionSettings.Clear();
            TissueDetectionSettings.Refresh(FindFileModes.None);
        }

        /// <summary>
        /// Only when the scan manager accepts the experiment does this rebuild the trigger card
        /// parameters of its before-hardware setting. The validation also fills emode, which is
        /// passed to the trigger configuration.
        /// </summary>
        internal void ValidateExperimentData(ScanExperiments type)
        {
            string emode = string.Empty;
            if (ScanManager.Instance.ValidateExperimentData(this.WorkScanProfile, type, true, out emode) == true)
            {
                HardwareExperiment experiment = this.WorkScanProfile.GetExperiment(type);
                foreach (HardwareSetting hardwareSetting in experiment.HardwareSettingsPool)
                {
                    if (hardwareSetting.Name.Equals(experiment.BeforeHardwareSettingName))
                    {
                        // The old trigger card collection is removed before the new one is added,
                        // so the setting never holds two.
                        hardwareSetting.ParameterCollections.Remove(ComponentIds.TriggerCard);
                        ParameterCollection triggerCardParameters = null;
                        // Every non-scan experiment, and the scan experiment of a non-fluorescence
                        // profile, gets a trigger configuration built from the focus map view
                        // model's timings. Only a fluorescence scan gets the fluorescence
                        // configuration.
                        if ((type != ScanExperiments.ScanTL) || (IsFluorescense == false))
                        {
                            triggerCardParameters = ScanManager.Instance.TriggerHelper.CreateTriggerCardConfiguration(FocusMapViewModel.IsFocusMapSetup, emode, FocusMapViewModel.ExposureTriggerDuration, FocusMapViewModel.LampPulseDuration, FocusMapViewModel.LampDelay);
                        }
                        else
                        {
                            triggerCardParameters = ScanManager.Instance.TriggerHelper.CreateFluorescenseTriggerCardConfiguration();
                        }
                        hardwareSetting.ParameterCollections.Add(triggerCardParameters);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the experiment for the current step and reports its type through the ref argument.
        /// Example: a fluorescence preview step gives PreScan. A step without an experiment, such
        /// as the label step, returns null and leaves the type unchanged.
        /// </summary>
        public HardwareExperiment GetExperimentDataofCurrentStep(ref ScanExperiments experimentType)
        {
            WizardStepBase step = CurrentStep;
            HardwareExperiment result = null;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanProfileOfflineWizard: GetExperimentDataofCurrentStep: {0}.", step.Title);
            }

            if (step is ScanProfileOfflineWizardStepPreviewScan)
            {
                if (IsFluorescense)
                {
                    result = WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    experimentType = ScanExperiments.PreScan;
                }
                else
                {
                    result = WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    experimentType = ScanExperiments.PreScan;
                }
            }
            else if (step is ScanProfileOfflineWizardStepFocusMap)
            {
                if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    result = WorkScanProfile.GetExperiment(ScanExperiments.PreScan);
                    experimentType = ScanExperiments.PreScan;
                }
                else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    result = WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
                    experimentType = ScanExperiments.FocusMap;
                }
            }
            else if (step is ScanProfileOfflineWizardStepScan)
            {
                result = WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
                experimentType = ScanExperiments.ScanTL;
            }
            return result;
        }

        /// <summary>
        /// Acts only on fluorescence profiles. PreScan is skipped when coarse RAC is on and
        /// FocusMap when fine RAC is on. Otherwise position 1 (PreScan) or 3 (FocusMap, Scan) is
        /// recorded and used.
        /// </summary>
        internal void ValidateObjectiveConfiguration(ScanExperiments type)
        {
            if (IsFluorescense)
            {
                switch (type)
                {
                    case ScanExperiments.PreScan:
                        if (UseRACCoarse)
                        {
                            return;
                        }
                        configuredObjectivePosition = "1";
                        break;
                    case ScanExperiments.FocusMap:
                        if (UseRACFine)
                        {
                            return;
                        }
                        configuredObjectivePosition = "3";
                        break;
                    case ScanExperiments.ScanTL:
                        configuredObjectivePosition = "3";
                        break;

                    default:
                        return;
                }

                // get the configured parameters
                HardwareExperiment experiment = WorkScanProfile.GetExperiment(type);
                HardwareSetting hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                if (hardwareSetting != null)
                {

                    ParameterCollection objectiveParameter = hardwareSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                    // An objective changer collection is only added when none exists. An existing
                    // collection keeps its position, even if it differs from the configured one.
                    if (objectiveParameter == null)
                    {
                        objectiveParameter = new ParameterCollection(ComponentIds.ObjectiveChanger)
                        {
                            IsEventRoutingEnabled = true
                        };
                        Parameter intensityObjPosition = new Parameter("Position", configuredObjectivePosition);
                        intensityObjPosition.IsActivated = true;
                        objectiveParameter.Add(intensityObjPosition);
                        // The position name is looked up from the focus map view model's objective
                        // changer for the parsed position.
                        Parameter intensityObjPosName = new Parameter("PositionName", FocusMapViewModel.ObjectiveChanger.GetPositionName(intensityObjPosition.ToInt32Value(1)));
                        intensityObjPosName.IsActivated = true;
                        objectiveParameter.Add(intensityObjPosName);
                        objectiveParameter.IsActivated = true;
                        hardwareSetting.ApplyParameters(objectiveParameter);
                    }
                }
            }
        }

        #endregion Methods

        #region WizardBase overrides

        /// <summary>
        /// Sequence: check the scan manager, lock hardware usage, read the slide, clone the profile
        /// and elements, choose cameras and the preview image, register experiments, build steps,
        /// pick the start step, then bind tissue detection settings and listen to the profile.
        /// </summary>
        protected override Zenlelio.Micro.Application.Wizards.InitializeWizardResult InitializeCore()
        {
            if (!ScanManager.Instance.IsInitialized)
            {
                return
                    new InitializeWizardResult(WizardCallerHint.Error, "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please wait and try again.");
            }
            StringBuilder s1 = new StringBuilder(256);
            s1.AppendLine("Start of OfflineScanProfileWizard.\n");
            // Hardware use by the transacted experiment view model stays blocked for the whole
            // run. OnWizardClosing allows it again.
            TransactedExperimentViewModel.IsHardwareUsageAllowed = false;
            // CustomData is expected as (slide, offline flag, profile). The third item is only
            // used for the log text.
            Tuple<SlideItem, bool, ScanProfile> tuple = ((this.CustomData as Tuple<SlideItem, bool, ScanProfile>));
            slideItem = tuple.Item1;
            s1.AppendFormat("Slide: {0}\n", (tuple.Item1 == null) ? "no slide data given," : tuple.Item1.FrameOnTrayPos.ToString() + "-" + tuple.Item1.SlideOnFramePos.ToString());
            this.offlineMode = tuple.Item2;
            s1.AppendFormat("{0} mode,\n", tuple.Item2 ? "Offline" : "Online");
            this.OnPropertyChanged("IsOfflineMode");
            IsPreviewImageAvailable = false;
            s1.AppendFormat("Profile: {0}\n", (tuple.Item3 != null) ? tuple.Item3.Name : ((slideItem != null) ? slideItem.Profile2Use.Name : "no profile given,"));
            log.Info(s1);
            // Without slide data the wizard stops with an error before any profile or camera is
            // touched.
            if (this.SlideData == null)
            {
                return new InitializeWizardResult(WizardCallerHint.Error, "No data available!");
            };
            currentSlideType = SlideData.SlideOnFrameType;
            // Recorded before a new adapted profile may be created below, so it reflects the
            // slide's state as it was when the wizard opened.
            slideWithoutAdaptedProfile = (SlideData.AdaptedProfile2Use == null);
            if (!slideWithoutAdaptedProfile)
            {
                this.WorkScanProfile = SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
            }
            else if (SlideData.Profile2Use != null)
            {
                // A slide without an adapted profile gets one, cloned from its profile and adapted
                // by the slide. The wizard then works on a further clone of it.
                SlideData.AdaptedProfile2Use = SlideData.Profile2Use.Clone() as ScanProfile;
                SlideData.AdaptProfile();
                this.WorkScanProfile = SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
            }

            // The slide's region elements are cloned one by one, so edits in the wizard reach the
            // slide only on finish.
            workElementCollection = new GraphicElementCollection();
            if (SlideData.WorkElementCollection != null)
            {
                foreach (GraphicElement element in SlideData.WorkElementCollection)
                {
                    GraphicElement graphicElement = element.Clone();
                    WorkElementCollection.Add(graphicElement);
                }
            }

            // A non-null result means a required camera was missing. Initialisation stops there
            // and returns that error.
            InitializeWizardResult result = InitializeDocumentContainer();
            if (result != null)
                return result;

            result = new InitializeWizardResult();

            // The focus map view model starts with RAC set from the fluorescence flag, until
            // FocusMapType or a fluorescence change sets it again.
            FocusMapViewModel.UseRAC = WorkScanProfile.IsFluorescense;

            // Experiments are registered before the steps are built, so the steps can find them in
            // the transacted experiment view model.
            InitializeExperimentViewModel();
            InitializeWizardSteps();

            // A slide that has already passed tissue detection opens on the tissue detection step,
            // with the preview marked available. Otherwise the wizard starts at the profile type
            // step.
            if ((this.SlideData != null) && (this.SlideData.SlideProcessingState >= SlideState.Slide_Previewed))
            {
                result.InitialWizardStep = this.scanProfileOfflineStepTissueDetection;
                IsPreviewImageAvailable = true;
            }
            else
            {
                result.InitialWizardStep = this.scanProfileOfflineStepScanType;
            }

            // Selecting the matching stored tissue detection setting runs only after the steps
            // exist.
            SetupTissueDetectionSettings();

            // Removed again in OnWizardClosing. The handler keeps the selected setting's modified
            // flag in step with the profile.
            WorkScanProfile.PropertyChanged += OnWorkScanProfilePropertyChanged;

            return result;
        }

        /// <summary>
        /// With slide data, the cleaned working profile and the region elements are stored on the
        /// slide and the preview layer is rebuilt. The camera frame is restored in all cases.
        /// </summary>
        protected override FinishWizardResult FinishWizardCore()
        {
            if (SlideData != null)
            {
                // Wizard-only parameters are stripped and EDF values are saved into the common
                // data before cloning, so the stored profile includes both changes.
                WorkScanProfile.RemoveWizardParameters();
                if (WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
                {
                    SaveEdfParametersToCommonData();
                }
                // The slide receives a further clone, so later edits to the working profile do not
                // reach it.
                SlideData.AdaptedProfile2Use = WorkScanProfile.Clone() as ScanProfile;
                SlideData.HasModifiedProfile = true;
                SlideData.WorkElementCollection.Clear();

                // Only the first layer of the slide's preview collection is rebuilt. It is emptied
                // and then refilled with the same clones added to WorkElementCollection.
                GraphicLayer layer = SlideData.PreviewGraphicLayerCollection[0];
                if (layer != null)
                {
                    layer.Elements.Clear();
                }
                foreach (GraphicElement element in WorkElementCollection)
                {
                    GraphicElement graphicElement = element.Clone();
                    // Each stored element is drawn with stroke thickness 2, whatever thickness it
                    // had in the wizard.
                    graphicElement.StrokeThickness = 2;
                    SlideData.WorkElementCollection.Add(graphicElement);
                    if (layer != null)
                    {
                        layer.Elements.Add(graphicElement);
                    }
                }
                // The collection is assigned to itself so its setter runs again after the layer
                // was edited in place.
                SlideData.PreviewGraphicLayerCollection = SlideData.PreviewGraphicLayerCollection;

                // A previewed slide whose regions were edited goes back to Slide_Preview_InWork.
                // Other states are left as they are.
                if (SlideData.SlideProcessingState == SlideState.Slide_Previewed)
                {
                    SlideData.SlideProcessingState = SlideState.Slide_Preview_InWork;
                }

                // Tissue detection data is rebuilt only when at least one region exists. An empty
                // region list leaves the slide's tile data as it was.
                if (this.SlideData.WorkElementCollection.Count > 0)
                {
                    // With prescan preview and a state from Slide_Preview_InWork up to, but not
                    // including, Slide_Scan_InWork, the regions are processed without bounds and the
                    // tile regions are cleared. Every other case uses the prescan ROI rectangle.
                    if (SlideData.AdaptedProfile2Use.MakePrescanPreview && SlideData.SlideProcessingState >= SlideState.Slide_Preview_InWork && SlideData.SlideProcessingState < SlideState.Slide_Scan_InWork)
                    {
                        SlideData.ProcessSlideTissueDetectionData(null);
                        SlideData.TileRegions.Clear();
                    }
                    else
                    {
                        SlideData.ProcessSlideTissueDetectionData(PrescanROIRect, SlideData.AdaptedProfile2Use.MakePrescanPreview);
                    }
                }
            }

            // Restores the frame captured in InitializeDocumentContainer. OnWizardClosing does the
            // same, so cancel and finish end with the same camera frame.
            if (CameraPreview != null)
            {
                CameraPreview.FrameRectangle = originalCameraFrame;
            }
            return new FinishWizardResult();
        }

        /// <summary>
        /// Undoes the start-up work in order: profile subscription, setting flags, camera frame,
        /// setting reload, hardware lock, experiment registrations, viewer and preview image. The
        /// base class runs last.
        /// </summary>
        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            WorkScanProfile.PropertyChanged -= OnWorkScanProfilePropertyChanged;

            // Every setting is marked unmodified before AdjustTDSettings reloads the collection.
            foreach (PreScanSetting setting in TissueDetectionSettings)
            {
                setting.IsModified = false;
            }
            if (CameraPreview != null)
            {
                CameraPreview.FrameRectangle = originalCameraFrame;
            }

            // Reloading from the scan manager discards changes to stored settings that were never
            // saved.
            AdjustTDSettings();
            TransactedExperimentViewModel.IsHardwareUsageAllowed = true;
            UnInitializeViewModels();

            Image2dViewModel viewModel = GetImage2dView();
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
            if (PreviewImage != null)
            {
                PreviewImage.Close();
            }
            base.OnWizardClosing(closeOptions);
        }

        /// <summary>
        /// A cancelled run removes the adapted profile that InitializeCore created, so the slide is
        /// as it was before the wizard opened. A finished run keeps it.
        /// </summary>
        protected override void OnWizardClosed(WizardCloseOptions closeOptions)
        {
            if (closeOptions.WasCanceled && slideWithoutAdaptedProfile)
            {
                SlideData.AdaptedProfile2Use = null;
            }
            log.InfoFormat("OfflineScanProfileWizard was closed after {0}.", closeOptions.WasCanceled ? "cancel" : "finish");
        }

        #endregion WizardBase overrides

        /// <summary>
        /// Registers the profile's four experiments with the shared view model.
        /// UnInitializeViewModels removes the same four.
        /// </summary>
        private void InitializeExperimentViewModel()
        {
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));
        }

        /// <summary>
        /// Removes the four profile experiments plus every experiment loaded or replaced by
        /// GetNewFocusMapExperiment, then cleans up the focus map view model.
        /// </summary>
        private void UnInitializeViewModels()
        {
            TransactedExperimentViewModel.Experiments.Remove(WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Remove(WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            TransactedExperimentViewModel.Experiments.Remove(WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            TransactedExperimentViewModel.Experiments.Remove(WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));
            foreach (HardwareExperiment experiment in this.GeneratedHardwareExperiments)
            {
                TransactedExperimentViewModel.Experiments.Remove(experiment);
            }
            FocusMapViewModel.CleanUp();
            this.EdfViewModel = null;
        }

        /// <summary>
        /// Forwards only AllConfigurationsSettled, because that wizard property combines the view
        /// model's value with the local flag.
        /// </summary>
        void FocusMapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AllConfigurationsSettled", StringComparison.Ordinal))
            {
                OnPropertyChanged("AllConfigurationsSettled");
            }
        }

        /// <summary>
        /// Each step gets the wizard, its control type and a localized title. The AddStep order
        /// below is the order the sidebar lists them.
        /// </summary>
        private void InitializeWizardSteps()
        {
            scanProfileOfflineStepScanType =
                new ScanProfileOfflineWizardStepScanType(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepScanTypeControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepScanType", "Profile Type"));

            scanProfileOfflineStepLabelScan =
                new ScanProfileOfflineWizardStepLabelScan(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepLabelScanControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepLabelScan", "Label Area Settings"));

            scanProfileOfflineStepPreviewScan =
                new ScanProfileOfflineWizardStepPreviewScan(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepPreviewScanControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepPreviewScan", "Preview Area Settings"));

            scanProfileOfflineStepTissueDetection =
                new ScanProfileOfflineWizardStepTissueDetection(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepTissueDetectionControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepTissueDetection", "Tissue Detection Settings"));

            scanProfileOfflineStepFocusMap =
                new ScanProfileOfflineWizardStepFocusMap(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepFocusMapControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepFocusMap", "Focus Map Settings"));

            scanProfileOfflineStepScan =
                new ScanProfileOfflineWizardStepScan(
                    this,
                    typeof(Acquisition.Controls.ScanProfileWizardStepScanControl),
                    Localizer.Instance.GetString("ScanProfileWizard_StepScan", "Scan Settings"));

            // The scan type step is added first, so it is the start step unless InitializeCore
            // picks tissue detection.
            this.AddStep(scanProfileOfflineStepScanType);
            this.AddStep(scanProfileOfflineStepLabelScan);
            this.AddStep(scanProfileOfflineStepPreviewScan);
            this.AddStep(scanProfileOfflineStepTissueDetection);
            this.AddStep(scanProfileOfflineStepFocusMap);
            this.AddStep(scanProfileOfflineStepScan);
        }

        /// <summary>
        /// Matches the profile's preview and scan camera ids against the available cameras, records
        /// the preview camera's frame and maximum ROI, and opens the slide's tissue detection
        /// image. Returns an error result, or null when successful.
        /// </summary>
        private InitializeWizardResult InitializeDocumentContainer()
        {
            ComponentId selectedPreviewCameraId = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.PreScan);
            ComponentId selectedScnCameraId = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.ScanTL);
            bool foundPreviewCamera = false;
            bool foundScnCamera = false;
            ComponentId foundComponentId = null;
            // A single pass can assign both cameras when the preview and scan ids are the same.
            foreach (Camera device in AcquisitionCameras)
            {
                log.InfoFormat("ScanProfileOfflineWizard: camera found: {0}", device.Name);
                foundComponentId = device.ComponentId;
                if (selectedPreviewCameraId == foundComponentId)
                {
                    foundPreviewCamera = true;
                    this.cameraPreview = device;
                }
                if (selectedScnCameraId == foundComponentId)
                {
                    foundScnCamera = true;
                    this.cameraScan = device;
                }
            }
            // scan camera activate the scan camera by default if it not available
            if (foundScnCamera == false)
            {
                if (selectedScnCameraId != null)
                {
                    log.ErrorFormat("ScanProfileOfflineWizard: scan camera not found: {0} !!", selectedScnCameraId.Secondary);
                }
                else
                {
                    log.Error("ScanProfileOfflineWizard: no scan camera found in profile!!");
                }
                // The fallback scan camera is the first port-changer id fitting the profile: the
                // left port when it makes a prescan preview, the front port otherwise.
                // Initialisation fails when none is found.
                string neededCameraComponentId = (WorkScanProfile.MakePrescanPreview)
                    ? "MTBCamera_MTBCameraPortChanger_Left"
                    : "MTBCamera_MTBCameraPortChanger_Front";
                foreach (Camera device in AcquisitionCameras)
                {
                    if (device.ComponentId.Contains(neededCameraComponentId))
                    {
                        foundScnCamera = true;
                        this.cameraScan = device;
                        log.InfoFormat("ScanProfileOfflineWizard: use {0} as scan camera !!", this.cameraScan.ComponentId.Secondary);
                    }
                }
                if (foundScnCamera == false)
                {
                    return new InitializeWizardResult(WizardCallerHint.Error, "Configured Scan camera not available on this system!");
                }
            }
            // preview camera
            if (foundPreviewCamera == false)
            {
                // A missing preview camera is an error only while an imaging device is active.
                // Without one, initialisation continues.
                if (Devices.AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
                {
                    log.ErrorFormat("ScanProfileOfflineWizard: preview camera not found: {0} !!", selectedPreviewCameraId.Secondary);
                    return new InitializeWizardResult(WizardCallerHint.Error, "Configured preview camera not available on this system!");
                }
            }

            // The frame is captured before anything can change it, so finish and close can restore
            // it. The live ROI covers the full maximum frame size.
            if (CameraPreview != null)
            {
                originalCameraFrame = CameraPreview.FrameRectangle;
                prescanCameraLiveROI = new System.Windows.Rect(CameraPreview.MaxFrameSize);
            }

            string previewImage = null;
            // The stored tissue detection image is used only when the slide has a name. Otherwise
            // null is passed and OpenPreviewImage does nothing.
            if ((SlideData != null) && (!string.IsNullOrEmpty(SlideData.Name)))
            {
                previewImage = SlideData.ImageFile(ScanImages.Preview, false);
            }
            OpenPreviewImage(previewImage);

            // Null tells InitializeCore that all cameras were found.
            return null;
        }

        /// <summary>
        /// Walks the default collection view of the EDF parameters and copies the matching
        /// common-data values into each parameter by name. An empty view or missing common data
        /// leaves everything unchanged.
        /// </summary>
        private void InitializeEdfViewModel()
        {
            ScanProfileCommonData commonData = WorkScanProfile.ScanProfileCommonData;
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(EdfViewModel.Parameters);
            if ((commonData != null) && (defaultView != null) && (!defaultView.IsEmpty))
            {
                // The view's current item is moved from the first item to the one past the last,
                // where CurrentItem becomes null and the loop ends.
                defaultView.MoveCurrentToFirst();
                while (defaultView.CurrentItem != null)
                {
                    SingleFunctionParameterViewModel singleFunctionParameterViewModel = defaultView.CurrentItem as SingleFunctionParameterViewModel;
                    if (singleFunctionParameterViewModel != null)
                    {
                        // The fusion method takes the stored value. Its default becomes
                        // Variance for non-fluorescence and StackAlignment for fluorescence.
                        if (String.Compare(singleFunctionParameterViewModel.Name, "FusionMethod") == 0)
                        {
                            singleFunctionParameterViewModel.Value = commonData.Edf_Method;
                            if (!IsFluorescense)
                            {
                                singleFunctionParameterViewModel.Metadata.DefaultValue = ExtendedFocusMethod.Variance;
                            }
                            else
                            {
                                singleFunctionParameterViewModel.Metadata.DefaultValue = ExtendedFocusMethod.StackAlignment;
                            }
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "Method") == 0)
                        {
                            singleFunctionParameterViewModel.Value = commonData.Edf_Method;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "StackAlignment") == 0 || String.Compare(singleFunctionParameterViewModel.Name, "EDFZStackAlignment") == 0)
                        {
                            singleFunctionParameterViewModel.Value = commonData.Edf_StackAlignment;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFLengthScale") == 0)
                        {
                            // For non-fluorescence with Variance, the parameter's original
                            // default is captured once and replaced by 3. Later, with Variance
                            // in fluorescence mode, the captured default is restored. Example: a
                            // default of 5 is saved, shown as 3, and restored to 5 after
                            // switching.
                            singleFunctionParameterViewModel.Value = commonData.Edf_LengthScale;
                            if (!IsFluorescense && commonData.Edf_Method == ExtendedFocusMethod.Variance)
                            {
                                if ((lengthscaleSystemDefault == -1) && (commonData.Edf_Method == ExtendedFocusMethod.Variance))
                                {
                                    lengthscaleSystemDefault = (int)singleFunctionParameterViewModel.Metadata.DefaultValue;
                                }
                                singleFunctionParameterViewModel.Metadata.DefaultValue = 3;
                            }
                            else if ((lengthscaleSystemDefault != -1) && (commonData.Edf_Method == ExtendedFocusMethod.Variance))
                            {
                                singleFunctionParameterViewModel.Metadata.DefaultValue = lengthscaleSystemDefault;
                            }
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFSmoothing") == 0)
                        {
                            // Smoothing follows the length scale pattern, except that a
                            // non-fluorescence profile always gets default 3. The original default
                            // is captured only while the method is Variance.
                            singleFunctionParameterViewModel.Value = commonData.Edf_Smoothing;
                            if (!IsFluorescense)
                            {
                                if ((smoothingSystemDefault == -1) && (commonData.Edf_Method == ExtendedFocusMethod.Variance))
                                {
                                    smoothingSystemDefault = (int)singleFunctionParameterViewModel.Metadata.DefaultValue;
                                }
                                singleFunctionParameterViewModel.Metadata.DefaultValue = 3;
                            }
                            else if ((smoothingSystemDefault != -1) && (commonData.Edf_Method == ExtendedFocusMethod.Variance))
                            {
                                singleFunctionParameterViewModel.Metadata.DefaultValue = smoothingSystemDefault;
                            }
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFReconstructionFactor") == 0)
                        {
                            singleFunctionParameterViewModel.Value = commonData.Edf_ReconstructionFactor;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFDecayFlickerCorrection") == 0)
                        {
                            singleFunctionParameterViewModel.Value = commonData.Edf_DecayFlickerCorrection;
                        }
                    }
                    defaultView.MoveCurrentToNext();
                }
                // Notified only when the view had items, so bindings refresh after the values are
                // pushed.
                OnPropertyChanged("EdfViewModel");
            }
        }

        /// <summary>
        /// The reverse of InitializeEdfViewModel. It saves the whole parameter set as XML into the
        /// common data, then copies the individual typed values back. FinishWizardCore calls it
        /// when EDF is enabled.
        /// </summary>
        public void SaveEdfParametersToCommonData()
        {
            ScanProfileCommonData commonData = WorkScanProfile.ScanProfileCommonData;
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(EdfViewModel.Parameters);
            if ((commonData != null) && (defaultView != null) && (!defaultView.IsEmpty))
            {
                // The complete parameter state is stored as a cloned FunctionParameters storage,
                // alongside the individual fields set below.
                XStorage xstorage = new XStorage("FunctionParameters");
                EdfViewModel.SaveToXml(xstorage);
                commonData.EdfFunctionParameters = xstorage == null ? null : xstorage.Clone();
                // The same current-item walk as in InitializeEdfViewModel. The casts assume each
                // parameter holds a value of the type of its common-data field.
                defaultView.MoveCurrentToFirst();
                while (defaultView.CurrentItem != null)
                {
                    SingleFunctionParameterViewModel singleFunctionParameterViewModel = defaultView.CurrentItem as SingleFunctionParameterViewModel;
                    if (singleFunctionParameterViewModel != null)
                    {
                        if (String.Compare(singleFunctionParameterViewModel.Name, "FusionMethod") == 0)
                        {
                            ExtendedFocusMethod method = (ExtendedFocusMethod)singleFunctionParameterViewModel.Value;
                            commonData.Edf_Method = method;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "StackAlignment") == 0 || String.Compare(singleFunctionParameterViewModel.Name, "EDFZStackAlignment") == 0)
                        {
                            AlignmentQuality method = (AlignmentQuality)singleFunctionParameterViewModel.Value;
                            commonData.Edf_StackAlignment = method;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFLengthScale") == 0)
                        {
                            commonData.Edf_LengthScale = (int)singleFunctionParameterViewModel.Value;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFSmoothing") == 0)
                        {
                            commonData.Edf_Smoothing = (int)singleFunctionParameterViewModel.Value;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFReconstructionFactor") == 0)
                        {
                            commonData.Edf_ReconstructionFactor = (double)singleFunctionParameterViewModel.Value;
                        }
                        else if (String.Compare(singleFunctionParameterViewModel.Name, "EDFDecayFlickerCorrection") == 0)
                        {
                            commonData.Edf_DecayFlickerCorrection = (bool)singleFunctionParameterViewModel.Value;
                        }
                    }
                    defaultView.MoveCurrentToNext();
                }
            }
        }

        /// <summary>
        /// Clears the selection, then selects the stored setting equal to the profile's settings.
        /// Without a match, nothing is selected.
        /// </summary>
        private void SetupTissueDetectionSettings()
        {
            this.SelectedTDSetting = null;
            foreach (PreScanSetting setting in TissueDetectionSettings)
            {
                if (this.WorkScanProfile.TissueDetectionSettings.Equals(setting))
                {
                    this.SelectedTDSetting = setting;
                    // The profile is pointed at the collection's own instance, so the profile and
                    // the selected item share one settings object from then on.
                    WorkScanProfile.TissueDetectionSettings = setting;
                    break;
                }
            }
        }

        /// <summary>
        /// Loads a focus map template from the common application data template folder and installs
        /// it in the profile as the coarse or fine focus map, based on the RAC flags. A missing
        /// file changes nothing, and load errors are only logged.
        /// </summary>
        private void GetNewFocusMapExperiment(bool coarseFocusMap)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ScanProfileWizard: GetNewFocusMapExperiment");
            }
            // create the focus templates
            string focusMapTemplatePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(Zenlelio.Micro.SpecialFolder.CommonApplicationData), ScanProfileCollection.TemplateSubFolder);
            // For the coarse map, the first template is used when coarse RAC is on and the second
            // template otherwise. The fine map uses its own first template or the same second
            // template.
            if (coarseFocusMap)
            {
                if (this.UseRACCoarse)
                {
                    try
                    {
                        string tlFocusMapTemplateFile = Path.Combine(focusMapTemplatePath, "PolluxTLFocusMapTemplate.czspt");
                        if (File.Exists(tlFocusMapTemplateFile))
                        {
                            HardwareExperiment tlFocusMapExperiment = new HardwareExperiment();
                            tlFocusMapExperiment.LoadFromXmlFile(tlFocusMapTemplateFile);
                            // The replaced experiment and the new one are both recorded, so
                            // UnInitializeViewModels removes them from the transacted list on
                            // close.
                            GeneratedHardwareExperiments.Add(WorkScanProfile.FocusMapExperiment);
                            WorkScanProfile.FocusMapExperiment = tlFocusMapExperiment;
                            TransactedExperimentViewModel.Experiments.Add(tlFocusMapExperiment);
                            GeneratedHardwareExperiments.Add(tlFocusMapExperiment);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        string flFocusMapTemplateFile = Path.Combine(focusMapTemplatePath, "PolluxRLFocusMapTemplate.czspt");
                        if (File.Exists(flFocusMapTemplateFile))
                        {
                            HardwareExperiment flFocusMapExperiment = new HardwareExperiment();
                            flFocusMapExperiment.LoadFromXmlFile(flFocusMapTemplateFile);
                            AcquisitionBlock acquisitionBlock = flFocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                            // The coarse template breaks after support point determination only
                            // when the profile makes no prescan preview.
                            focusSetup.FocusStrategy.BreakAfterSupportPointsDetermination = !WorkScanProfile.MakePrescanPreview;
                            GeneratedHardwareExperiments.Add(WorkScanProfile.FocusMapExperiment);
                            WorkScanProfile.FocusMapExperiment = flFocusMapExperiment;
                            TransactedExperimentViewModel.Experiments.Add(flFocusMapExperiment);
                            GeneratedHardwareExperiments.Add(flFocusMapExperiment);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", ex.Message);
                    }
                }
            }
            else
            {
                if (this.UseRACFine)
                {
                    try
                    {
                        string tlFocusMapFineTemplateFile = Path.Combine(focusMapTemplatePath, "PolluxTLFocusMapFineTemplate.czspt");
                        if (File.Exists(tlFocusMapFineTemplateFile))
                        {
                            HardwareExperiment tlFocusMapFineExperiment = new HardwareExperiment();
                            tlFocusMapFineExperiment.LoadFromXmlFile(tlFocusMapFineTemplateFile);
                            GeneratedHardwareExperiments.Add(WorkScanProfile.FocusMapFineExperiment);
                            WorkScanProfile.FocusMapFineExperiment = tlFocusMapFineExperiment;
                            TransactedExperimentViewModel.Experiments.Add(tlFocusMapFineExperiment);
                            GeneratedHardwareExperiments.Add(tlFocusMapFineExperiment);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        string flFocusMapTemplateFile = Path.Combine(focusMapTemplatePath, "PolluxRLFocusMapTemplate.czspt");
                        if (File.Exists(flFocusMapTemplateFile))
                        {
                            HardwareExperiment newFocusMapFineExperiment = new HardwareExperiment();
                            newFocusMapFineExperiment.LoadFromXmlFile(flFocusMapTemplateFile);
                            // The fine variant of the second template forces objective position 3
                            // in its before-hardware setting, creating the collection and
                            // parameter when they are missing. Only the first setting with that
                            // name is changed.
                            foreach (HardwareSetting setting in newFocusMapFineExperiment.HardwareSettingsPool)
                            {
                                if (setting.Name.Equals(newFocusMapFineExperiment.BeforeHardwareSettingName))
                                {
                                    ParameterCollection objectiveParameter = setting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                                    if (objectiveParameter == null)
                                    {
                                        objectiveParameter = new ParameterCollection(ComponentIds.ObjectiveChanger)
                                        {
                                            IsEventRoutingEnabled = true
                                        };
                                        setting.ParameterCollections.Add(objectiveParameter);
                                    }
                                    Parameter objectivePosition = objectiveParameter.Find("Position");
                                    if (objectivePosition == null)
                                    {
                                        objectivePosition = new Parameter("Position");
                                        objectiveParameter.Add(objectivePosition);
                                    }
                                    objectivePosition.Value = "3";
                                    break;
                                }
                            }
                            AcquisitionBlock acquisitionBlock = newFocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                            FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                            // For the fine map built from this template, the focus strategy always
                            // stops after support point determination.
                            focusSetup.FocusStrategy.BreakAfterSupportPointsDetermination = true;
                            GeneratedHardwareExperiments.Add(WorkScanProfile.FocusMapFineExperiment);
                            WorkScanProfile.FocusMapFineExperiment = newFocusMapFineExperiment;
                            TransactedExperimentViewModel.Experiments.Add(newFocusMapFineExperiment);
                            GeneratedHardwareExperiments.Add(newFocusMapFineExperiment);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ScanProfileWizard: FocusMap template exception {0}", ex.Message);
                    }
                }
            }
        }

        #region EventHandling

        /// <summary>
        /// Any change to one of the listed tissue detection parameters copies the profile's
        /// modified flag to the selected stored setting, if one is selected. Other property names
        /// are ignored.
        /// </summary>
        private void OnWorkScanProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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
                        this.SelectedTDSetting.IsModified = WorkScanProfile.TissueDetectionSettings.IsModified;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only to IsSmartSetupActive. It uses the current step's experiment: on activation
        /// it records the objective, and on deactivation it unsubscribes and writes the recorded
        /// objective back where it is missing.
        /// </summary>
        private void TransactedExperimentVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsSmartSetupActive", StringComparison.Ordinal))
            {
                ScanExperiments type = ScanExperiments.PreScan;
                HardwareExperiment experiment = GetExperimentDataofCurrentStep(ref type);
                // Setup has ended. The handler removes itself first, so it runs only once per
                // StartSmartSetup.
                if (transactedExperimentViewModel.IsSmartSetupActive == false)
                {
                    transactedExperimentViewModel.PropertyChanged -= this.TransactedExperimentVM_PropertyChanged;
                    HardwareSetting hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                    if (hardwareSetting != null)
                    {
                        ParameterCollection objectiveParameter = hardwareSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                        // The recorded position, with the matching position name, is only added
                        // when the before-hardware setting has no objective changer collection. An
                        // existing collection is left untouched.
                        if (objectiveParameter == null)
                        {
                            objectiveParameter = new ParameterCollection(ComponentIds.ObjectiveChanger)
                            {
                                IsEventRoutingEnabled = true
                            };
                            Parameter intensityObjPosition = new Parameter("Position", configuredObjectivePosition);
                            intensityObjPosition.IsActivated = true;
                            objectiveParameter.Add(intensityObjPosition);
                            Parameter intensityObjPosName = new Parameter("PositionName", FocusMapViewModel.ObjectiveChanger.GetPositionName(intensityObjPosition.ToInt32Value(1)));
                            intensityObjPosName.IsActivated = true;
                            objectiveParameter.Add(intensityObjPosName);
                            objectiveParameter.IsActivated = true;
                            hardwareSetting.ApplyParameters(objectiveParameter);
                        }
                        // When the before-hardware setting is not the one named HardwareBefore,
                        // the objective changer collection is removed from the setting with that
                        // name, so only one setting carries an objective.
                        if (!hardwareSetting.Name.Equals("HardwareBefore", StringComparison.Ordinal))
                        {
                            HardwareSetting hardwareSetting2Use = experiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
                            if (hardwareSetting2Use != null)
                            {
                                ParameterCollection objectiveParameter2Use = hardwareSetting2Use.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                                if (objectiveParameter2Use != null)
                                {
                                    hardwareSetting2Use.ParameterCollections.Remove(ComponentIds.ObjectiveChanger);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // validate the experiment
                    if (experiment != null)
                    {
                        HardwareSetting hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                        if (hardwareSetting != null)
                        {
                            ParameterCollection objectiveParameter = hardwareSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                            if (objectiveParameter == null)
                            {
                                // Without an objective collection, a default position is recorded:
                                // 1 for PreScan, 3 for FocusMap and Scan. Any other type is logged
                                // and leaves the previous value.
                                switch (type)
                                {
                                    case ScanExperiments.PreScan: configuredObjectivePosition = "1"; break;
                                    case ScanExperiments.FocusMap: configuredObjectivePosition = "3"; break;
                                    case ScanExperiments.ScanTL: configuredObjectivePosition = "3"; break;
                                    default: log.Error("ScanProfileWizard: TransactedExperimentVM_PropertyChanged wrong experiment type!"); break;
                                }
                            }
                            else
                            {
                                // An existing collection's position and name are recorded, each
                                // only when present, so a missing parameter keeps the earlier
                                // value.
                                Parameter objectiveName = objectiveParameter.Find("PositionName");
                                Parameter objectivePosition = objectiveParameter.Find("Position");
                                if (objectivePosition != null)
                                {
                                    configuredObjectivePosition = objectivePosition.Value;
                                }
                                if (objectiveName != null)
                                {
                                    configuredObjectiveName = objectiveName.Value;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion EventHandling


    }
}
