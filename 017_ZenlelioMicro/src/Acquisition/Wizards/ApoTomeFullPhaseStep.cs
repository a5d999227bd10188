/*
 * Drives a wizard step that finds the grid full phase giving the strongest measured brightness and
 * stores it as calibration. Start commands, slider moves and histogram clicks record a pending
 * ProceedMode and a start phase, then call StopFunctions, which cancels whatever function is
 * running. Proceed then starts the matching single-position or scan function, either at once or
 * from the cancelled function's Completed handler. Measured values flow from those functions into
 * the histogram view model, and live values flow from the sniffer into the focus bar. The
 * isScanning flag acts as a busy flag for all of this and is cleared only when a run returns to
 * the idle state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Wizard step for determination of the full phase.
    /// </summary>
    public class ApoTomeFullPhaseStep : ApoTomeWizardStep
    {
        #region Private constants

        /// <summary>
        /// The timeout.
        /// </summary>
        private const int _TIMEOUT = 5000;

        /// <summary>
        /// If true, the prologue is run asynchronously, if false, it is run synchronously.
        /// </summary>
        private const bool _RUN_PROLOGUE_ASYNC = false;

        /// <summary>
        /// The minimal value of the delta phase.
        /// </summary>
        private const int _PHASEDELTAMIN = 0;

        /// <summary>
        /// The maximum value of the delta phase.
        /// </summary>
        private const int _PHASEDELTAMAX = 4095;

        #endregion

        #region Private fields

        /// <summary>
        /// The view model for the histogram.
        /// </summary>
        private ApoTomeHistogramViewModel histogramViewModel = new ApoTomeHistogramViewModel();

        /// <summary>
        /// The view model for the RMS bar.
        /// </summary>
        private ApoTomeFocusBarViewModel focusBarViewModel = new ApoTomeFocusBarViewModel();

        /// <summary>
        /// The command to be executed.
        /// </summary>
        private ProceedMode proceedCommand = ProceedMode.None;

        /// <summary>
        /// The start value for move, scan and optimum.
        /// </summary>
        private int proceedStart = 0;

        /// <summary>
        /// The brightness sniffer.
        /// </summary>
        private ApoTomeFullPhaseSniffer sniffer;

        /// <summary>
        /// The scan function.
        /// </summary>
        private ApoTomeFullPhaseScanFunction scanFunction;

        /// <summary>
        /// The single position function.
        /// </summary>
        private ApoTomeFullPhaseFunction singlePositionFunction;

        /// <summary>
        /// Saved display setting for image view.
        /// </summary>
        private DisplaySetting savedDisplaySetting;

        /// <summary>
        /// True while the slider is dragging.
        /// </summary>
        private bool dragging = false;

        /// <summary>
        /// True while local or full phase scanning is in progress.
        /// </summary>
        private bool isScanning = false;

        /// <summary>
        /// The phase scanning step during local phase scanning.
        /// </summary>
        private int localPhaseScanningStep;

        /// <summary>
        /// The phase scanning step during full phase scanning.
        /// </summary>
        private int fullPhaseScanningStep;

        /// <summary>
        /// The minimum value of the phase slider.
        /// </summary>
        private int phaseSliderMinimum = _PHASEDELTAMIN;

        /// <summary>
        /// The maximum value of the phase slider.
        /// </summary>
        private int phaseSliderMaximum;

        /// <summary>
        /// The current position of the phase slider.
        /// </summary>
        private int phaseSliderPosition;

        /// <summary>
        /// True if the phase slider is enabled.
        /// </summary>
        private bool isPhaseSliderEnabled = false;

        /// <summary>
        /// True if the MoveToOptimum button is enabled.
        /// </summary>
        private bool isMoveToOptimumButtonEnabled;

        /// <summary>
        /// True if the start buttons (the two buttons on the left) are visible, false otherwise.
        /// </summary>
        private bool isStartButtonsVisible;

        /// <summary>
        /// True if the start buttons (the two buttons on the left) are enabled, false otherwise.
        /// </summary>
        private bool isStartButtonsEnabled;

        /// <summary>
        /// True if the stop button is visible, false otherwise.
        /// </summary>
        private bool isStopButtonVisible = false;

        /// <summary>
        /// Flag indicating whether the stop button is enabled.
        /// </summary>
        private bool isStopButtonEnabled = false;

        /// <summary>
        /// True if the MoveToFactoryDefault button is enabled.
        /// </summary>
        private bool isMoveToFactoryDefaultButtonEnabled;

        /// <summary>
        /// The full phase.
        /// </summary>
        private int fullPhase;

        /// <summary>
        /// The factory default full phase.
        /// </summary>
        private int fullPhaseFactoryDefault;

        /// <summary>
        /// The one second delay timer.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Repeat the delay timer actions as long as needed.
        /// </summary>
        private bool repeatTimer = false;

        /// <summary>
        /// The histogram maximum position.
        /// </summary>
        private int histomax;

        /// <summary>
        /// The histogram minimum position.
        /// </summary>
        private int histomin;

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Initializes a new instance of the ApoTomeFullPhaseStep class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public ApoTomeFullPhaseStep(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard)
            : base(
                parentWizard,
                typeof(ApoTomeFullPhaseStepControl),
                Zenlelio.Micro.Localizer.Instance.GetString("ApoTomeWizard_Step500Title", "ApoTome Full Phase Step"))
        {
            // Every can-execute test here reads isScanning, so buttons bound to these commands
            // become unavailable while a move or scan runs. The local scan shares the full scan's
            // test, which gives the same answer as CanStartLocalScanExecute because both return
            // !isScanning. The factory default command has no test and relies on the isScanning
            // guard inside its handler.
            StartFullScanCommand = new RelayCommand(c => this.StartFullScanExecuted(), c => this.CanStartFullScanExecute());
            StartLocalScanCommand = new RelayCommand(c => this.StartLocalScanExecuted(), c => this.CanStartFullScanExecute());
            StopScanCommand = new RelayCommand(c => this.StopScanExecuted(), c => this.CanStopScanExecute());
            MoveToOptimumCommand = new RelayCommand(c => this.MoveToOptimumExecuted(), c => this.CanMoveToOptimumExecute());
            MoveToFactoryDefaultCommand = new RelayCommand(c => this.MoveToFactoryDefaultExecuted());
            // The factory default is read here and read again in BeginStepCore, so each entry into
            // the step picks up the wizard's value at that time.
            fullPhaseFactoryDefault = this.ParentWizard.GetActualFullPhaseFactoryDefault();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the command to start the full scan.
        /// </summary>
        public RelayCommand StartFullScanCommand { get; private set; }

        /// <summary>
        /// Gets the command to start the local scan.
        /// </summary>
        public RelayCommand StartLocalScanCommand { get; private set; }

        /// <summary>
        /// Gets the command to stop the scan (full or local).
        /// </summary>
        public RelayCommand StopScanCommand { get; private set; }

        /// <summary>
        /// Gets the command to move the slider the factory default position.
        /// </summary>
        public RelayCommand MoveToFactoryDefaultCommand { get; private set; }

        /// <summary>
        /// Gets the command to move the slider the optimum position.
        /// </summary>
        public RelayCommand MoveToOptimumCommand { get; private set; }

        /// <summary>
        /// Gets the view model for the histogram.
        /// </summary>
        public ApoTomeHistogramViewModel HistogramViewModel
        {
            get { return this.histogramViewModel; }
        }

        /// <summary>
        /// Gets the view model for the focus bar.
        /// </summary>
        public ApoTomeFocusBarViewModel FocusBarViewModel
        {
            get { return this.focusBarViewModel; }
        }

        /// <summary>
        /// Gets or sets the minimum of the phase slider.
        /// </summary>
        public double PhaseSliderMinimum
        {
            get
            {
                return this.phaseSliderMinimum;
            }

            private set
            {
                // The setters round a double to the nearest int by adding 0.5 and truncating, so
                // 12.5 becomes 13 and 12.4 becomes 12. The backing field is an int, so the getter
                // always returns a whole number.
                this.phaseSliderMinimum = (int)(value + 0.5);
                this.OnPropertyChanged("PhaseSliderMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum of the phase slider.
        /// </summary>
        public double PhaseSliderMaximum
        {
            get
            {
                return this.phaseSliderMaximum;
            }

            private set
            {
                // Uses the same rounding as the minimum. BeginStepCore sets this to
                // _PHASEDELTAMAX, so the slider spans 0 to 4095.
                this.phaseSliderMaximum = (int)(value + 0.5);
                this.OnPropertyChanged("PhaseSliderMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the small step of the phase slider.
        /// </summary>
        public double PhaseSliderSmallStep
        {
            get
            {
                // The small step shares its backing field with the local scan step. The value 10
                // set in BeginStepCore matches the step that Proceed uses for a local scan.
                return this.localPhaseScanningStep;
            }

            private set
            {
                this.localPhaseScanningStep = (int)(value + 0.5);
                this.OnPropertyChanged("PhaseSliderSmallStep");
            }
        }

        /// <summary>
        /// Gets or sets the large step of the phase slider.
        /// </summary>
        public double PhaseSliderLargeStep
        {
            get
            {
                // The large step is stored in fullPhaseScanningStep. The value 25 set in
                // BeginStepCore matches the step that Proceed uses for a full scan.
                return this.fullPhaseScanningStep;
            }

            private set
            {
                this.fullPhaseScanningStep = (int)(value + 0.5);
                this.OnPropertyChanged("PhaseSliderLargeStep");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether dragging is in effect.
        /// </summary>
        public bool Dragging
        {
            get
            {
                return this.dragging;
            }

            set
            {
                // The value is stored without a change notification. Releasing the slider (false)
                // while idle moves and measures at the last slider position. PhaseSliderPosition
                // kept updating that position during the drag without moving the hardware.
                this.dragging = value;
                if (!this.dragging && !this.isScanning)
                {
                    // The busy flag is set before the call so that no second move starts in
                    // between. MoveAndMeasureFullPhaseAt sets it again, which has no further
                    // effect.
                    this.isScanning = true;
                    int newFullPhase = (int)(this.phaseSliderPosition + 0.5); // rounding of the double value
                    this.MoveAndMeasureFullPhaseAt(newFullPhase);
                }
            }
        }

        /// <summary>
        /// Gets or sets the position of the phase slider.
        /// </summary>
        public double PhaseSliderPosition
        {
            get
            {
                return this.phaseSliderPosition;
            }

            set
            {
                // The rounded value is stored and announced before the checks below, so bound
                // views show it even when no move follows.
                int newPhase = (int)(value + 0.5); // rounding of the double value
                this.phaseSliderPosition = newPhase;
                this.OnPropertyChanged("PhaseSliderPosition");

                // While the user drags, positions are only recorded. The hardware move happens
                // once, in the Dragging setter, when the drag ends.
                if (this.dragging)
                {
                    return;
                }

                // When a move or scan is already running, the new position is kept but no move is
                // queued. The position is overwritten by the next value that a running function or
                // Proceed writes.
                if (!this.isScanning)
                {
                    this.isScanning = true;
                    this.MoveAndMeasureFullPhaseAt(newPhase);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the phase slider is enabled.
        /// </summary>
        public bool IsPhaseSliderEnabled
        {
            get
            {
                return this.isPhaseSliderEnabled;
            }

            private set
            {
                // This setter and the other state setters below raise PropertyChanged under their
                // own name. Proceed, StopFunctions and the completion handlers set them in groups
                // to switch the controls between busy and idle.
                this.isPhaseSliderEnabled = value;
                this.OnPropertyChanged("IsPhaseSliderEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the MoveToOptimum button is enabled.
        /// </summary>
        public bool IsMoveToOptimumButtonEnabled
        {
            get
            {
                return this.isMoveToOptimumButtonEnabled;
            }

            private set
            {
                this.isMoveToOptimumButtonEnabled = value;
                this.OnPropertyChanged("IsMoveToOptimumButtonEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the MoveToFactoryDefault button is enabled.
        /// </summary>
        public bool IsMoveToFactoryDefaultButtonEnabled
        {
            get
            {
                return this.isMoveToFactoryDefaultButtonEnabled;
            }

            private set
            {
                this.isMoveToFactoryDefaultButtonEnabled = value;
                this.OnPropertyChanged("IsMoveToFactoryDefaultButtonEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the start buttons (the two buttons on the left) are visible.
        /// </summary>
        public bool IsStartButtonsVisible
        {
            get
            {
                return this.isStartButtonsVisible;
            }

            private set
            {
                this.isStartButtonsVisible = value;
                this.OnPropertyChanged("IsStartButtonsVisible");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the start buttons (the two buttons on the left) are enabled.
        /// </summary>
        public bool IsStartButtonsEnabled
        {
            get
            {
                return this.isStartButtonsEnabled;
            }

            private set
            {
                this.isStartButtonsEnabled = value;
                this.OnPropertyChanged("IsStartButtonsEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stop button is visible.
        /// </summary>
        public bool IsStopButtonVisible
        {
            get
            {
                return this.isStopButtonVisible;
            }

            private set
            {
                this.isStopButtonVisible = value;
                this.OnPropertyChanged("IsStopButtonVisible");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stop button is enabled.
        /// </summary>
        public bool IsStopButtonEnabled
        {
            get
            {
                return this.isStopButtonEnabled;
            }

            private set
            {
                this.isStopButtonEnabled = value;
                this.OnPropertyChanged("IsStopButtonEnabled");
            }
        }
        #endregion

        #region BeginStep

        /// <summary>
        /// Begins this step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // The base step is started first. Everything below then prepares the camera, the
            // hardware, the view models and the sniffer, in that order.
            base.BeginStepCore(stepOptions);

            // The sniffer created below receives ParentWizard.DifferenceImageDocument. A NotAccepted hint
            // aborts the step with an exception before any camera or hardware setting is changed.
            InitializeWizardResult initializeResult = this.ParentWizard.SetDifferenceDocument();
            if (WizardCallerHint.NotAccepted == initializeResult.CallerHint)
            {
                throw new Exception("Could not set camera difference document");
            }

            // ApplyCamera is called only after all five settings are made. Autoexposure is also
            // switched off again before every move and every scan in this class.
            this.ParentWizard.SetCameraAutoexposureOff();
            this.ParentWizard.SetCameraBinningOff();
            this.ParentWizard.SetCameraLiveSpeedSlow();
            this.ParentWizard.SetCameraMonochromeMode();
            this.ParentWizard.SetCameraResolutionOriginal();
            this.ParentWizard.ApplyCamera();

            // Live is started here and again at the end of the method, after the sniffer has been
            // attached to the live document.
            this.StartLive();

            // The flags are reset so that a step entered again starts idle, even if a previous
            // visit ended during a scan.
            this.isScanning = false;
            this.dragging = false;

            // The hardware is switched to Full calibration mode. ExecuteAsync is not awaited, so
            // the step goes on while the parameters are applied.
            this.Devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.Full;
            var applyParametersFunction = this.Devices.ApoTomeHardware.GetApplyParametersFunction(false);
            applyParametersFunction.ExecuteAsync();

            // An actual full phase below 1 or above 4096 is replaced by the factory default, and
            // the result is rounded to an int. For example, 1234.6 becomes 1235.
            this.fullPhaseFactoryDefault = this.ParentWizard.GetActualFullPhaseFactoryDefault();
            double fp = this.Devices.ApoTomeHardware.ActualFullPhase;
            if (fp < 1 || fp > 4096)
            {
                fp = this.fullPhaseFactoryDefault;
            }

            this.fullPhase = (int)(fp + 0.5);
            // The histogram window is 400 units wide and centred on the factory default, then
            // shifted to stay within 0.._PHASEDELTAMAX. A default of 2000 gives 1800..2200. A
            // default of 150 gives -50..350, which is moved to 0..400. A default of 4000 gives
            // 3800..4200, which is moved to 3695..4095.
            this.histomin = this.fullPhaseFactoryDefault - 200;
            this.histomax = this.fullPhaseFactoryDefault + 200;
            if (this.histomin < 0)
            {
                this.histomin = 0;
                this.histomax = 400;
            }

            if (this.histomax > _PHASEDELTAMAX)
            {
                this.histomax = _PHASEDELTAMAX;
                this.histomin = this.histomax - 400;
            }

            // The click handler is removed again in EndStepCore. BeginStepCore and EndStepCore
            // must therefore run in pairs, or the handler is attached twice.
            this.histogramViewModel.Initialize(ApoTomeUtilities.DiagramDataType.Phase, this.histomin, this.histomax);
            this.histogramViewModel.HistogramPositionClicked += this.HistogramViewModel_HistogramPositionClicked;
            this.focusBarViewModel.Reset();

            // The slider covers the whole phase range but stays disabled until the first move ends
            // and a completion path turns it back on.
            this.PhaseSliderMinimum = _PHASEDELTAMIN;
            this.PhaseSliderMaximum = _PHASEDELTAMAX;
            this.PhaseSliderLargeStep = 25;
            this.PhaseSliderSmallStep = 10;
            this.IsPhaseSliderEnabled = false;
            // MoveToOptimum is enabled only if the histogram already reports an optimum at this
            // point.
            this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;
            this.IsMoveToFactoryDefaultButtonEnabled = true;
            this.IsStartButtonsVisible = true;
            this.IsStartButtonsEnabled = true;
            this.IsStopButtonVisible = false;
            this.IsStopButtonEnabled = false;
            // The field is written directly and the notification is raised by hand. Going through
            // the PhaseSliderPosition setter while idle would start a move and measure.
            this.phaseSliderPosition = this.fullPhase;
            this.OnPropertyChanged("PhaseSliderPosition");

            // The sniffer works on the wizard's live image document, difference document, 2D view
            // and document container. Its brightness handler is attached only in the first timer
            // tick, so live focus bar values start after that tick.
            this.sniffer = new ApoTomeFullPhaseSniffer(this.ParentWizard.LiveImageDocument, this.Devices);
            this.sniffer.DifferenceImageDocument = this.ParentWizard.DifferenceImageDocument;
            this.sniffer.Image2dView = this.ParentWizard.Image2DView;
            this.sniffer.DocumentContainer = this.ParentWizard.DocumentContainer;

            // The handler is removed from a freshly created sniffer, so nothing is attached at
            // this point. DispatcherTimer_Tick adds it exactly once.
            this.sniffer.BrightnessValueAvailable -= this.Sniffer_BrightnessValueAvailable;
            this.histogramViewModel.Refresh();

            // Setting repeatTimer arms the one-shot work. The timer fires after one second. Its
            // Tick handler stops the timer and clears the flag, so that work runs once per
            // BeginStepCore.
            this.repeatTimer = true;
            this.dispatcherTimer = new DispatcherTimer();
            this.dispatcherTimer.Tick += this.DispatcherTimer_Tick;
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1); // 1s
            this.dispatcherTimer.Start();

            // Live is started again now that the sniffer and its documents are set up.
            this.StartLive();
        }
        #endregion

        #region EndStep

        /// <summary>
        /// Called when the step gets the end-step command in the wizard pane. Return a value specifying whether
        /// the step was ended successfully, or to cancel ending the step (and therefore not end the wizard).
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        /// <returns>The end-step result.</returns>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            // Leaving in any direction other than forward skips the device check, the optimum
            // check and saving.
            if (stepOptions.StepDirection != WizardStepDirection.Forward)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // The device state check may cancel ending the step. In that case its result is
            // returned unchanged.
            EndWizardStepResult endWizardStepResult = this.ParentWizard.CheckCurrentAgainstSavedDevicesStateAndWarn();
            if (endWizardStepResult.Cancel)
            {
                return endWizardStepResult;
            }

            // Without an optimum, an error is written to the local event log. The method then
            // returns a result built with true instead of the base result, and nothing is saved.
            if (!this.histogramViewModel.HasOptimum)
            {
                var optimumResult = new ApoTomeWizardResult(ApoTomeWizardStatus.Error, "ApoTomeWizard_ErrorNoMinimumFullPhase", "*~Optimum full phase not available. Please run the scan or set the optimum manually.");
                UserInformationType infoType = optimumResult.Status == ApoTomeWizardStatus.Warning ? UserInformationType.Warning : UserInformationType.Error;
                UserInformation userInformation = new UserInformation(infoType, optimumResult.Message);
                LocalEventLog.Instance.Add(userInformation);
                return new EndWizardStepResult(true);
            }

            // The value saved is the histogram's current position, not OptimumPosition. After a
            // scan that found an optimum, Proceed's MoveOnly branch has already set the current
            // position to that optimum.
            this.fullPhase = this.histogramViewModel.CurrentPosition;
            // If storing fails, an error is logged in the same way and the same kind of result is
            // returned. The base handler is not called.
            bool done = this.SavePhaseCalibration();
            if (!done)
            {
                var storeResult = new ApoTomeWizardResult(ApoTomeWizardStatus.Error, "ApoTomeWizard_ErrorPhaseCalibrationNotStored", "*~The phase calibration could not be stored.");
                UserInformationType infoType = storeResult.Status == ApoTomeWizardStatus.Warning ? UserInformationType.Warning : UserInformationType.Error;
                UserInformation userInformation = new UserInformation(infoType, storeResult.Message);
                LocalEventLog.Instance.Add(userInformation);
                return new EndWizardStepResult(true);
            }

            // The base handler is reached only after the calibration has been stored for every
            // grid.
            return base.OnEndingStepCore(stepOptions);
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Ends this step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // This restores the display setting captured in the first timer tick. If the step ends
            // before that tick runs, the saved setting is still null and the view keeps its
            // current setting.
            if ((this.savedDisplaySetting != null) && (this.ParentWizard.Image2DView != null))
            {
                this.ParentWizard.Image2DView.DisplaySetting = this.savedDisplaySetting;
            }

            // The ROI handler is removed before the sniffer is cleared, because UpdateFocusRoi
            // writes sniffer.Roi.
            if (this.ParentWizard.FocusRoi != null)
            {
                this.ParentWizard.FocusRoi.PropertyChanged -= this.FocusRoi_PropertyChanged;
            }

            // The sniffer is detached and stopped. Clearing the field ends its use by this step.
            if (this.sniffer != null)
            {
                this.sniffer.BrightnessValueAvailable -= this.Sniffer_BrightnessValueAvailable;
                this.sniffer.Stop();
                this.sniffer = null;
            }

            // This unsubscribe and reset match the Initialize and subscribe calls in
            // BeginStepCore.
            this.histogramViewModel.HistogramPositionClicked -= this.HistogramViewModel_HistogramPositionClicked;
            this.histogramViewModel.Reset();
            // Stopping the timer here means that the one-second startup work never runs if the
            // step ends early.
            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Stop();
            }

            // The handlers are removed before Cancel. Any completion raised by the cancel
            // therefore does not call Proceed on a step that has ended. The same applies to the
            // single-position function below.
            if (this.scanFunction != null)
            {
                this.scanFunction.Completed -= this.ScanFunction_Completed;
                this.scanFunction.BrightnessValueAvailable -= this.ScanFunction_BrightnessValueAvailable;
                this.scanFunction.Cancel();
                this.scanFunction = null;
            }

            if (this.singlePositionFunction != null)
            {
                this.singlePositionFunction.Completed -= this.SinglePositionFunction_Completed;
                this.singlePositionFunction.LastValueSent -= this.SinglePositionFunction_LastValueSent;
                this.singlePositionFunction.BrightnessValueAvailable -= this.SinglePositionFunction_BrightnessValueAvailable;
                this.singlePositionFunction.Cancel();
                this.singlePositionFunction = null;
            }

            // This switches the wizard back to the camera document, reversing
            // SetDifferenceDocument from BeginStepCore.
            this.ParentWizard.SetCameraDocument();

            base.EndStepCore(stepOptions);
        }

        /// <summary>
        /// Determines whether the full scan can be executed.
        /// </summary>
        /// <returns>True if the full scan can be executed, false otherwise.</returns>
        private bool CanStartFullScanExecute()
        {
            // A full scan may start only while nothing is moving or scanning.
            return !this.isScanning;
        }

        /// <summary>
        /// Determines whether the local scan can be executed.
        /// </summary>
        /// <returns>True if the local scan can be executed, false otherwise.</returns>
        private bool CanStartLocalScanExecute()
        {
            // Uses the same rule as the full scan: only while idle.
            return !this.isScanning;
        }

        /// <summary>
        /// Determines whether the scan can be stopped.
        /// </summary>
        /// <returns>True if the scan can be stopped, false otherwise.</returns>
        private bool CanStopScanExecute()
        {
            // Stop is available only while the busy flag is set.
            return this.isScanning;
        }

        /// <summary>
        /// Determines whether the MoveToOptimum command can be exceuted.
        /// </summary>
        /// <returns>True if the MoveToOptimum command can be exceuted, false otherwise.</returns>
        private bool CanMoveToOptimumExecute()
        {
            // Moving to the optimum needs both a measured optimum in the histogram and an idle
            // step.
            return this.histogramViewModel.HasOptimum && !this.isScanning;
        }

        /// <summary>
        /// Start the full scan.
        /// </summary>
        private void StartFullScanExecuted()
        {
            // This guard repeats the can-execute test, because the handler can be reached while
            // the flag has changed since the command was evaluated.
            if (this.isScanning)
            {
                return;
            }

            // The step is marked busy, then ScanFull is recorded and StopFunctions cancels any
            // running function. The scan itself starts in Proceed, either directly or from the
            // cancelled single-position function's Completed handler.
            this.isScanning = true;
            this.StartLive();
            this.ParentWizard.SetCameraAutoexposureOff();
            this.proceedCommand = ProceedMode.ScanFull;
            this.StopFunctions();
        }

        /// <summary>
        /// Start the local scan.
        /// </summary>
        private void StartLocalScanExecuted()
        {
            if (this.isScanning)
            {
                return;
            }

            // Works like the full scan, but records ScanLocal. Proceed then scans a narrow range
            // around the histogram's current position.
            this.isScanning = true;
            this.StartLive();
            this.ParentWizard.SetCameraAutoexposureOff();
            this.proceedCommand = ProceedMode.ScanLocal;
            this.StopFunctions();
        }

        /// <summary>
        /// Move and measure the optimum position.
        /// </summary>
        private void MoveToOptimumExecuted()
        {
            // MoveOnly is used, so the grid moves to the optimum without recording a new
            // brightness value there.
            if (!this.histogramViewModel.HasOptimum)
            {
                return;
            }

            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;
            int newFullPhase = this.histogramViewModel.OptimumPosition;
            this.MoveOnlyToFullPhaseAt(newFullPhase);
        }

        /// <summary>
        /// Move and measure the factory default position.
        /// </summary>
        private void MoveToFactoryDefaultExecuted()
        {
            if (this.isScanning)
            {
                return;
            }

            // The factory default is moved to and measured, the same as for a histogram click.
            this.isScanning = true;
            this.MoveAndMeasureFullPhaseAt(this.fullPhaseFactoryDefault);
        }

        /// <summary>
        /// Stops the active scanFunction.
        /// </summary>
        private void StopScanExecuted()
        {
            // Only the scan function is cancelled here. Its Completed handler then moves to the
            // optimum or returns to idle. A running single-position function is not affected.
            if ((this.scanFunction != null) && this.scanFunction.IsRunning)
            {
                this.scanFunction.Cancel();
            }
        }

        /// <summary>
        /// Moves the grid to newFullPhase and measures the brightness value there, updating the histogram.
        /// </summary>
        /// <param name="newFullPhase">The new full phase.</param>
        private void MoveAndMeasureFullPhaseAt(int newFullPhase)
        {
            // The busy flag is set again, so callers that have already set it see no change.
            this.isScanning = true;

            // The field and the slider are updated before the hardware moves. Proceed later clamps
            // proceedStart to 0.._PHASEDELTAMAX and writes the clamped value back. For example,
            // 5000 is shown at first and then replaced by 4095.
            this.fullPhase = newFullPhase;
            this.phaseSliderPosition = newFullPhase;
            this.OnPropertyChanged("PhaseSliderPosition");

            // Single means that Proceed subscribes to brightness values, so the measurement at
            // this phase is added to the histogram.
            this.proceedCommand = ProceedMode.Single;
            this.proceedStart = newFullPhase;
            this.StartLive();
            this.ParentWizard.SetCameraAutoexposureOff();
            this.StopFunctions();
        }

        /// <summary>
        /// Moves the grid to newFullPhase without measuring, moves histogram current focus to newFullPhase.
        /// </summary>
        /// <param name="newFullPhase">The new full phase.</param>
        private void MoveOnlyToFullPhaseAt(int newFullPhase)
        {
            this.isScanning = true;

            this.fullPhase = newFullPhase;
            this.phaseSliderPosition = newFullPhase;
            this.OnPropertyChanged("PhaseSliderPosition");

            // MoveOnly means that no brightness handler is attached. Proceed sets the histogram's
            // current position directly instead.
            this.proceedCommand = ProceedMode.MoveOnly;
            this.proceedStart = newFullPhase;
            this.StartLive();
            this.ParentWizard.SetCameraAutoexposureOff();
            this.StopFunctions();
        }

        /// <summary>
        /// Initiates the measurement of the full phase at the given position (if no measurement is currently running).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void HistogramViewModel_HistogramPositionClicked(object sender, HistogramPositionClickedEventArgs e)
        {
            // The clicked X position is rounded to an int, so 812.5 becomes 813. Clicks while busy
            // are ignored; the rounding before the check has no effect then.
            int newFullPhase = (int)(e.PositionX + 0.5);
            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;
            this.MoveAndMeasureFullPhaseAt(newFullPhase);
        }

        /// <summary>
        /// Receives the RMS value from the sniffer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void Sniffer_BrightnessValueAvailable(object sender, ApoTomeFullPhaseEventArgs e)
        {
            // Live values from the sniffer go only to the focus bar. The histogram is fed by the
            // scan and single-position functions.
            this.focusBarViewModel.Current = e.BrightnessValue;
        }

        /// <summary>
        /// Receives the measured value at the chosen full phase.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void ScanFunction_BrightnessValueAvailable(object sender, ApoTomeFullPhaseEventArgs e)
        {
            // A positive brightness is stored at its delta phase and replaces any earlier value
            // there. A zero or negative value only moves the histogram's current position marker.
            if (e.BrightnessValue > 0)
            {
                this.histogramViewModel.AddOrReplaceItem(e.DeltaPhase, e.BrightnessValue);
            }
            else
            {
                this.histogramViewModel.CurrentPosition = e.DeltaPhase;
            }

            // The slider follows the scan point by point. The notification is raised through the
            // dispatcher by Thread_OnPropertyChanged.
            this.fullPhase = e.DeltaPhase;
            this.phaseSliderPosition = this.fullPhase;
            this.Thread_OnPropertyChanged("PhaseSliderPosition");
        }

        /// <summary>
        /// Receives the measured value at the chosen full phase.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void SinglePositionFunction_BrightnessValueAvailable(object sender, ApoTomeFullPhaseEventArgs e)
        {
            // Uses the same rule as the scan handler, but leaves the slider alone, because Proceed
            // already set it to the target phase.
            if (e.BrightnessValue > 0)
            {
                this.histogramViewModel.AddOrReplaceItem(e.DeltaPhase, e.BrightnessValue);
            }
            else
            {
                this.histogramViewModel.CurrentPosition = e.DeltaPhase;
            }
        }

        /// <summary>
        /// The single position function sent its last. Switch back to start mode.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void SinglePositionFunction_LastValueSent(object sender, EventArgs e)
        {
            // The value handlers are removed, but Completed stays attached. Its handler therefore
            // still runs and repeats the idle setup through Proceed.
            if (this.singlePositionFunction != null)
            {
                this.singlePositionFunction.LastValueSent -= this.SinglePositionFunction_LastValueSent;
                this.singlePositionFunction.BrightnessValueAvailable -= this.SinglePositionFunction_BrightnessValueAvailable;
            }

            this.IsStopButtonEnabled = false;
            this.IsStartButtonsEnabled = true;
            this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;
            this.IsMoveToFactoryDefaultButtonEnabled = true;
            this.IsPhaseSliderEnabled = true;
            this.IsStopButtonVisible = false;
            this.IsStartButtonsVisible = true;
            // isScanning is cleared before UpdateFinishNextPreviousButtons, because that method
            // reads it to enable Finish and Previous.
            this.isScanning = false;
            this.UpdateFinishNextPreviousButtons();
        }

        /// <summary>
        /// Does the next step (Scan, MoveAndMeasure, MoveOnly, None).
        /// </summary>
        private void Proceed()
        {
            // All completion and start paths come through here to Proceed0.
            Proceed0();
        }

        /// <summary>
        /// Does the next step (Scan, MoveAndMeasure, MoveOnly, None).
        /// </summary>
        private void Proceed0()
        {
            // Proceed0 acts on the pending command. Each start branch resets proceedCommand to
            // None just before ExecuteAsync. The completion handler's later Proceed call therefore
            // drops into idle, unless a new command was recorded in the meantime.
            switch (this.proceedCommand)
            {
                case ProceedMode.Single:
                case ProceedMode.MoveOnly:
                    this.StartLive();
                    this.ParentWizard.SetCameraAutoexposureOff();

                    // The target is clamped to 0.._PHASEDELTAMAX. For example, -30 becomes 0 and
                    // 4200 becomes 4095.
                    int newFullPhase = this.proceedStart;
                    if (newFullPhase < 0)
                    {
                        newFullPhase = 0;
                    }

                    if (newFullPhase > _PHASEDELTAMAX)
                    {
                        newFullPhase = _PHASEDELTAMAX;
                    }

                    this.fullPhase = newFullPhase;
                    this.phaseSliderPosition = this.fullPhase;
                    this.OnPropertyChanged("PhaseSliderPosition");

                    // Only MoveOnly sets the histogram marker here. For Single, the marker moves
                    // through SinglePositionFunction_BrightnessValueAvailable.
                    if (this.proceedCommand == ProceedMode.MoveOnly)
                    {
                        this.histogramViewModel.CurrentPosition = this.fullPhase;
                    }

                    // Every control is disabled, including Stop. A single move therefore ends only
                    // through LastValueSent or Completed, not from the interface.
                    this.IsStopButtonEnabled = false;
                    this.IsStartButtonsEnabled = false;
                    this.IsMoveToOptimumButtonEnabled = false;
                    this.IsMoveToFactoryDefaultButtonEnabled = false;
                    this.IsPhaseSliderEnabled = false;
                    this.UpdateFinishNextPreviousButtons();

                    // Each move creates a new function at the clamped phase, sharing this step's
                    // sniffer. The handlers are removed again in LastValueSent and Completed.
                    this.singlePositionFunction = new ApoTomeFullPhaseFunction(this.Devices, this.sniffer, this.fullPhase);
                    this.singlePositionFunction.LastValueSent += this.SinglePositionFunction_LastValueSent;
                    if (this.proceedCommand == ProceedMode.Single)
                    {
                        this.singlePositionFunction.BrightnessValueAvailable += this.SinglePositionFunction_BrightnessValueAvailable;
                    }

                    this.singlePositionFunction.Completed += this.SinglePositionFunction_Completed;
                    this.proceedCommand = ProceedMode.None;
                    // _RUN_PROLOGUE_ASYNC is false here.
                    this.singlePositionFunction.ExecuteAsync(_RUN_PROLOGUE_ASYNC);
                    break;

                case ProceedMode.ScanFull:
                case ProceedMode.ScanLocal:
                    this.StartLive();
                    this.ParentWizard.SetCameraAutoexposureOff();

                    // Stop is shown and enabled for scans only. The start buttons are hidden while
                    // a scan runs.
                    this.IsStopButtonEnabled = true;
                    this.IsStartButtonsEnabled = false;
                    this.IsMoveToOptimumButtonEnabled = false;
                    this.IsMoveToFactoryDefaultButtonEnabled = false;
                    this.IsPhaseSliderEnabled = false;
                    this.IsStopButtonVisible = true;
                    this.IsStartButtonsVisible = false;
                    this.UpdateFinishNextPreviousButtons();

                    int minimumDeltaPhase = 0;
                    int maximumDeltaPhase = 0;
                    int step = 0;
                    if (this.proceedCommand == ProceedMode.ScanLocal)
                    {
                        // The local scan covers the current position ±50 in steps of 10, shifted
                        // to stay within range. A position of 800 gives 750..850. A position of 30
                        // gives -20..80, which is moved to 0..100. A position of 4080 gives
                        // 4030..4130, which is moved to 3995..4095.
                        int currentPosition = this.histogramViewModel.CurrentPosition;
                        minimumDeltaPhase = currentPosition - 50;
                        maximumDeltaPhase = currentPosition + 50;
                        step = 10;
                        if (minimumDeltaPhase < 0)
                        {
                            minimumDeltaPhase = 0;
                            maximumDeltaPhase = minimumDeltaPhase + 100;
                        }

                        if (maximumDeltaPhase > _PHASEDELTAMAX)
                        {
                            maximumDeltaPhase = _PHASEDELTAMAX;
                            minimumDeltaPhase = maximumDeltaPhase - 100;
                        }
                    }

                    if (this.proceedCommand == ProceedMode.ScanFull)
                    {
                        // A full scan first reinitializes the histogram over histomin..histomax,
                        // which clears earlier points. It then scans that same window, the factory
                        // default ±200 shifted to stay within 0.._PHASEDELTAMAX, in steps of 25; a
                        // default of 2000 gives 1800..2200.
                        this.histogramViewModel.Initialize(ApoTomeUtilities.DiagramDataType.Phase, this.histomin, this.histomax);
                        minimumDeltaPhase = this.histomin;
                        maximumDeltaPhase = this.histomax;
                        step = 25;
                    }

                    // A new scan function is created for every scan. Its handlers are removed in
                    // ScanFunction_Completed or EndStepCore.
                    this.scanFunction = new ApoTomeFullPhaseScanFunction(this.Devices, this.sniffer, minimumDeltaPhase, maximumDeltaPhase, step);
                    this.scanFunction.BrightnessValueAvailable += this.ScanFunction_BrightnessValueAvailable;
                    this.scanFunction.Completed += this.ScanFunction_Completed;
                    this.proceedCommand = ProceedMode.None;
                    this.scanFunction.ExecuteAsync(_RUN_PROLOGUE_ASYNC);
                    break;

                case ProceedMode.None:
                    // The idle state: all start controls are enabled, Stop is hidden, and the busy
                    // flag is cleared before the wizard buttons are updated.
                    this.IsStopButtonEnabled = false;
                    this.IsStartButtonsEnabled = true;
                    this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;
                    this.IsMoveToFactoryDefaultButtonEnabled = true;
                    this.IsPhaseSliderEnabled = true;
                    this.IsStopButtonVisible = false;
                    this.IsStartButtonsVisible = true;
                    this.isScanning = false;
                    this.UpdateFinishNextPreviousButtons();
                    break;
            }
        }

        /// <summary>
        /// Stops the running functions and proceeds.
        /// </summary>
        private void StopFunctions()
        {
            // The controls are disabled while one function is replaced by another.
            this.IsStartButtonsEnabled = false;
            this.IsStopButtonEnabled = false;
            this.IsPhaseSliderEnabled = false;
            this.IsMoveToFactoryDefaultButtonEnabled = false;
            this.IsMoveToOptimumButtonEnabled = false;
            // A cancelled scan does not stop this method, so Proceed runs at once with the new
            // command.
            if ((this.scanFunction != null) && this.scanFunction.IsRunning)
            {
                this.scanFunction.Cancel();
            }

            if ((this.singlePositionFunction != null) && this.singlePositionFunction.IsRunning)
            {
                // A cancelled single-position function returns here. Its Completed handler sees
                // Cancelled, keeps the pending command and calls Proceed, which starts that
                // command.
                this.singlePositionFunction.Cancel();
                return;
            }

            // When nothing was running, the pending command starts immediately.
            this.Proceed();
        }

        /// <summary>
        /// The scan has been completed. Return to initial state and move to optimum if possible.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void ScanFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // The scan's handlers are removed so that this scan function raises nothing further
            // into this step.
            if (this.scanFunction != null)
            {
                this.scanFunction.BrightnessValueAvailable -= this.ScanFunction_BrightnessValueAvailable;
                this.scanFunction.Completed -= this.ScanFunction_Completed;
            }

            // Cancelled scans and error-free scans are handled alike. If the histogram has an
            // optimum, the grid then moves there without measuring; for example, pressing Stop
            // midway still moves to the best point measured so far. A scan that ended with an
            // error returns to idle.
            if (e.Cancelled || e.Error == null)
            {
                if (this.histogramViewModel.HasOptimum)
                {
                    this.proceedStart = this.histogramViewModel.OptimumPosition;
                    this.proceedCommand = ProceedMode.MoveOnly;
                }
                else
                {
                    this.proceedCommand = ProceedMode.None;
                }
            }
            else
            {
                this.proceedCommand = ProceedMode.None;
            }

            // Proceed either starts the MoveOnly to the optimum or runs the idle branch.
            this.Proceed();
        }

        /// <summary>
        /// The SinglePositionFunction has been completed. Switch back to start mode.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void SinglePositionFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // All three handlers are removed from the finished function.
            if (this.singlePositionFunction != null)
            {
                this.singlePositionFunction.LastValueSent -= this.SinglePositionFunction_LastValueSent;
                this.singlePositionFunction.BrightnessValueAvailable -= this.SinglePositionFunction_BrightnessValueAvailable;
                this.singlePositionFunction.Completed -= this.SinglePositionFunction_Completed;
            }

            // Only a run that was not cancelled returns to idle. A run cancelled by StopFunctions
            // keeps the command that caused the cancel, so Proceed starts that command. This is
            // how a new request takes over from a running move.
            if (!e.Cancelled)
            {
                this.proceedCommand = ProceedMode.None;
            }

            this.Proceed();
        }

        /// <summary>
        /// Sets the phase slider to the optimum position after a scan and displays the optimum as current position.
        /// </summary>
        private void OptimumAfterScan()
        {
            // This moves the slider, the fullPhase field and the histogram marker to the optimum
            // without moving the hardware. The slider notification goes through the dispatcher.
            if (this.histogramViewModel.HasOptimum)
            {
                int newFullPhase = this.histogramViewModel.OptimumPosition;
                this.fullPhase = newFullPhase;
                this.phaseSliderPosition = newFullPhase;
                this.Thread_OnPropertyChanged("PhaseSliderPosition");
                this.histogramViewModel.CurrentPosition = newFullPhase;
            }
        }

        /// <summary>
        /// Updates the finish next previous buttons.
        /// </summary>
        private void UpdateFinishNextPreviousButtons()
        {
            // Finish is enabled only for the FullPhase wizard type, when idle and when an optimum
            // exists. Previous is blocked whenever the step is busy.
            this.ParentWizard.IsFinishEnabled = (this.ParentWizard.WizardType == ApoTomeWizardType.FullPhase) && !this.isScanning && this.histogramViewModel.HasOptimum;
            this.CanMoveToPreviousStep = !this.isScanning;
        }

        /// <summary>
        /// Updates the focus roi.
        /// </summary>
        private void UpdateFocusRoi()
        {
            // The ROI's double coordinates are truncated into an Int32Rect. For example, Left 10.9
            // becomes 10 and Width 99.99 becomes 99. This needs a non-null sniffer, which holds
            // because EndStepCore removes the ROI handler before it clears the sniffer.
            if (this.ParentWizard.FocusRoi != null)
            {
                RectRoiGraphics rect = this.ParentWizard.FocusRoi;
                var u = new Int32Rect((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
                this.sniffer.Roi = u;
            }
        }

        /// <summary>
        /// Save the phase calibration.
        /// </summary>
        /// <returns>True on success, false on failure.</returns>
        private bool SavePhaseCalibration()
        {
            // Every missing piece returns false. Calibrations already added by this method are not
            // removed anywhere here.
            if (this.Devices.ApoTomeHardware == null)
            {
                return false;
            }

            // The first calibration holds fullPhase for the current grid, with the component ids
            // and properties taken from the current hardware state.
            ApoTomePhaseCalibration apoTomeCalibration = new ApoTomePhaseCalibration();
            double apoTomeFullPhaseAsDouble = this.fullPhase;
            apoTomeCalibration.FullPhase = apoTomeFullPhaseAsDouble;

            apoTomeCalibration.RefreshComponentIdAndPropertyListFromCurrent(true);

            bool returnValue = CalibrationManager.Instance.AddCalibration(apoTomeCalibration, true);
            if (!returnValue)
            {
                return returnValue;
            }

            // The grids and their line densities are parallel arrays. They must be non-empty and
            // of equal length. A grid that is not found leaves the density at -1, which then
            // returns false.
            ApoTomeGrid grid = this.Devices.ApoTomeHardware.ActualGrid;

            double gridLinesPerMillimeter = -1;
            ApoTomeConfiguration configuration = this.Devices.ApoTomeHardware.Configuration;
            if (configuration == null)
            {
                return false;
            }

            ApoTomeGrid[] grids = configuration.Grids;
            double[] gridLinesPerMillimeterDoubles = configuration.GridLinesPerMillimeter;
            if ((grids == null) || (gridLinesPerMillimeterDoubles == null) || (grids.Length < 1) || (grids.Length != gridLinesPerMillimeterDoubles.Length))
            {
                return false;
            }

            int gridCount = grids.Length;

            for (int i = 0; i < gridCount; i++)
            {
                if (grids[i] == grid)
                {
                    gridLinesPerMillimeter = gridLinesPerMillimeterDoubles[i];
                    break;
                }
            }

            if (gridLinesPerMillimeter <= 0)
            {
                return false;
            }

            // Every other grid gets the phase scaled by the ratio of line densities. For example,
            // a phase of 1000 on a grid with 50 lines per millimeter becomes 1000 × 50 / 100 = 500
            // on a grid with 100. A non-positive density stops the loop and returns false.
            for (int i = 0; i < gridCount; i++)
            {
                if (grids[i] == grid)
                {
                    continue;
                }

                ApoTomeGrid otherGrid = grids[i];
                double otherGridLinesPerMillimeter = gridLinesPerMillimeterDoubles[i];
                if (otherGridLinesPerMillimeter <= 0)
                {
                    return false;
                }

                double otherApoTomeFullPhase = apoTomeFullPhaseAsDouble * gridLinesPerMillimeter / otherGridLinesPerMillimeter;
                // The same calibration object is reused. Before each AddCalibration, its grid
                // property (the ApoTome component Id, a colon and "ApoTomeGrid") is overwritten
                // with the other grid's name, and its FullPhase is replaced.
                string gridPropertyName = ComponentIds.ApoTome.Id + ':' + "ApoTomeGrid";
                apoTomeCalibration.SetComponentIdAndPropertyValue(gridPropertyName, otherGrid.ToString());
                apoTomeCalibration.FullPhase = otherApoTomeFullPhase;
                returnValue = CalibrationManager.Instance.AddCalibration(apoTomeCalibration, true);
                if (!returnValue)
                {
                    return returnValue;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the focus ROI.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The property changed event argument.</param>
        private void FocusRoi_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ModificationId updates the sniffer ROI. Other property changes are
            // ignored.
            if (e.PropertyName == "ModificationId")
            {
                this.UpdateFocusRoi();
            }
        }

        /// <summary>
        /// Gets a Thread OnPropertyChanged.
        /// </summary>
        /// <param name="text">The property name.</param>
        private void Thread_OnPropertyChanged(string text)
        {
            // Dispatcher.Invoke runs the notification on the application's dispatcher thread and
            // blocks the caller until it finishes. When called on that thread, it runs directly.
            Action act = () =>
            this.OnPropertyChanged(text);
            System.Windows.Application.Current.Dispatcher.Invoke(act);
        }

        /// <summary>
        /// Dispatches the delay timer ticks.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first, which makes it one-shot. repeatTimer additionally
            // ensures the work below runs only once.
            this.dispatcherTimer.Stop();

            if (this.repeatTimer)
            {
                this.repeatTimer = false;
                // The view models are refreshed and the ROI is pushed to the sniffer before the
                // ROI change handler is attached.
                this.histogramViewModel.Refresh();
                this.focusBarViewModel.Refresh();

                this.UpdateFocusRoi();
                if (this.ParentWizard.FocusRoi != null)
                {
                    this.ParentWizard.FocusRoi.PropertyChanged += this.FocusRoi_PropertyChanged;
                }

                // The sniffer's brightness handler is attached here only, matching the removal in
                // EndStepCore.
                this.sniffer.BrightnessValueAvailable += this.Sniffer_BrightnessValueAvailable;

                if (this.ParentWizard.Image2DView != null)
                {
                    // A clone of the current display setting is kept so that EndStepCore can
                    // restore it. Channel 0 is then set to Low 0, High 0.02 and Gamma 0.2, and
                    // marked modified.
                    this.savedDisplaySetting = this.ParentWizard.Image2DView.DisplaySetting.Clone();
                    this.ParentWizard.Image2DView.DisplaySetting.Channels[0].Low = 0;
                    this.ParentWizard.Image2DView.DisplaySetting.Channels[0].High = 0.02;
                    this.ParentWizard.Image2DView.DisplaySetting.Channels[0].Gamma = 0.2;
                    this.ParentWizard.Image2DView.DisplaySetting.Channels[0].SetModified();
                }

                this.ParentWizard.CheckAndWarnSliderReady();

                // The first measurement is taken at the hardware's actual full phase, rounded, so
                // 1234.5 becomes 1235. Unlike BeginStepCore, no range check is made here; Proceed
                // clamps the value to 0.._PHASEDELTAMAX.
                if (!this.isScanning)
                {
                    this.isScanning = true;
                    int newPhase = (int)(this.Devices.ApoTomeHardware.ActualFullPhase + 0.5); // rounding of the double value
                    this.MoveAndMeasureFullPhaseAt(newPhase);
                }
            }
        }
        #endregion

        #region Helper enum

        /// <summary>
        /// The "action" that will be done inside Proceed.
        /// </summary>
        private enum ProceedMode
        {
            /// <summary>
            /// Do nothing.
            /// </summary>
            None = 0,

            /// <summary>
            /// Move and measure once at end position.
            /// </summary>
            Single = 1,

            /// <summary>
            /// Move only without measurement at end position.
            /// </summary>
            MoveOnly = 2,

            /// <summary>
            /// Scan the full phase range.
            /// </summary>
            ScanFull = 3,

            /// <summary>
            /// Scan a small phase range.
            /// </summary>
            ScanLocal = 4,

            /// <summary>
            /// Goto the optimum phase at end position.
            /// </summary>
            GotoOptimum = 5,

            /// <summary>
            /// An error has occurred.
            /// </summary>
            Error = 6
        }
        #endregion
    }
}
