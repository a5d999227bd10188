/*
 * Registers the channels of the snapped image, then shows the corrected result. The user selects a
 * channel-alignment function (rigid) or a region disparity-map function (region rigid), and the
 * Start command runs it on the snap image. Each processing function reports back through Completed
 * and ProgressChanged events. The completion handler of the first stage chains into a second
 * stage: an affine transform on the rigid path, or a disparity warping on the region path. The
 * last handler stores the corrected image, and status, progress, command flags, navigation and the
 * displayed image are all bindable properties those handlers update. BeginStepCore must run before
 * Start, because it loads the snap image, recreates the function instances and picks a default
 * function; EndStepCore detaches every handler and drops those instances.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Cameras;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Devices;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Processing.ViewModels;

    #region DualCameraFunctionCalibrationStep

    public class DualCameraFunctionCalibrationStep : WizardStepBase
    {
        /// <summary>
        /// Parent wizard, cast once in the constructor. It receives the displayed image, the shared
        /// disparity map or registration items, the Finish enabling and the progress text.
        /// </summary>
        private DualCameraCalibrationWizard dualCameraWizardBase;
        /// <summary>
        /// Core of the parent wizard. Its pre- and post-step actions frame this step, it supplies
        /// the snap image, and it is told which calibration function is selected.
        /// </summary>
        private DualCameraCalibrationWizardCore dualCameraWizardCore;

        /// <summary>
        /// Choices offered to the user. The constructor adds the region disparity-map function
        /// first and the rigid alignment second, wrapping the instances that exist at construction
        /// time.
        /// </summary>
        private MetadataListItemCollection calibrationFunctions = new MetadataListItemCollection();
        private RelayCommand startCalibrationCommand;
        /// <summary>
        /// Enabling flags for the three commands. All start true and are set explicitly by the
        /// command handlers and completion handlers rather than derived from the running state.
        /// </summary>
        private bool canStartCalibration = true;
        private RelayCommand resetCalibrationCommand;
        private bool canResetCalibration = true;
        private RelayCommand cancelCalibrationCommand;
        private bool canCancelCalibration = true;

        private string errorMessage;
        private bool isCalibrated;
        private bool isCalibrationRunning;
        /// <summary>
        /// Whether the wizard shows the corrected image instead of the snap image; it is driven
        /// from IsCalibrated.
        /// </summary>
        private bool showCalibratedImage;
        /// <summary>
        /// Set only by the CurrentCalibrationFunction setter and read by StartCalibrationExecuted
        /// to pick the pipeline. Until a function is selected it holds the enum's default value.
        /// </summary>
        private RegistrationType registrationType;

        /// <summary>
        /// BeginStepCore replaces all four processing functions with fresh instances and
        /// DeleteStepData sets them to null, so they exist only while the step is active. The
        /// WarpingFunction and AffineTransformFunction getters recreate theirs on demand.
        /// </summary>
        private DualCameraChannelAlignment rigidRegistration = new DualCameraChannelAlignment();
        private DualCameraRegionDisparityMap disparityMapFunction = new DualCameraRegionDisparityMap();
        private AffineTransform affineTransformFunction = new AffineTransform();
        private DisparityWarping warpingFunction = new DisparityWarping();

        /// <summary>
        /// The selected registration function. The start methods copy it back into
        /// rigidRegistration or disparityMapFunction, so whichever instance is selected here is the
        /// one that runs.
        /// </summary>
        private ImageProcessingFunction currentCalibrationFunction;
        private Zenlelio.Micro.Processing.ViewModels.FunctionViewModel functionViewModel;

        /// <summary>
        /// Raw image taken from the wizard core in BeginStepCore. It is the input of both
        /// registration paths and of the warping.
        /// </summary>
        private ImageDocument snapImage;
        /// <summary>
        /// Result of the final stage; null whenever no completed calibration exists.
        /// </summary>
        private ImageDocument calibratedImage;
        /// <summary>
        /// Output of the disparity-map function, fed to the warping; it is cleared at the start of
        /// each run.
        /// </summary>
        private ImageDocument disparityMap;
        private ImageDocument testimage = new ImageDocument();
        /// <summary>
        /// Registration items from the rigid alignment, handed to both the affine transform and the
        /// wizard.
        /// </summary>
        private TransformableItemsCollection transformableItemsCollection;
        /// <summary>
        /// Percentage for display. Only the rigid registration and affine transform progress
        /// handlers update it.
        /// </summary>
        private int processingProgress;

        /// <summary>
        /// Size of the corrected image for display. It is non-zero only while the status is
        /// Successful; see UpdateStatus.
        /// </summary>
        private System.Windows.Size imageSize;
        private DualCameraCalibrationExecutionStatus calibrationStatus;

        /// <summary>
        /// Built once for all instances from the enum's values; CalibrationStatusText looks up the
        /// current status in it.
        /// </summary>
        private static MetadataListItemCollection statusCollection = MetadataListItemCollection.ForEnum(typeof(DualCameraCalibrationExecutionStatus));
        /// <summary>
        /// When true, BeginStepCore replaces the snapped image with an image opened from a fixed
        /// file path.
        /// </summary>
        private bool useTestmode = false;

        /// <summary>
        /// Requires the parent to be a DualCameraCalibrationWizard whose WizardCore is set. Either
        /// failure throws ArgumentException naming parentWizard before any command is built. No
        /// calibration function is selected here; BeginStepCore picks the default.
        /// </summary>
        public DualCameraFunctionCalibrationStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            this.dualCameraWizardBase = parentWizard as DualCameraCalibrationWizard;
            if (this.dualCameraWizardBase == null)
            {
                throw new ArgumentException(Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_WizardBase", "Unexpected parent wizard type."), "parentWizard");
            }

            this.dualCameraWizardCore = dualCameraWizardBase.WizardCore;
            if (this.dualCameraWizardCore == null)
            {
                throw new ArgumentException(Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_WizardCore", "Wizard core not set."), "parentWizard");
            }

            this.startCalibrationCommand = new RelayCommand(this.StartCalibrationExecuted);
            this.resetCalibrationCommand = new RelayCommand(this.ResetCalibrationExecuted);
            this.cancelCalibrationCommand = new RelayCommand(this.CancelCalibrationExecuted);
            // These entries wrap the field instances that exist now. BeginStepCore later replaces
            // those fields, but selecting an entry sets CurrentCalibrationFunction to the wrapped
            // instance, and the start methods then adopt it.
            this.calibrationFunctions.Add(new MetadataListItem(this.disparityMapFunction, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_DisparityMapFunction", "DualCameraRegionDisparityMap")));
            this.calibrationFunctions.Add(new MetadataListItem(this.rigidRegistration, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_RigidRegistration", "DualCameraRigidRegistration")));
        }

        public MetadataListItemCollection CalibrationFunctions
        {
            get
            {
                return this.calibrationFunctions;
            }
        }

        public ICommand StartCalibrationCommand
        {
            get
            {
                return this.startCalibrationCommand;
            }
        }

        public ICommand ResetCalibrationCommand
        {
            get
            {
                return this.resetCalibrationCommand;
            }
        }

        /// <summary>
        /// Exposes the cancel command. Its property name differs from the field and from the other
        /// two commands, so bindings must use this name.
        /// </summary>
        public ICommand CancelCalibrationDataCommand
        {
            get
            {
                return this.cancelCalibrationCommand;
            }
        }

        /// <summary>
        /// The Can* setters raise change notification on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool CanStartCalibration
        {
            get
            {
                return this.canStartCalibration;
            }

            set
            {
                this.canStartCalibration = value;
                OnPropertyChanged("CanStartCalibration");
            }
        }

        public bool CanResetCalibration
        {
            get
            {
                return this.canResetCalibration;
            }

            set
            {
                this.canResetCalibration = value;
                OnPropertyChanged("CanResetCalibration");
            }
        }

        public bool CanCancelCalibration
        {
            get
            {
                return this.canCancelCalibration;
            }

            set
            {
                this.canCancelCalibration = value;
                OnPropertyChanged("CanCancelCalibration");
            }
        }

        /// <summary>
        /// Setting this also drives the displayed image through ShowCalibratedImage, and allows
        /// moving forward only when true. IsCalibrationRunning also writes CanMoveToNextStep, so
        /// whichever of the two is assigned last decides whether Next is available.
        /// </summary>
        public bool IsCalibrated
        {
            get
            {
                return this.isCalibrated;
            }

            set
            {
                this.isCalibrated = value;
                // ShowCalibratedImage always calls the wizard's SetImage. Every assignment here
                // therefore refreshes the displayed image, even with an unchanged value.
                this.ShowCalibratedImage = this.isCalibrated;
                this.CanMoveToNextStep = this.isCalibrated;
                OnPropertyChanged("IsCalibrated");
            }
        }

        /// <summary>
        /// Locks both navigation directions while a function runs and unlocks them when it stops.
        /// It acts only on an actual change, so assigning false again leaves the navigation flags
        /// untouched.
        /// </summary>
        public bool IsCalibrationRunning
        {
            get
            {
                return this.isCalibrationRunning;
            }

            private set
            {
                if (this.isCalibrationRunning != value)
                {
                    this.isCalibrationRunning = value;
                    this.CanMoveToNextStep = !this.isCalibrationRunning;
                    this.CanMoveToPreviousStep = !this.isCalibrationRunning;
                    OnPropertyChanged("IsCalibrationRunning");
                }
            }
        }

        public bool ShowCalibratedImage
        {
            get
            {
                return this.showCalibratedImage;
            }

            set
            {
                if (this.showCalibratedImage != value)
                {
                    this.showCalibratedImage = value;
                }
                
                // SetImage runs on every assignment, whatever the previous value. True shows
                // calibratedImage, which may be null, flagged as calibrated; false shows the snap
                // image.
                if (this.showCalibratedImage)
                {
                    this.dualCameraWizardBase.SetImage(this.calibratedImage, true);
                }
                else
                {
                    this.dualCameraWizardBase.SetImage(this.snapImage, false);
                }

                OnPropertyChanged("ShowCalibratedImage");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                this.errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// The private setter raises only CalibrationStatus. UpdateStatus raises
        /// CalibrationStatusText separately, since the text is derived from this value.
        /// </summary>
        public DualCameraCalibrationExecutionStatus CalibrationStatus 
        {
            get
            {
                return this.calibrationStatus;
            }

            private set
            {
                if (this.calibrationStatus != value)
                {
                    this.calibrationStatus = value;
                    OnPropertyChanged("CalibrationStatus");
                }
            }
        } 

        /// <summary>
        /// Looks up the current status in the shared enum collection and returns its display text,
        /// or an empty string when the value has no entry.
        /// </summary>
        public string CalibrationStatusText
        {
            get
            {
                var item = statusCollection.GetAtValue(CalibrationStatus);
                if (item == null)
                {
                    return string.Empty;
                }

                return item.Text;
            }
        }

        public System.Windows.Size ImageSize
        {
            get
            {
                return this.imageSize;
            }

            set
            {
                if (this.imageSize != value)
                {
                    this.imageSize = value;
                    OnPropertyChanged("ImageSize");
                }
            }
        }

        /// <summary>
        /// Recreated lazily because DeleteStepData sets the field to null when the step ends.
        /// WarpingFunction_Completed reads through this property, while the other methods use the
        /// field.
        /// </summary>
        public DisparityWarping WarpingFunction
        {
            get
            {
                if (this.warpingFunction == null)
                {
                    this.warpingFunction = new DisparityWarping();
                }

                return this.warpingFunction;
            }

            set
            {
                this.warpingFunction = value;
                OnPropertyChanged("WarpingFunction");
            }
        }

        /// <summary>
        /// Recreated on demand for the same reason as WarpingFunction.
        /// </summary>
        public AffineTransform AffineTransformFunction
       {
           get
           {
               if (this.affineTransformFunction == null)
               {
                   this.affineTransformFunction = new AffineTransform();
               }

               return this.affineTransformFunction;
           }

           set
          {
              this.affineTransformFunction = value;
              OnPropertyChanged("AffineTransformFunction");
          }
       }

        /// <summary>
        /// Created on first read from the current function. Each time a new non-null instance is
        /// assigned, the setter wraps the view model's parameters in a
        /// MultiChannelParametersViewModel. Notification is raised only on an actual change.
        /// </summary>
        public Zenlelio.Micro.Processing.ViewModels.FunctionViewModel FunctionViewModel
        {
            get
            {
                if (this.functionViewModel == null)
                {
                    this.FunctionViewModel = new Zenlelio.Micro.Processing.ViewModels.FunctionViewModel(this.CurrentCalibrationFunction);
                }

                return this.functionViewModel;
            }

            set
            {
                if (value != this.functionViewModel)
                {
                    this.functionViewModel = value;
                    if (value != null)
                    {
                        this.functionViewModel.ParameterViewModel = new MultiChannelParametersViewModel(this.functionViewModel);
                    }

                    OnPropertyChanged("FunctionViewModel");
                }
            }
        }

        public ImageProcessingFunction CurrentCalibrationFunction
        {
            get
            {
                return this.currentCalibrationFunction;
            }

            // Null is ignored entirely. A region disparity-map function selects RegionRigid and a
            // channel alignment selects Rigid; both also point the function view model at the new
            // function. Any other type clears the selection but leaves registrationType as it was.
            set
            {
                if (value != null)
                {
                    if (value is DualCameraRegionDisparityMap)
                    {
                        this.registrationType = RegistrationType.RegionRigid;
                        this.currentCalibrationFunction = value as DualCameraRegionDisparityMap;
                        // Reads FunctionViewModel through its getter, which creates the view model
                        // from the just-assigned function if none exists yet.
                        this.FunctionViewModel.Function = this.CurrentCalibrationFunction;
                    }
                    else if (value is DualCameraChannelAlignment)
                    {
                        this.registrationType = RegistrationType.Rigid;
                        this.currentCalibrationFunction = value as DualCameraChannelAlignment;
                        this.FunctionViewModel.Function = this.CurrentCalibrationFunction;
                    }
                    else
                    {
                        this.currentCalibrationFunction = null;
                    }

                    // The core is updated even when the selection was just cleared to null.
                    dualCameraWizardCore.CurrentCalibrationFunction = currentCalibrationFunction;
                    OnPropertyChanged("CurrentCalibrationFunction");
                }
            }
        } 

        public int ProcessingProgress
        {
            get
            {
                return this.processingProgress;
            }

            set
            {
                if (this.processingProgress != value)
                {
                    this.processingProgress = value;
                    OnPropertyChanged("ProcessingProgress");
                }
            }
        }

        /// <summary>
        /// Prepares a clean run each time the step is entered. The core's pre-step actions run
        /// before the snap image is read. snapImage is assigned before IsCalibrated is set false,
        /// so the wizard displays the new raw image rather than a stale one.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            this.ErrorMessage = string.Empty;
            dualCameraWizardBase.HideProgress();
            // Finish stays disabled until a calibration succeeds.
            this.dualCameraWizardBase.IsFinishEnabled = false;

            this.dualCameraWizardCore.PreStepActions(DualCameraCalibrationWizardStep.FunctionCalibrationStep);

            this.snapImage = dualCameraWizardCore.SnapImage;
            if (useTestmode)
            {
                this.testimage.Open(@"D:\DemoImages\Multichannel XY\versatz in x leicht2.czi");
                this.snapImage = this.testimage;
            }
            this.calibratedImage = null;
            this.IsCalibrated = false;

            this.CalibrationStatus = DualCameraCalibrationExecutionStatus.None;
            this.ErrorMessage = string.Empty;

            // Fresh instances, so no settings or subscriptions carry over on these fields from an
            // earlier visit.
            disparityMapFunction = new DualCameraRegionDisparityMap();
            rigidRegistration = new DualCameraChannelAlignment();
            warpingFunction = new DisparityWarping();
            affineTransformFunction = new AffineTransform();

            // An earlier selection is kept. Because the fields were just replaced, a kept
            // selection refers to an older instance, which the start methods adopt when a run
            // begins. Only with no selection does the new rigid alignment become the default,
            // which also sets registrationType to Rigid.
            if (this.CurrentCalibrationFunction == null)
            {
                this.CurrentCalibrationFunction = this.rigidRegistration;
            }

            // Rebuilds the view model for the selected function so its parameter view is current.
            // The handler added next reapplies the preset parameters when the registration method
            // changes.
            this.FunctionViewModel = new Zenlelio.Micro.Processing.ViewModels.FunctionViewModel(this.currentCalibrationFunction);

            this.FunctionViewModel.PropertyChanged += CurrentCalibrationFunction_PropertyChanged;
        }

        /// <summary>
        /// Runs the base end logic, then detaches every processing handler and drops the function
        /// instances and the view model.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);
            this.DeleteStepData();
        }

        /// <summary>
        /// Only a forward move that is not part of finishing runs the core's post-step actions;
        /// backward moves and pending finishes go straight to the base. Navigation is locked while
        /// the post-step actions run. Completed re-enables navigation and lets the step end.
        /// </summary>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection != WizardStepDirection.Backward && !stepOptions.IsFinishPending)
            {
                this.CanMoveToPreviousStep = this.CanMoveToNextStep = false;
                CompletionStatus wizardCoreResult = this.dualCameraWizardCore.PostStepActions(DualCameraCalibrationWizardStep.FunctionCalibrationStep);
                switch (wizardCoreResult)
                {
                    case CompletionStatus.Success:
                        this.CanMoveToPreviousStep = true;
                        this.CanMoveToNextStep = true;
                        return new EndWizardStepResult(true);

                    case CompletionStatus.ErrorOccurred:
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_CompletionStatusError", "The function calibration step ened with errors.")));
                        break;
                }

                // Reached for Failed after logging and for any status other than Success.
                // Navigation is unlocked, progress hidden, and false returned so the wizard stays
                // on this step.
                this.CanMoveToPreviousStep = true;
                this.CanMoveToNextStep = true;

                this.dualCameraWizardBase.HideProgress();
                return new EndWizardStepResult(false);
            }

            return base.OnEndingStepCore(stepOptions);
        }

        /// <summary>
        /// Sets the status and the displayed image size together. Only Successful takes the given
        /// size: a 2048x2048 result gives ImageSize 2048.0 x 2048.0, and every other status resets
        /// it to 0 x 0. The text notification is raised on every call, even when the status did not
        /// change.
        /// </summary>
        private void UpdateStatus(DualCameraCalibrationExecutionStatus newStatus, System.Drawing.Size size)
        {
            this.CalibrationStatus = newStatus;
            if (newStatus == DualCameraCalibrationExecutionStatus.Successful)
            {
                this.ImageSize = new System.Windows.Size(size.Width, size.Height);
            }
            else
            {
                this.ImageSize = new System.Windows.Size(0, 0);
            }

            OnPropertyChanged("CalibrationStatusText");
        }

        /// <summary>
        /// Resets status and calibrated state, then starts the pipeline matching registrationType.
        /// The start methods launch only the first function; its completion handler launches the
        /// second stage.
        /// </summary>
        private void StartCalibrationExecuted(object sender)
        {
            if (this.disparityMapFunction != null)
            {
                this.disparityMapFunction.Metadata["TileOverlapPercentage"].Visibility = System.Windows.Visibility.Collapsed;
            }

            this.CanCancelCalibration = true;
            // An empty drawing size makes UpdateStatus report a zero image size.
            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Running, new  System.Drawing.Size());
            this.IsCalibrated = false;
            this.calibratedImage = null;
            switch (this.registrationType)
            {
                case RegistrationType.Rigid:
                    {
                        this.StartRigidRegistration();
                        break;
                    }

                case RegistrationType.RegionRigid:
                    {
                        this.StartRegionRigidCalibration();
                        break;
                    }

                case RegistrationType.Elastic:
                    {
                        break;
                    }
            }

            // The status checked here is whatever the start method and any completion handlers
            // have set by the time Execute returned. While a function is still running it is
            // Running, so the else branch applies, and the completion handlers later set
            // IsCalibrated and the Start and Reset flags themselves.
            if (this.calibrationStatus == DualCameraCalibrationExecutionStatus.Successful)
            {
                this.dualCameraWizardBase.IsFinishEnabled = true;
                this.IsCalibrated = true;
                this.IsCalibrationRunning = false;
                this.CanStartCalibration = true;
                this.CanCancelCalibration = false;
                this.CanResetCalibration = true;
            }
            else
            {
                this.dualCameraWizardBase.IsFinishEnabled = false;
                this.IsCalibrated = false;
                this.CanStartCalibration = true;
                this.CanCancelCalibration = false;
                this.CanResetCalibration = false;
            }

            // These metadata entries are hidden after every run, whichever path ran. The null
            // checks cover a field set to null by a failed cast in a start method, or by
            // DeleteStepData.
            if (this.rigidRegistration != null)
            {
                this.rigidRegistration.Metadata["Dimension3rd"].Visibility = System.Windows.Visibility.Collapsed;
                this.rigidRegistration.Metadata["RegisterDimension"].Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.disparityMapFunction != null)
            {
                this.disparityMapFunction.Metadata["TileOverlapPercentage"].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Enables only Start, then clears the calibration state. Nothing running is cancelled and
        /// no handler is detached.
        /// </summary>
        private void ResetCalibrationExecuted(object sender)
        {
            this.CanStartCalibration = true;
            this.CanResetCalibration = false;
            this.CanCancelCalibration = false;

            this.ResetCalibration();
        }

        /// <summary>
        /// Start is enabled and Reset disabled before cancelling; Cancel is disabled only after
        /// CancelCalibration has run.
        /// </summary>
        private void CancelCalibrationExecuted(object sender)
        {
            this.CanStartCalibration = true;
            this.CanResetCalibration = false;
            this.CancelCalibration();
            this.CanCancelCalibration = false;
        }

        /// <summary>
        /// Points the disparity-map function at the snap image with a fresh output document, then
        /// applies a preset chosen by the registration method. Large-tile methods use Fast quality
        /// with a 12 x 12 region grid, except NccLargeTile with 7 x 7. Medium-tile methods use High
        /// quality with 5 x 5, except ZncMediumTile with 4 x 4. ZncXLargeTile uses High with 12 x
        /// 12, and every preset uses 10 percent overlap. For example, NccLargeTile gives Fast and
        /// 49 regions; an unlisted method keeps the previous settings.
        /// </summary>
        private void ApplyParametersForRegionRigidCalibration()
        {
            disparityMapFunction.Input = this.snapImage;
            disparityMapFunction.Output = new ImageDocument();

            var method = disparityMapFunction.RegistrationMethod;
            switch (method)
            {
                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.SsimLargeTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.Fast;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 12;
                        disparityMapFunction.RegionsY = 12;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.NccLargeTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.Fast;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 7;
                        disparityMapFunction.RegionsY = 7;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.NccMediumTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.High;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 5;
                        disparityMapFunction.RegionsY = 5;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncLargeTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.Fast;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 12;
                        disparityMapFunction.RegionsY = 12;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.SsimMediumTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.High;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 5;
                        disparityMapFunction.RegionsY = 5;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncNccLargeTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.Fast;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 12;
                        disparityMapFunction.RegionsY = 12;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncMediumTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.High;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 4;
                        disparityMapFunction.RegionsY = 4;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncXLargeTile:
                    {
                        disparityMapFunction.Quality = RegistrationQuality.High;
                        disparityMapFunction.TileOverlapPercentage = 10;
                        disparityMapFunction.RegionsX = 12;
                        disparityMapFunction.RegionsY = 12;
                        break;
                    }
            }
       }

        /// <summary>
        /// Sets only the input and the quality. SsimLargeTile, NccLargeTile, NccMediumTile and
        /// ZncLargeTile use Fast; SsimMediumTile and ZncMediumTile use High; ZncNccLargeTile and
        /// ZncXLargeTile use Best. Unlike the region preset, no output document is assigned here,
        /// and an unlisted method keeps the previous quality.
        /// </summary>
        private void ApplyParametersForRigidCalibration()
        {
            rigidRegistration.Input = this.snapImage;

            var method = rigidRegistration.RegistrationMethod;
            switch (method)
            {
                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.SsimLargeTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Fast;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.NccLargeTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Fast;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.NccMediumTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Fast;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncLargeTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Fast;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.SsimMediumTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.High;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncNccLargeTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Best;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncMediumTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.High;
                        break;
                    }

                case Zenlelio.Micro.Processing.Primitives.RegistrationMethod.ZncXLargeTile:
                    {
                        rigidRegistration.Quality = RegistrationQuality.Best;
                        break;
                    }
            }

        }

        /// <summary>
        /// Clears the results of any earlier run, adopts the selected function as
        /// disparityMapFunction and launches it; warping starts later from
        /// DisparityMapFunction_Completed. If the selected function is not a disparity map, an
        /// error is logged and the status becomes Cancelled without running anything, leaving
        /// disparityMapFunction null.
        /// </summary>
        private void StartRegionRigidCalibration()
        {
            this.disparityMap = null;
            this.transformableItemsCollection = null;

            this.disparityMapFunction = this.currentCalibrationFunction as DualCameraRegionDisparityMap;
            if (this.disparityMapFunction == null)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_RegionRigidRegistration", "Calibration Function not found!")));
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                return;
            }

            this.IsCalibrationRunning = true;
            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Running, new System.Drawing.Size());

            // Presets are applied on every start, so the run uses the current registration
            // method's settings even if the user never changed the method.
            ApplyParametersForRegionRigidCalibration();

            // Removing before adding keeps exactly one subscription per handler across repeated
            // starts. Delegates built from the same instance method on the same target compare
            // equal, so the removal matches the earlier addition.
            this.disparityMapFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.DisparityMapFunction_Completed);
            this.disparityMapFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(this.DisparityMapFunction_Completed);
            this.disparityMapFunction.ProgressChanged -= this.DisparityMapFunction_ProgressChanged;
            this.disparityMapFunction.ProgressChanged += this.DisparityMapFunction_ProgressChanged;

            this.disparityMapFunction.Execute();

            ProcessingExceptionHelper.LogIfFaulted(this, this.disparityMapFunction);
        }

        /// <summary>
        /// Runs the second stage of the region path: warps the snap image by the disparity map with
        /// bicubic interpolation into a new output document. Both images are required; if either is
        /// missing, the status becomes Cancelled and nothing runs.
        /// </summary>
        private void StartWarping()
        {
            if (snapImage != null && disparityMap != null)
            {
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Running, new System.Drawing.Size());

                warpingFunction.Input = this.snapImage;
                warpingFunction.Interpolation = Interpolation.Cubic;
                warpingFunction.Disparity = this.disparityMap;
                warpingFunction.Output = new ImageDocument();

                this.warpingFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.WarpingFunction_Completed);
                this.warpingFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(this.WarpingFunction_Completed);
                this.warpingFunction.ProgressChanged -= this.WarpingMapFunction_ProgressChanged;
                this.warpingFunction.ProgressChanged += this.WarpingMapFunction_ProgressChanged;

                this.warpingFunction.Execute();

                ProcessingExceptionHelper.LogIfFaulted(this, this.warpingFunction);
            }
            else
            {
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
            }
        }

        /// <summary>
        /// Adopts the selected function as rigidRegistration and launches it. If the selected
        /// function is of another type, an error is logged, the status is set to Cancelled, and
        /// rigidRegistration becomes null. Handlers are attached before the running flag and status
        /// are set; the affine transform follows from RigidRegistration_Completed.
        /// </summary>
        private void StartRigidRegistration()
        {
            this.disparityMap = null;
            this.transformableItemsCollection = null;

            this.rigidRegistration = this.currentCalibrationFunction as DualCameraChannelAlignment;
            if (this.rigidRegistration == null)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_RigidRegistration", "Calibration Function not found!")));
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                return;
            }

            ApplyParametersForRigidCalibration();

            this.rigidRegistration.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.RigidRegistration_Completed);
            this.rigidRegistration.Completed += new EventHandler<FunctionCompletedEventArgs>(this.RigidRegistration_Completed);
            this.rigidRegistration.ProgressChanged -= this.RigidRegistration_ProgressChanged;
            this.rigidRegistration.ProgressChanged += this.RigidRegistration_ProgressChanged;

            this.IsCalibrationRunning = true;
            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Running, new System.Drawing.Size());

            this.rigidRegistration.Execute();

            ProcessingExceptionHelper.LogIfFaulted(this, this.rigidRegistration);
        }

        /// <summary>
        /// Second stage of the rigid path. It reuses the registration's input, interpolation, third
        /// dimension and registered dimension, so the transformations found are applied to the same
        /// image in the same way. ForceSizes is off and a new output document receives the result.
        /// Only the Completed handler is attached here.
        /// </summary>
        private void StartAffineTransform(TransformableItemsCollection collection)
        {
            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Running, new System.Drawing.Size());

            this.affineTransformFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.AffineTransform_Completed);
            this.affineTransformFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(this.AffineTransform_Completed);

            this.affineTransformFunction.TransformableItemsCollection = collection;
            this.affineTransformFunction.ForceSizes = false;
            this.affineTransformFunction.Input = this.rigidRegistration.Input;
            this.affineTransformFunction.Output =  new ImageDocument();
            this.affineTransformFunction.Interpolation = this.rigidRegistration.Interpolation;

            this.affineTransformFunction.Dimension3rd = this.rigidRegistration.Dimension3rd;
            this.affineTransformFunction.RegisterDimension = this.rigidRegistration.RegisterDimension;

            this.affineTransformFunction.Execute();

            ProcessingExceptionHelper.LogIfFaulted(this, this.affineTransformFunction);
        }

        /// <summary>
        /// Returns the step to its entry state without touching the functions. IsCalibrated false
        /// shows the snap image again, and status None also zeroes ImageSize.
        /// </summary>
        private void ResetCalibration()
        {
            this.IsCalibrated = false;
            this.IsCalibrationRunning = false;
            this.calibratedImage = null;
            this.ErrorMessage = string.Empty;
            this.UpdateStatus(DualCameraCalibrationExecutionStatus.None, new System.Drawing.Size());
        }

        /// <summary>
        /// Picks the branch by comparing the selected function with the two fields by reference.
        /// Each branch detaches the handlers of both its stages before calling Cancel, so no
        /// completion handler runs for this cancellation and the Cancelled status is set here
        /// directly. If the selection matches neither field, only the running and calibrated state
        /// is cleared.
        /// </summary>
        private void CancelCalibration()
        {
            this.IsCalibrationRunning = false;
            this.IsCalibrated = false;
            this.calibratedImage = null;

            if (this.currentCalibrationFunction == this.disparityMapFunction)
            {
                this.disparityMapFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.DisparityMapFunction_Completed);
                this.disparityMapFunction.ProgressChanged -= this.DisparityMapFunction_ProgressChanged;
                this.warpingFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.WarpingFunction_Completed);
                this.warpingFunction.ProgressChanged -= this.WarpingMapFunction_ProgressChanged;
                this.disparityMapFunction.Cancel();
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
            }
            else if (this.currentCalibrationFunction == this.rigidRegistration)
            {
                this.rigidRegistration.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.RigidRegistration_Completed);
                this.rigidRegistration.ProgressChanged -= this.RigidRegistration_ProgressChanged;
                this.affineTransformFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.AffineTransform_Completed);
                this.affineTransformFunction.ProgressChanged -= this.AffineTransform_ProgressChanged;
                this.affineTransformFunction.Cancel();
                this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
            }
        }

        /// <summary>
        /// Detaches every handler the step may have attached, checking each function for null, then
        /// drops the view model and all four function references. The next BeginStepCore recreates
        /// them.
        /// </summary>
        private void DeleteStepData()
        {
            if (this.disparityMapFunction != null)
            {
                this.disparityMapFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.DisparityMapFunction_Completed);
                this.disparityMapFunction.ProgressChanged -= this.DisparityMapFunction_ProgressChanged;
            }

            if (this.warpingFunction != null)
            {
                this.warpingFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.WarpingFunction_Completed);
                this.warpingFunction.ProgressChanged -= this.WarpingMapFunction_ProgressChanged;
            }

            if (this.rigidRegistration != null)
            {
                this.rigidRegistration.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.RigidRegistration_Completed);
                this.rigidRegistration.ProgressChanged -= this.RigidRegistration_ProgressChanged;
            }

            if (this.affineTransformFunction != null)
            {
                this.affineTransformFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.AffineTransform_Completed);
                this.affineTransformFunction.ProgressChanged -= this.AffineTransform_ProgressChanged;
            }

            this.functionViewModel = null;
            this.rigidRegistration = null;
            this.disparityMapFunction = null;
            this.warpingFunction = null;
            this.affineTransformFunction = null;
        }

        #region Event

        /// <summary>
        /// Returns the image's X and Y extent as a drawing size, or an empty 0 x 0 size for null,
        /// which UpdateStatus then reports.
        /// </summary>
        private Size GetSizeOfProcessedImage(ImageDocument calibrationImage)
        {
            if (calibrationImage == null)
            {
                return new System.Drawing.Size();
            }

            return new System.Drawing.Size(calibrationImage.Bounds.SizeX, calibrationImage.Bounds.SizeY);
        }

        /// <summary>
        /// Handlers are detached first, so each run keeps exactly one subscription. Cancelled and
        /// Failed set the status, and an error message and log entry appear only when the function
        /// reports a LastError.
        /// </summary>
        private void DisparityMapFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.IsCalibrationRunning = false;
            this.disparityMapFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.DisparityMapFunction_Completed);
            this.disparityMapFunction.ProgressChanged -= this.DisparityMapFunction_ProgressChanged;

            // The outcome is read from the function itself, not from the event arguments.
            CompletionStatus status = this.disparityMapFunction.CompletionStatus;
            switch (status)
            {
                case CompletionStatus.Normal:
                    {
                        CanStartCalibration = true;
                        CanResetCalibration = true;
                        // On success the disparity map is kept and shared with the wizard. The
                        // status becomes Successful with a zero size, because the final image does
                        // not exist yet.
                        this.disparityMap = this.disparityMapFunction.Output as ImageDocument;
                        dualCameraWizardBase.DisparityMap = this.disparityMap;
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Successful, new System.Drawing.Size());
                        // Chains the second stage at once; StartWarping sets the status back to
                        // Running.
                        this.StartWarping();
                        break;
                    }

                case CompletionStatus.Cancelled:
                    {
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                        if (this.disparityMapFunction.LastError != null)
                        {
                            this.ErrorMessage = this.disparityMapFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_DisparityMapCancelled", "DisparityMap function cancelled!")));
                        }

                        break;
                    }

                case CompletionStatus.ErrorOccurred:
                    {
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Failed, new System.Drawing.Size());
                        if (this.disparityMapFunction.LastError != null)
                        {
                            this.ErrorMessage = this.disparityMapFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_DisparityMapCancelled", "DisparityMap function ended with errors!")));
                        }

                        break;
                    }
            }

           // Runs after every outcome, including right after warping has been started.
           this.dualCameraWizardBase.HideProgress();
        }

        /// <summary>
        /// Shows the function's own percentage as text, for example Calibration: 40%.
        /// ProcessingProgress is not updated on this path.
        /// </summary>
        private void DisparityMapFunction_ProgressChanged(object sender, Zenlelio.Micro.Utilities.UpdateProgressChangedEventArgs e)
        {
            ParentWizard.ShowProgress(string.Format("Calibration: {0}%", disparityMapFunction.ProgressPercentage));
        }

        /// <summary>
        /// Ends the region path. On success the warped output becomes calibratedImage, and
        /// IsCalibrated is set true before the null check, which switches the display to it. The
        /// status is Successful with the output's size when the output is an image document,
        /// otherwise Failed. Cancelled and Failed also disable Reset and report LastError when
        /// present.
        /// </summary>
        private void WarpingFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.IsCalibrationRunning = false;
            this.WarpingFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.WarpingFunction_Completed);
            this.WarpingFunction.ProgressChanged -= this.WarpingMapFunction_ProgressChanged;

            CompletionStatus status = this.WarpingFunction.CompletionStatus;
            switch (status)
            {
                case CompletionStatus.Normal:
                    {
                        CanStartCalibration = true;
                        CanResetCalibration = true;
                        this.calibratedImage = this.WarpingFunction.Output as ImageDocument;
                        this.IsCalibrated = true;

                        if (this.calibratedImage != null)
                        {
                            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Successful, this.GetSizeOfProcessedImage(this.calibratedImage));
                        }
                        else
                        {
                            this.UpdateStatus(DualCameraCalibrationExecutionStatus.Failed, new System.Drawing.Size());
                        }

                        break;
                    }

                case CompletionStatus.Cancelled:
                    {
                        CanResetCalibration = false;
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                        if (this.warpingFunction.LastError != null)
                        {
                            ErrorMessage = this.warpingFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_WarpingFunctionCancelled", "Diaparity warping cancelled!")));
                        }

                        break;
                    }

                case CompletionStatus.ErrorOccurred:
                    {
                        CanResetCalibration = false;
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Failed, new System.Drawing.Size());
                        if (this.warpingFunction.LastError != null)
                        {
                            ErrorMessage = this.warpingFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_WarpingFunctionCancelled", "Diaparity warping ended with errors!")));
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the warping function's percentage under the Warping label.
        /// </summary>
        private void WarpingMapFunction_ProgressChanged(object sender, Zenlelio.Micro.Utilities.UpdateProgressChangedEventArgs e)
        {
            ParentWizard.ShowProgress(string.Format("Warping: {0}%", warpingFunction.ProgressPercentage));
        }

        /// <summary>
        /// Cancelled and Failed set the status and report LastError when present.
        /// IsCalibrationRunning is already false when the affine stage starts.
        /// </summary>
        private void RigidRegistration_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.IsCalibrationRunning = false;
            this.rigidRegistration.ProgressChanged -= this.RigidRegistration_ProgressChanged;
            this.rigidRegistration.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.RigidRegistration_Completed);

            CompletionStatus status = this.rigidRegistration.CompletionStatus;
            switch (status)
            {
                case CompletionStatus.Normal:
                    {
                        // On success the registration items are kept, shared with the wizard and
                        // passed to the affine transform, which continues the run. The status is
                        // not changed here; StartAffineTransform sets it to Running.
                        this.transformableItemsCollection = this.rigidRegistration.RegistrationItems;
                        this.dualCameraWizardBase.TransformableItems = this.transformableItemsCollection;
                        this.StartAffineTransform(this.transformableItemsCollection);
                        break;
                    }

                case CompletionStatus.Cancelled:
                    {
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                        if (this.rigidRegistration.LastError != null)
                        {
                            this.ErrorMessage = this.rigidRegistration.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_RigidRegistartionCancelled", "Rigid registration cancelled!")));
                        }

                        break;
                    }

                case CompletionStatus.ErrorOccurred:
                    {
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Failed, new System.Drawing.Size());
                        if (this.rigidRegistration.LastError != null)
                        {
                            this.ErrorMessage = this.rigidRegistration.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_RigidRegistartionError", "Rigid registration ended with errors!")));
                        }

                        break;
                    }
            }

            this.dualCameraWizardBase.HideProgress();
        }

        /// <summary>
        /// Forwards the event's percentage to ProcessingProgress and shows the function's own
        /// percentage as text.
        /// </summary>
        private void RigidRegistration_ProgressChanged(object sender, Zenlelio.Micro.Utilities.UpdateProgressChangedEventArgs e)
        {
            this.Progress(e.ProgressPercentage);
            ParentWizard.ShowProgress(string.Format("Calibration: {0}%", rigidRegistration.ProgressPercentage));
        }

        /// <summary>
        /// Ends the rigid path. Cancelled and Failed disable Reset, set the status and report
        /// LastError when present.
        /// </summary>
        private void AffineTransform_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.affineTransformFunction.ProgressChanged -= this.AffineTransform_ProgressChanged;
            this.affineTransformFunction.Completed -= new EventHandler<FunctionCompletedEventArgs>(this.AffineTransform_Completed);

            this.IsCalibrationRunning = false;
            CompletionStatus status = this.affineTransformFunction.CompletionStatus;
            switch (status)
            {
                case CompletionStatus.Normal:
                    {
                        CanStartCalibration = true;
                        CanResetCalibration = true;
                        // On success the transformed output becomes calibratedImage. The status is
                        // set to Successful in any case; a null or non-image output gives a 0 x 0
                        // size and leaves IsCalibrated unchanged.
                        this.calibratedImage = this.affineTransformFunction.Output as ImageDocument;

                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Successful, this.GetSizeOfProcessedImage(this.calibratedImage));
                        if (this.calibratedImage != null)
                        {
                            this.IsCalibrated = true;
                        }

                        break;
                    }

                case CompletionStatus.Cancelled:
                    {
                        CanResetCalibration = false;
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Cancelled, new System.Drawing.Size());
                        if (this.affineTransformFunction.LastError != null)
                        {
                            this.ErrorMessage = this.affineTransformFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_AffineTransformCancelled", "Affine transform cancelled!")));
                        }

                        break;
                    }

                case CompletionStatus.ErrorOccurred:
                    {
                        CanResetCalibration = false;
                        this.UpdateStatus(DualCameraCalibrationExecutionStatus.Failed, new System.Drawing.Size());
                        if (this.affineTransformFunction.LastError != null)
                        {
                            this.ErrorMessage = this.affineTransformFunction.LastError.ToString();
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("DualCameraFunctionCalibrationStep_AffineTransformError", "Affine transform ended with errors!")));
                        }

                        break;
                    }
            }

            this.dualCameraWizardBase.HideProgress();
        }

        /// <summary>
        /// Same as the rigid registration progress handler, but labelled Warping.
        /// </summary>
        private void AffineTransform_ProgressChanged(object sender, Zenlelio.Micro.Utilities.UpdateProgressChangedEventArgs e)
        {
            this.Progress(e.ProgressPercentage);
            ParentWizard.ShowProgress(string.Format("Warping: {0}%", affineTransformFunction.ProgressPercentage));
        }

        // Refresh all parameters
        private void CurrentCalibrationFunction_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires for any property change of the function view model, and the name must match
            // exactly. Only a registration method change reapplies the preset for the selected
            // function type, overwriting quality and region values set earlier.
            if (e.PropertyName.Equals("RegistrationMethod", StringComparison.Ordinal))
            {
                if (this.currentCalibrationFunction is DualCameraRegionDisparityMap)
                {
                    ApplyParametersForRegionRigidCalibration();
                }
                else if (this.currentCalibrationFunction is DualCameraChannelAlignment)
                {
                    ApplyParametersForRigidCalibration();
                }
            }
        }

        // Refresh all parameters
        private void RigidRegistration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("RegistrationMethod", StringComparison.Ordinal))
            {
                ApplyParametersForRigidCalibration();
            }
        }

        private void DualCameraCalibrationWizardCore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Todo", StringComparison.Ordinal))
            {
            }
        }
        #endregion

        private void Progress(int progressPercentage)
        {
            this.ProcessingProgress = progressPercentage;
        }

        /// <summary>
        /// Runs a nested dispatcher loop until a Background-priority callback ends it. All queued
        /// work of higher priority, such as input and rendering, is processed before returning. It
        /// must run on the dispatcher's own thread.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(DoEventHandler), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the frame pushed by DoEvents, which always passes that frame as the argument.
        /// </summary>
        private void DoEventHandler(object arg)
        {
            DispatcherFrame frame = arg as DispatcherFrame;
            frame.Continue = false;
        }
    }

    #endregion DualCameraFunctionCalibrationStep
}
