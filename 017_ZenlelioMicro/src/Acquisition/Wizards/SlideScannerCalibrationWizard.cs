/*
 * Runs a slide scanner calibration wizard. It reserves the microscope hardware under one context
 * id, builds one optical setting per objective, and hands a fixed sequence of steps a shared set
 * of devices, camera image documents and calibration data. InitializeCore must run first: it
 * allocates the hardware, creates Devices, fills and sorts OpticArray, and builds the steps that
 * later members such as HaveColorProfileMessage rely on. Per-objective brightness calibration goes
 * through CalibrateOpticalSetting, which realizes a setting, searches the lamp intensity against
 * camera measurements and then fixes exposure and white balance. Optical and fluorescence slide
 * data are loaded from and saved to XML files in application folders. OnWizardClosing undoes the
 * session: it clears annotations, stops live cameras, restores the saved microscope and scaling
 * modes, switches lamps off and releases the hardware.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows.Media;

    using Primitives = CyriTix.Primitives;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Cameras.ViewModels;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.Mtb.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;
    using CyriTix.ViewModels;

    using Zenlelio.Micro.Acquisition.Controls;
    using Zenlelio.Micro.UI.Configuration;
    using DocumentContainer = global::Zenlelio.Micro.Application.DocumentContainer;

    #endregion

    /// <summary>
    /// A wizard for Slide Scanner Calibration
    /// </summary>
    [WizardAttribute("SlideScannerCalibration")]
    public sealed class SlideScannerCalibrationWizard : WizardBase, IHardwareContextDelegate
    {
        #region Fields

        public const string      ColorCalibrationFromCDFilename = "6760-6789";
        /// <summary>
        /// File name of the color calibration input. The constructor combines it with the
        /// application folder and Resources\ColorProfile to form ColorCalibrationFilename.
        /// </summary>
        public const string      ColorCalibrationInputFilename = "ColorSlide Calibration.txt";
        /// <summary>
        /// File name of the fluorescence calibration slide list. LoadFluoCalibrationSlides reads it
        /// and SaveFluoCalibrationSlides writes it, both in the CordinateSystem folder.
        /// </summary>
        public const string      FluoSlideDescription = "CalibrationSlideInfos.xml";

        /// <summary>
        /// Optical settings are stored under this name in the Plugins folder. LoadOpticalData and
        /// SaveOpticalData build the same path from it.
        /// </summary>
        private const string                    DataFilename = "SlideScannerCalibrationData.xml";
        /// <summary>
        /// One id ties together the HardwareContext created in the constructor, the allocator call
        /// in InitializeHardware and the UI document template looked up in SetImageDocument, so
        /// changing it affects all three.
        /// </summary>
        private const string                    HardwareContextId = "SlideScannerCalibrationWizard";
        public const double ScaleMoveDistance = 300; // In real microns
        /// <summary>
        /// Target brightness as a fraction of the camera's full-scale value; 0.7 on a 12-bit camera
        /// means a mean of about 2866 out of 4095. It drives the lamp search, the camera
        /// auto-adjust setup and the exposure scaling for one camera model in
        /// CalibrateOpticalSetting.
        /// </summary>
        public const double TargenImageIntensity = 0.7;

        internal static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SlideScannerCalibrationWizard));

        internal double                         LowestMagnification;
        public readonly string                  ColorCalibrationFilename;
        /// <summary>
        /// Holds one SlideScannerOpticalData per objective with positive magnification, plus shared
        /// values such as rotation, slide rotation, stage direction signs and the loader positions
        /// of the geometry and color slides. LoadOpticalData replaces it wholesale when a data file
        /// exists.
        /// </summary>
        internal SlideScannerOpticalArray       OpticArray;

        private readonly CondensorApertureHelper  condensorApertureHelper = new CondensorApertureHelper();
        /// <summary>
        /// Never null. It is the fallback for Scaling and ScalingNew and the source
        /// ActivateDraftScaling builds the active scaling from.
        /// </summary>
        private readonly SlideScannerScalingData  draftScaling;
        private ImageDocument                   cameraImageDocument;
        private DocumentContainer               documentContainer;
        internal SlideScannerColorCalibrationStep  colorStep;
        private SlideScannerCoordsOriginStep    coordsOriginStep;
        private SlideScannerDraftScalingStep    draftScalingStep;
        private SlideScannerFinishStep          finishStep;
        private SlideScannerParcentralStep      parcentralStep;
        private SlideScannerParfocalStep        parfocalStep;
        internal SlideScannernPrepareStep          prepareStep;
        private SlideScannerCameraRotationStep  rotationStep;
        /// <summary>
        /// Stays null until ActivateDraftScaling runs. MoveToCalPosition reads this field directly
        /// rather than through Scaling.
        /// </summary>
        private SlideScannerScalingData         scaling;
        private SlideScannerScalingStep         scalingStep;
        internal SlideScannerFluoShadingStep       shadingStep;
        private StageViewModel                  stageViewModel;
        private FocusViewModel                  focusViewModel;
        private MetadataListItemCollection      cameraNames;
        private Camera                          selectedCamera;
        private bool                            cameraChangeable;
        private HardwareContext                 hardwareContext;
        private ImageDocument                   image;

        /// <summary>
        /// Saved in InitializeCore before the wizard forces transmitted-light brightfield and
        /// manual scaling, and written back in OnWizardClosing. They hold meaningful values only
        /// once InitializeCore got past the hardware checks.
        /// </summary>
        private ContrastManagerModes            oldContrastMode;
        private LightManagerModes               oldLightMode;
        private bool                            oldScalingManagerMode;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SlideScannerCalibrationWizard class.
        /// </summary>
        public SlideScannerCalibrationWizard()
            :
            base(
                typeof(Controls.SlideScannerCalibrationWizardMainControl),
                Localizer.Instance.GetString("SlideScannerCalibrationWizard_WizardName", "Slide Scanner Calibration Wizard"))
        {
            // -1 marks the image size as not yet measured; MeasureRectangleDens overwrites both
            // with the size of the last image it measured.
            ImgWidth = -1;
            ImgHeight = -1;
            // The cancel flag is static on SlideScannerWizardHelper, so it is cleared here in case
            // an earlier run left it set. Long operations such as AdjustLampIntensity poll it.
            SlideScannerWizardHelper.Cancel = false;
            ObjectObserver.Instance.Register(this);
            this.draftScaling = new SlideScannerScalingData();
            // The context gets this wizard as its delegate, so the IHardwareContextDelegate
            // members at the end of the class decide how it responds to other contexts.
            this.hardwareContext = new HardwareContext(false, this) { Id = HardwareContextId };
            // Starts empty; InitializeHardware fills it from the objective changer configuration.
            this.OpticArray = new SlideScannerOpticalArray();
            string folderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application);
            this.ColorCalibrationFilename = Path.Combine(folderPath, @"Resources\ColorProfile", SlideScannerCalibrationWizard.ColorCalibrationInputFilename);
            this.cameraNames = new MetadataListItemCollection();
            this.CameraChangeable = true;
            // Starts as an empty list, so FluoSlideList is never null even if the XML file is
            // never loaded.
            this.FluoSlideList = new FluoCalibSlide.CalibSlideList();
        }

        #endregion

        #region IDevices

        /// <summary>
        /// Chosen in InitializeHardware as the point whose preferred magnification equals the
        /// lowest available magnification, taken from one of two point lists depending on the
        /// device type.
        /// </summary>
        internal CalibrationPoint FirstCalPoint { get; set; }

        #endregion

        #region Public Properties

        public IList<Camera> AvailableCameras
        {
            get
            {
                return this.Devices.AvailableCameras;
            }
        }

        /// <summary>
        /// Origin coordinates come from the active scaling, or from the draft scaling before
        /// ActivateDraftScaling has run.
        /// </summary>
        public double CalX0
        {
            get
            {
                return this.Scaling.CalX0;
            }
        }

        public double CalY0
        {
            get
            {
                return this.Scaling.CalY0;
            }
        }

        public ImageDocument CameraImageDocument
        {
            get
            {
                return this.cameraImageDocument;
            }

            internal set
            {
                this.cameraImageDocument = value;
            }
        }

        /// <summary>
        /// Gets the document container which is associated with and owned by this wizard.
        /// </summary>
        public DocumentContainer DocumentContainer
        {
            get
            {
                return this.documentContainer;
            }

            // Notifies only on a real change, so assigning the same container twice raises no
            // event.
            private set
            {
                if (this.documentContainer != value)
                {
                    this.documentContainer = value;
                    this.OnPropertyChanged("DocumentContainer");
                }
            }
        }

        /// <summary>
        /// Gets the draft scaling of this SlideScannerCalibration wizard.
        /// DraftScaling is used to prealign the microscope hardware such that usefull images can be acquired
        /// </summary>
        public SlideScannerScalingData DraftScaling
        {
            get
            {
                return this.draftScaling;
            }
        }

        /// <summary>
        /// Gets a message showing if the import for colorprofile is either already done or is missing
        /// </summary>
        public string HaveColorProfileMessage
        {
            get
            {
                // prepareStep is created in InitializeWizardSteps, so this getter needs
                // InitializeCore to have run.
                if (!this.prepareStep.HaveColorProfile)
                {
                    return "Need to import color profile";
                }

                return "Found color profile at " + this.ColorCalibrationFilename;
            }
        }

        public ImageDocument Image
        {
            get
            {
                return this.image;
            }

            internal set
            {
                this.image = value;
            }
        }

        /// <summary>
        /// InitializeHardware sets both flags to Devices.IsPollux, so on that device type focus and
        /// stage count as calibrated from the start.
        /// </summary>
        public bool IsFocusCalibrated { get; internal set; }

        public bool IsStageCalibrated { get; internal set; }

        /// <summary>
        /// Gets the magnification of the current objective
        /// </summary>
        public double Magnification
        {
            get
            {
                // Comes from the objective changer's current objective, not from the entry in
                // OpticArray.
                return this.Devices.CurrentObjective.Magnification;
            }
        }

        public MicroscopeManager MicManager { get; private set; }

        public ObjectiveViewModel ObjectiveViewModel { get; set; }

        public Camera PreviewCamera
        {
            get
            {
                return this.Devices.PreviewCamera;
            }
        }

        public double RotationDeg
        {
            get
            {
                return this.OpticArray.RotationDeg;
            }
        }

        [NotNull]
        public SlideScannerScalingData Scaling
        {
            get
            {
                // Falls back to the draft so callers always get an object. After
                // ActivateDraftScaling it returns the object created there.
                return this.scaling ?? this.draftScaling;
            }
        }

        [NotNull]
        public SlideScannerScalingData ScalingNew
        {
            get
            {
                // Uses the scaling stored on the currently realized optical setting and falls back
                // to the draft when that setting has none. CurrentOpticalSetting must be a valid
                // index into OpticArray when this is read.
                return OpticArray[this.CurrentOpticalSetting].Scaling ?? this.draftScaling;
            }
        }

        public Camera ScanCamera
        {
            get
            {
                return this.Devices.ScanCamera;
            }
        }

        public StageViewModel StageViewModel
        {
            get
            {
                if (this.stageViewModel == null)
                {
                    // Created on first access because Devices exists only after
                    // InitializeHardware. The stage device is bound once and not refreshed.
                    this.stageViewModel = new StageViewModel() { Device = this.Devices.Stage };
                }

                return this.stageViewModel;
            }
        }

        /// <summary>
        /// Gets the FocusViewModel
        /// </summary>
        public FocusViewModel FocusViewModel
        {
            get
            {
                if (this.focusViewModel == null)
                {
                    // Created on first access for the same reason as StageViewModel, and bound
                    // once to the focus device.
                    this.focusViewModel = new FocusViewModel() { Device = this.Devices.Focus };
                }

                return this.focusViewModel;
            }
        }

        public double StartMag
        {
            get
            {
                // After InitializeHardware sorts the array, index 0 is the lowest magnification.
                // If LoadOpticalData has replaced the array, it is whatever entry the file stored
                // first.
                return OpticArray[0].Magnification;
            }
        }

        /// <summary>
        /// Gets the view information collection associated with this wizard's document container.
        /// </summary>
        public ViewInfoCollection ViewInfos
        {
            get
            {
                // Null until SetImageDocument has created a container.
                if (this.DocumentContainer == null)
                {
                    return null;
                }

                return this.DocumentContainer.ViewInfos;
            }
        }

        /// <summary>
        /// Set by RealizeOpticalSetting(int), including negative values for which no hardware is
        /// changed.
        /// </summary>
        internal int CurrentOpticalSetting { get; private set; }

        internal SlideScannerWizardDevices Devices { get; private set; }

        #endregion

        #region Public and Internal Properties

        public MetadataListItemCollection CameraNames
        {
            get
            {
                return this.cameraNames;
            }

            internal set
            {
                if (this.cameraNames != value)
                {
                    this.cameraNames = value;
                    this.OnPropertyChanged("CameraNames");
                }
            }
        }

        public Camera SelectedCamera
        {
            get
            {
                return this.selectedCamera;
            }

            set
            {
                // A null assignment is ignored. The previously selected camera's live stream is
                // stopped before the new camera is activated and shown.
                if (this.selectedCamera != value && value != null)
                {
                    if (this.selectedCamera != null)
                    {
                        this.selectedCamera.StopLive();
                    }

                    this.selectedCamera = value;
                    this.ActivateCameraImage(value);
                    this.OnPropertyChanged("SelectedCamera");
                }
            }
        }

        public bool CameraChangeable
        {
            get
            {
                return this.cameraChangeable;
            }

            internal set
            {
                if (this.cameraChangeable != value)
                {
                    this.cameraChangeable = value;
                    this.OnPropertyChanged("CameraChangeable");
                }
            }
        }

        internal FluoCalibSlide.CalibSlideList FluoSlideList
        {
            get;
            private set;
        }

        public double ImgHeight { get; set; }

        public double ImgWidth { get; set; }

        internal ImageLiveViewModel Image2dViewModel
        {
            get
            {
                if (this.DocumentContainer == null)
                {
                    return null;
                }

                ViewInfo info = this.DocumentContainer.ViewInfos[typeof(ImageLiveViewModel)];
                return info.Viewer as ImageLiveViewModel;
            }
        }
        #endregion

        #region Public and Internal Methods

        /// <summary>
        /// Calibrates brightness for one optical setting. The scan camera is made live and given a
        /// starting exposure picked by device type and camera name, then the setting's objective
        /// and stored values are applied and the lamp search runs. The lamp intensity found and,
        /// later, the exposure are written back to OpticArray[setting]. With saveValues false,
        /// IsLightAdjusted is cleared, so RealizeOpticalSetting will not reapply the stored
        /// intensity next time.
        /// </summary>
        public void CalibrateOpticalSetting(int setting, bool saveValues = true)
        {
            this.ActivateCameraImage(this.Devices.ScanCamera);

            if (this.Devices.IsPollux)
            {
                if (this.Devices.ScanCamera.Name == "AxiCamIC Scan")
                {
                    Devices.SetExposure(this.Devices.ScanCamera, 2.5, false);
                }
                else
                {
                    Devices.SetExposure(this.Devices.ScanCamera, 0.018, false);
                }
            }
            else
            {
                Devices.SetExposure(this.Devices.ScanCamera, 90.0, false);
            }

            // Realizing the setting after the starting exposure means a stored positive exposure
            // for this setting overrides the value just set.
            RealizeOpticalSetting(setting);

            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Adjust lamp intensity ...", SlideScannerWizardHelper.MessageType.Info);
            AdjustLampIntensity(this.Devices.ScanCamera, this.Devices.TlLamp, SlideScannerCalibrationWizard.TargenImageIntensity);
            // The lamp's actual intensity is stored whether or not the search reached its target.
            OpticArray[setting].Intensity = this.Devices.TlLamp.ActualIntensity;
            OpticArray[setting].IsLightAdjusted = saveValues;
            // Cancellation is checked only after the values are stored, so a cancelled run still
            // leaves the last lamp intensity in the array.
            if (SlideScannerWizardHelper.Cancel)
            {
                return;
            }

            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Calculating exposure time ...", SlideScannerWizardHelper.MessageType.Info);

            Devices.CalculateExposureTime(this.Devices.ScanCamera);

            // For this camera the calculated exposure is scaled by the target fraction before
            // white balance; for example, 40 becomes 28.
            if (this.Devices.ScanCamera.Name == "AxiCamIC Scan")
            {
                double oldValue = Devices.ScanCamera.ExposureTime;
                Devices.SetExposure(this.Devices.ScanCamera, oldValue * SlideScannerCalibrationWizard.TargenImageIntensity, false);
                this.Devices.ScanCamera.Apply();
            }
            
            // White balance runs on the final exposure, and only then is the exposure recorded for
            // the setting.
            Devices.CalcWhiteBalance(this.Devices.ScanCamera);
            OpticArray[setting].ExposureTime = Devices.ScanCamera.ExposureTime;
            OpticArray[setting].IsLightAdjusted = saveValues;
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Calibration for " + OpticArray[setting].Name + ": done", SlideScannerWizardHelper.MessageType.Info);
        }

        /// <summary>
        /// Tries to find a magnification which is in the list
        /// Returns the index of the optical setting, which holds first magnification found in list
        /// </summary>
        /// <param name="magnificationss">The list of magnifications</param>
        public int FindMagnification(params double[] magnificationss)
        {
            // Candidates are tried in argument order, so FindMagnification(20, 10) over
            // magnifications 5, 10, 20 returns 2 even though 10 comes first in the array. Matching
            // uses exact double equality.
            foreach (double mag in magnificationss)
            {
                double magnification = mag;
                for (int i = 0; i < this.OpticArray.Count; i++)
                {
                    if (this.OpticArray[i].Magnification == magnification)
                    {
                        return i;
                    }
                }
            }

            // When nothing matches, an error is logged and index 1 is returned rather than -1, so
            // callers always get an index. FindSetting is the variant that reports -1.
            string msg = Localizer.Instance.GetString("SlideScannerCalibrationWizard_FailMagnification", "Can't find a usable Magnification for florescence shading calibration");
            log.Error(msg);
            return 1;
        }

        public ImageLiveViewModel GetLiveViewer()
        {
            // Returns null until SetImageDocument has built a container with at least one view
            // info.
            if (this.DocumentContainer != null && this.DocumentContainer.ViewInfos.Count > 0)
            {
                ViewInfo info = this.DocumentContainer.ViewInfos[typeof(ImageLiveViewModel)];
                if (info != null)
                {
                    return info.Viewer as ImageLiveViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves to position on slide, so that the final calibration point is at focus
        /// </summary>
        /// <param name="distanceX">x part in mm</param>
        /// <param name="distanceY">y part in mm</param>
        public void MoveToCalPosition(double distanceX, double distanceY)
        {
            // The target is the scaling origin CalX0/CalY0 shifted by the requested distances,
            // with stage direction signs from OpticArray and a cross term from the slide rotation
            // through Math.Sin. It reads the scaling field directly, so ActivateDraftScaling or
            // another assignment must have happened first. The move is absolute and is followed by
            // a short wait for the stage.
            double rot = OpticArray.SlideRotation;

            double yDiffPos = distanceY * Math.Sin(rot) * OpticArray.DirX;
            double xDiffPos = distanceX * Math.Sin(rot) * OpticArray.DirY;
            double xNew = scaling.CalX0 + distanceX * OpticArray.DirX + yDiffPos * OpticArray.DirX;
            double yNew = scaling.CalY0 + distanceY * OpticArray.DirY - xDiffPos * OpticArray.DirY;
            Devices.MoveAbs(xNew, yNew, false);
            SlideScannerWizardHelper.Wait(100);
        }

        public void RealizeOpticalSetting(int opticalSetting)
        {
            // A negative index changes no hardware but is still recorded as the current setting.
            if (opticalSetting >= 0)
            {
                this.RealizeOpticalSetting(OpticArray[opticalSetting]);
            }

            CurrentOpticalSetting = opticalSetting;
        }

        /// <summary>
        /// Takes a snapshot of the current ScanCamera
        /// </summary>
        public void SnapAndDisplay()
        {
            // Live is started and then stopped through Devices before snapping. The snapped image
            // is shown in a new document container with a fixed test rectangle and a circle sized
            // by ScaleMoveDistance drawn on it.
            this.Devices.ScanCamera.StartLive();
            this.Devices.StopLive(false);
            SnapImage(true);
            SlideScannerWizardHelper.DrawRect(image, "Test", 10, 10, 200, 200, "test", System.Windows.Media.Brushes.Red, LineDrawStyle.Dash, 3);
            SlideScannerWizardHelper.DrawCircle(image, "circle", 200, 200, SlideScannerCalibrationWizard.ScaleMoveDistance, 200, true, System.Windows.Media.Brushes.LimeGreen, LineDrawStyle.Solid, 2);
        }

        public ImageDocument SnapImage(Camera cam, string msg, bool showImage)
        {
            // The image is kept in Image even when it is not shown, so later steps can read the
            // last snapshot. A failed acquisition leaves Image null and nothing is displayed.
            this.Image = SlideScannerWizardHelper.AquireImage(cam);
            if (this.Image != null)
            {
                this.Image.SetModified();
                this.Image.Name = msg;
                if (showImage)
                {
                    SetImageDocument(this.Image);
                }
            }

            return this.Image;
        }

        public ImageDocument SnapImage(bool showImage)
        {
            return SnapImage(ScanCamera, "Calibration", showImage);
        }

        public ImageDocument SnapPreviewImage(bool showImage = false)
        {
            return SnapImage(PreviewCamera, "PreView Camera", showImage);
        }

        #endregion

        #region Internal and Protected Methods

        /// <summary>
        /// Makes a camera the displayed live source. Live speed is forced to 0 where supported, the
        /// light path is switched to the camera, live starts, and the live document gets a new
        /// document container with old annotations removed. The stage and focus view models are
        /// registered on the live viewer so its options panel can drive them, and measure sets
        /// whether measuring is enabled on the overlay.
        /// </summary>
        internal void ActivateCameraImage(Camera camera, bool measure = true)
        {
            if (camera.IsLiveSpeedAvailable && camera.LiveSpeed != 0)
            {
                camera.LiveSpeed = 0;
            }

            this.Devices.SetLightPathToDevice(camera, false);
            this.Devices.StartLive(camera);
            this.CameraImageDocument = camera.LiveImageDocument;
            SetImageDocument(this.CameraImageDocument);
            if (this.CameraImageDocument != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            }

            ImageViewModel vm = this.GetLiveViewer();
            if (vm != null)
            {
                vm.OptionsDataContexts.RegisterDataContext("Stage", this.StageViewModel);
                vm.OptionsDataContexts.RegisterDataContext("Focus", this.FocusViewModel);
            }
            this.Image2dViewModel.Overlay.IsMeasureEnabled = measure;
        }

        internal void ActivateDraftScaling()
        {
            // Builds the active scaling from the draft; from then on Scaling and MoveToCalPosition
            // use this object instead of the draft.
            this.scaling = new SlideScannerScalingData(this.draftScaling);
        }

        /// <summary>
        /// Searches for a lamp intensity at which the brightest mean color channel, measured in a
        /// fixed corner rectangle of a fresh camera image, lands near targetIntensity of the
        /// camera's full-scale value. Only Lamp and FluorescenceLED devices are handled; any other
        /// device returns false at once. Returns true when the target band is reached, and false on
        /// cancel, at the range limits or after 32 tries.
        /// </summary>
        internal bool AdjustLampIntensity(Camera camera, LightPathDevice lamp, double targetIntensity = TargenImageIntensity)
        {
            double val;

            string msg = string.Format("Adjusting {0} intensity for {1}", lamp.Name, camera.Name);
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
            double oldCameraIntegration = camera.ExposureTime;
            bool isHxp = lamp.Name.Contains("HXP");
            int validBits = camera.ValidBits;
            // Full-scale value from the camera bit depth; for example, 12 valid bits give 4095.
            // Measured means are divided by it to get a fraction between 0 and 1.
            double maxCamDenominator = Math.Pow(2, validBits) - 1;
            double stepWidth;
            double minValue;
            double maxValue;
            double startValue;
            if (lamp is Lamp)
            {
                Lamp halogenLamp = lamp as Lamp;
                // Resynchronizing first makes ActualIntensity reflect the hardware, since the
                // search starts from that value.
                halogenLamp.ResynchronizeActualParameters();
                maxValue = halogenLamp.Configuration.MaxPosition;
                // HXP lamps use fixed lower-limit and step values instead of the configured ones.
                if (isHxp)
                {
                    minValue = 6.2103;
                    stepWidth = 5.210526316;
                    val = halogenLamp.Configuration.MinPosition;
                    val = halogenLamp.Configuration.StepWidth;
                }
                else
                {
                    minValue = halogenLamp.Configuration.MinPosition;
                    stepWidth = halogenLamp.Configuration.StepWidth;
                }

                startValue = halogenLamp.ActualIntensity;
                Devices.SetLampIntensity(halogenLamp, startValue, false);
            }
            else if (lamp is FluorescenceLED)
            {
                FluorescenceLED led = lamp as FluorescenceLED;
                // LED values are resynchronized and given a short wait before the current
                // intensity is read as the starting point.
                led.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(150);
                maxValue = led.Configuration.MaxPosition;
                minValue = led.Configuration.MinPosition;
                stepWidth = led.Configuration.StepWidth;
                double curPos = Math.Max(led.Intensity, led.ActualIntensity);
                startValue = led.ActualIntensity;

                Devices.SetIntensity(lamp, startValue, false);
            }
            else
            {
                return false;
            }

            // The initial step is 5 percent of the maximum; for example, maxValue 100 gives a step
            // of 5.
            double stepSize = maxValue * 0.05 / stepWidth * stepWidth;
            double measuredIntensity = 0;
            int tryCount = 32;
            // direction records the last move, "u" or "d", with "n" meaning no move yet. A
            // reversal halves the step, so the search narrows around the target.
            string direction = "n";
            double previousValue = startValue;
            while (tryCount > 0)
            {
                // Each pass applies the candidate, waits for the lamp to settle and measures a new
                // image, so every decision is based on light at the value just set.
                this.Devices.SetIntensity(lamp, startValue, false);
                this.Devices.TlLamp.Apply();
                System.Threading.Thread.Sleep(200);
                SlideScannerWizardHelper.Wait(150);
                ImageDocument measureImage = SlideScannerWizardHelper.AquireImage(camera);
                MeasureRectangleDens(measureImage, this.CameraImageDocument, out measuredIntensity);
                // MeasureRectangleDens reports -1 for a null image, which gives a negative
                // fraction and pushes the search upward.
                double diff = measuredIntensity / maxCamDenominator;
                // The early success window lies just below the target: for 0.7 the fraction must
                // be between 0.5 and 0.7.
                if (diff < targetIntensity && diff > targetIntensity - .2)
                {
                    return true;
                }

                // Too bright, so step down. Example with 12 bits, start 40 and step 5: a mean of
                // 3500 gives 0.855, so the next candidate is 35.
                if (diff > targetIntensity)
                {
                    previousValue = startValue;
                    if (direction == "u")
                    {
                        stepSize /= 2;
                    }

                    startValue -= stepSize;
                    direction = "d";
                    // If the step would pass the lower limit, the step is halved and retried from
                    // the previous value until the candidate is back in range.
                    while (startValue < minValue)
                    {
                        stepSize /= 2;
                        startValue = previousValue - stepSize;
                    }

                    // The step never drops below the device's step width.
                    if (stepSize < stepWidth)
                    {
                        stepSize = stepWidth;
                    }

                    // Gives up when one more step down from the previous value would go below
                    // zero.
                    if (previousValue - stepSize < 0)
                    {
                        startValue = 0;
                        return false;
                    }
                }
                else
                {
                    previousValue = startValue;
                    if (direction == "d")
                    {
                        stepSize /= 2;
                    }

                    startValue += stepSize;
                    direction = "u";
                    while (startValue > maxValue)
                    {
                        stepSize /= 2;
                        startValue = previousValue + stepSize;
                    }

                    if (stepSize < stepWidth)
                    {
                        stepSize = stepWidth;
                    }

                    // Gives up when the next step up would exceed the maximum; the lamp keeps the
                    // last value applied.
                    if (previousValue + stepSize > maxValue)
                    {
                        SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
                        startValue = maxValue;
                        return false;
                    }
                }

                // A wider acceptance band is checked after the next candidate is computed. For
                // 0.7, a fraction between 0.55 and 0.85 counts as success and the candidate is
                // discarded, so the lamp stays at the value just measured. In the example above,
                // 0.855 just misses, so the loop goes on with 35.
                if (diff > targetIntensity - 0.15 && diff < targetIntensity + 0.15)
                {
                    SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
                    return true;
                }

                // Cancellation is polled once per pass, after the lamp has been set and measured.
                if (SlideScannerWizardHelper.Cancel)
                {
                    SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
                    return false;
                }

                tryCount--;
            }

            SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            return false;
        }

        /// <summary>
        /// Uses the same device setup and measurement as AdjustLampIntensity but a band-based
        /// search. Each pass clamps the candidate to minValue..maxValue, measures it, and moves up
        /// or down by deltaStep, or doubles or halves the value when far from the target. Returns
        /// true when the fraction lies between targetIntensity - 0.1 and targetIntensity + 0.05,
        /// for example 0.6 to 0.75 for 0.7.
        /// </summary>
        internal bool AdjustLampIntensityORG(Camera camera, LightPathDevice lamp, double targetIntensity = TargenImageIntensity)
        {
            double val;

            string msg = string.Format("Adjusting {0} intensity for {1}", lamp.Name, camera.Name);
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
            double oldCameraIntegration = camera.ExposureTime;
            bool isHxp = lamp.Name.Contains("HXP");
            int validBits = camera.ValidBits;
            double maxCamDenominator = Math.Pow(2, validBits) - 1;
            double stepWidth;
            double minValue;
            double maxValue;
            double startValue;
            if (lamp is Lamp)
            {
                Lamp halogenLamp = lamp as Lamp;
                halogenLamp.ResynchronizeActualParameters();
                maxValue = halogenLamp.Configuration.MaxPosition;
                if (isHxp)
                {
                    minValue = 6.2103;
                    stepWidth = 5.210526316;
                    val = halogenLamp.Configuration.MinPosition;
                    val = halogenLamp.Configuration.StepWidth;
                }
                else
                {
                    minValue = halogenLamp.Configuration.MinPosition;
                    stepWidth = halogenLamp.Configuration.StepWidth;
                }

                startValue = halogenLamp.ActualIntensity;
                Devices.SetLampIntensity(halogenLamp, startValue, false);
            }
            else if (lamp is FluorescenceLED)
            {
                FluorescenceLED led = lamp as FluorescenceLED;
                led.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(150);
                maxValue = led.Configuration.MaxPosition;
                minValue = led.Configuration.MinPosition;
                stepWidth = led.Configuration.StepWidth;
                double curPos = Math.Max(led.Intensity, led.ActualIntensity);
                startValue = led.ActualIntensity;

                Devices.SetIntensity(lamp, startValue, false);
            }
            else
            {
                return false;
            }

            // The initial step is half the larger distance to the range ends, rounded to a
            // multiple of stepWidth. With max 100, start 20 and step width 1 it is max(80, 19) / 2
            // = 40.
            double deltaStep = Math.Max(maxValue - startValue, startValue - stepWidth) / 2;

            deltaStep = (stepWidth * Math.Round(deltaStep / stepWidth, MidpointRounding.AwayFromZero));

            double measuredIntensity = 0;
            int tryCount = 32;

            while (tryCount > 0)
            {
                tryCount--;
                this.Devices.SetIntensity(lamp, Math.Max(Math.Min(startValue, maxValue), minValue), false);
                SlideScannerWizardHelper.Wait(150);
                ImageDocument measureImage = SlideScannerWizardHelper.AquireImage(camera);
                MeasureRectangleDens(measureImage, this.CameraImageDocument, out measuredIntensity);
                double diff = measuredIntensity / maxCamDenominator;

                // Far below target (twice the fraction is under target - 0.1, that is under 0.3
                // for 0.7): the value at least doubles. A value already at the maximum means the
                // target cannot be reached.
                if (diff * 2 < targetIntensity - 0.1)
                {
                    if (startValue >= maxValue)
                    {
                        return false;
                    }

                    startValue = Math.Max(startValue * 2, startValue + deltaStep);
                    if (startValue >= maxValue)
                    {
                        startValue = maxValue;
                    }
                }
                else if (diff < targetIntensity - 0.1)
                {
                    if (startValue >= maxValue)
                    {
                        return false;
                    }

                    startValue += deltaStep;
                    if (startValue >= maxValue)
                    {
                        startValue = maxValue;
                    }
                }
                else if (diff / 2 > targetIntensity + 0.05)
                {
                    if (startValue <= minValue)
                    {
                        return false;
                    }

                    startValue = Math.Min(startValue / 2, startValue - deltaStep);
                    if (startValue <= minValue)
                    {
                        startValue = minValue;
                    }
                }
                else if (diff > targetIntensity + 0.05)
                {
                    if (startValue <= minValue)
                    {
                        return false;
                    }

                    startValue -= deltaStep;
                    if (startValue <= minValue)
                    {
                        startValue = minValue;
                    }
                }
                else
                {
                    return true;
                }

                // The step halves on each pass and is rounded again to the step width. Once it
                // reaches the step width, at most two more passes remain.
                deltaStep /= 2;
                deltaStep = (stepWidth * Math.Round(deltaStep / stepWidth, MidpointRounding.AwayFromZero));

                if (deltaStep <= stepWidth)
                {
                    deltaStep = stepWidth;
                    tryCount = Math.Min(2, tryCount); // Just close to goal
                }

                if (SlideScannerWizardHelper.Cancel)
                {
                    return false;
                }
            }

            SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            return false;
        }

        /// <summary>
        /// Exact-match lookup of one magnification. Unlike FindMagnification, it returns -1 when no
        /// setting matches and logs nothing.
        /// </summary>
        internal int FindSetting(double magnification)
        {
            for (int i = 0; i < this.OpticArray.Count; i++)
            {
                if (this.OpticArray[i].Magnification == magnification)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads the calibration slide list from the CordinateSystem folder, replacing
        /// FluoSlideList and copying the loader positions of the entries named GeomSlide and
        /// ColorSlide into OpticArray. Returns true only if the file exists, holds at least one
        /// slide and CountPresent reports at least one; otherwise it logs a warning or error and
        /// returns false. A missing file leaves the previous list and slide positions untouched.
        /// </summary>
        internal bool LoadFluoCalibrationSlides()
        {
            string folderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CordinateSystem);
            var path = Path.Combine(folderPath, FluoSlideDescription);
            if (File.Exists(path))
            {
                this.FluoSlideList = new FluoCalibSlide.CalibSlideList();
                this.FluoSlideList.LoadFromXmlFile(path);
                var slide = this.FluoSlideList.Find(s => s.Name == "GeomSlide");
                if (slide != null)
                {
                    this.OpticArray.GeomSlide = slide.LoaderPosition;
                }

                slide = this.FluoSlideList.Find(s => s.Name == "ColorSlide");
                if (slide != null)
                {
                    this.OpticArray.ColorSlide = slide.LoaderPosition;
                }

                if (this.FluoSlideList.Count > 0)
                {
                    if (this.FluoSlideList.CountPresent() > 0)
                    {
                        return true;
                    }

                    string msg = Localizer.Instance.GetStringFormat("SlideScannerCalibrationWizard_NoFLuoSlide", "No fluorescence slide configured in {0}", path);
                    log.Warn(msg);
                    return false;
                }
                else
                {
                    log.Error("Can't read any fluorescence slide info from " + path);
                    return false;
                }
            }
            else
            {
                log.Error("Can't read " + path);
                return false;
            }
        }
 
        /// <summary>
        /// Writes FluoSlideList to the path LoadFluoCalibrationSlides reads, passing
        /// FluoCalibrationSlides as the name to the serializer.
        /// </summary>
        internal void SaveFluoCalibrationSlides()
        {
            string folderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CordinateSystem);
            var path = Path.Combine(folderPath, FluoSlideDescription);
            this.FluoSlideList.SaveToXmlFile("FluoCalibrationSlides", path);
        }

        /// <summary>
        /// When the file exists, replaces OpticArray with the stored data and discards the
        /// per-objective entries InitializeHardware built; without a file those entries stay.
        /// Always returns true.
        /// </summary>
        internal bool LoadOpticalData()
        {
            string dataPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Plugins);
            var filePath = Path.Combine(dataPath, DataFilename);
            if (File.Exists(filePath))
            {
                this.OpticArray = new SlideScannerOpticalArray();
                this.OpticArray.LoadFromXmlFile(filePath);
            }

            return true;
        }

        /// <summary>
        /// Applies a stored setting in a fixed order: the objective first, then the lamp intensity
        /// only if the light was adjusted, the exposure only if positive and the focus only if
        /// adjusted, followed by a settle wait.
        /// </summary>
        internal void RealizeOpticalSetting(SlideScannerOpticalData setting)
        {
            Devices.SetObjective(setting.ObjectivePosition, false, false);
            if (setting.IsLightAdjusted)
            {
                Devices.SetLampIntensity(Devices.TlLamp, setting.Intensity, false);
            }

            if (setting.ExposureTime > 0)
            {
                Devices.SetExposure(setting.ExposureTime, false);
            }

            if (setting.IsFocusAdjusted)
            {
                Devices.SetFocus(setting.FocusPosition, false);
            }

            if (setting.IsXYAdjusted)
            {
            }

            SlideScannerWizardHelper.Wait(200);
        }

        /// <summary>
        /// Overwrites the data file that LoadOpticalData reads, passing OpticalData as the name.
        /// Always returns true.
        /// </summary>
        internal bool SaveOpticalData()
        {
            string dataPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Plugins);
            var filePath = Path.Combine(dataPath, DataFilename);
            this.OpticArray.SaveToXmlFile("OpticalData", filePath);
            return true;
        }

        #endregion

        #region Protected, Private and Internal Methods Overrides

        protected override FinishWizardResult FinishWizardCore()
        {
            // Any running helper operation is cancelled after the base finish; closing cleanup
            // happens separately in OnWizardClosing.
            base.FinishWizardCore();
            SlideScannerWizardHelper.CancelAllOperations();
            return new FinishWizardResult();
        }

        protected override InitializeWizardResult InitializeCore()
        {
            // InitializeWizardSteps reads Devices.FluoCamera to decide whether the fluorescence
            // step is added, so it has to follow InitializeHardware.
            InitializeWizardResult result = InitializeHardware();
            InitializeWizardSteps();

            // A hint other than None, such as Cancel when the hardware cannot be allocated, ends
            // initialization before any microscope modes are changed.
            if (result != null && result.CallerHint != WizardCallerHint.None)
            {
                return result;
            }


            // The previous automatic-scaling state is saved before it is switched off;
            // OnWizardClosing writes it back.
            this.oldScalingManagerMode = ScalingManager.Instance.AutomaticScaling;
            ScalingManager.Instance.AutomaticScaling = false;
            this.Devices.SetCamerasAutoAdjust(TargenImageIntensity);

            this.MicManager = new MicroscopeManager();
            MicManager.ConnectComplete();
            MicManager.UpdateConfiguration();

            SlideScannerWizardHelper.Wait(100);

            // Light and contrast modes are captured before SetMicManagerModes forces transmitted
            // light and brightfield, so closing can restore the modes in use before the wizard.
            oldContrastMode = MicManager.ContrastManagerMode;
            oldLightMode = MicManager.LightManagerMode;

            Devices.SetMicManagerModes(false, false, LightManagerModes.TransmittedLight, ContrastManagerModes.BrightField);
            MicManager.ResynchronizeActualParameters();
            SlideScannerWizardHelper.Wait(100);

            // The result is not checked here; a missing or empty slide file only logs.
            LoadFluoCalibrationSlides();
            return new InitializeWizardResult();
        }

        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            // Clears the static cancel flag so the next run starts clean, then removes annotations
            // from every document this wizard may have drawn on.
            SlideScannerWizardHelper.Cancel = false;
            base.OnWizardClosing(closeOptions);

            if (this.Image != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.Image);
            }

            if (this.CameraImageDocument != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            }

            if (this.Devices.ScanCamera != null && this.Devices.ScanCamera.LiveImageDocument != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.Devices.ScanCamera.LiveImageDocument);
            }

            if (this.Devices.PreviewCamera != null && this.Devices.PreviewCamera.LiveImageDocument != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.Devices.PreviewCamera.LiveImageDocument);
            }

            if (this.Devices.FluoCamera != null && this.Devices.FluoCamera.LiveImageDocument != null)
            {
                SlideScannerWizardHelper.RemoveAllAnnotations(this.Devices.FluoCamera.LiveImageDocument);
            }

            // Safety
            if (this.Devices.HxpShutter != null)
            {
                this.Devices.SetShutter(this.Devices.HxpShutter, true);
            }

            // Live streams are stopped before the modes are restored and the lamps switched off.
            foreach (Camera cam in this.Devices.AvailableCameras)
            {
                if (cam.IsLiveRunning)
                {
                    cam.StopLive();
                }
            }

            // Restores the modes saved in InitializeCore, then sets the single LED and the three
            // lamps to zero.
            this.Devices.SetMicManagerModes(true, true, oldLightMode, oldContrastMode);
            this.Devices.SetSingleLed(null, 0, false);
            this.Devices.SetLampIntensity(this.Devices.PreviewLampRl, 0, false);
            this.Devices.SetLampIntensity(this.Devices.PreviewLampTl, 0, false);
            this.Devices.SetLampIntensity(this.Devices.TlLamp, 0, false);

            // Automatic scaling and camera auto-adjust go back to their state from before
            // InitializeCore.
            ScalingManager.Instance.AutomaticScaling = oldScalingManagerMode;
            this.Devices.ResetCamerasAutoAdjust();
            MicManager.Disconnect();
            SlideScannerWizardHelper.CancelAllOperations();
            ImageViewModel livePviewer = GetLiveViewer();
            if (livePviewer != null)
            {
                livePviewer.Dispose();
            }

            // The hardware context is disposed only after the active context is updated. It is
            // then set to null, so a second close does not dispose it again.
            HardwareContextViewModel.Instance.UpdateActiveContext();
            if (this.hardwareContext != null)
            {
                this.hardwareContext.Dispose();
                this.hardwareContext = null;
            }

            if (Devices != null)
            {
                Devices.Dispose();
            }
        }
        #endregion

        #region Private and Internal Methods

        /// <summary>
        /// Snaps a scan image and measures grey intensity along three horizontal lines: one at the
        /// vertical center and one a quarter of the half-height above and below it. tanPhiMax is
        /// the steepest rise over three profile samples across all lines, and contrast is the
        /// overall maximum minus minimum divided by 2 to the bit depth. The return value is the
        /// standard deviation of the region assigned last, the lower line. Returns 0, with both
        /// outputs 0, when no image can be snapped.
        /// </summary>
        private double GetStddMaxPhiFromGreyProfile(out double tanPhiMax, out double contrast)
        {
            contrast = 0;
            tanPhiMax = 0;
            contrast = 0;
            if (Devices.SnapScan() == null)
            {
                return (0.0);
            }

            ImageDocument image = Devices.SnapScan();
            // Only the first 2D plane of the split image is analyzed.
            ImageAccessorCollection imgList = image.CreateAccessor().Split2d();
            ImageAccessor acc = imgList[0];

            Analyzer2dData anl2d = new Analyzer2dData();
            anl2d.SetImageSize(acc, 10);
            Primitives.Image2d imGrey = anl2d.AddImage("imGrey", acc, ImageComponent.Gray);
            var pixelType = imGrey.PixelType;
            double xStart = 0;
            double yCenter = imGrey.Height / 2;
            double xW = imGrey.Width;
            double yCenterNext = yCenter;

            Region2d reg = new Region2d();
            reg.SetLine(xStart, yCenter, xW, yCenterNext);
            SlideScannerWizardHelper.DrawLine(this.cameraImageDocument, "profil1", xStart, yCenter, xW, yCenterNext, 4, "", Brushes.Red, 48.0);

            Region2d reg1 = new Region2d();
            reg1.SetLine(xStart, (yCenter - (yCenter / 4)), xW, (yCenter - (yCenter / 4)));
            SlideScannerWizardHelper.DrawLine(this.cameraImageDocument, "profil2", xStart, (yCenter - (yCenter / 4)), xW, (yCenter - (yCenter / 4)), 4, "", Brushes.Red, 48.0);

            Region2d reg2 = new Region2d();
            reg2.SetLine(xStart, (yCenter + (yCenter / 4)), xW, (yCenter + (yCenter / 4)));
            SlideScannerWizardHelper.DrawLine(
                this.cameraImageDocument, 
                "profil3", 
                xStart, 
                (yCenter + (yCenter / 4)), 
                xW, 
                (yCenter + (yCenter / 4)), 
                4, 
                string.Empty, 
                Brushes.Red, 
                48.0);

            Measure2dIntensity measure = new Measure2dIntensity();
            measure.Image = imGrey;
            measure.Region = reg;
            measure.Geometric.PolygonSampleWidth = 40;
            var zLachX = measure.IntensityProfile();
            double actTan = 0.0, tanMax = 0.0;
            // Slope is the difference between samples three apart. Only rises count, because
            // tanMax starts at 0, so a profile that only falls yields 0.
            for (int iP = 3; iP < zLachX.Length; iP++)
            {
                actTan = zLachX[iP] - zLachX[iP - 3];
                if (actTan > tanMax)
                {
                    tanMax = actTan;
                }
            }

            tanPhiMax = tanMax;
            double internMin = measure.IntensityMinimum();
            double internMax = measure.IntensityMaximum();

            measure.Region = reg1;
            measure.Geometric.PolygonSampleWidth = 40;
            zLachX = measure.IntensityProfile();
            actTan = 0.0;
            tanMax = 0.0;
            for (int iP = 3; iP < zLachX.Length; iP++)
            {
                actTan = zLachX[iP] - zLachX[iP - 3];
                if (actTan > tanMax)
                {
                    tanMax = actTan;
                }
            }

            if (tanMax > tanPhiMax)
            {
                tanPhiMax = tanMax;
            }

            double ir1Minimum = measure.IntensityMinimum();
            if (ir1Minimum < internMin)
            {
                internMin = ir1Minimum;
            }

            double ir1Maximum = measure.IntensityMaximum();
            if (ir1Maximum > internMax)
            {
                internMax = ir1Maximum;
            }

            measure.Region = reg2;
            measure.Geometric.PolygonSampleWidth = 40;
            zLachX = measure.IntensityProfile();
            actTan = 0.0;
            tanMax = 0.0;
            for (int iP = 3; iP < zLachX.Length; iP++)
            {
                actTan = zLachX[iP] - zLachX[iP - 3];
                if (actTan > tanMax)
                {
                    tanMax = actTan;
                }
            }

            if (tanMax > tanPhiMax)
            {
                tanPhiMax = tanMax;
            }

            double ir2Minimum = measure.IntensityMinimum();
            if (ir2Minimum < internMin)
            {
                internMin = ir2Minimum;
            }

            double ir2Maximum = measure.IntensityMaximum();
            if (ir2Maximum > internMax)
            {
                internMax = ir2Maximum;
            }

            int intensityBits = this.Devices.ScanCamera.ValidBits;
            // For example, minimum 20 and maximum 220 on an 8-bit camera give 200 / 256 = 0.78.
            contrast = (internMax - internMin) / Math.Pow(2, intensityBits);
            double stdDev = measure.IntensityStd();
            // All analysis objects are disposed before returning; the early return happens before
            // any of them exist.
            imGrey.Dispose();
            anl2d.Dispose();
            acc.Dispose();
            imgList.Dispose();
            return (stdDev);
        }

        private InitializeWizardResult InitializeHardware()
        {
            // Allocation is requested under HardwareContextId. On failure a Cancel hint with a
            // message is returned and Devices stays unset.
            if (!HardwareAllocator.Instance.Activate(HardwareContextId))
            {
                string msg = Localizer.Instance.GetString("SlideScannerCalibrationWizard_FailHardware", "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please stop it first.");
                return new InitializeWizardResult(WizardCallerHint.Cancel, msg);
            }

            this.Devices = new SlideScannerWizardDevices();
            InitializeWizardResult result = Devices.Initialize();
            this.IsFocusCalibrated = Devices.IsPollux;
            this.IsStageCalibrated = Devices.IsPollux;

            this.ObjectiveViewModel = new ObjectiveViewModel() { Device = Devices.ObjectiveChanger };
            Devices.ObjectiveChanger.ActualPositionSettled += this.ObjectiveChanger_ActualPositionSettled;
            int count = Devices.ObjectiveChanger.Configuration.ChangerElements.Count;
            // Only changer positions with positive magnification become optical settings; other
            // positions are skipped. At least one must exist, because index 0 is read next.
            for (int index = 0; index < count; index++)
            {
                ObjectiveConfiguration objective = (ObjectiveConfiguration)Devices.ObjectiveChanger.Configuration.ChangerElements[index];
                if (objective.Magnification > 0)
                {
                    SlideScannerOpticalData optic = new SlideScannerOpticalData(objective);
                    this.OpticArray.Add(optic);
                }
            }

            this.OpticArray[0].FocusPosition = Devices.GetFocusPosition();
            // Sorts ascending by magnification. The difference is scaled by 128 before truncation
            // to int, so 10x against 20x compares as -1280, and magnifications closer than 1/128
            // compare as equal.
            this.OpticArray.Sort((l, r) => ((int)((l.Magnification - r.Magnification) * 128)));

            // The first calibration point is the one whose preferred magnification equals the
            // lowest magnification, taken from the point list that matches the device type.
            double initialMagnification = Devices.GetLowestMagnification();
            if (this.Devices.IsPollux)
            {
                this.FirstCalPoint = CalibrationPoint.SlidePoints.Find(first => first.PreferedMagnification == initialMagnification);
            }
            else
            {
                this.FirstCalPoint = CalibrationPoint.ImagerSlidePoints.Find(first => first.PreferedMagnification == initialMagnification);
            }

            return result;
        }

        private void InitializeWizardSteps()
        {
            // Steps are added in the order the wizard shows them. The fluorescence step exists
            // only when a fluorescence camera was found, so shadingStep stays null otherwise.
            this.prepareStep = new SlideScannernPrepareStep(this, typeof(Controls.SlideScannerCalibrationPrepareStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepPrepareSample", "Prepare Sample"));
            AddStep(prepareStep);

            this.draftScalingStep = new SlideScannerDraftScalingStep(this, typeof(Controls.SlideScannerDraftScalingStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepDraftScalingOrientation", "DraftScaling Calibration"));
            AddStep(this.draftScalingStep);

            this.rotationStep = new SlideScannerCameraRotationStep(this, typeof(Controls.SlideScannerCameraRotationStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepCameraRotation", "Camera rotation"));
            AddStep(this.rotationStep);

            this.coordsOriginStep = new SlideScannerCoordsOriginStep(this, typeof(Controls.SlideScannerCoordsOriginStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepCoordsOrigin", "Origin adjustment"));
            AddStep(coordsOriginStep);

            this.parfocalStep = new SlideScannerParfocalStep(this, typeof(Controls.SlideScannerParfocalStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepParfocal", "Parfocal adjustment"));
            AddStep(this.parfocalStep);

            this.parcentralStep = new SlideScannerParcentralStep(this, typeof(Controls.SlideScannerCalibrationParcentralStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepParcentral", "Parcentral adjustment"));
            AddStep(parcentralStep);

            this.scalingStep = new SlideScannerScalingStep(this, typeof(Controls.SlideScannerCalibrationScalingStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepScalingOrientation", "Scaling calibration"));
            AddStep(this.scalingStep);

            if (this.Devices != null && this.Devices.FluoCamera != null)
            {
                this.shadingStep = new SlideScannerFluoShadingStep(this, typeof(Controls.SlideScannerFlouShadingStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepFluoShading", "Fluorescence calibration"));
                AddStep(shadingStep);
            }

            this.colorStep = new SlideScannerColorCalibrationStep(this, typeof(Controls.SlideScannerCalibrationColorStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepColor", "Color calibration"));
            AddStep(colorStep);

            this.finishStep = new SlideScannerFinishStep(this, typeof(Controls.SlideScannerFinishStepControl), Localizer.Instance.GetString("SlideScannerCalibrationWizard_StepFinish", "Save calibration"));
            AddStep(finishStep);
        }

        private void MeasureRectangleDens(ImageDocument measureImage, ImageDocument displayImage, out double redGreenBlueMax)
        {
            // Measures the mean red, green and blue components in a fixed rectangle and returns
            // the largest mean, so the brightest channel drives the lamp search. Locking on this
            // serializes concurrent measurements. For a null image the output stays -1. ImgWidth
            // and ImgHeight are updated with the size of the measured image.
            Monitor.Enter(this);
            redGreenBlueMax = -1.0;
            if (measureImage != null)
            {
                // Only the first 2D plane of the split image is measured.
                ImageAccessorCollection imgList = measureImage.CreateAccessor().Split2d();
                ImageAccessor accGrey = imgList[0];

                Analyzer2dData anl2d = new Analyzer2dData();
                anl2d.SetImageSize(accGrey, 0);
                Primitives.Image2d imGrey = anl2d.AddImage("imGrey", accGrey, ImageComponent.Gray);
                Primitives.Image2d imRed = anl2d.AddImage("imRed", accGrey, ImageComponent.Red);
                Primitives.Image2d imGren = anl2d.AddImage("imGren", accGrey, ImageComponent.Green);
                Primitives.Image2d imBlue = anl2d.AddImage("imBlue", accGrey, ImageComponent.Blue);
                ImgHeight = imGrey.Height;
                ImgWidth = imGrey.Width;

                //New Position for Stage Sample Measure
                Region2d rect = new Region2d();
                // Rectangle position and size are fixed in pixels, 250 by 250 at (20, 20),
                // whatever the image size.
                double w = 250, h = 250;
                double Yw = 20, Ww = w, Xw = 20, Hw = h;
                rect.SetRectangle(Xw, Yw, Ww, Hw); //(Xw, Yw, Width, Height)
                anl2d.Measure.Region = rect;

                Measure2dIntensity msrRed, msrGren, msrBlue;
                msrRed = new Measure2dIntensity(imRed);
                msrGren = new Measure2dIntensity(imGren);
                msrBlue = new Measure2dIntensity(imBlue);
                msrRed.Region = rect;
                msrGren.Region = rect;
                msrBlue.Region = rect;

                double greenMaxGren = msrGren.IntensityMean();
                double redMaxRed = msrRed.IntensityMean();
                double blueMaxBlue = msrBlue.IntensityMean();
                double max = Math.Max(greenMaxGren, blueMaxBlue);
                redGreenBlueMax = Math.Max(max, redMaxRed);

                imGrey.Dispose();
                anl2d.Dispose();
                accGrey.Dispose();
                imgList.Dispose();
            }

            Monitor.Exit(this);
        }


        /// <summary>
        /// Measures the grey standard deviation in a band three quarters of the image wide and a
        /// quarter high, centered horizontally and starting at three eighths of the height; for a
        /// 2000 by 1000 image that is x 250, y 375, 1500 by 250. A dashed rectangle with the same
        /// bounds is created once on the display image's OnceScale layer, found by name on later
        /// calls and labeled with the value. A null measureImage leaves the output at 0.
        /// </summary>
        private void MeasureStdd(ImageDocument measureImage, ImageDocument displayImage, out double greyStdd)
        {
            greyStdd = 0;
            if (measureImage != null)
            {
                GraphicLayer targetLayer = displayImage.Metadata.Layers.EnsureLayer(GraphicLayerUsage.OnceScale.ToString());
                RectangleGraphics targetRect = targetLayer.Elements.FindName("MeasDensRectangle") as RectangleGraphics;

                if (targetRect == null)
                {
                    targetRect = new RectangleGraphics();
                    targetRect.Stroke = System.Windows.Media.Brushes.Chartreuse;
                    targetRect.Name = "MeasDensRectangle";
                    targetRect.LineDrawStyle = LineDrawStyle.Dash;
                    targetRect.Width = 5;
                    targetRect.EnableAndReturnCustomText(true);
                    targetRect.FontSize = 48;
                    targetRect.StrokeThickness = 5;
                    targetRect.IsMeasurementVisible = false;
                    targetRect.IsDisplayIdVisible = false;
                    targetRect.IsMovingEnabled = false;
                    targetRect.IsAnnotationVisible = false;
                    targetRect.MeasurementText = "";
                    targetRect.CanMeasureEnable = false;
                    targetLayer.Elements.Add(targetRect);
                }

                ImageAccessorCollection imgList = measureImage.CreateAccessor().Split2d();
                ImageAccessor accGrey = imgList[0];

                Analyzer2dData anl2d = new Analyzer2dData();
                anl2d.SetImageSize(accGrey, 0);
                Primitives.Image2d imGrey = anl2d.AddImage("imGrey", accGrey, ImageComponent.Gray);
                double imHeight = imGrey.Height;
                double imWidth = imGrey.Width;

                Region2d rect = new Region2d();
                double w = imWidth - imWidth / 4;
                double h = imHeight / 4;
                double y = (imHeight / 4 + imHeight / 8), x = (imWidth - w) / 2;

                rect.SetRectangle(x, y, w, h); //(Xw, Yw, Width, Height)
                targetRect.Left = x;
                targetRect.Top = y;
                targetRect.Width = w;
                targetRect.Height = h;
                anl2d.Measure.Region = rect;

                Measure2dIntensity msrGrey = new Measure2dIntensity();
                msrGrey.Region = rect;
                msrGrey.Image = imGrey;

                greyStdd = msrGrey.IntensityStd();
                targetRect.EnableAndReturnCustomText(true)?.TextFormat = "Stdd Max :" + greyStdd.ToString("####0.00");

                imGrey.Dispose();
                anl2d.Dispose();
                accGrey.Dispose();
                imgList.Dispose();
            }
        }

        /// <summary>
        /// Wraps the image in a new document container built from the UI template registered under
        /// HardwareContextId and marks it active. Returns false without touching the container for
        /// a null image or when the template is missing. Each call replaces the previous container,
        /// so observers see DocumentContainer become null and then the new one.
        /// </summary>
        public bool SetImageDocument(ImageDocument image)
        {
            if (image == null)
            {
                return false;
            }

            UIDocumentWindowTemplate template;
            try
            {
                template = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates[HardwareContextId];
            }
            catch (KeyNotFoundException)
            {
                return false;
            }

            if (this.DocumentContainer != null)
            {
                this.DocumentContainer = null;
            }

            this.DocumentContainer = new DocumentContainer(image, template);
            this.DocumentContainer.ActiveState = DocumentContainer.DocumentActiveState.IsActive;
            return true;
        }


        private void showParfocalValues()
        {
            int count = Devices.ObjectiveChanger.Configuration.ChangerElements.Count;
            foreach (SlideScannerOpticalData optic in this.OpticArray)
            {
            }
        }

        #endregion

        #region Implementation of IHardwareContextDelegate

        void IHardwareContextDelegate.ActiveStateChanged(bool newState)
        {
            // nothing to do here
        }

        /// <summary>
        /// Always yields, so another hardware context may take over the hardware while the wizard
        /// is open.
        /// </summary>
        bool IHardwareContextDelegate.CanReleaseTo(HardwareContext newContext)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Delegate attached to the objective changer's ActualPositionSettled event in
        /// InitializeHardware. The value it holds at that moment is what gets subscribed; later
        /// assignments do not change the subscription.
        /// </summary>
        public EventHandler<EventArgs> ObjectiveChanger_ActualPositionSettled { get; set; }
    }
}
