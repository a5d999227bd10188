/*
 * Drives a multi-step calibration wizard for a grid illumination module. On initialization it
 * readies the device wrapper, claims a hardware context, restores the last focus ROI rectangle
 * from settings and switches the module's live and acquisition modes to raw. Pages then call into
 * it to show the camera's live document or a frozen clone of it, to snapshot the microscope's
 * changer positions and compare later states against that snapshot, to reconfigure the camera, and
 * to drive the grid to an out-of-focus position. The focus ROI is one rectangle in the view's
 * overlay, cached in a field and mirrored into a detached saved copy. That copy survives document
 * switches and is written back to settings on close, when the camera setting and normal
 * calibration mode are restored and the context is released.
 */
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.ApoTome.ViewModels;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Represents a wizard for calibrating the ApoTome.
    /// 
    /// This is the main class of the ApoTome calibration process.
    /// It stores all common properties and uses the implemented
    /// window pages.
    /// </summary>
    public class ApoTomeWizard : WizardBase, IHardwareContextDelegate
    {
        #region Constants

        internal const int FullScanFocusStepSize = 10;
        internal const int LocalScanHalfFocusRange = 10;
        internal const int LocalScanFocusStepSize = 2;

        internal const int FullScanHalfPhaseRange = 200;
        internal const int FullScanPhaseStepSize = 25;
        internal const int LocalScanHalfPhaseRange = 50;
        internal const int LocalScanPhaseStepSize = 10;

        internal const int FocusSliderSmallStep = 2;
        internal const int FocusSliderLargeStep = 10;
        internal const int PhaseSliderSmallStep = 10;
        internal const int PhaseSliderLargeStep = 25;

        /// <summary>
        /// Wavelength threshold used by MoveGridOutOfFocus: an emission or LED wavelength up to and
        /// including 500 moves the grid to position 1, anything above it to position 256.
        /// </summary>
        internal const double SplitWavelength = 500.0;

        #endregion


        #region Private Fields

        /// <summary>
        /// Settings section under which LoadParameters and SaveParameters keep the focus ROI's
        /// left, top, width and height.
        /// </summary>
        private const string InitializationIdentifier = "ApoTomeWizard";

        /// <summary>
        /// Frozen clone of a live frame, created by SetDifferenceDocument; unlike the live document
        /// it does not change when new frames arrive.
        /// </summary>
        private ImageDocument differenceImageDocument = null;
        private LiveImageDocument liveImageDocument = null;

        /// <summary>
        /// Pairs the currently shown document with its template; SetDocument replaces it and
        /// ResetDocument closes it.
        /// </summary>
        private DocumentContainer documentContainer = null;
        private UIDocumentWindowTemplate documentTemplate = null;

        /// <summary>
        /// View model of the shown image; its overlay holds the layer from which the focus ROI is
        /// read and into which a new one is inserted.
        /// </summary>
        private Image2dViewModel image2dView = null;

        private ParameterCollectionGroup calibrationParameters = null;

        private ApoTomeViewModel apoTomeViewModel = null;
        private ApoTomeProcessingViewModel apoTomeProcessingViewModel = null;

        /// <summary>
        /// Cached focus ROI living in the current view's overlay; cleared whenever the view or
        /// document changes, so the next FocusRoi read searches the overlay again.
        /// </summary>
        private RectRoiGraphics focusRoi = null;
        /// <summary>
        /// Detached copy of the ROI rectangle that belongs to no overlay, so it survives document
        /// switches and is reapplied by FindFocusRoi to the next ROI it finds or creates.
        /// </summary>
        private RectRoiGraphics savedFocusRoi = null;
        /// <summary>
        /// Set once AdjustFocusRoi has validated the ROI; nothing shown resets it after
        /// construction, so the size check runs at most once per wizard instance.
        /// </summary>
        private bool isFocusRoiAdjusted = false;

        /// <summary>
        /// Both document kinds use the same template name, so the live and difference views are
        /// built from one template configuration.
        /// </summary>
        private const string TemplateNameForLiveImage = "ApoTomeCalibration";
        private const string TemplateNameForDifferenceImage = "ApoTomeCalibration";

        /// <summary>
        /// Wrapper around the devices the wizard needs; InitializeCore calls its Initialize before
        /// any device is used.
        /// </summary>
        private ApoTomeWizardDevices devices = new ApoTomeWizardDevices();
        /// <summary>
        /// Claimed from the hardware allocator during initialization, then released, disposed and
        /// cleared when the wizard closes.
        /// </summary>
        private HardwareContext hardwareContext;
        /// <summary>
        /// Baseline for CheckCurrentAgainstSavedDevicesState; the Save methods replace it as a
        /// whole rather than updating single fields.
        /// </summary>
        private ApoTomeDevicesState savedDevicesState = new ApoTomeDevicesState();
        #endregion


        #region Constructor

        /// <summary>
        /// Create a new instance of <see cref="ApoTomeWizard"/>.
        /// </summary>
        /// <param name="mainControl">Gets the main UI control of the wizard.</param>
        /// <param name="title">Gets the title of the wizard.</param>
        public ApoTomeWizard(Type mainControl, string title)
            : base(mainControl, title)
        {
            // Each new wizard starts with an unadjusted ROI, so the first AdjustFocusRoi call
            // validates whatever geometry the ROI has.
            isFocusRoiAdjusted = false;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// True for the grid-focus variant, which is the only one that OnWizardClosed offers to
        /// repeat.
        /// </summary>
        public bool IsFocusWizard
        {
            get { return this.WizardType == ApoTomeWizardType.GridFocus; }
        }

        /// <summary>
        /// True for the full-phase variant, which also gets the factory-default check in
        /// CheckDevicesState and a fixed out-of-focus position.
        /// </summary>
        public bool IsPhaseWizard
        {
            get { return this.WizardType == ApoTomeWizardType.FullPhase; }
        }
        /// <summary>
        /// Gets the containing document for the content.
        /// </summary>
        public DocumentContainer DocumentContainer
        {
            get { return this.documentContainer; }
            // A change notification is raised only when a different container is assigned, so
            // bound views rebuild only on real changes.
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
        /// Gets the wrapper of the required devices.
        /// </summary>
        public ApoTomeWizardDevices Devices
        {
            get { return this.devices; }
        }

        /// <summary>
        /// Gets the ViewModel of the ApoTome device.
        /// </summary>
        public ApoTomeViewModel ApoTomeViewModel
        {
            get
            {
                // Created on the first read once the device wrapper exposes the hardware; until
                // then the getter returns null and retries on later reads. After creation the
                // instance is cached and stays bound to that first hardware object.
                if ((this.apoTomeViewModel == null) && (this.devices.ApoTomeHardware != null))
                {
                    this.apoTomeViewModel = new ApoTomeViewModel();
                    this.apoTomeViewModel.Device = this.devices.ApoTomeHardware;
                }

                return this.apoTomeViewModel;
            }
        }

        /// <summary>
        /// Gets the ViewModel of the ApoTome processing device.
        /// </summary>
        public ApoTomeProcessingViewModel ApoTomeProcessingViewModel
        {
            get
            {
                // Same lazy pattern as ApoTomeViewModel, bound to the processing device; the
                // getter returns null while that device is absent.
                if ((this.apoTomeProcessingViewModel == null) && (this.devices.ApoTomeProcessing != null))
                {
                    this.apoTomeProcessingViewModel = new ApoTomeProcessingViewModel();
                    this.apoTomeProcessingViewModel.Device = this.devices.ApoTomeProcessing;
                }

                return this.apoTomeProcessingViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the camera setting to set the camera back after the calibration.
        /// </summary>
        public ParameterCollectionGroup EndSetting
        {
            // Camera parameters reapplied when the wizard closes; when null, OnWizardClosing
            // restores no camera setting.
            get;
            set;
        }

        /// <summary>
        /// Selects the calibration variant; CheckDevicesState, MoveGridOutOfFocus and
        /// OnWizardClosed branch on it.
        /// </summary>
        internal ApoTomeWizardType WizardType
        {
            get;
            set;
        }

        #endregion


        #region Internal Members

        internal Image2dViewModel Image2DView
        {
            get { return this.image2dView; }
            // A new view drops the cached ROI, because that ROI belongs to the old view's overlay.
            // FocusRoi is announced as changed so that bindings re-read it, which finds or creates
            // a ROI in the new overlay.
            set
            {
                if (this.image2dView != value)
                {
                    this.image2dView = value;
                    this.focusRoi = null;
                    this.OnPropertyChanged("Image2DView");
                    this.OnPropertyChanged("FocusRoi");
                }
            }
        }

        internal ImageDocument DifferenceImageDocument
        {
            get { return this.differenceImageDocument; }
            private set
            {
                if (this.differenceImageDocument != value)
                {
                    this.differenceImageDocument = value;
                    this.OnPropertyChanged("DifferenceImageDocument");
                }
            }
        }

        internal LiveImageDocument LiveImageDocument
        {
            get { return this.liveImageDocument; }
            private set
            {
                if (this.liveImageDocument != value)
                {
                    this.liveImageDocument = value;
                    this.OnPropertyChanged("LiveImageDocument");
                }
            }
        }

        /// <summary>
        /// Gets or sets the calibration parameters.
        /// </summary>
        internal ParameterCollectionGroup CalibrationParameters
        {
            get { return this.calibrationParameters; }
            set { this.calibrationParameters = value; }
        }

        /// <summary>
        /// Gets the <see cref="RectRoiGraphics" /> object.
        /// </summary>
        /// <returns>The <see cref="RectRoiGraphics" /> object or <see langword="null" /> if not found.</returns>
        internal RectRoiGraphics FocusRoi
        {
            get
            {
                // Reading this property has side effects through FindFocusRoi: it may prune the
                // overlay, create a ROI, apply the saved rectangle and run AdjustFocusRoi. When a
                // ROI is already cached it returns that ROI directly.
                FindFocusRoi(false);
                return this.focusRoi;
            }
        }

        #endregion


        #region Public Methods

        public void ResetLiveAndAcquisitionMode()
        {
            // Puts both the live and the acquisition mode of the processing device into raw; does
            // nothing when no processing device is present.
            if (devices.ApoTomeProcessing != null)
            {
                // Records whether either mode changed, so the hardware apply below is issued only
                // when something is different.
                bool setOba = false;
                if (devices.ApoTomeProcessing.ActualLiveMode != ApoTomeAcquisitionMode.Raw)
                {
                    devices.ApoTomeProcessing.LiveMode = ApoTomeAcquisitionMode.Raw;
                    setOba = true;
                }
                if (devices.ApoTomeProcessing.ActualAcquisitionMode != ApoTomeAcquisitionMode.Raw)
                {
                    devices.ApoTomeProcessing.AcquisitionMode = ApoTomeAcquisitionMode.Raw;
                    setOba = true;
                }
                if (setOba)
                {
                    // The apply-parameters function runs asynchronously, so this method returns
                    // before the hardware has switched modes.
                    devices.ApoTomeProcessing.Apply();
                    ApplyParametersFunction function = devices.ApoTomeProcessing.GetApplyParametersFunction(false);
                    function.ExecuteAsync();
                }
            }
        }

        public InitializeWizardResult SetNoDocument()
        {
            // Clears the live document and closes the shown container, leaving the wizard without
            // a view; always reports success.
            this.LiveImageDocument = null;
            this.ResetDocument();
            return new InitializeWizardResult();
        }

        public InitializeWizardResult SetCameraDocument()
        {
            // Shows the camera's own live document; returns NotAccepted when the camera provides
            // none.
            this.LiveImageDocument = devices.Camera.LiveImageDocument;
            if (this.liveImageDocument == null)
            {
                return new InitializeWizardResult(WizardCallerHint.NotAccepted, "Live image document could not be obtained.");
            }
            this.SetDocument(TemplateNameForLiveImage, this.liveImageDocument);
            return new InitializeWizardResult();
        }

        public InitializeWizardResult SetDifferenceDocument()
        {

            // We need the live document only to get ist image data, so we obtain it temporarily:
            if (this.liveImageDocument == null)
            {
                // The live document is fetched only when none is held yet, so a document obtained
                // by an earlier SetCameraDocument call is reused.
                this.LiveImageDocument = devices.Camera.LiveImageDocument;
            }
            if (this.liveImageDocument == null)
            {
                return new InitializeWizardResult(WizardCallerHint.NotAccepted, "Live image document could not be obtained.");
            }
            if (this.differenceImageDocument == null)
            {
                this.DifferenceImageDocument = new ImageDocument();
            }

            // We clone the live image document and create a new image document from it (instead of using the live image document as the difference image document)
            // to make sure, that the document measures are correctly acquired.
            // No folllowing update to the live image document will modify our new difference image document. 

            this.DifferenceImageDocument = this.liveImageDocument.Clone();
            this.SetDocument(TemplateNameForDifferenceImage, this.differenceImageDocument);
            return new InitializeWizardResult();
        }

        public void SaveCurrentDevicesState()
        {
            // Takes the microscope's current parameter state as the baseline for later
            // CheckCurrentAgainstSavedDevicesState calls.
            savedDevicesState = GetActualDevicesState();
        }
        public void SaveTrackDevicesState(HardwareSetting beforeExperimentSetting, HardwareSetting beforeTrackSetting)
        {
            // The baseline merges the current state with the given experiment and track settings;
            // either setting may be null.
            savedDevicesState = GetTrackDevicesState(beforeExperimentSetting, beforeTrackSetting);
        }

        /// <summary>
        /// Checks whether devices (and especially the ApoTom devices) are unchainged
        /// compared to the devices state, which was remembered.
        /// </summary>
        /// <returns>ApoTome wizard result: whether the check was successful and with what message.</returns>
        public ApoTomeWizardResult CheckCurrentAgainstSavedDevicesState()
        {
            // Compares the current state with the baseline field by field in a fixed order and
            // returns a warning for the first difference, so each call reports at most one
            // problem. Zoom and LED count are compared only when those devices are available; all
            // other fields are always compared.
            ApoTomeDevicesState state = GetActualDevicesState();

            if (devices.IsZoomAvailable)
            {
                // For example, a saved zoom position of 2.0 against a current 2.5 returns the zoom
                // warning, and no later field is examined.
                bool warning = savedDevicesState.ZoomPosition != state.ZoomPosition;
                if (warning)
                {
                    return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                                   "ApoTomeWizard_WarningWEGAZoomChanged",
                                                   "You must not change the microscope zoom during calibration. Please correct the settings or restart the wizard from step 1.");
                }
            }

            if (devices.IsColibriAvailable)
            {
                bool warning = savedDevicesState.LedEnabledCount != state.LedEnabledCount;
                if (warning)
                {
                    return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                                   "ApoTomeWizard_WarningColibriChannelsChanged",
                                                   "You must not change the Colibri channels during calibration. Please correct the settings or restart the wizard from step 1.");
                }
            }

            bool warningObjective = savedDevicesState.ObjectivePosition != state.ObjectivePosition;
            if (warningObjective)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningObjectiveChanged",
                                               "You must not change the objective during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningReflector = savedDevicesState.ReflectorPosition != state.ReflectorPosition;
            if (warningReflector)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningReflectorChanged",
                                               "You must not change the reflector during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningExtFilter = savedDevicesState.ExternalFilterPosition != state.ExternalFilterPosition;
            if (warningExtFilter)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningExternalFilterChanged",
                                               "You must not change the external filter during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningFilter1 = savedDevicesState.Filter1Position != state.Filter1Position;
            if (warningFilter1)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningFilter1Changed",
                                               "You must not change the filter 1 during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningFilter2 = savedDevicesState.Filter2Position != state.Filter2Position;
            if (warningFilter2)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningFilter2Changed",
                                               "You must not change the filter 2 during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningSutterDG4 = savedDevicesState.SutterDG4Position != state.SutterDG4Position;
            if (warningSutterDG4)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningSutterDG4Changed",
                                               "You must not change the Sutter Lambda DG excitation filter during calibration. Please correct the settings or restart the wizard from step 1.");
            }

            bool warningGenericCamera = savedDevicesState.GenericCamera != state.GenericCamera;
            if (warningGenericCamera)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningGenericCameraChanged",
                                               "You must not change the generic camera of the ApoTome during calibration. Please revert to the start conditions or restart the wizard from step 1.");
            }

            bool warningOptovar = savedDevicesState.OptovarPosition != state.OptovarPosition;
            if (warningOptovar)
            {
                return new ApoTomeWizardResult(ApoTomeWizardStatus.Warning,
                                               "ApoTomeWizard_WarningOptovarMagnificationChanged",
                                               "You must not change the optovar magnification during calibration. Please revert to the start conditions or restart the wizard from step 1.");
            }

            // A parameterless result means every compared field matched the baseline.
            return new ApoTomeWizardResult();
        }

        /// <summary>
        /// Checks whether the actual devices state is fit for calibration.
        /// </summary>
        /// <returns>ApoTome wizard result: whether the check was successful and with what message.</returns>
        public ApoTomeWizardResult CheckDevicesState(ApoTomeDevicesState devicesState)
        {
            // The checks run in this order and the first failing one returns. Errors and warnings
            // are interleaved, so the status returned depends on which problem comes first.
            if (devicesState.Grid == ApoTomeGrid.Undefined)
            {
                return new ApoTomeWizardResult(
                    ApoTomeWizardStatus.Error,
                    "ApoTomeWizard_ErrorNoGrid",
                    "There is no ApoTome grid in use. The wizard cannot continue.");
            }

            // Position 0 counts as no objective; the zoom check below relies on this and treats
            // positions as 1-based.
            if (devicesState.ObjectivePosition == 0)
            {
                return new ApoTomeWizardResult(
                    ApoTomeWizardStatus.Error,
                    "ApoTomeWizard_ErrorNoObjective",
                    "There is objctive in use. The wizard cannot continue.");
            }

            if (devicesState.ReflectorPosition == 0)
            {
                return new ApoTomeWizardResult(
                    ApoTomeWizardStatus.Error,
                    "ApoTomeWizard_ErrorNoReflector",
                    "There is no reflector in use. The wizard cannot continue.");
            }

            if (devicesState.GenericCamera == string.Empty)
            {
                return new ApoTomeWizardResult(
                    ApoTomeWizardStatus.Error,
                    "ApoTomeWizard_ErrorNoGenericCamera",
                    "There is no camera assigned to the ApoTome. The wizard cannot continue.");
            }

            // Only 0 or 1 enabled LEDs pass; two enabled LEDs return a warning.
            if (devicesState.LedEnabledCount > 1)
            {
                return new ApoTomeWizardResult(
                    ApoTomeWizardStatus.Warning,
                    "ApoTomeWizard_WarningColibriLEDCount",
                    "There must not be more than one Colibri LED active.");
            }

            // Only the full-phase variant checks the grid's factory default. Because of rounding,
            // a stored 4000.4 gives 4000 and passes, while 4000.5 gives 4001 and warns. A grid
            // missing from the configuration yields 0 and passes.
            if (this.WizardType == ApoTomeWizardType.FullPhase)
            {
                int factoryDefault = this.GetActualFullPhaseFactoryDefault();
                if (factoryDefault > 4000)
                {
                    return new ApoTomeWizardResult(
                        ApoTomeWizardStatus.Warning,
                        "ApoTomeWizard_WarningGridCannotBeCalibrated",
                        "It is not possible to calibrate the full phase with the actual grid. Please choose one of the other grids.");
                }
            }

            if (devices.Zoom != null)
            {
                // Any failure while resolving the magnification or click-stop index lands in the
                // catch and is reported as not on a click stop, as is a negative index from the
                // calculator. Examples are a null configuration or an out-of-range position.
                int idx = -1;
                try
                {
                    int ocp = devicesState.ObjectivePosition;
                    ChangerConfiguration objCnf = devices.ObjectiveChanger.Configuration;
                    // Objective positions are 1-based and the element list is 0-based, so position
                    // 3 reads element 2.
                    ObjectiveConfiguration obj = objCnf.ChangerElements[ocp - 1] as ObjectiveConfiguration;
                    double mag = obj.Magnification;
                    double zpos = devicesState.ZoomPosition;
                    ApoTomeClickStopCalculator calc = new ApoTomeClickStopCalculator(devices.ApoTomeHardware.Configuration.ClickStopInfo);
                    idx = calc.GetClickStopIndexFromZoomPositionAndObjectiveMagnification(zpos, mag);
                }
                catch
                {
                    idx = -1;
                }
                if (idx < 0)
                {
                    return new ApoTomeWizardResult(
                        ApoTomeWizardStatus.Warning,
                        "ApoTomeWizard_WarningWegaZoomNotOnClickStopPosition",
                        "The microscope zoom must be on a valid click-stop-position.");
                }
            }

            // Position 0 skips the optovar check entirely.
            if (devicesState.OptovarPosition != 0)
            {
                // The value defaults to 1, so a missing changer, a position outside the element
                // list or an unmounted element passes. For example, a mounted element with
                // magnification 1.6 returns the error, while the same element unmounted passes.
                double opm = 1;
                if (devices.Optovar != null)
                {
                    int opp = devicesState.OptovarPosition - 1;
                    ChangerConfiguration opc = devices.Optovar.Configuration;
                    if (opc != null && opc.ChangerElements != null && opp >= 0 && opp < opc.ChangerElements.Count)
                    {
                        OptovarConfiguration op = opc.ChangerElements[opp] as OptovarConfiguration;
                        if (op != null && op.IsMounted)
                        {
                            opm = op.Magnification;
                        }
                    }
                }
                if (opm != 1.0)
                {
                    return new ApoTomeWizardResult(
                        ApoTomeWizardStatus.Error,
                        "ApoTomeWizard_WarningUnsupportedOptovar",
                        "You cannot use the ApoTome with an Optovar magnification other than 1.0x. Please revert to the start conditions or restart the wizard from step 1.");
                }
            }

            if (devices.Camera != null)
            {
                CameraConfiguration config = devices.Camera.Configuration;
                ParameterCollectionGroup pcg = devices.Camera.ActualParameterGroup;
            }

            // Reaching this point means every check passed.
            return new ApoTomeWizardResult();
        }

        /// <summary>
        /// Saves the current devices state and checks whether devices (and especially the ApoTom devices)
        /// are unchainged compared to the devices state from the beginning of the wizard.
        /// </summary>
        /// <returns>ApoTome wizard result: whether the check was successful and with what message.</returns>
        public ApoTomeWizardResult SaveAndCheckCurrentDevicesState()
        {
            // The snapshot is saved first, so the check runs on fresh data, and that snapshot also
            // becomes the baseline for later comparisons.
            this.SaveCurrentDevicesState();
            return CheckDevicesState(savedDevicesState);
        }

        /// <summary>
        /// Saves the current devices state and the track config state
        /// and checks whether devices (and especially the ApoTom devices)
        /// are delivering the expected state.
        /// </summary>
        /// <param name="beforeExperimentSetting">The Hardware Settings that belongs to the experiment settings.</param>
        /// <param name="beforeTrackSetting">The Hardware Settings that belongs to the actual Track</param>
        /// <returns>ApoTome wizard result: whether the check was successful and with what message.</returns>
        public ApoTomeWizardResult SaveAndCheckTrackDevicesState(HardwareSetting beforeExperimentSetting, HardwareSetting beforeTrackSetting)
        {
            // Same as SaveAndCheckCurrentDevicesState, except that the baseline also includes the
            // experiment and track settings.
            this.SaveTrackDevicesState(beforeExperimentSetting, beforeTrackSetting);
            return CheckDevicesState(savedDevicesState);
        }

        /// <summary>
        /// Checks whether devices (and especially the ApoTom devices) are unchainged
        /// compared to the devices state at time of the last call to DeviceStateManager.SaveCurrentDevicesState(),
        /// and in case they are not, warns the user about this.
        /// </summary>
        /// <returns>An instance of <see cref="EndWizardStepResult"/>.</returns>
        public EndWizardStepResult CheckCurrentAgainstSavedDevicesStateAndWarn()
        {
            ApoTomeWizardResult result = this.CheckCurrentAgainstSavedDevicesState();
            // A non-normal result becomes an entry in the local event log rather than a dialog.
            if (result.Status != ApoTomeWizardStatus.Normal)
            {
                // Any status other than Warning is logged as an error.
                UserInformationType type = result.Status == ApoTomeWizardStatus.Warning
                                               ? UserInformationType.Warning
                                               : UserInformationType.Error;
                UserInformation info = new UserInformation(type, result.Message);
                LocalEventLog.Instance.Add(info);
                // A detected change returns a result constructed with true, while an unchanged
                // setup returns the default result.
                return new EndWizardStepResult(true);
            }
            return new EndWizardStepResult();
        }

        #endregion


        #region Focus ROI Handling

        /// <summary>
        /// Saves the data of the current FocusRoiB into the saved FocusRoi
        /// and does nothing in case FocusRoiB is 'null'.
        /// </summary>
        public void SaveFocusRoi()
        {
            // Without a current ROI there is nothing to copy, and the previous saved rectangle is
            // kept as it is.
            if (this.focusRoi == null)
            {
                return;
            }
            // The existing saved object is reused, so only its rectangle is overwritten.
            if (savedFocusRoi == null)
            {
                savedFocusRoi = new RectRoiGraphics();
            }
            // Values are copied rather than the reference, so later edits to the overlay ROI do
            // not move the saved rectangle until the next save.
            savedFocusRoi.SetRectangle(this.focusRoi.Left, this.focusRoi.Top, this.focusRoi.Width, this.focusRoi.Height);
            log.DebugFormat(this.ToString() + "[SaveFocusRoi] from current ({0}, {1}) {2} x {3}", savedFocusRoi.Left,
                            savedFocusRoi.Top, savedFocusRoi.Width, savedFocusRoi.Height);
        }


        public void UpdateFocusRoiFromImage()
        {
            // Needs a ROI from an earlier search; the method re-reads the overlay after the user
            // may have edited or replaced the ROI, then saves its rectangle.
            if (this.focusRoi == null)
            {
                return;
            }
            GraphicLayer layer = this.image2dView.Overlay.Layers.EnsureLayer(default(GraphicLayerUsage));
            GraphicElementCollection graphicList = layer.Elements;
            // Removes the oldest elements until at most one remains, so the most recently added
            // graphic survives; with three elements, the first two are removed.
            while (graphicList.Count >= 2)
            {
                graphicList.RemoveAt(0);
            }
            // Adopts the single remaining element. If it is not a rectangle ROI, the cache becomes
            // null and nothing is saved. With an empty layer the loop does nothing, and the
            // previous ROI is kept and saved.
            foreach (GraphicElement tmp in graphicList)
            {
                this.focusRoi = tmp as RectRoiGraphics;
                break;
            }
            if (this.focusRoi == null)
            {
                return;
            }
            log.Debug(this.ToString() + "[UpdateFocusRoiFromImage] ...done");
            this.SaveFocusRoi();
        }


        #endregion


        #region Move grid out of focus

        public void MoveGridOutOfFocus()
        {
            // Picks a grid focus position at one end of the range and sends it to hardware.
            double wavelength = -1;
            double position = -1;

            // The loop runs once and acts as a block whose breaks skip the remaining rules. The
            // rules are tried in order: full-phase mode, the current focus position, a single-band
            // reflector's emission, then the first enabled LED.
            while (position < 0)
            {
                if (this.WizardType == ApoTomeWizardType.FullPhase)
                {
                    // The full-phase variant always uses 256, whatever the optics.
                    position = 256;
                    break;
                }
                // As the 'actual' properties take the 'desired' values during
                // calibration we use them to derive the resulting position.
                double focusPosition = this.devices.ApoTomeHardware.ActualFocusPosition;
                if ((focusPosition >= 1) && (focusPosition <= 256))
                {
                    // Jumps to the opposite end of 1 to 256: a current 100 gives 256 and a current
                    // 200 gives 1. Since 128.5 is the midpoint, 128 goes to 256 and 129 goes to 1.
                    position = focusPosition < 128.5 ? 256 : 1;
                    break;
                }
                if ((this.devices.ReflectorChanger != null) && (this.devices.ReflectorChanger != null))
                {
                    ChangerConfiguration refChanger = this.devices.ReflectorChanger.Configuration;
                    int refPos = this.devices.ReflectorChanger.ActualPosition;
                    // Changer positions are 1-based, and only a mounted element of reflector type
                    // in that slot is considered.
                    if ((refPos >= 1) && refChanger.ChangerElements[refPos - 1].IsMounted && (refChanger.ChangerElements[refPos - 1].Type == ChangerElementType.Reflector))
                    {
                        ReflectorConfiguration refConf = refChanger.ChangerElements[refPos - 1] as ReflectorConfiguration;
                        if (refConf != null)
                        {
                            System.Collections.ObjectModel.Collection<ReflectorWavelengthArea> areas = refConf.WavelengthAreas;
                            // Only a reflector with exactly one wavelength area decides: an
                            // estimated emission of 520 gives 256 and 480 gives 1. Reflectors with
                            // several areas fall through to the LED rule.
                            if ((areas != null) && (areas.Count == 1))
                            {
                                wavelength = areas[0].EstimatedEmission;
                                position = (wavelength <= SplitWavelength) ? 1 : 256;
                                break;
                            }
                        }
                    }
                }
                if (position < 0 && this.devices.Colibri != null)
                {
                    ColibriConfiguration colConf = devices.Colibri.Configuration;
                    if (colConf == null)
                    {
                        break;
                    }
                    LEDConfiguration led = null;
                    // The first enabled LED in the order 1 to 4 decides, so with LEDs 2 and 3
                    // enabled, only LED 2's wavelength is used.
                    if (this.devices.Colibri.ActualIsLED1Enabled)
                    {
                        led = colConf.LED1;
                    }
                    else if (this.devices.Colibri.ActualIsLED2Enabled)
                    {
                        led = colConf.LED2;
                    }
                    else if (this.devices.Colibri.ActualIsLED3Enabled)
                    {
                        led = colConf.LED3;
                    }
                    else if (this.devices.Colibri.ActualIsLED4Enabled)
                    {
                        led = colConf.LED4;
                    }
                    // With no enabled LED, or no configuration, the position stays unset.
                    if (led == null)
                    {
                        break;
                    }
                    wavelength = led.Wavelength;
                    position = (wavelength <= SplitWavelength) ? 1 : 256;
                }
                break;
            }
            // When no rule produced a position, 256 is used, so the value sent below is always
            // positive.
            if (position <= 0)
            {
                position = 256;
            }

            if (position > 0)
            {
                // The apply function runs asynchronously, so the grid may still be moving when
                // this method returns.
                this.devices.ApoTomeHardware.FocusPosition = position;
                // As the 'actual' properties take the 'desired' values during
                // calibration we don't have to read the 'actual' property here again.

                ApplyParametersFunction function = this.devices.ApoTomeHardware.GetApplyParametersFunction(false);
                function.ExecuteAsync();
            }
        }

        #endregion

        #region Active camera

        public void ApplyCamera()
        {
            // Sends the camera's parameters to hardware asynchronously; the SetCamera methods
            // below only set camera properties and issue no apply themselves.
            ApplyParametersFunction function = this.devices.Camera.GetApplyParametersFunction(false);
            function.ExecuteAsync();
        }

        #endregion

        #region Change Camera-Mode

        public void SetCameraAutoexposureOff()
        {
            // Auto exposure is turned off only when the camera supports it and it is on; other
            // cameras are left untouched.
            bool isAvailable = this.devices.Camera.IsAutoExposureAvailable;
            if (isAvailable == true)
            {
                bool isActivated = this.devices.Camera.IsAutoExposure;
                if (isActivated == true)
                {
                    this.devices.Camera.IsAutoExposure = false;
                }
            }
        }

        public void SetCameraMonochromeMode()
        {
            // Switches to monochrome only when colour mode is available and enabled.
            if (this.devices.Camera.IsColorModeAvailable && this.devices.Camera.IsColorModeEnabled)
            {
                this.devices.Camera.ColorMode = 0; // 0 := Monochrome
            }
        }

        public void SetCameraLiveSpeedSlow()
        {
            // Writes the property only when the feature exists and the value is not already 0,
            // which avoids needless parameter changes; the next two methods follow the same
            // pattern.
            if (this.devices.Camera.IsLiveSpeedAvailable && (this.devices.Camera.LiveSpeed != 0))
            {
                this.devices.Camera.LiveSpeed = 0; // 0 = Enhanced
            }
        }

        public void SetCameraLiveFullFrame()
        {
            // The frame is anchored at the origin with the maximum frame's size, whatever that
            // frame's own offset: a 2048 by 1536 maximum gives (0, 0, 2048, 1536).
            if (this.devices.Camera.IsFrameAvailable)
            {
                Rect fr = this.devices.Camera.MaxFrameRect;
                this.devices.Camera.FrameRectangle = new Rect(0, 0, fr.Width, fr.Height);
            }
        }

        public void SetCameraResolutionOriginal()
        {
            if (this.devices.Camera.IsResolutionAvailable && (this.devices.Camera.Resolution != 0))
            {
                this.devices.Camera.Resolution = 0; // 0 := Original
            }
        }

        public void SetCameraBinningOff()
        {
            if (this.devices.Camera.IsBinningAvailable && (this.devices.Camera.BinningEntry != 0))
            {
                this.devices.Camera.BinningEntry = 0;
            }
        }

        #endregion

        #region hardware context callback

        /// <summary>
        /// Required by the hardware context delegate interface; activation changes need no handling
        /// here.
        /// </summary>
        public void ActiveStateChanged(bool newState)
        {

        }

        public bool CanReleaseTo(HardwareContext newContext)
        {
            // Returns false for every context passed in.
            return false;
        }

        #endregion

        #region Tools

        internal void CheckAndWarnSliderReady()
        {
            // Only logs an error message when the slider is not ready; it neither waits nor blocks
            // the step.
            bool sliderReady = this.devices.ApoTomeHardware.ActualSliderReady;
            if (sliderReady == false)
            {
                UserInformationType type = UserInformationType.Error;
                UserInformation info = new UserInformation(type, "Please push the ApoTome slider in the grid position now.");
                LocalEventLog.Instance.Add(info);
            }
        }

        internal void FindFocusRoi(bool force)
        {
            // With force set, the cached ROI is discarded and the overlay is searched again.
            // Otherwise a cached ROI is returned as is.
            if (force == true)
            {
                this.focusRoi = null;
            }

            if (this.focusRoi != null)
            {
                return;
            }

            // Find or create focus ROI.

            GraphicLayer layer = this.image2dView.Overlay.Layers.EnsureLayer(default(GraphicLayerUsage));
            GraphicElementCollection elements = layer.Elements;
            // Keeps only the newest graphic, as UpdateFocusRoiFromImage does, so the layer holds
            // at most one ROI before adoption.
            while (elements.Count >= 2)
            {
                elements.RemoveAt(0);
            }
            foreach (GraphicElement tmp in elements)
            {
                this.focusRoi = tmp as RectRoiGraphics;
                break;
            }
            // Covers both an empty layer and a remaining element of another type; in the second
            // case the new ROI is added beside that element.
            if (this.focusRoi == null)
            {
                this.focusRoi = new RectRoiGraphics();
                layer.Elements.Add(this.focusRoi);
                this.image2dView.IsFocusRoiEnabled = true;
                this.image2dView.IsFocusRoiVisible = true;
            }

            // A saved rectangle overrides whatever geometry the found or new ROI had, so a ROI
            // from a previous document or session is restored.
            if (this.savedFocusRoi != null)
            {
                log.DebugFormat(this.ToString() + "[FindFocusRoi] saved --> found ({0}, {1}) {2} x {3}", this.savedFocusRoi.Left, this.savedFocusRoi.Top, this.savedFocusRoi.Width, this.savedFocusRoi.Height);
                this.focusRoi.SetRectangle(this.savedFocusRoi.Left, this.savedFocusRoi.Top, this.savedFocusRoi.Width, this.savedFocusRoi.Height);
                this.AdjustFocusRoi();
                return;
            }
            log.DebugFormat(this.ToString() + "[FindFocusRoi] returns null !!!");
            // Without a saved rectangle, AdjustFocusRoi decides the geometry and replaces an
            // unsuitable one with a centred default.
            this.AdjustFocusRoi();
        }

        internal void AdjustFocusRoi()
        {
            // Validates the ROI against the image size and the grating orientation, at most once
            // per wizard. An unsuitable size is replaced by a centred default, a ROI past the
            // edges falls back to the whole image, and the result is saved.
            if ((this.focusRoi == null) || (this.isFocusRoiAdjusted == true))
            {
                return;
            }

            // Image oriented ROI and set rect to utilized range.

            // Retrieve document size (in pixels).
            ImageDocument imageDoc = this.documentContainer.Document as ImageDocument;
            // When the container holds no image document, the method returns without setting the
            // adjusted flag, so a later call tries again.
            if (imageDoc == null)
            {
                return;
            }
            ImageAccessor accessor = imageDoc.CreateAccessor();
            int sizeX = accessor.Bounds.SizeX;
            int sizeY = accessor.Bounds.SizeY;

            // Retrieve focus ROI width and height (in pixels).
            int roiWidth = (int)(this.FocusRoi.Width + 0.5);
            // Sizes are rounded to the nearest pixel, so a width of 95.5 becomes 96. Reading
            // FocusRoi here returns the already cached ROI, so FindFocusRoi's search is not
            // re-entered.
            int roiHeight = (int)(this.FocusRoi.Height + 0.5);

            ApoTomeGridOrientation gridOrientation = this.GetEffectiveImageGratingOrientation();
            // With vertical stripes the ROI must be narrow and tall: width from 5 to a fifth of
            // the image width, height from 5 to a third of the image height, and width below
            // height. On a 1920 by 1200 image the default is 96 by 240 at (912, 480).
            if (gridOrientation == ApoTomeGridOrientation.Vertical)
            {
                if ((roiWidth < 5) || (roiWidth > sizeX / 5) || (roiHeight < 5) || (roiHeight > sizeY / 3) || (roiWidth >= roiHeight))
                {
                    this.focusRoi.Left = 0;
                    this.focusRoi.Top = 0;
                    this.focusRoi.Width = sizeX / 20;
                    this.focusRoi.Height = sizeY / 5;
                    // Center ROI.
                    this.focusRoi.Left = (sizeX / 2) - (this.focusRoi.Width / 2);
                    this.focusRoi.Top = (sizeY / 2) - (this.focusRoi.Height / 2);
                }
            }
            else
            {
                // Otherwise the ROI must be wide and flat: at least 15 pixels each way and height
                // below width. The upper limits compare width with a third of the image height and
                // height with a fifth of the image width. On a 1920 by 1200 image the default is
                // 384 by 60 at (768, 570).
                if ((roiWidth < 15) || (roiWidth > sizeY / 3) || (roiHeight < 15) || (roiHeight > sizeX / 5) || (roiHeight >= roiWidth))
                {
                    this.focusRoi.Left = 0;
                    this.focusRoi.Top = 0;
                    this.focusRoi.Width = sizeX / 5;
                    this.focusRoi.Height = sizeY / 20;
                    // Center ROI.
                    this.focusRoi.Left = (sizeX / 2) - (this.focusRoi.Width / 2);
                    this.focusRoi.Top = (sizeY / 2) - (this.focusRoi.Height / 2);
                }
            }
            // Move and resize ROI if it is outside the document area.
            if ((this.focusRoi.Left < 0) || (this.focusRoi.Top < 0) || (this.focusRoi.Left + this.focusRoi.Width > sizeX) || (this.focusRoi.Top + this.focusRoi.Height > sizeY))
            {
                this.focusRoi.Left = 0;
                this.focusRoi.Top = 0;
                this.focusRoi.Width = sizeX;
                this.focusRoi.Height = sizeY;
            }

            // The flag is set before saving, so later FindFocusRoi calls keep the user's edits
            // instead of validating them again.
            this.isFocusRoiAdjusted = true;
            this.SaveFocusRoi();
        }

        /// <summary>
        /// The ApoTome orientation is normally applied at the image of the microscope chip.
        /// But there are cameras, which display the image rotated or mirrored, so that the image
        /// orientation does not match the orientation of the camera chip.
        /// So this method tells the effective orientation of the grating patterns on the final image.
        /// </summary>
        /// <returns>The gratin pattern orientation at the image</returns>
        internal ApoTomeGridOrientation GetEffectiveImageGratingOrientation()
        {
            // Starts from the configured orientation and swaps it when exactly one rotation source
            // is set: the camera orientation bit with value 4, or the configuration's rotated
            // flag. When both are set they cancel out; configured vertical with only the camera
            // bit set gives horizontal. Missing hardware, camera or configuration yields vertical.
            ApoTomeGridOrientation gridOrientation = ApoTomeGridOrientation.Vertical;
            if ((devices.ApoTomeHardware != null) && (devices.Camera != null))
            {
                ApoTomeConfiguration config = devices.ApoTomeHardware.Configuration;
                if (config != null)
                {
                    gridOrientation = config.GridOrientation;
                    bool configCamera90DegreeRotated = config.Camera90DegreeRotated;
                    int  cameraImageOrientation = devices.Camera.ImageOrientation;
                    bool cameraIsRotated = (cameraImageOrientation & 4) == 0 ? false : true;
                    if (cameraIsRotated ^ configCamera90DegreeRotated)
                    {
                        gridOrientation =
                            (gridOrientation == ApoTomeGridOrientation.Vertical) ?
                            ApoTomeGridOrientation.Horizontal : ApoTomeGridOrientation.Vertical;
                    }
                }
            }
            return gridOrientation;
        }

        /// <summary>
        /// Gets the factory default value for the phase of the actual grid at the image of the camera used 
        /// during the wizard. (based on the valuye from the apotome configuration xml file)
        /// </summary>
        /// <returns>The phase factory default value or 0 in case of an error.</returns>
        internal int GetActualFullPhaseFactoryDefault()
        {
            // Finds the current grid in the configured grid list and reads the factory default at
            // the same index, rounded half up, so 1250.5 gives 1251. Returns 0 when the grid or
            // the configuration is missing.
            int fullPhaseFactoryDefault = 0;
            if (devices.ApoTomeHardware != null)
            {
                ApoTomeGrid actualGrid = devices.ApoTomeHardware.ActualGrid;
                ApoTomeConfiguration config = devices.ApoTomeHardware.Configuration;
                if (config != null)
                {
                    ApoTomeGrid[] grids = config.Grids;
                    if (grids != null)
                    {
                        for (int i = 0; i < grids.Length; i++)
                        {
                            if (actualGrid == grids[i])
                            {
                                fullPhaseFactoryDefault = (int)(config.FullPhaseFactoryDefault[i] + 0.5);
                                break;
                            }
                        }
                    }
                }
            }
            return fullPhaseFactoryDefault;
        }

        /// <summary>
        /// Gets the grating period of the actual grid at the image of the camera used during this wizard.
        /// </summary>
        /// <returns>The grating period or 0 in case of an error.</returns>
        internal double GetActualLiveGratingPeriod()
        {
            // Returns 0 without hardware, camera or configuration. Otherwise it passes the stand
            // magnification, the current grid's line density and the camera's pixel distance to
            // the shared calculator, which derives the period.
            double gratingPeriod = 0;
            if ((devices.ApoTomeHardware == null) || (devices.Camera == null))
            {
                return gratingPeriod;
            }

            double standMagnification = 0;
            double pixelDistance = 0;  // [micrometer]
            double gridNumber = 0;    // [lines per mm]

            ApoTomeGrid actualGrid = devices.ApoTomeHardware.ActualGrid;
            ApoTomeConfiguration config = devices.ApoTomeHardware.Configuration;
            if (config != null)
            {
                standMagnification = config.StandMagnification;
            }
            else
            {
                return gratingPeriod;
            }

            ApoTomeGrid[] grids = config.Grids;
            double[] linesPerMm = config.GridLinesPerMillimeter;
            // The line density is found by index in parallel configuration arrays; a grid absent
            // from the list leaves it at 0, and that 0 is passed on unchanged.
            if ((grids != null) && (linesPerMm != null))
            {
                for (int i = 0; i < grids.Length; i++)
                {
                    if (grids[i] == actualGrid)
                    {
                        gridNumber = linesPerMm[i];
                        break;
                    }
                }
            }

            // Only the width component of the live pixel distances enters the calculation.
            pixelDistance = devices.Camera.LiveImagePixelDistances.Width;  // [micrometer] der target ROI-Bildgröße (z.B 1940 von 1948)

            double cameraMagnification = 1.0; // unbenutzt (== Optovar - ApoTome benutzt standard-0.5x-Adapter)
            pixelDistance *= cameraMagnification;

            gratingPeriod = ApoTomeGratingPeriodCalculator.GetGratingPeriod(gridNumber, standMagnification, pixelDistance);
            return gratingPeriod;
        }

        #endregion

        #region IWizardBase overrides

        protected override InitializeWizardResult InitializeCore()
        {
            // Each stage returns NotAccepted on failure: device setup first, then hardware
            // control; only then are the saved ROI loaded and the raw modes forced.
            InitializeWizardResult result = this.devices.Initialize();
            if (result.CallerHint == WizardCallerHint.NotAccepted)
            {
                return result;
            }

            // Get hardware control
            hardwareContext = new HardwareContext(this);
            // The wizard is passed as the context's delegate, so its ActiveStateChanged and
            // CanReleaseTo are the callbacks for this context.
            if ((hardwareContext == null) || !HardwareAllocator.Instance.TryActivate(hardwareContext))
            {
                return new InitializeWizardResult(WizardCallerHint.NotAccepted, "Could not gain hardware control.");
            }

            // Loads only the saved rectangle; the overlay ROI itself is found later, when a
            // document is shown.
            this.LoadParameters(InitializationSettings.Instance);

            // Shutdown live if necessary...
            this.ResetLiveAndAcquisitionMode();

            return new InitializeWizardResult();
        }

        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            if (EndSetting != null)
            {
                // The camera setting is restored through a service request named after the channel
                // setup step's type; it runs asynchronously and is not awaited.
                ServiceRequest request = new ServiceRequest(typeof(ApoTomeChannelSetupStep).Name, "ApplyParameterCollectionsSync", EndSetting);
                HardwareFunction function = new HardwareFunction(request);
                function.ExecuteAsync();
            }

            // The module returns to normal calibration mode on every close, whether cancelled or
            // not.
            this.devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.Normal;
            ApplyParametersFunction function2 = this.devices.ApoTomeHardware.GetApplyParametersFunction(false);
            function2.ExecuteAsync();

            if (hardwareContext != null)
            {
                // Release and disposal follow the restore requests issued above, and the field is
                // cleared so the context is not used again.
                HardwareAllocator.Instance.Release(hardwareContext);
                hardwareContext.Dispose();
                hardwareContext = null;
            }

            // Persists the ROI after hardware cleanup; SaveParameters prefers the current ROI over
            // the saved copy.
            this.SaveParameters(InitializationSettings.Instance);
            base.OnWizardClosing(closeOptions);
        }

        protected override void OnWizardClosed(WizardCloseOptions closeOptions)
        {
            // Live is stopped on every close, before any repeat question is asked.
            this.Devices.Camera.StopLive();
            this.OnPropertyChanged("IsLiveRunning");

            if (this.WizardType == ApoTomeWizardType.GridFocus)
            {
                // The repeat offer applies only to a grid-focus run that was not cancelled, and
                // only while the active context carries one of the two identifiers checked below.
                if (!closeOptions.WasCanceled)
                {
                    bool repeatQuestionLocate = false;
                    bool repeatQuestionAquisition = false;
                    HardwareContext context = HardwareAllocator.Instance.ActiveContext;
                    if (context != null)
                    {
                        // The first identifier leads to the question about another objective or
                        // channel, the second to the question about another channel only.
                        repeatQuestionLocate = (context.Id == "Immediate");
                        repeatQuestionAquisition = (context.Id == "Acquisition");
                        string message = string.Empty;
                        if (repeatQuestionLocate)
                        {
                            message = Localizer.Instance.GetString("ApoTomeWizard_RepeatGridWizardFromLocateQuestion", "Would you like to calibrate another objective or channel?");
                        }
                        if (repeatQuestionAquisition)
                        {
                            message = Localizer.Instance.GetString("ApoTomeWizard_RepeatGridWizardFromAcquisitionQuestion", "Would you like to calibrate another channel?");
                        }
                        // An empty message means neither identifier matched, so no dialog appears;
                        // only a Yes answer restarts the wizard.
                        if ((message != string.Empty)
                            && (ExtendedMessageBox.Show(message,
                                                       Localizer.Instance.GetString("ApoTomeWizard_RepeatGridWizardCaption", "ApoTome grid wizard"),
                                                        MessageBoxButton.YesNo, MessageBoxImage.Question)
                                == MessageBoxResult.Yes)
                            )
                        {
                            // The restart goes through the wizard attribute on this type; with no
                            // attribute or more than one, nothing is started.
                            Object[] attributeObjects = this.GetType().GetCustomAttributes(typeof(WizardAttribute), true);
                            if (attributeObjects.Length == 1)
                            {
                                ApplicationContext.Current.ShowWizard(((WizardAttribute)attributeObjects[0]).Key);
                            }
                        }
                    }
                }
            }

            base.OnWizardClosed(closeOptions);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Resets the document and view. 
        /// </summary>
        private void ResetDocument()
        {
            // The old container is closed before the references are dropped; clearing Image2DView
            // also clears the cached ROI.
            if (this.documentContainer != null)
            {
                this.documentContainer.Close(true);
            }
            this.Image2DView = null;
            this.DocumentContainer = null;
        }

        /// <summary>
        /// Sets the given document and view. 
        /// </summary>
        /// <param name="templateName">The name of the document template to be used.</param>
        /// <param name="imageDocument">The document to be set.</param>
        /// /// <returns>An <see cref="InitializeWizardResult"/>.</returns>
        private InitializeWizardResult SetDocument(string templateName, ImageDocument imageDocument)
        {
            // The old ROI belongs to the previous overlay, so the cache is cleared before the new
            // view is set.
            this.focusRoi = null;

            try
            {
                // An unknown template name raises KeyNotFoundException, which becomes a
                // NotAccepted result before the container is replaced.
                this.documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates[templateName];
            }
            catch (KeyNotFoundException)
            {
                return new InitializeWizardResult(WizardCallerHint.NotAccepted, "Document template could not be obtained.");

            }

            // Set the document.
            this.DocumentContainer = new DocumentContainer(imageDocument, this.documentTemplate);

            // Use the view
            this.Image2DView = this.documentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;

            // A missing viewer, or one of another type, gives null and a NotAccepted result; the
            // new container is already set at this point.
            if (this.image2dView == null)
            {
                return new InitializeWizardResult(WizardCallerHint.NotAccepted, "Live or difference image document could not be obtained.");
            }

            // The custom layer of the in-editing layer set is made active and visible and bound to
            // the investigation, and measuring is switched off on the overlay.
            this.image2dView.Overlay.LayersSource = GraphicLayersSource.InEditing;
            GraphicLayer layer = this.image2dView.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Custom);
            layer.LayerFlags |= GraphicLayerFlags.InvestigationBound;
            layer.Active = true;
            layer.Visibility = Visibility.Visible;
            this.image2dView.Overlay.IsMeasureEnabled = false;

            // Turn off the automatic measure lines.
            GraphicLayerCollection layers = this.image2dView.Overlay.Layers;
            if (layers != null)
            {
                GraphicLayer measureLayer = layers.EnsureLayer(GraphicLayerUsage.AutoMeasure);
                measureLayer.Visibility = Visibility.Hidden;
            }
            this.Image2DView.IsFocusRoiEnabled = true;
            this.Image2DView.IsFocusRoiVisible = true;

            imageDocument.SetModified();

            return new InitializeWizardResult();
        }

        private ApoTomeDevicesState GetActualDevicesState()
        {
            // Built from the device manager's complete current parameter group; the new instance
            // created first is replaced by the extracted state.
            ApoTomeDevicesState state = new ApoTomeDevicesState();

            // get the actual catalog (complete hardware setup) - ["Ereignisparameter.ParameterCollection"]
            ParameterCollectionGroup parameters = DeviceManager.Instance.GetActualParameterGroup();
            state = ApoTomeDevicesState.ExtractDevicesStateFromParameters(parameters);

            return state;
        }

        private ApoTomeDevicesState GetTrackDevicesState(HardwareSetting beforeExperimentSetting, HardwareSetting beforeTrackSetting)
        {
            // Starts empty and merges the current hardware state, then the experiment setting,
            // then the track setting, each only when given, so the track setting is merged last.
            ApoTomeDevicesState state = new ApoTomeDevicesState();


            ApoTomeDevicesState actual = this.GetActualDevicesState();
            state.Merge(actual);

            if (beforeExperimentSetting != null)
            {
                ParameterCollectionGroup pcg = beforeExperimentSetting.ParameterCollections;
                ApoTomeDevicesState expSett = ApoTomeDevicesState.ExtractDevicesStateFromParameters(pcg);
                state.Merge(expSett);
            }

            if (beforeTrackSetting != null)
            {
                ParameterCollectionGroup pcg = beforeTrackSetting.ParameterCollections;
                ApoTomeDevicesState trackSett = ApoTomeDevicesState.ExtractDevicesStateFromParameters(pcg);
                state.Merge(trackSett);

            }
            return state;
        }

        private void LoadParameters(IInitializationSettingsService initializationSettings)
        {
            // A missing key yields -1, so the ROI is restored only when all four values exist and
            // are non-negative. Left 100, top 50, width 96 and height 240 restore that rectangle,
            // while any -1 leaves the saved copy unchanged.
            int left = initializationSettings.GetValue(InitializationIdentifier, "FocusRoiLeft", -1);
            int top = initializationSettings.GetValue(InitializationIdentifier, "FocusRoiTop", -1);
            int width = initializationSettings.GetValue(InitializationIdentifier, "FocusRoiWidth", -1);
            int height = initializationSettings.GetValue(InitializationIdentifier, "FocusRoiHeight", -1);
            if ((left >= 0) && (top >= 0) && (width >= 0) && (height >= 0))
            {
                this.savedFocusRoi = new RectRoiGraphics();
                this.savedFocusRoi.SetRectangle(left, top, width, height);
            }
        }

        private void SaveParameters(IInitializationSettingsService initializationSettings)
        {
            // The current ROI takes precedence over the saved copy, and values are truncated to
            // whole pixels, so a width of 95.7 is stored as 95. With neither ROI present the
            // settings are left untouched.
            if (this.focusRoi != null)
            {
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiLeft", (int)this.focusRoi.Left);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiTop", (int)this.focusRoi.Top);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiWidth", (int)this.focusRoi.Width);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiHeight", (int)this.focusRoi.Height);
                initializationSettings.Save(); // speichert die Registry

                return;
            }
            if (this.savedFocusRoi != null)
            {
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiLeft", (int)this.savedFocusRoi.Left);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiTop", (int)this.savedFocusRoi.Top);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiWidth", (int)this.savedFocusRoi.Width);
                initializationSettings.SetValue(InitializationIdentifier, "FocusRoiHeight", (int)this.savedFocusRoi.Height);
                initializationSettings.Save(); // speichert die Registry
            }
        }
        #endregion


        #region Static Fields

        /// <summary>
        /// Shared by all wizard instances; it carries the ROI trace messages written by the focus
        /// ROI methods.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomeWizard));

        #endregion
    }
}
