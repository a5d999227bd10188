/*
 * Clones a base scan profile, lets the operator adjust the copy against live hardware, then writes
 * it back, either over the base file or as a new file. InitializeCore unpacks the slide, flag and
 * profile tuple from CustomData and activates the hardware context. It backs up every acquisition
 * camera's parameter groups, picks the scan camera, registers the profile's four experiments and
 * builds a step list whose makeup depends on tissue detection and fluorescence. The steps call
 * back into this object for live, snap, autofocus, preview and label requests, for stage moves
 * through the navigation image, and for camera selection, which rewrites the trigger parameters
 * for the current step. ScanManager property-change events end the preview and label requests.
 * OnWizardClosing undoes the setup in reverse: camera trigger state, active camera, previously
 * active experiment, then the hardware context.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.Wizards {
    /// <summary>
    /// Implementation of the Easy scan profile wizard.
    /// </summary>
    [Wizard("EasyScanProfileWizard")]
    public sealed class EasyScanProfileWizard : WizardBase, IHardwareContextDelegate, IScanProfileWizardNavigation {

        #region Private Fields

        /// <summary>
        /// The same identifier names the HardwareContext created in the constructor and is the key
        /// passed to HardwareAllocator.Activate in InitializeDocumentContainer, so both calls refer
        /// to one context.
        /// </summary>
        private const string HardwareContextId = "EasyScanProfileWizard";
        /// <summary>
        /// Caps the preview scale in SetNavigationImageSize. A 8000 x 2000 preview gives 400 / 8000
        /// = 0.05, while a 300 x 200 preview gives min(1, 1.33) = 1, so small images are never
        /// scaled up.
        /// </summary>
        private const double navigationImageThumbnailWidth = 400d;

        /// <summary>
        /// One logger is shared by all wizard instances; debug-only messages below are guarded by
        /// IsDebugEnabled so their format arguments are not evaluated otherwise.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EasyScanProfileWizard));

        // hardware context
        private HardwareContext hardwareContext;

        // wizard steps
        private EasyScanProfileWizardStepSlideSelection slideSelectionWizardStep;
        /// <summary>
        /// Which of these step fields are set depends on the profile. The grid step exists only for
        /// automatic TMA detection. The exposure step exists only for non-fluorescence profiles,
        /// and the fluorescence focus and channel steps only for fluorescence profiles, so the
        /// fields for the other mode stay null.
        /// </summary>
        private EasyScanProfileWizardStepGridDefinition gridDefinitionWizardStep;
        private EasyScanProfileWizardStepLabelRecognition labelRecognitionWizardStep;
        private EasyScanProfileWizardStepObjective scanningObjectiveWizardStep;
        private EasyScanProfileWizardStepExposure exposureWizardStep;
        private EasyScanProfileWizardStepFluoSmartFocus fluoSFWizardStep;
        private EasyScanProfileWizardStepZStackDefinition zStackSettingWizardStep;
        private EasyScanProfileWizardStepChannelConfiguration channelConfigurationWizardStep;
        private EasyScanProfileWizardStepSaveAs saveAsWizardStep;

        /// <summary>
        /// Output path for the label or preview request started by StartTempLabelandPreview. On a
        /// finished preview it is replaced by ScanManager.ResultLocation, and DeleteTempFiles
        /// removes it.
        /// </summary>
        private string tempImageFile;
        /// <summary>
        /// Every image name reported through ImageDocumentDelegateHandler is appended here, so
        /// DeleteTempFiles can remove all snaps taken during the session and not only the last one.
        /// </summary>
        private List<string> generatedSnapImages = new List<string>();
        /// <summary>
        /// The experiment that was active before the wizard opened. It is cleared from
        /// TransactedExperimentViewModel while the wizard runs and put back in OnWizardClosing.
        /// </summary>
        private DocumentBase originallyActivatedExperiment;
        /// <summary>
        /// -1 marks a system default that has not been captured yet. InitializeEdfViewModel stores
        /// the parameter's metadata default here the first time before overwriting that default
        /// with 3.
        /// </summary>
        private int lengthscaleSystemDefault = -1;
        private int smoothingSystemDefault = -1;

        #endregion Private Fields


        /// <summary>
        /// Initializes a new instance of the <see cref="T:Zenlelio.Micro.Acquisition.Wizards.EasyScanProfileWizard"/> class.
        /// </summary>
        public EasyScanProfileWizard()
            : base(typeof(ScanProfileWizardMainControl), Localizer.Instance.GetString("EasyScanProfileWizard_WizardName", "Scan Profile Wizard")) {
            // Registers the wizard with the ObjectObserver singleton as soon as it is constructed.
            ObjectObserver.Instance.Register(this); // Initializes this instance in the ObjectObserver.

            // Passing this as the delegate makes the IHardwareContextDelegate members at the end
            // of the class answer the context's callbacks.
            hardwareContext = new HardwareContext(false, this);
            if (hardwareContext != null) { hardwareContext.Id = EasyScanProfileWizard.HardwareContextId; }
            // The wizard starts in the waiting progress mode; ShowProgress and HideProgress from
            // the base class drive it during label and preview requests.
            this.ProgressMode = WizardProgressMode.Waiting;

            // The view model comes from the shared ObjectNamespaceDictionary entry and not from a
            // new instance, so live, snap and autofocus calls act on the same experiment state the
            // rest of the application uses. The hard cast throws if the provider's Data is of
            // another type.
            this.transactedExperimentViewModel = (TransactedExperimentViewModel)((ObjectDataProvider)ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data;
        }

        /// <summary>
        /// Gets the transacted experiment view model.
        /// </summary>
        /// <value>
        /// The transacted experiment view model.
        /// </value>
        public TransactedExperimentViewModel TransactedExperimentVM { get { return transactedExperimentViewModel; } }
        TransactedExperimentViewModel transactedExperimentViewModel;

        /// <summary>
        /// Gets or sets the last generated snap image.
        /// </summary>
        /// <value>
        /// The last generated snap image.
        /// </value>
        public string LastGeneratedSnapImage {
            // The getter checks the disk on every read and returns an empty string once the file
            // is gone, for example after DeleteTempFiles, so callers never receive a path to a
            // missing snap.
            get { return (System.IO.File.Exists(this.lastGeneratedSnapImage)) ? this.lastGeneratedSnapImage : string.Empty; }
            set { this.lastGeneratedSnapImage = value; }
        }
        string lastGeneratedSnapImage;

        /// <summary>
        /// Gets a value indicating whether this instance is offline mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is offline mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsOfflineMode { get { return false; } }
  
        /// <summary>
        /// Gets or sets the fm magic offset.
        /// </summary>
        /// <value>
        /// The fm magic offset.
        /// </value>
        public double FmMagicOffset { get { return 0; } set { } }

        /// <summary>
        /// Gets the type of the focus map.
        /// </summary>
        /// <value>
        /// The type of the focus map.
        /// </value>
        public ScanProfileOfflineWizard.PolluxExperimentType FocusMapType { get { return ScanProfileOfflineWizard.PolluxExperimentType.Scan; } }
    
        /// <summary>
        /// Gets a value indicating whether this instance is fluorescense step.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fluorescense step; otherwise, <c>false</c>.
        /// </value>
        public bool IsFluorescenseStep { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether this instance is fluorescense focus map.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fluorescense focus map; otherwise, <c>false</c>.
        /// </value>
        public bool IsFluorescenseFocusMap { get { bool result = false; return result; } }

        /// <summary>
        /// Gets a value indicating whether this instance is no scan step.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is no scan step; otherwise, <c>false</c>.
        /// </value>
        public bool IsNoScanStep { get { return true; } }

        /// <summary>
        /// Gets the acquisition cameras.
        /// </summary>
        /// <value>
        /// The acquisition cameras.
        /// </value>
        public static System.Collections.ObjectModel.ObservableCollection<Camera> AcquisitionCameras {
            // Each read builds a new collection from the current imaging device pool, filtered to
            // Camera objects. Callers get a snapshot that adding or removing items does not feed
            // back into the pool, and each access allocates again.
            get { return new System.Collections.ObjectModel.ObservableCollection<Camera>(MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>()); }
        }

        /// <summary>
        /// Gets the locate cameras.
        /// </summary>
        /// <value>
        /// The locate cameras.
        /// </value>
        public static System.Collections.ObjectModel.ObservableCollection<Camera> LocateCameras {
            get {
                // Returns an empty collection when no Microscope instance exists. Otherwise it
                // draws cameras from AcquisitionDeviceManager.ImagingDevices, a different source
                // than AcquisitionCameras uses; SetRightCameraPort relies on this list to find
                // observation paths.
                if (Microscope.Instance == null) { 
                    return new System.Collections.ObjectModel.ObservableCollection<Zenlelio.Micro.Devices.Cameras.Camera>(); 
                }
                return new System.Collections.ObjectModel.ObservableCollection<Zenlelio.Micro.Devices.Cameras.Camera>(
                    Zenlelio.Micro.Devices.AcquisitionDeviceManager.Instance.ImagingDevices.OfType<Zenlelio.Micro.Devices.Cameras.Camera>()); 
            }
        }

        /// <summary>
        /// Gets or sets the current status text.
        /// </summary>
        /// <value>
        /// The current status text.
        /// </value>
        public string CurrentStatusText {
            get { return this.currentStatusText; }
            set {
                this.currentStatusText = value;
                // Always raises the notification, even when the same text is set again.
                OnPropertyChanged("CurrentStatusText");
            }
        }
        string currentStatusText = string.Empty;

        /// <summary>
        /// Gets or sets the document container.
        /// </summary>
        public DocumentContainer DocumentContainer {
            get { return documentContainer; }
            set {
                // The reference check suppresses notifications for the same container.
                // HasDocumentContainer is raised as well because it is derived from this property
                // and has no setter of its own.
                if (!object.ReferenceEquals(documentContainer, value)) {
                    documentContainer = value;
                    OnPropertyChanged("DocumentContainer");
                    OnPropertyChanged("HasDocumentContainer");
                }
            }
        }
        DocumentContainer documentContainer;

        /// <summary>
        /// Returns true, when the DocumentContainer is instantiated, alse false.
        /// </summary>
        public bool HasDocumentContainer { get { return this.DocumentContainer != null; } }

        /// <summary>
        /// Gets or sets the work scan profile.
        /// </summary>
        /// <value>
        /// The work scan profile.
        /// </value>
        public ScanProfile WorkScanProfile {
            get { return workScanProfile; }
            set {
                // Bindings are told about Name and ProfileDescription, not about WorkScanProfile
                // itself, so anything bound directly to this property will not refresh on
                // assignment.
                workScanProfile = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("ProfileDescription");
            }
        }
        ScanProfile workScanProfile;

        /// <summary>
        /// Gets the EDF view model.
        /// </summary>
        /// <value>
        /// The EDF view model.
        /// </value>
        public MultiMethodEdfViewModel EdfViewModel {
            get {
                // The view model is created on first read. The profile's EDF settings are loaded
                // into it only when PostProcessEDF is set, which means WorkScanProfile must
                // already be assigned. InitializeEdfViewModel reads this property again, but the
                // field is non-null by then, so it gets this same instance and does not recurse.
                if (edfViewModel == null) {
                    edfViewModel = new MultiMethodEdfViewModel();
                    if (WorkScanProfile.ScanProfileCommonData.PostProcessEDF) {
                        InitializeEdfViewModel();
                    }
                }
                return edfViewModel;
            }
            set {
                // A null assignment is ignored and the current instance stays in place; only a
                // non-null value replaces it and raises the change.
                if (value != null) {
                    edfViewModel = value;
                    OnPropertyChanged("EdfViewModel");
                }
            }
        }
        MultiMethodEdfViewModel edfViewModel;

        /// <summary>
        /// Gets the tray items collection.
        /// </summary>
        /// <value>
        /// The tray items collection.
        /// </value>
        public MetadataListItemCollection TrayItemsCollection {
            get { return this.trayItemsCollection; }
        }
        MetadataListItemCollection trayItemsCollection;

        /// <summary>
        /// Gets or sets the selected tray item.
        /// </summary>
        /// <value>
        /// The selected tray item.
        /// </value>
        public MetadataListItem SelectedTrayItem {
            get { return this.selectedTrayItem; }
            set {
                // Changing the tray first clears the slide selection, so no slide from the old
                // tray stays selected. It then rebuilds the slide list for the new tray. Setting
                // the same tray again does nothing.
                if (this.selectedTrayItem != value) {
                    //deselect old slide
                    this.SelectedSlideItem = null;

                    this.selectedTrayItem = value;
                    this.InitializeSlidesCollection();
                    this.OnPropertyChanged("SelectedTrayItem");
                }
            }
        }
        MetadataListItem selectedTrayItem;

        /// <summary>
        /// Gets the slide items collection.
        /// </summary>
        /// <value>
        /// The slide items collection.
        /// </value>
        public MetadataListItemCollection SlideItemsCollection {
            get {
                // Created lazily so bindings always see a collection, even before any tray is
                // selected.
                if (this.slideItemsCollection == null) {
                    this.slideItemsCollection = new MetadataListItemCollection();
                }
                return this.slideItemsCollection;
            }
        }
        MetadataListItemCollection slideItemsCollection;

        /// <summary>
        /// Gets or sets the selected slide item.
        /// </summary>
        /// <value>
        /// The selected slide item.
        /// </value>
        public MetadataListItem SelectedSlideItem {
            get { return selectedSlideItem; }
            set {
                // No equality check: every assignment, including null from the tray setter, raises
                // SelectedSlideItem.
                this.selectedSlideItem = value;
                OnPropertyChanged("SelectedSlideItem");
            }
        }
        MetadataListItem selectedSlideItem;

        /// <summary>
        /// Gets or sets the slide data.
        /// </summary>
        /// <value>
        /// The slide data.
        /// </value>
        public SlideItem SlideData {
            get { return this.slideItem; }
            set {
                // Only stores the value; no change notification is raised, so bindings to
                // SlideData are not refreshed by this setter.
                if (this.slideItem != value) {
                    this.slideItem = value;
                }
            }
        }
        SlideItem slideItem;

        /// <summary>
        /// Gets or sets the prescan ROI rect.
        /// </summary>
        /// <value>
        /// The prescan ROI rect.
        /// </value>
        public Rect PrescanROIRect {
            // Pixel rectangle of the prescan frame. SetupPreviewROI fills it, the placeholder
            // preview image takes its size, and both conversions between stage and navigation
            // coordinates use its origin and size.
            get { return prescanROIRect; }
            set { prescanROIRect = value; }
        }
        Rect prescanROIRect;

        /// <summary>
        /// Gets or sets the preview image.
        /// </summary>
        /// <value>
        /// The preview image.
        /// </value>
        public ImageDocument PreviewImage {
            get { return this.previewImage; }
            set {
                // A new image discards the cached thumbnail and raises NavigationPreview, so the
                // next binding read rebuilds it from the new data.
                if (this.previewImage != value) {
                    this.previewImage = value;
                    
                    // Invalidate navigation preview image
                    navigationPreview = null;
                    OnPropertyChanged("NavigationPreview");
                }
            }
        }
        ImageDocument previewImage;

        /// <summary>
        /// Gets the navigation preview.
        /// </summary>
        /// <value>
        /// The navigation preview.
        /// </value>
        public BitmapSource NavigationPreview {
            get {
                // The thumbnail is cached in navigationPreview and rebuilt only after PreviewImage
                // changes.
                if (navigationPreview == null) {
                    ImageAccessor accessor = null;
                    DisplaySetting displaySetting = null;

                    // With no preview yet, a Gray8 placeholder the size of PrescanROIRect is
                    // created and filled with 100 on each channel argument, so the navigation area
                    // shows a uniform gray field instead of nothing. For a 2000 x 1000 ROI the
                    // placeholder is 2000 x 1000 pixels.
                    if (PreviewImage == null) {
                        PreviewImage = new ImageDocument(PixelType.Gray8, new SubsetBounds((int)PrescanROIRect.Width, (int)PrescanROIRect.Height));
                        ImageAccessor emptyAccessor = PreviewImage.CreateAccessor();
                        emptyAccessor.Fill(100, 100, 100);
                    }
                    // sanity check, to prevent NullReferenceExceptions
                    ImageSubBlockCollection subBlocks = PreviewImage.SubBlocks;
                    // When the image has no sub-blocks, navigationPreview stays null and null is
                    // returned, so the next read tries again.
                    if (subBlocks != null && subBlocks.Count > 0) {
                        accessor = subBlocks.CreateAccessor(subBlocks.Bounds);
                        accessor.SetContainerImageReference(PreviewImage);
                        displaySetting = PreviewImage.Metadata.DisplaySetting;
                        
                        // Create thumbnail to use as the navigation image
                        navigationPreview = accessor.GetThumbnail(400, displaySetting);
                    }
                }

                return navigationPreview;
            }
        }
        BitmapSource navigationPreview;

        /// <summary>
        /// Gets the navigation image position x.
        /// </summary>
        /// <value>
        /// The navigation image position x.
        /// </value>
        public double NavigationImagePositionX {
            get { return navigationImagePositionX; }

            private set {
                // The equality guard keeps repeated stage updates at the same spot from flooding
                // bindings with notifications; the setter is private so only
                // UpdateNavigationImagePosition moves the marker.
                if (navigationImagePositionX != value) {
                    navigationImagePositionX = value;
                    OnPropertyChanged("NavigationImagePositionX");
                }
            }
        }
        double navigationImagePositionX;
        
        /// <summary>
        /// Gets the navigation image position y.
        /// </summary>
        /// <value>
        /// The navigation image position y.
        /// </value>
        public double NavigationImagePositionY {
            get { return navigationImagePositionY; }

            private set {
                // Same guard as for X: the Y notification fires only when the computed marker
                // position actually changes.
                if (navigationImagePositionY != value) {
                    navigationImagePositionY = value;
                    OnPropertyChanged("NavigationImagePositionY");
                }
            }
        }
        double navigationImagePositionY;

        // Size of the navigation image
        Size navigationImageSize;

        /// <summary>
        /// Gets or sets the preview image scale navigation.
        /// </summary>
        /// <value>
        /// The preview image scale navigation.
        /// </value>
        public double PreviewImageScaleNavigation {
            get { return previewImageScaleNavigation; }
            set {
                // Raised unconditionally; SetNavigationImageSize is the only writer in this class.
                previewImageScaleNavigation = value;
                OnPropertyChanged("PreviewImageScaleNavigation");
            }
        }
        double previewImageScaleNavigation;

        /// <summary>
        /// Gets or sets the work element collection.
        /// </summary>
        /// <value>
        /// The work element collection.
        /// </value>
        public GraphicElementCollection WorkElementCollection {
            get {
                // Lazily created so FinishWizardCore's copy loop always has a collection to walk.
                if (this.workElementCollection == null) {
                    this.workElementCollection = new GraphicElementCollection();
                }
                return this.workElementCollection;
            }
            set { this.workElementCollection = value; }
        }
        GraphicElementCollection workElementCollection;

        /// <summary>
        /// Gets or sets the work graphic layer collection.
        /// </summary>
        /// <value>
        /// The work graphic layer collection.
        /// </value>
        public GraphicLayerCollection WorkGraphicLayerCollection {
            get {
                if (this.workGraphicLayerCollection == null) {
                    // The first read creates the collection with a single layer named Annotations,
                    // so graphics drawn in the wizard have a layer to land on.
                    this.workGraphicLayerCollection = new GraphicLayerCollection();
                    GraphicLayer layer = new GraphicLayer("Annotations");
                    this.workGraphicLayerCollection.Add(layer);
                }
                return this.workGraphicLayerCollection;
            }
            set {
                this.workGraphicLayerCollection = value;
                OnPropertyChanged("WorkGraphicLayerCollection");
            }
        }
        GraphicLayerCollection workGraphicLayerCollection;

        /// <summary>
        /// Gets the focus map view model.
        /// </summary>
        /// <value>
        /// The focus map view model.
        /// </value>
        public FocusMapViewModel FocusMapViewModel {
            // Created on first use and shared by camera selection, trigger setup, port selection
            // and the navigation commands, so all of them act on one focus map state.
            get { return focusMapViewModel ?? (focusMapViewModel = new FocusMapViewModel()); }
        }
        FocusMapViewModel focusMapViewModel;

        /// <summary>
        /// Gets the stage view model.
        /// </summary>
        /// <value>
        /// The stage view model.
        /// </value>
        public StageViewModel StageViewModel {
            get {
                if (stageViewModel == null) {
                    // The stage view model is created once. Its device is looked up by location
                    // string and ConnectComplete is called on it a single time; later reads reuse
                    // the connected instance.
                    stageViewModel = new StageViewModel();
                    stageViewModel.Device = Microscope.Instance.GetDeviceByLocation("MTBStage") as Zenlelio.Micro.Devices.Mtb.Stage;
                    stageViewModel.Device.ConnectComplete();
                }
                return stageViewModel;
            }
        }
        StageViewModel stageViewModel;

        /// <summary>
        /// Gets or sets the selected objective position.
        /// </summary>
        /// <value>
        /// The selected objective position.
        /// </value>
        public int SelectedObjectivePosition {
            // Plain storage without change notification; the objective step reads and writes it
            // directly.
            get { return this.selectedObjectivePosition; }
            set { this.selectedObjectivePosition = value; }
        }
        int selectedObjectivePosition;

        /// <summary>
        /// Gets or sets the name of the selected objective position.
        /// </summary>
        /// <value>
        /// The name of the selected objective position.
        /// </value>
        public string SelectedObjectivePositionName {
            get { return this.selectedObjectivePositionName; }
            set { this.selectedObjectivePositionName = value; }
        }
        string selectedObjectivePositionName;

        /// <summary>
        /// Gets or sets a value indicating whether [all configurations settled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [all configurations settled]; otherwise, <c>false</c>.
        /// </value>
        public bool AllConfigurationsSettled {
            // Reads true only when both the focus map view model and the local flag are settled.
            // The setter changes only the local flag and also raises SystemIsIdle, whose value
            // depends on this one.
            get { return this.FocusMapViewModel.AllConfigurationsSettled && allConfigurationsSettled; }
            set {
                allConfigurationsSettled = value;
                OnPropertyChanged("AllConfigurationsSettled");
                OnPropertyChanged("SystemIsIdle");
            }
        }
        bool allConfigurationsSettled = false;

        /// <summary>
        /// Gets the camera scan.
        /// </summary>
        /// <value>
        /// The camera scan.
        /// </value>
        public Camera CameraScan { get { return this.cameraScan; } }
        // Private backup camera collection, saving the initial state.
        Collection<Zenlelio.Micro.Devices.Cameras.Camera> AcquisitionCamerasBackup = null;
        // Holds the Camera that is normally used for scanning
        Camera cameraScan = null;
        // Private to restore the initial state.
        Camera activeCameraBackup = null;

        /// <summary>
        /// Gets the camera parameter collection.
        /// </summary>
        /// <value>
        /// The camera parameter collection.
        /// </value>
        public ParameterCollection CameraParameterCollection {
            // Holds the parameter set of the current step. The SelectedCamera setter calls Find
            // and Add on it directly, so it must be assigned before a camera is selected.
            get { return this.cameraParameterCollectionofCurrentStep; }
            set { cameraParameterCollectionofCurrentStep = value; }
        }
        ParameterCollection cameraParameterCollectionofCurrentStep;

        /// <summary>
        /// Gets the camera view model.
        /// </summary>
        /// <value>
        /// The camera view model.
        /// </value>
        public CameraViewModel CameraViewModel {
            get {
                // Created on first access; SelectedCamera assigns its Device, and
                // SetRightCameraPort reads that device's ComponentId.
                if (this.cameraViewModel == null) {
                    this.cameraViewModel = new CameraViewModel();
                }
                return this.cameraViewModel;
            }
        }
        CameraViewModel cameraViewModel;

        /// <summary>
        /// Gets or sets the selected camera.
        /// </summary>
        /// <value>
        /// The selected camera.
        /// </value>
        public ComponentId SelectedCamera {
            get { return this.selectedCamera; }
            set {
                // Null or empty ids are ignored, and an id that matches no acquisition camera
                // leaves every field unchanged. Only the first matching camera is configured
                // because of the break at the end.
                if (!ComponentId.IsNullOrEmpty(value)) { 
                    foreach (Camera camera in EasyScanProfileWizard.AcquisitionCameras) {
                        if (camera.ComponentId == value) {
                            this.CameraViewModel.Device = camera;
                            this.selectedCamera = value;
                            
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("ScanProfileWizard: SelectedCamera: {0}", camera.Name);
                            }

                            // The scan camera is replaced, and the focus map view model is told
                            // its id so that later focus runs use the same camera.
                            cameraScan = camera;
                            this.FocusMapViewModel.CameraScanComponentId = camera.ComponentId;

                            // TriggeredCamera depends on the current step, not on the camera.
                            // Selecting the same camera again on another step can therefore flip
                            // every trigger parameter set below. Auto exposure is allowed only
                            // when not triggered.
                            bool triggeredCamera = this.TriggeredCamera;
                            CameraViewModel.IsAutoExposureAllowed = !triggeredCamera;

                            // Set parameter Automatic to disable or enable the automatic trigger control
                            Parameter parameter = this.CameraParameterCollection.Find("AutomaticTriggerControl");
                            // Find-or-add: afterwards the collection always holds
                            // AutomaticTriggerControl with the inverse of the triggered flag, so
                            // it is on for non-triggered steps and off for triggered ones.
                            if (parameter != null) {
                                parameter.SetValue(!triggeredCamera);
                            }
                            else {
                                parameter = new Parameter("AutomaticTriggerControl", !triggeredCamera);
                                this.CameraParameterCollection.Add(parameter);
                            }
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("ScanProfileWizard: SelectedCamera: AutomaticTriggerControl set to {0}!", parameter.ToBooleanValue(triggeredCamera));
                            }

                            // Set parameter Trigger to enable or disable the triggered mode
                            parameter = this.CameraParameterCollection.Find("Trigger");
                            // Find-or-add again: Trigger ends up equal to the triggered flag, the
                            // opposite of AutomaticTriggerControl.
                            if (parameter != null) {
                                parameter.SetValue(triggeredCamera);
                                if (log.IsDebugEnabled) {
                                    log.DebugFormat("ScanProfileWizard: SelectedCamera: TriggerParameterKey set to {0}!", parameter.ToBooleanValue(!triggeredCamera));
                                }
                            }
                            else {
                                parameter = new Parameter("Trigger", triggeredCamera);
                                this.CameraParameterCollection.Add(parameter);
                            }

                            // TriggerMode is added with 0 when missing. It is then overwritten by
                            // the first camera model substring that matches, in the order shown; a
                            // model that matches none keeps its previous value, or 0 for a freshly
                            // added parameter.
                            if (triggeredCamera) {
                                // we expect that there is a parameter for the triggermode with map: 
                                // Internal -> 0, StartTriggerOnly -> 1, Step&Shot -> 2 , StartSceneTriggerOnly -> 3
                                parameter = this.CameraParameterCollection.Find("TriggerMode");
                                if (parameter == null) {
                                    parameter = new Parameter("TriggerMode", 0);
                                    this.CameraParameterCollection.Add(parameter);
                                }
                                if (parameter != null) {
                                    if (camera.Configuration.Model.Contains("Hitachi")) {
                                        parameter.SetValue(2);
                                    }
                                    else if (camera.Configuration.Model.Contains("CydaViaMR")) {
                                        parameter.SetValue(1);
                                    }
                                    else if (camera.Configuration.Model.Contains("CydaViaIC")) {
                                        parameter.SetValue(0);
                                    }
                                    else if (camera.Configuration.Model.Contains("C11440")) {
                                        parameter.SetValue(3);
                                    }
                                    if (log.IsDebugEnabled) {
                                        log.DebugFormat("ScanProfileWizard: SelectedCamera: TriggerModeParameterKey set to {0}!", parameter.ToInt32Value(4));
                                    }
                                }
                            }

                            // Every parameter is marked Valid before the collection is
                            // grouped and handed to the camera, so the values survive the
                            // resynchronization instead of being treated as temporary.
                            ParameterCollectionGroup group = new ParameterCollectionGroup();
                            foreach (Parameter par in this.CameraParameterCollection) {
                                par.Status = ParameterStatus.Valid;
                            }
                            group.Add(this.CameraParameterCollection);

                            // Order matters. The camera's actual and internal state is
                            // resynchronized from the group first, the camera is connected if
                            // needed, and ApplyAll runs last so it pushes the synchronized values.
                            this.CameraScan.ResynchronizeActualParameters(group);
                            this.CameraScan.ResynchronizeInternal();

                            if (!this.CameraScan.IsConnected) {
                                log.WarnFormat("ScanProfileWizard: SelectedCamera: {0} camera not connected!", this.CameraScan.Name);
                                this.CameraScan.Connect();
                            }
                            this.CameraScan.ApplyAll();
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("ScanProfileWizard: SelectedCamera: ApplyAll for {0}!", this.CameraScan.Name);
                            }

                            // For triggered steps the pulse generator is configured and started
                            // before live mode begins, so the first live frames already receive
                            // trigger pulses.
                            if (triggeredCamera) {
                                this.ConfigureAndStartTriggeredLiveMode(cameraScan);
                                this.CameraScan.StartLive();

                                if (log.IsDebugEnabled) {
                                    log.Debug("ScanProfileWizard: SelectedCamera: StartLive with triggered camera!");
                                }
                            }
                            // Moves the camera port changer to the port leading to this camera, so
                            // live images come from the chosen camera.
                            this.SetRightCameraPort();

                            // Raises every property that depends on the selected camera, then the
                            // break ends the search after the first match.
                            this.OnPropertyChanged("SelectedCamera");
                            this.OnPropertyChanged("UsedCamera");
                            this.OnPropertyChanged("IsMonochromeCamera");
                            this.OnPropertyChanged("IsPreviewCamera");
                            this.OnPropertyChanged("TriggeredCamera");
                            break;
                        }
                    }
                }
            }
        }
        ComponentId selectedCamera = null;

        /// <summary>
        /// Gets a value indicating whether [triggered camera].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [triggered camera]; otherwise, <c>false</c>.
        /// </value>
        public Boolean TriggeredCamera {
            get {
                // Mapping per step: grid definition, channel configuration and any other step give
                // false, exposure gives true, and the fluorescence focus step defers to its
                // UseTriggeredCamera flag.
                WizardStepBase currentWizardStep = this.CurrentStep;
                if (currentWizardStep is EasyScanProfileWizardStepGridDefinition) { 
                    return false; 
                }
                else if (currentWizardStep is EasyScanProfileWizardStepExposure) { 
                    return true; 
                }
                else if (currentWizardStep is EasyScanProfileWizardStepFluoSmartFocus) {
                    return (currentWizardStep as EasyScanProfileWizardStepFluoSmartFocus).UseTriggeredCamera;
                }
                else if (currentWizardStep is EasyScanProfileWizardStepChannelConfiguration) { 
                    return false;
                } 
                else { 
                    return false; 
                }
            }
        }

        #region IScanProfileWizardNavigation implementation
        /// <summary>
        /// Gets the base profile.
        /// </summary>
        /// <value>
        /// The base profile.
        /// </value>
        internal ScanProfile BaseProfile { get { return this.baseProfile; } }
        ScanProfile baseProfile;

        /// <summary>
        /// Gets a value indicating whether [sample on stativ].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [sample on stativ]; otherwise, <c>false</c>.
        /// </value>
        public bool SampleOnStativ {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the state of the smart focus.
        /// </summary>
        /// <value>
        /// The state of the smart focus.
        /// </value>
        public string SmartFocusState {
            get {
                string message = string.Empty;
                // Maps exposure step states 0, 1 and 2 to localized labels; any other state gives
                // an empty string. The setter ignores its value and only raises the change so
                // bindings read the label again.
                switch (this.exposureWizardStep.State) {
                    case 0: message = Localizer.Instance.GetString("EasyScanProfileWizard_SmartFocusState0", "Light adjustments of scan:"); break;
                    case 1: message = Localizer.Instance.GetString("EasyScanProfileWizard_SmartFocusState1", "Light adjustments of coarse focus detection:"); break;
                    case 2: message = Localizer.Instance.GetString("EasyScanProfileWizard_SmartFocusState2", "Light adjustments of fine focus detection:"); break;
                }
                return message;
            }
            set {
                OnPropertyChanged("SmartFocusState");
            }
        }
        #endregion IScanProfileWizardNavigation members

        /// <summary>
        /// Deletes the temp files.
        /// </summary>
        internal void DeleteTempFiles() {
            // The temp image is removed first. Snap images are deleted one by one, each inside its
            // own try, so a file that cannot be removed is logged and the remaining files are
            // still attempted.
            if (System.IO.File.Exists(tempImageFile)) {
                System.IO.File.Delete(tempImageFile);
            }
            foreach (string imageFile in generatedSnapImages) {
                try {
                    if (System.IO.File.Exists(imageFile)) {
                        System.IO.File.Delete(imageFile);
                    }
                } catch(Exception ex) {
                    log.ErrorFormat("ScanProfileWizard: DeleteTempFiles: exception occoured {0} !!", ex);
                }
            }
        }

        /// <summary>
        /// Goes the last.
        /// </summary>
        public void GoLast() {
            // GoLast, GoCenter and GoFirst forward straight to the focus map view model, which
            // owns the navigation positions.
            FocusMapViewModel.GoLast();
        }

        /// <summary>
        /// Goes the center.
        /// </summary>
        public void GoCenter() {
            FocusMapViewModel.GoCenter();
        }

        /// <summary>
        /// Goes the first.
        /// </summary>
        public void GoFirst() {
            FocusMapViewModel.GoFirst();
        }

        /// <summary>
        /// Starts the auto focus.
        /// </summary>
        public void StartAutoFocus() {
            // Removing the handler before adding it keeps exactly one subscription however often
            // autofocus is started, so each produced image is recorded once in
            // generatedSnapImages.
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea += this.ImageDocumentDelegateHandler;

            // Autofocus runs on the shared transacted experiment view model; StopAutoFocus ends it
            // there.
            this.TransactedExperimentVM.StartAutoFocus();
        }

        /// <summary>
        /// Stops the auto focus.
        /// </summary>
        public void StopAutoFocus() {
            this.TransactedExperimentVM.StopAutoFocus();
        }

        /// <summary>
        /// Starts the live.
        /// </summary>
        public void StartLive() {
            // StartLive and StopLive forward to the shared view model; StartSnap stops live first
            // when it is running.
            this.TransactedExperimentVM.StartLive();
        }

        /// <summary>
        /// Stops the live and reset that hardware is allocated in the context fluorescence wizard.
        /// </summary>
        public void StopLive() {
            this.TransactedExperimentVM.StopLive();
        }

        /// <summary>
        /// Starts the snap.
        /// </summary>
        public void StartSnap() {
            // Live acquisition is stopped before a snap so the snap is not started while the live
            // stream still holds the camera.
            if (TransactedExperimentVM.IsLiveRunning) {
                this.StopLive();
            }

            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;
            // Same single-subscription pattern as StartAutoFocus, so the snap's image name reaches
            // ImageDocumentDelegateHandler exactly once.
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea += this.ImageDocumentDelegateHandler;

            this.TransactedExperimentVM.StartSnap();
        }

        /// <summary>
        /// Images the document delegate handler.
        /// </summary>
        /// <param name="imageDocumentName">Name of the image document.</param>
        /// <returns></returns>
        public bool ImageDocumentDelegateHandler(string imageDocumentName) {
            // Records the document name both as the latest snap and in the list DeleteTempFiles
            // clears out later. Returning false is the only answer this handler gives to the view
            // model.
            LastGeneratedSnapImage = imageDocumentName;
            generatedSnapImages.Add(imageDocumentName);
            return false;
        }

        /// <summary>
        /// Stops the snap.
        /// </summary>
        public void StopSnap() {
            this.TransactedExperimentVM.StopSnap();
        }

        /// <summary>
        /// Gets the image2d view.
        /// </summary>
        /// <returns></returns>
        public Image2dViewModel GetImage2dView() {
            // Returns null without a container; otherwise the viewer registered for
            // Image2dViewModel in the container's view infos, or null when that viewer is of
            // another type.
            if (DocumentContainer == null) { return null; }

            return DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
        }

        /// <summary>
        /// Gets the view infos.
        /// </summary>
        /// <value>
        /// The view infos.
        /// </value>
        public ViewInfoCollection ViewInfos {
            get { 
                // Null without a container, so callers must check before walking the collection.
                if (this.DocumentContainer == null) {
                    return null;
                }
                return this.DocumentContainer.ViewInfos; 
            }
        }

        /// <summary>
        /// Initializes the slides collection.
        /// </summary>
        public void InitializeSlidesCollection() {
            // Slide positions 1 to MaxSlideCount are probed inclusively, and empty positions are
            // skipped while the labels keep the real position. With MaxSlideCount 4 and slides at
            // 1 and 3, the list holds Slide 1 and Slide 3. The field is non-null here because the
            // getter created it for Clear.
            TrayItem item = (TrayItem)this.SelectedTrayItem.Value;
            if (item != null) {
                this.SlideItemsCollection.Clear();
                if (item != null) {
                    for (int i = 1; i <= item.MaxSlideCount; i++) {
                        SlideItem slide = item.GetSlideItem(i);
                        if (slide != null) {
                            MetadataListItem listitem = new MetadataListItem(slide, "Slide " + i);
                            this.slideItemsCollection.Add(listitem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the preview image.
        /// </summary>
        /// <param name="previewImage">The preview image.</param>
        public void OpenPreviewImage(string previewImage) {
            // Only an existing file is opened. The old preview is closed before the new one is
            // loaded.
            if (previewImage != null && System.IO.File.Exists(previewImage)) {

                if (this.PreviewImage != null) {
                    this.PreviewImage.Close();
                }
                ImageDocument tempPreviewImage = new ImageDocument();

                // we don't need to read any pixel data as the navigation preview image is created
                // from the original data
                ImageOpeningOptions imageopeningoptions = new ImageOpeningOptions();
                // Load on demand defers pixel reads, because only the thumbnail built in
                // NavigationPreview needs pixel data.
                imageopeningoptions.IsLoadOnDemand = true;

                try {
                    tempPreviewImage.Open(previewImage, imageopeningoptions);
                    // A clone is kept so the opened temporary document can always be closed in
                    // finally. Assigning it through the property invalidates the cached thumbnail.
                    PreviewImage = tempPreviewImage.Clone();
                }
                catch {
                    log.Error("EasyScanProfileWizard: exception during open preview image!!");
                }
                finally {
                    tempPreviewImage.Close();
                }
            }
        }

        /// <summary>
        /// Starts the temp label and preview.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="progressMessage">The progress message.</param>
        public void StartTempLabelandPreview(string request, string progressMessage) {
            // The progress dialog opened here is hidden by ScanManager_PropertyChanged when the
            // matching finished event arrives.
            base.ShowProgress(progressMessage);

            // GetTempFileName creates an empty .tmp file to reserve a unique name. The output path
            // reuses that name with a .czi extension, so tmpA1B2.tmp becomes tmpA1B2.czi, and the
            // reserved .tmp file is then deleted.
            string tmpFile = System.IO.Path.GetTempFileName();
            this.tempImageFile = tmpFile.Replace(".tmp", ".czi");
            System.IO.File.Delete(tmpFile);
            // The request works on a clone so that changing MakePrescanPreview does not alter
            // WorkScanProfile.
            ScanProfile AdaptedProfile = this.WorkScanProfile.Clone() as ScanProfile;
            
            // For a preview request the old preview is closed and cleared, which also invalidates
            // the thumbnail, and prescan preview is turned off on the clone. Any other request
            // string sends the clone unchanged.
            if (request == "Preview") {
                if (this.PreviewImage != null) {
                    this.PreviewImage.Close();
                    this.PreviewImage = null;
                }
                AdaptedProfile.MakePrescanPreview = false;
            }
            // Register the handler only once
            ScanManager.Instance.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ScanManager_PropertyChanged);
            // Re-registered per request; the handler unsubscribes itself when a label or preview
            // finished event arrives.
            ScanManager.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ScanManager_PropertyChanged);
            ScanManager.Instance.StartWizardRequest(request, AdaptedProfile, this.tempImageFile);
        }

        /// <summary>
        /// Ensures the right stage position.
        /// </summary>
        public void EnsureRightStagePosition() {
            // With no slide data the method does nothing, and AllConfigurationsSettled keeps its
            // value.
            int flipperPosition = 0;
            int framePosition = 0;
            if (SlideData != null) {
                flipperPosition = this.SlideData.SlideOnFramePos;
                framePosition = this.SlideData.FrameOnTrayPos;
                // The expected scanner position is FStart plus the flipper position minus one:
                // flipper 1 expects FStart, flipper 3 expects two positions past it.
                SlideScannerPositions position = ScanManager.Instance.SlideScanner.ActualSlideScannerPosition;
                
                // if Flipper is not in the right position then trigger move
                if (((int)position) != (((int)SlideScannerPositions.LeftRow1)) + flipperPosition - 1) {
                    // When the flipper is elsewhere, settled is cleared, a single subscription to
                    // the settled event is made, and the move is started.
                    // SlideScannerPositionSettled later centers the stage and marks the
                    // configuration settled.
                    this.AllConfigurationsSettled = false;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;
                    ScanManager.Instance.InteractiveMoveToScan(framePosition, flipperPosition);
                }
                else {
                    this.AllConfigurationsSettled = true;
                }
            }
        }

        /// <summary>
        /// Moves the stage to position.
        /// </summary>
        /// <param name="pointWithinNavigationImage">The point within navigation image.</param>
        /// <param name="navigationImageSize">Size of the navigation image.</param>
        public void MoveStageToPosition(Point pointWithinNavigationImage, Size navigationImageSize) {
            // The clicked point is scaled from navigation pixels to prescan ROI pixels, then
            // offset by the ROI origin. ROI 2000 x 1000 at (200, 200), navigation size 400 x 200,
            // and a click at (100, 50) give (500, 250), then (700, 450) on the slide.
            Point pointWithinWholeSlide = pointWithinNavigationImage;

            bool matrixIsIdentity = true;
            if (this.SlideData != null) {
                matrixIsIdentity = this.SlideData.ConvertionMatrixPrescan2Slide.IsIdentity;
            }

            // Is the image larger on screen than its actual size, and was it stretched (up or down) to fill the control?
            pointWithinNavigationImage.X = pointWithinNavigationImage.X * (this.PrescanROIRect.Width / navigationImageSize.Width);
            pointWithinNavigationImage.Y = pointWithinNavigationImage.Y * (this.PrescanROIRect.Height / navigationImageSize.Height);
            // With a non-identity prescan-to-slide matrix the method returns without moving the
            // stage.
            if (matrixIsIdentity) {
                pointWithinWholeSlide.X = this.PrescanROIRect.X + pointWithinNavigationImage.X;
                pointWithinWholeSlide.Y = this.PrescanROIRect.Y + pointWithinNavigationImage.Y;
            } else {
                return; // no moving of the stage allowed in this case
            }

            Point pointInStage = new Point(0, 0);
            // Y limit defaults to 28000, becomes 56000 for an UpperTray slide and stays 28000
            // without slide data.
            double heightAndWidth = 28000;

            if (SlideData != null) {
                pointInStage = SlideData.ConvertPixelToStageCoordinates(pointWithinWholeSlide, !matrixIsIdentity);
                heightAndWidth = SlideData.SlideOnFrameType == SlideScannerTrayTypes.UpperTray ? 56000 : 28000;
            }

            // A converted point of exactly (0, 0) counts as no result, and nothing moves. X is
            // applied only strictly between -57000 and 2200, and Y only from 0 up to the limit;
            // each axis is checked on its own. Stage (-10000, 30000) on a non-UpperTray slide
            // moves X only.
            if (!pointInStage.Equals(new Point(0, 0))) {
                if (pointInStage.X < 2200 && pointInStage.X > -57000) {
                    this.StageViewModel.Device.PositionX = pointInStage.X;
                }
                if (pointInStage.Y < heightAndWidth && pointInStage.Y >= 0) {
                    this.StageViewModel.Device.PositionY = pointInStage.Y;
                }
                // Apply runs once after both axes are set, even when neither axis passed its range
                // check.
                this.StageViewModel.Device.Apply();
            }
        }

        // Sets the right selected camera port changer for the selected camera
        void SetRightCameraPort() {
            // The selected camera is looked up in LocateCameras by the Id part of its ComponentId,
            // since the view model's device comes from the acquisition pool.
            Zenlelio.Micro.Devices.Cameras.Camera selectedCamera = null;
            foreach(Zenlelio.Micro.Devices.Cameras.Camera camera in  EasyScanProfileWizard.LocateCameras){
                if (camera.ComponentId.Id == this.CameraViewModel.Device.ComponentId.Id) {
                    selectedCamera = camera;
                    break;
                }
            }

            if (selectedCamera != null) {
                // Get the ComponentId of the predecessor of the selected camera
                if (selectedCamera.ObservationPath.Predecessor != null) {
                    // The port changer mirror whose SuccessorId equals, in ordinal comparison, the
                    // predecessor of the camera on its observation path is the one that leads
                    // light to this camera. Its position number and name are set on the focus map.
                    // The first match wins, and no match leaves the port changer alone.
                    string predecessorComponentId = selectedCamera.ObservationPath.Predecessor.ComponentId.Id;

                    foreach (Zenlelio.Micro.Devices.Mtb.ChangerElementConfiguration configElement in this.FocusMapViewModel.CameraPortChangerViewModel.Device.Configuration.ChangerElements) {
                        Zenlelio.Micro.Devices.Mtb.MirrorConfiguration moduleConfig = configElement as Zenlelio.Micro.Devices.Mtb.MirrorConfiguration;
                        if (moduleConfig != null) {
                            if (moduleConfig.SuccessorId.Equals(predecessorComponentId, StringComparison.Ordinal)) {
                                int position = moduleConfig.Position;
                                string positionName = this.FocusMapViewModel.CameraPortChangerViewModel.Device.GetPositionName(position);
                                this.FocusMapViewModel.SetConfiguredCameraPortChangerPosition(positionName, position);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Configures and starts triggered live mode
        void ConfigureAndStartTriggeredLiveMode(Camera camera) {
            // -1 means no matching camera model, in which case the pulse generator is not started
            // at all.
            int periodTime = -1;

            if (!camera.IsConnected) {
                log.WarnFormat("ScanProfileWizard: ConfigureAndStartTriggeredLiveMode: {0} camera not connected!", camera.Name);
                camera.Connect();
            }

            // Get MaxTriggerFrameRate from camera to set send polarity inter trigger time
            Parameter param = camera.TargetParameterGroup.Find(camera.ComponentId, "MaxTriggerFrameRate");
            double maxFramReate = 0;
            int intertriggerTime = 0;
            if (param != null) {
                maxFramReate = param.ToDoubleValue(10.0);
                double periodDuration = 1000.0 / maxFramReate;
                intertriggerTime = (int)(periodDuration * 1.1);   // Roughly max frame rate 10% plus reserve
            }

            // Twincam
            if (camera.Configuration.Model.Contains("Hitachi")) {
                periodTime = intertriggerTime > 0 ? intertriggerTime : 40;
                // In this branch a lamp delay above 350 is reset to 10 and a smaller one is kept:
                // 400 becomes 10, 300 stays 300.
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay > 350 ? 10 : this.FocusMapViewModel.LampDelay;
                this.FocusMapViewModel.ExposureTriggerDuration = 200;   // must be < (2000 / framereate)
            }
            // Mirror
            else if (camera.Configuration.Model.Contains("CydaViaMR")) {
                // Mr3 21, Mr5c 25
                periodTime = intertriggerTime > 0 ? intertriggerTime : 100;                 // must be >= ((shutterdelay + 900) / framereate)
                // Here LampDelay is raised to at least 700: 500 becomes 700, 900 stays. An
                // exposure time outside 0.6 to 10 is reset to 10 and applied at once: 12 becomes
                // 10, while 5 is left alone.
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 700 ? 700 : this.FocusMapViewModel.LampDelay;        // must be > (shuttertime + 700)
                this.FocusMapViewModel.ExposureTriggerDuration = 200;                        // must be < (2000 / framereate)

                Parameter shutterTime = camera.TargetParameterGroup.Find(camera.ComponentId, "ExposureTime");
                if (shutterTime != null) {
                    if (shutterTime.ToDoubleValue(20) > 10 || shutterTime.ToDoubleValue(20) < 0.6) {
                        shutterTime.SetValue(10.0);
                        camera.ApplyAll();
                    }
                }
            }
            // IC 
            else if (camera.Configuration.Model.Contains("CydaViaIC")) {
                periodTime = intertriggerTime > 0 ? intertriggerTime : 100; // must be >= ((shutterdelay + 550) / framereate)
                // Here LampDelay is raised to at least 20, and ExposureTriggerDuration is fixed at
                // 5000.
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 20 ? 20 : this.FocusMapViewModel.LampDelay;
                this.FocusMapViewModel.ExposureTriggerDuration = 5000;
            }
            // Hamamatu
            else if (camera.Configuration.Model.Contains("C11440")) {
                periodTime = intertriggerTime > 0 ? intertriggerTime : 100;
                // Here the trigger duration is 11 and LampDelay is raised to at least 10100. An
                // exposure time outside 10.5 to 100 is reset to 10.5 and applied, so 120 becomes
                // 10.5 and 50 is kept.
                this.FocusMapViewModel.ExposureTriggerDuration = 11;
                this.FocusMapViewModel.LampDelay = this.FocusMapViewModel.LampDelay < 10100 ? 10100 : this.FocusMapViewModel.LampDelay;

                Parameter shutterTime = camera.TargetParameterGroup.Find(camera.ComponentId, "ExposureTime");
                if (shutterTime != null) {
                    if (shutterTime.ToDoubleValue(20) > 100 || shutterTime.ToDoubleValue(20) < 10.5) {
                        shutterTime.SetValue(10.5);
                        camera.ApplyAll();
                    }
                }
            }

            // Continuous triggering starts with the focus map's flash intensity, pulse duration
            // and the values fixed above, plus 65535 as the final argument.
            // StopTriggeredContinuousCamera switches the generator off again.
            if (periodTime > 0) {
                ScanManager.Instance.TriggerHelper.StartTriggeredContinuousMode(
                    this.FocusMapViewModel.TLFlashIntensity,
                    this.FocusMapViewModel.ExposureTriggerDuration,
                    periodTime,
                    this.FocusMapViewModel.LampPulseDuration,
                    this.FocusMapViewModel.LampDelay,
                    65535);

                if (log.IsDebugEnabled) {
                    log.Debug("ScanProfileWizard: ConfigureAndStartTriggeredLiveMode: PulsGenerator on!");
                }
            }
        }

        /// <summary>
        /// Sets the size of the navigation image.
        /// </summary>
        /// <param name="navigationImageSize">Size of the navigation image.</param>
        public void SetNavigationImageSize(Size navigationImageSize) {
            // The size is stored for GetNavigationImagePositionFromStage. The scale is updated
            // only when a preview exists; otherwise the previous scale stays.
            this.navigationImageSize = navigationImageSize;
            if (PreviewImage != null) {
                PreviewImageScaleNavigation = Math.Min(1, navigationImageThumbnailWidth / Math.Max(PreviewImage.Bounds.SizeX, PreviewImage.Bounds.SizeY));
            }
        }

        /// <summary>
        /// Enables the navigation image position updates.
        /// </summary>
        public void EnableNavigationImagePositionUpdates() {
            // Remove-then-add keeps one subscription. Reading StageViewModel here creates and
            // connects it if it does not exist yet.
            this.StageViewModel.PropertyChanged -= this.StageViewModel_PropertyChanged;
            this.StageViewModel.PropertyChanged += this.StageViewModel_PropertyChanged;
        }

        /// <summary>
        /// Disables the navigation image position updates.
        /// </summary>
        public void DisableNavigationImagePositionUpdates() {
            // The field is read instead of the property, so disabling updates never creates a
            // stage view model just to unsubscribe.
            if (this.stageViewModel != null) {
                this.stageViewModel.PropertyChanged -= this.StageViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Updates the navigation image position.
        /// </summary>
        public void UpdateNavigationImagePosition() {
            // Converts the current stage position to navigation image coordinates and publishes X
            // and Y; each setter raises its change only when its value moved.
            Point navigationImagePosition = this.GetNavigationImagePositionFromStage();
            this.NavigationImagePositionX = navigationImagePosition.X;
            this.NavigationImagePositionY = navigationImagePosition.Y;
        }

        // Gets the navigation image position from stage
        Point GetNavigationImagePositionFromStage() {
            // Inverse of MoveStageToPosition. Stage to prescan pixels, subtract the ROI origin,
            // then scale to navigation size: pixel (700, 450) with ROI origin (200, 200), ROI 2000
            // x 1000 and navigation 400 x 200 gives (500, 250), then (100, 50). Without slide data
            // the pixel is (0, 0).
            bool matrixIsIdentity = true;
            if (this.SlideData != null) {
                matrixIsIdentity = this.SlideData.ConvertionMatrixPrescan2Slide.IsIdentity;
            }
            Point pointInStage = new Point(this.StageViewModel.ActualPositionX, this.StageViewModel.ActualPositionY);

            Point pointImage = new Point(0, 0);
            if (this.SlideData != null) {
                pointImage = this.SlideData.ConvertStageToPixelCoordinates(pointInStage, !matrixIsIdentity);
            }
            Point pointWithinNavigationImage = new Point();
            if (matrixIsIdentity) {
                pointWithinNavigationImage.X = pointImage.X - this.PrescanROIRect.X;
                pointWithinNavigationImage.Y = pointImage.Y - this.PrescanROIRect.Y;

                // navigationImageSize is zero until SetNavigationImageSize has been called, so the
                // marker stays at the origin before that.
                pointWithinNavigationImage.X = pointWithinNavigationImage.X * (this.navigationImageSize.Width / this.PrescanROIRect.Width);
                pointWithinNavigationImage.Y = pointWithinNavigationImage.Y * (this.navigationImageSize.Height / this.PrescanROIRect.Height);
            }
            else {
                // For a non-identity matrix the converted pixel is scaled against the full prescan
                // image bounds instead of the ROI, and no origin is subtracted.
                pointWithinNavigationImage.X = pointImage.X;
                pointWithinNavigationImage.Y = pointImage.Y;
                pointWithinNavigationImage.X *= this.navigationImageSize.Width / this.SlideData.BoundsPrescanImage.SizeX;
                pointWithinNavigationImage.Y *= this.navigationImageSize.Height / this.SlideData.BoundsPrescanImage.SizeY;
            }

            return pointWithinNavigationImage;
        }

        /// <summary>
        /// Stops the triggered continuous camera.
        /// </summary>
        /// <param name="saveParameters">if set to <c>true</c> [save parameters].</param>
        public void StopTriggeredContinuousCamera(bool saveParameters) {
            // With saveParameters the focus map's experiment is cleared first. The pulse generator
            // is switched off in either case.
            if (saveParameters) {
                this.FocusMapViewModel.Experiment = null;
            }

            ScanManager.Instance.TriggerHelper.PulsGeneratorOff.ApplyToService();
            if (log.IsDebugEnabled) {
                log.Debug("ScanProfileWizard: StopTriggeredContinuousCamera: PulsGenerator off!");
            }
        }

        /// <summary>
        /// Setups the preview ROI.
        /// </summary>
        public void SetupPreviewROI() {
            // The ROI comes from the Frame parameter of the selected detector in the prescan
            // experiment's block at index 1. A missing Frame falls back to 0, 0, 100 x 100. Any
            // exception along the chain is logged and leaves PrescanROIRect unchanged.
            try {
                HardwareExperiment experimentScanAcquisition = this.WorkScanProfile.PreScanExperiment;
                AcquisitionBlock experimentAcquisitionBlock = experimentScanAcquisition.ExperimentBlocks[1] as AcquisitionBlock;
                AcquisitionModeSetup acquisitionModeSetup = experimentAcquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                ParameterCollection detectorParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(acquisitionModeSetup.SelectedImagingDevice);

                Rect tmpSize = new Rect(0, 0, 100, 100);
                Parameter param = detectorParameterCollection.Find("Frame");
                string framePositionString = "";
                if (param != null) {
                    framePositionString = param.Value;
                    tmpSize = PropertyConverter.GetRectFromString(framePositionString, tmpSize);
                }
                this.PrescanROIRect = tmpSize;
            }
            catch (Exception) {
                log.Error("EasyScanProfileWizard: SetupPreviewROI: exception during set up of PrescanROIRect occured!!!");
            }
        }

        /// <summary>
        /// Runs the smart focus.
        /// </summary>
        public void RunSmartFocus() {
            // Dispatches to whichever focus step exists for the profile's mode: the fluorescence
            // focus step for fluorescence profiles, the exposure step otherwise.
            if (WorkScanProfile.IsFluorescense) {
                fluoSFWizardStep.RunSmartFocus();
            }
            else {
                this.exposureWizardStep.RunSmartFocus();
            }
        }

        private void InitializeExperimentViewModel() {
            // The profile's Overview, Preview, FocusMap and Scan experiments are added to the
            // static Experiments collection so the shared view model can run them;
            // UnInitializeViewModels removes the four experiments obtained the same way.
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.Overview));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Add(this.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));
        }

        private void UnInitializeViewModels() {
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.Overview));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.PreScan));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap));
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel.Experiments.Remove(this.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL));

            // The focus map view model is cleaned up after the experiments are removed.
            this.FocusMapViewModel.CleanUp();
            this.EdfViewModel = null;
        }

        /// <summary>
        /// Walks the default collection view of the EDF parameters from the first item until
        /// CurrentItem turns null past the end, copying profile values by parameter name. The walk
        /// moves the view's shared current position, which any control bound to the same view also
        /// sees. It ends by raising EdfViewModel so the UI shows the values.
        /// </summary>
        private void InitializeEdfViewModel() {
            ScanProfileCommonData commonData = this.WorkScanProfile.ScanProfileCommonData;
            System.ComponentModel.ICollectionView icv = CollectionViewSource.GetDefaultView(this.EdfViewModel.Parameters);

            if (commonData != null && icv != null && !icv.IsEmpty) {
                // move to first and do work
                icv.MoveCurrentToFirst();
                while (icv.CurrentItem != null) {
                    SingleFunctionParameterViewModel wrapper = icv.CurrentItem as SingleFunctionParameterViewModel;
                    if (wrapper != null) {
                        // we take the parameter that we want to adjust now.
                        if (string.Compare(wrapper.Name, "FusionMethod") == 0) {
                            // Both fusion method names take the profile's Edf_Method. FusionMethod
                            // also gets a mode-dependent default: Variance for non-fluorescence,
                            // StackAlignment for fluorescence.
                            wrapper.Value = commonData.Edf_Method;
                            if (!commonData.IsFluorescense) {
                                wrapper.Metadata.DefaultValue = ExtendedFocusMethod.Variance;
                            }
                            else {
                                wrapper.Metadata.DefaultValue = ExtendedFocusMethod.StackAlignment;
                            }
                        }
                        else if (string.Compare(wrapper.Name, "Method") == 0) {
                            wrapper.Value = commonData.Edf_Method;
                        }
                        else if (string.Compare(wrapper.Name, "StackAlignment") == 0
                            || string.Compare(wrapper.Name, "EDFZStackAlignment") == 0) {
                            wrapper.Value = commonData.Edf_StackAlignment;
                        }
                        else if (string.Compare(wrapper.Name, "EDFLengthScale") == 0) {
                            wrapper.Value = commonData.Edf_LengthScale;
                            // For a non-fluorescence profile using Variance, the system default is
                            // captured once, while the field is still -1, and the metadata default
                            // becomes 3.
                            if (!this.WorkScanProfile.IsFluorescense && commonData.Edf_Method == ExtendedFocusMethod.Variance) {
                                if (lengthscaleSystemDefault == -1 && commonData.Edf_Method == ExtendedFocusMethod.Variance) {
                                    lengthscaleSystemDefault = (int)wrapper.Metadata.DefaultValue;
                                }
                                wrapper.Metadata.DefaultValue = 3;
                            }
                            else if (lengthscaleSystemDefault == -1 && commonData.Edf_Method == ExtendedFocusMethod.Variance) {
                                wrapper.Metadata.DefaultValue = lengthscaleSystemDefault;
                            }
                        }
                        else if (string.Compare(wrapper.Name, "EDFSmoothing") == 0) {
                            wrapper.Value = commonData.Edf_Smoothing;
                            // Smoothing gets default 3 for every non-fluorescence profile, while
                            // the system default is captured only when the method is Variance and
                            // nothing was captured before.
                            if (!this.WorkScanProfile.IsFluorescense) {
                                if (smoothingSystemDefault == -1 && commonData.Edf_Method == ExtendedFocusMethod.Variance) {
                                    smoothingSystemDefault = (int)wrapper.Metadata.DefaultValue;
                                }
                                wrapper.Metadata.DefaultValue = 3;
                            }
                            else if (smoothingSystemDefault == -1 && commonData.Edf_Method == ExtendedFocusMethod.Variance) {
                                wrapper.Metadata.DefaultValue = smoothingSystemDefault;
                            }
                        }
                        else if (string.Compare(wrapper.Name, "EDFReconstructionFactor") == 0) {
                            wrapper.Value = commonData.Edf_ReconstructionFactor;
                        }
                        else if (string.Compare(wrapper.Name, "EDFDecayFlickerCorrection") == 0) {
                            wrapper.Value = commonData.Edf_DecayFlickerCorrection;
                        }
                    }

                    // move to next.
                    icv.MoveCurrentToNext();
                }
                // last but not least: update ui!
                OnPropertyChanged("EdfViewModel");
            }
            // Otherwise nothing to do.
        }

        /// <summary>
        /// Implements the actual initialize functionality of the derived wizard. This method is called from the base class when initializing the wizard.
        /// </summary>
        /// <returns></returns>
        /// <remarks>This method must not throw an exception, if the initialization fails. Instead, return an <see cref="T:Zenlelio.Micro.Application.Wizards.InitializeWizardResult"/> object.</remarks>
        protected override InitializeWizardResult InitializeCore() {

            // CustomData must be a Tuple of SlideItem, bool and ScanProfile with a non-null
            // profile, since Clone is called on Item3. Any exception in the block becomes an error
            // result carrying its message.
            InitializeWizardResult result = null;
            try {
                System.Text.StringBuilder b = new System.Text.StringBuilder(256);
                b.AppendLine("Start of EasyScanProfileWizard.\n");
                var customdata = base.CustomData as Tuple<SlideItem, bool, ScanProfile>;
                SlideData = customdata.Item1;
                // The log line names the slide as frame position and slide position joined by a
                // dash, for example 2-3.
                b.AppendFormat("Slide: {0}\n", customdata.Item1 == null ? "no slide data given," : customdata.Item1.FrameOnTrayPos + "-" + customdata.Item1.SlideOnFramePos);

                this.baseProfile = customdata.Item3;
                b.AppendFormat("Profile: {0}\n", customdata.Item3 != null ? customdata.Item3.Name : this.slideItem.Profile2Use.Name);
                this.WorkScanProfile = this.baseProfile.Clone() as ScanProfile;

                log.Info(b);

                // An error result from InitializeDocumentContainer does not stop the following
                // steps. It is returned at the end unless a later exception replaces it.
                result = this.InitializeDocumentContainer();
                this.InitializeExperimentViewModel();

                this.InitializeWizardSteps();

                // hier alle Traypositionen mit verfügbaren Slide holen und in den entspr. Combos darstellen
                trayItemsCollection = new Zenlelio.Micro.MetadataListItemCollection();
                var changer = Microscope.Instance.GetDeviceByLocation("MTBTrayChanger") as TrayChanger;
                if (changer != null) {
                    // Tray positions run from 1 up to but not including MaxPosition: MaxPosition 5
                    // probes trays 1 to 4. Only trays holding slides are listed, labelled with
                    // their real position.
                    for (int i = 1; i < changer.Configuration.MaxPosition; i++) {
                        TrayItem item = ScanManager.Instance.GetTrayItem(i);
                        if (item != null && item.HasSlides) {
                            Zenlelio.Micro.MetadataListItem listitem = new Zenlelio.Micro.MetadataListItem(item, "Tray " + i);
                            this.trayItemsCollection.Add(listitem);
                        }
                    }
                }
                
            }
            catch (Exception e) {
                result = new InitializeWizardResult(WizardCallerHint.Error, e.Message);
            }

            // Runs outside the try, so the previously active experiment is stashed and deactivated
            // even when initialization failed.
            if (TransactedExperimentViewModel.ActiveExperiment != null) {
                this.originallyActivatedExperiment = TransactedExperimentViewModel.ActiveExperiment;
                TransactedExperimentViewModel.ActiveExperiment = null;
            }

            // Adapt HelpID of scan Profile
            this.HelpId = (this.WorkScanProfile.IsFluorescense) ? "9063" : "9062";

            return result;
        }

        /// <summary>
        /// Initializes the document container.
        /// </summary>
        private InitializeWizardResult InitializeDocumentContainer() {
            // If the hardware cannot be activated under the wizard's context id, an error result
            // is returned before any camera is touched.
            bool hardwareAllocated = HardwareAllocator.Instance.Activate(EasyScanProfileWizard.HardwareContextId);
            
            if (!hardwareAllocated) {
                return new InitializeWizardResult(WizardCallerHint.Error, Zenlelio.Micro.Localizer.Instance.GetString("EasyScanProfileWizard_ErrorHardwareContext", "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please stop it first."));
            }
            else {
                // Fluorescence illumination is stopped before camera setup.
                ScanManager.Instance.StopFluorescenseIllumination();

                // Register the handler only once
                ScanManager.Instance.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ScanManager_PropertyChanged);
                // Remove-then-add keeps a single ScanManager subscription across repeated
                // initialization and requests.
                ScanManager.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ScanManager_PropertyChanged);

                // If scancamera was stored in ScanProfile use it otherwise use topcamera
                Zenlelio.Micro.ComponentId cameraId = this.WorkScanProfile.GetSelectedCamera(ScanExperiments.ScanTL);

                // Search the camera in the scan profile or set it null
                Zenlelio.Micro.ComponentId componentId = null;
                bool isScanCameraDetected = false;
                // Each acquisition camera's target and actual parameter groups are merged into a
                // fresh Camera with the same ComponentId. OnWizardClosing reads the Trigger state
                // back from these copies.
                AcquisitionCamerasBackup = new Collection<Zenlelio.Micro.Devices.Cameras.Camera>();
                // The active imaging device is kept so OnWizardClosing can make it active again.
                activeCameraBackup = Zenlelio.Micro.Devices.AcquisitionDeviceManager.Instance.ActiveImagingDevice as Camera;
                foreach (Zenlelio.Micro.Devices.Cameras.Camera camera in EasyScanProfileWizard.AcquisitionCameras) {
                    log.InfoFormat("ScanProfileEasyWizard: camera found: {0}", camera.Name);

                    log.DebugFormat("TargetParameterGroup: {0}", camera.TargetParameterGroup.GetXmlString(camera.TargetParameterGroup.GetType().Name));
                    log.DebugFormat("ActualParameterGroup: {0}", camera.ActualParameterGroup.GetXmlString(camera.ActualParameterGroup.GetType().Name));

                    // create a backup copy of the camera
                    Zenlelio.Micro.Devices.Cameras.Camera backupCamera = new Camera(camera.ComponentId);
                    backupCamera.TargetParameterGroup.Merge(camera.TargetParameterGroup);
                    backupCamera.ActualParameterGroup.Merge(camera.ActualParameterGroup);
                    
                    AcquisitionCamerasBackup.Add(backupCamera);

                    // determine if backup camera was used for scanning
                    componentId = camera.ComponentId;
                    // The profile's stored scan camera is matched by ComponentId equality. The
                    // loop does not break, so the last matching camera wins.
                    if (cameraId == componentId) {
                        isScanCameraDetected = true;
                        cameraScan = camera;
                    }
                }
                // Default camera was not used for scanning
                if (!isScanCameraDetected) {
                    // Fallback: fluorescence profiles look for a camera on the left camera port
                    // and others on the front port, by location substring. The last matching
                    // camera is used; no match returns an error result.
                    if (cameraId != null) {
                        log.ErrorFormat("ScanProfileEasyWizard: scan camera not found: {0} !!", cameraId.Secondary);
                    }
                    else {
                        log.Error("ScanProfileEasyWizard: no scan camera found in profile!!");
                    }
                    string locationOfCameraPort = (this.WorkScanProfile.IsFluorescense) ? "MTBCamera_MTBCameraPortChanger_Left" : "MTBCamera_MTBCameraPortChanger_Front";
                    foreach (Camera camera in EasyScanProfileWizard.AcquisitionCameras) {
                        if (camera.ComponentId.Contains(locationOfCameraPort)) {
                            isScanCameraDetected = true;
                            cameraScan = camera;
                            log.InfoFormat("ScanProfileEasyWizard: use {0} as scan camera !!", cameraScan.ComponentId.Secondary);
                        }
                    }
                    if (!isScanCameraDetected) {
                        return new InitializeWizardResult((WizardCallerHint.Error),
                                        Zenlelio.Micro.Localizer.Instance.GetString("EasyScanProfileWizard_NoScanCamera", "Configured Scan camera not available on this system!"));
                    }
                }

                // The chosen scan camera becomes the active imaging device for live and snap while
                // the wizard runs.
                Zenlelio.Micro.Devices.AcquisitionDeviceManager.Instance.ActiveImagingDevice = cameraScan;
                return new InitializeWizardResult();
            }
        }

        /// <summary>
        /// Initializes the wizard steps.
        /// </summary>
        private void InitializeWizardSteps() {
            // Step order: slide selection, optional grid definition, label recognition, objective,
            // then exposure or the fluorescence focus and channel pair, then z-stack and save-as.
            this.slideSelectionWizardStep = new EasyScanProfileWizardStepSlideSelection(this, typeof(EasyScanProfileWizardStepSlideSelectionControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepSlideSelectionTitle", "Slide Selection"));
            base.AddStep(this.slideSelectionWizardStep);

            // The grid definition step is added only when tissue detection is automatic and uses
            // TMA detection.
            if ((WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Automatic) &&
                (WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.GeneratedGrid)) {
                this.gridDefinitionWizardStep = new EasyScanProfileWizardStepGridDefinition(this, typeof(EasyScanProfileWizardStepGridDefinitionControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepGridDefinitionTitle", "Grid Definition"));
                base.AddStep(this.gridDefinitionWizardStep);
            }
            this.labelRecognitionWizardStep = new EasyScanProfileWizardStepLabelRecognition(this, typeof(EasyScanProfileWizardStepLabelRecognitionControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepLabelRecognitionTitle", "Label Recognition"));
            base.AddStep(this.labelRecognitionWizardStep);

            this.scanningObjectiveWizardStep = new EasyScanProfileWizardStepObjective(this, typeof(EasyScanProfileWizardStepObjectiveControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepObjectiveTitle", "Scanning Objective"));
            base.AddStep(this.scanningObjectiveWizardStep);

            if (!WorkScanProfile.IsFluorescense) {
                this.exposureWizardStep = new EasyScanProfileWizardStepExposure(this, typeof(EasyScanProfileWizardStepExposureControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepExposure", "Exposure Settings"));
                base.AddStep(this.exposureWizardStep);
            }
            else {
                this.fluoSFWizardStep = new EasyScanProfileWizardStepFluoSmartFocus(this, typeof(EasyScanProfileWizardStepFluoSFControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepFluorescenceSmartFocus", "Focus"));
                base.AddStep(this.fluoSFWizardStep);
                this.channelConfigurationWizardStep = new EasyScanProfileWizardStepChannelConfiguration(this, typeof(EasyScanProfileWizardStepChannelConfigurationControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepChannelConfiguration", "Channel Configuration"));
                base.AddStep(this.channelConfigurationWizardStep);
            }
            this.zStackSettingWizardStep = new EasyScanProfileWizardStepZStackDefinition(this, typeof(EasyScanProfileWizardStepZStackDefinitionControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepZStackSettings", "Sample Thickness and Z-Stack"));
            base.AddStep(this.zStackSettingWizardStep);

            this.saveAsWizardStep = new EasyScanProfileWizardStepSaveAs(this, typeof(EasyScanProfileWizardStepSaveAsControl), Localizer.Instance.GetString("EasyScanProfileWizard_StepSaveAs", "Profile Name and Description"));
            base.AddStep(this.saveAsWizardStep);

            // Finish starts disabled; the steps control when it becomes available.
            base.IsFinishEnabled = false;
        }

        /// <summary>
        /// Overridden to take care for the profile wizard specific features. 
        /// </summary>
        /// <returns>
        /// The <see cref="FinishWizardResult"/> for this wizard.
        /// </returns>
        protected override FinishWizardResult FinishWizardCore() {
            try {
                // Two save paths. With SaveAs enabled the adapted profile is written under the
                // typed name in the base file's folder: base folder Profiles and name My.Scan give
                // Profiles\My.Scan plus ScanProfile.Extension.
                // Otherwise the adapted values are cloned into the base
                // profile, which is saved over its own file.
                ScanProfile profileToSave = this.baseProfile;
                string name = profileToSave.FileInfo.FullName;

                // check, if SaveAs
                if (this.saveAsWizardStep.IsSaveAsEnabled) {
                    string path = System.IO.Path.GetDirectoryName(name);
                    name = System.IO.Path.Combine(path, this.saveAsWizardStep.NewProfileName);
                    name = name + ScanProfile.Extension;

                    // the profile to save is the one we have adapted
                    profileToSave = this.WorkScanProfile;
                }
                else {
                    // copy adapted profile to default profile
                    this.WorkScanProfile.Clone(profileToSave);
                }

                // remove existing work elements
                profileToSave.ScanProfileCommonData.WorkElementCollection = new GraphicElementCollection();
                // copy all work elements from new ScanProfil to existing base profile
                if (this.WorkElementCollection != null) {
                    // The saved profile's work elements are replaced by clones of the wizard's
                    // elements, so graphics edited afterwards in the wizard do not alter the saved
                    // profile.
                    foreach (GraphicElement element in this.WorkElementCollection) {
                        GraphicElement graelement = element.Clone();
                        profileToSave.ScanProfileCommonData.WorkElementCollection.Add(graelement);
                    }
                }
                // remove all wizard parameter so that phantastic XML will not be saved again...
                profileToSave.RemoveWizardParameters();

                // Wizard parameters are removed just before saving, so they are not written into
                // the file.
                profileToSave.SaveAs(name);

                IDocumentCollection scanProfiles = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles];
                if (scanProfiles.CurrentItem == profileToSave) {
                    // Zum Trigger eines Property Changed Events wird das Item kurz auf Null gesetzt und danach auf das geänderte Item zurück gesetzt (Einfach nicht den gleichen Item setzen ist zu wenig!)
                    scanProfiles.CurrentItem = null;
                }
                else {
                    scanProfiles.Add(profileToSave);
                }
                // Whichever branch ran, the saved profile ends up as the current scan profile, and
                // ScanManager then takes it as the new default.
                scanProfiles.CurrentItem = profileToSave;

                ScanManager.Instance.SetNewDefaultProfile(profileToSave);
            }
            catch (Exception e) {
                // The error is logged and rethrown, so base.FinishWizardCore is not reached when
                // saving fails.
                log.ErrorFormat("FinishWizardCore(): Could not save the adapted profile: Exception: {0}", e);
                throw;
            }

            return base.FinishWizardCore();
        }

        /// <summary>
        /// Called when the wizard is closed.
        /// </summary>
        /// <param name="closeOptions">The close options used when the wizard closed.</param>
        protected override void OnWizardClosed(WizardCloseOptions closeOptions) {
            // Logs whether the wizard ended by cancel or by finish.
            log.InfoFormat("EasyScanProfileWizard was closed after {0}.", closeOptions.WasCanceled ? "cancel" : "finish");
        }

        /// <summary>
        /// Validates the wizard workflow.
        /// </summary>
        /// <returns>
        /// The returned <see cref="ValidationResult"/> object is used to determine whether it is allowed to change the current wizard step or close the wizard.
        /// </returns>
        protected override ValidationResult ValidateCore() {

            // The name is checked only when SaveAs is enabled. A non-empty name is trimmed and
            // given the profile extension, so a typed name with surrounding spaces is checked
            // without them. Any non-empty message from the validator blocks the step change or
            // close.
            if (this.saveAsWizardStep.IsSaveAsEnabled) {
                // validate the new profile name
                string newProfileName = this.saveAsWizardStep.NewProfileName;
                if (!string.IsNullOrEmpty(newProfileName)) {
                    newProfileName = newProfileName.Trim() + Zenlelio.Micro.Acquisition.ScanProfile.Extension;
                }
                string nameVerificationResult = SmartScanProfileSelectionWizard.ValidateProfileName(newProfileName);

                if (!string.IsNullOrEmpty(nameVerificationResult)) {
                    return new ValidationResult(false, nameVerificationResult);
                }
            }

            return base.ValidateCore();
        }

        /// <summary>
        /// Called when the wizard is about to be closed.
        /// </summary>
        /// <param name="closeOptions">The close request options.</param>
        protected override void OnWizardClosing(WizardCloseOptions closeOptions) {
            // The snap handler is detached first, so no image arriving during teardown is
            // recorded.
            this.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= this.ImageDocumentDelegateHandler;

            this.UnInitializeViewModels();

            // For EasyContext Transitions
            if (this.originallyActivatedExperiment == null && TransactedExperimentViewModel.ActiveExperiment != null) {
                this.originallyActivatedExperiment = TransactedExperimentViewModel.ActiveExperiment;
            }
            TransactedExperimentViewModel.ActiveExperiment = null;


            // For every acquisition camera: live stops, AutomaticTriggerControl is forced on, and
            // Trigger is set back to the value saved in the backup's actual group. A missing
            // backup or Trigger parameter gives false. The camera is connected if needed and
            // applied.
            foreach (Camera camera in EasyScanProfileWizard.AcquisitionCameras) {
                if (camera.IsLiveRunning) {
                    camera.StopLive();
                }
                // Restore orignal camera parameters
                bool saveTriggerStatus = false;                // determine old trigger state
                foreach (Camera backupCamera in AcquisitionCamerasBackup) {
                    if (backupCamera.ComponentId == camera.ComponentId) {
                        Parameter triggerParameter = backupCamera.ActualParameterGroup.Find(backupCamera.ComponentId, "Trigger");
                        if (triggerParameter == null) {
                            break;
                        }
                        saveTriggerStatus = triggerParameter.ToBooleanValue(false);
                        break;
                    }
                }
                Parameter param = camera.TargetParameterGroup.Find(camera.ComponentId, "AutomaticTriggerControl");
                if (param != null && param.ToBooleanValue(false) != true) {
                    param.SetValue(true);
                }
                param = camera.TargetParameterGroup.Find(camera.ComponentId, "Trigger");
                if (param != null) {
                    param.SetValue(saveTriggerStatus);
                }

                if (!camera.IsConnected) {
                    log.WarnFormat("ScanProfileEasyWizard: SelectedCamera: {0} camera not connected!", camera.Name);
                    camera.Connect();
                }
                camera.Apply();
                if (log.IsDebugEnabled) {
                    log.DebugFormat("ScanProfileEasyWizard: OnWizardClosing: AutomaticTriggerControl set to true and TriggerParameterKey set to false for camera {0}!", camera.Name);
                }
            }
            // The backups are discarded once restored, and the camera that was active before the
            // wizard becomes active again.
            AcquisitionCamerasBackup.Clear();
            if (activeCameraBackup != null) { 
                Zenlelio.Micro.Devices.AcquisitionDeviceManager.Instance.ActiveImagingDevice = activeCameraBackup; 
            }

            // The image viewer is disposed and the preview document closed before the original
            // experiment is reactivated.
            Image2dViewModel image2dView = GetImage2dView();
            if (image2dView != null) { 
                image2dView.Dispose(); 
            }
            if (PreviewImage != null) { 
                PreviewImage.Close(); 
            }

            // For EasyContext Transitions
            if (this.originallyActivatedExperiment != null && TransactedExperimentViewModel.ActiveExperiment == null) {
                TransactedExperimentViewModel.ActiveExperiment = this.originallyActivatedExperiment;
            }
            // The active hardware context display is refreshed before release. The context is
            // released only when active and releasable to null, and it is disposed in every case.
            HardwareContextViewModel.Instance.UpdateActiveContext();
            if (this.hardwareContext.Active && this.hardwareContext.CanReleaseTo(null)) { 
                HardwareAllocator.Instance.Release(hardwareContext); 
            }
            this.hardwareContext.Dispose();

            // Base cleanup runs last, after all hardware and view state has been restored.
            base.OnWizardClosing(closeOptions);
        }
        #region IHardwareContextDelegate implementation
        /// <summary>
        /// Throw away event. Is is called when the hardware context changes its state.
        /// The implementation has to respect the newState and decide whether the hardware
        /// has to be readjusted or (when getting deactivated) released.
        /// </summary>
        /// <param name="newState"></param>
        void IHardwareContextDelegate.ActiveStateChanged(bool newState) {
            // Throw away at the moment
        }

        /// <summary>
        /// This method gets called whenever the corresponding hardware context
        /// tries to transit into the <em>newContext</em>. If this method returns
        /// <em>false</em>, the transition will be not allowed.
        /// </summary>
        /// <param name="newContext"></param>
        /// <returns></returns>
        bool IHardwareContextDelegate.CanReleaseTo(HardwareContext newContext) {
            // Always allows the transition, so this context never blocks another context from
            // taking the hardware.
            return true;
        }
        #endregion

        #region Event Handler for updating progressmessage in ShowProgress Dialog
        /// <summary>
        /// Handles property changes of the scan manager to finish label and preview requests.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        void ScanManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

            // Label finished: the handler unsubscribes, hides progress and raises the label
            // properties so the label step rereads them.
            if (e.PropertyName.Equals("WizardRequestLabelFinished", StringComparison.Ordinal)) {
                ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
                base.HideProgress();
                this.OnPropertyChanged("RecognitionInformation");
                this.OnPropertyChanged("LabelImage");
            }
            else if (e.PropertyName.Equals("WizardRequestPreviewFinished", StringComparison.Ordinal)) {
                // Preview finished: the handler unsubscribes and takes the result path from
                // ScanManager, which can differ from the requested file after postprocessing. It
                // opens that path and resets ResultLocation so the next request starts clean.
                ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
                if (tempImageFile != null) {
                    this.tempImageFile = ScanManager.Instance.ResultLocation; // may changed during postprocessing
                    this.OpenPreviewImage(this.tempImageFile);
                    ScanManager.Instance.ResultLocation = string.Empty;
                }
                base.HideProgress();
                this.slideSelectionWizardStep.IsPreviewAvailable = (this.tempImageFile != null) ? true : false;
            }
            else if (e.PropertyName.Equals("IsIdle", StringComparison.Ordinal)) {
                this.OnPropertyChanged("SystemIsIdle");
            }
        }
        #endregion

        void SlideScannerPositionSettled(object sender, EventArgs e) {
            // Once the scanner reaches LeftRow1 (the scan positions) or beyond, the handler unsubscribes and centers the
            // stage. Passing the ROI size as the navigation size makes the scaling 1:1, so a 2000
            // x 1000 ROI gives the point (1000, 500) before the ROI origin is added. Earlier
            // positions keep the subscription.
            if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= ((int)SlideScannerPositions.LeftRow1)) {
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                this.MoveStageToPosition(new Point(this.prescanROIRect.Width / 2, this.prescanROIRect.Height / 2), this.prescanROIRect.Size);
            }

            // The configuration counts as settled only while the scanner position lies between
            // LeftRow1 and Palette1 inclusive (the scan positions); outside that range the flag is left as it was.
            if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition <= ((int)SlideScannerPositions.Palette1) &&
                (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition >= ((int)SlideScannerPositions.LeftRow1)) {
                this.AllConfigurationsSettled = true;
            }
        }

        void StageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only changes to the actual X or Y position move the navigation marker; every other
            // stage property is ignored.
            switch (e.PropertyName) {
                case "ActualPositionX":
                case "ActualPositionY":
                    this.UpdateNavigationImagePosition();
                    break;
                default:
                    break;
            }
        }
    }
}
