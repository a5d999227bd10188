/*
 * Runs a wizard step that looks for the sharpest grid focus position in the range 1 to 256. On
 * entry it configures the camera and the hardware, starts a sniffer that streams sharpness from
 * the live image, and starts a one-second timer that finds the focus ROI and then measures the
 * current position once. Full and local scans run an asynchronous scan function that fills the
 * histogram. Slider moves, histogram clicks and move-to-optimum run a single-position function
 * instead. The isScanning flag works as a busy lock: every entry point checks or sets it, and the
 * completion handlers clear it. Leaving forward requires an optimum and saves the position as a
 * focus calibration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeGridFocusingStep : ApoTomeWizardStep
    {
        /// <summary>
        /// Used only by the timer tick, to trace each retry of the focus ROI lookup.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomeGridFocusingStep));

        /// <summary>
        /// Created in BeginStepCore and handed to every scan and single-position function, so all
        /// measurements read the same live image; EndStepCore stops it and sets it to null.
        /// </summary>
        private ApoTomeGridFocusSniffer sniffer;
        /// <summary>
        /// Holds the move, or move and measure, that is currently running; its completion handler
        /// reads Position, Sharpness and ExecuteMeasure back from this field, so only one may run
        /// at a time, which isScanning enforces.
        /// </summary>
        private ApoTomeGridFocusFunction singlePositionFunction;
        /// <summary>
        /// Kept so that the Stop command and EndStepCore can cancel the scan that is running.
        /// </summary>
        private ApoTomeGridFocusScanFunction scanFunction;

        /// <summary>
        /// True while the user drags the slider; position changes during a drag only update the
        /// field, and the release triggers a single measurement.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Busy flag shared by scans, moves and measurements; an entry point that finds it set does
        /// nothing.
        /// </summary>
        private bool isScanning;

        /// <summary>
        /// Back the slider's small and large steps, which are set to 2 and 10, the same steps the
        /// local and full scans use.
        /// </summary>
        private int localFocusScanningStep;
        private int fullFocusScanningStep;
        private int focusSliderMinimum;
        private int focusSliderMaximum;
        private int focusSliderPosition;

        private bool isFocusSliderEnabled;
        private bool isMoveToOptimumButtonEnabled;
        private bool isStartButtonsVisible;
        private bool isStartButtonsEnabled;
        private bool isStopButtonVisible;
        private bool isStopButtonEnabled;

        private ApoTomeHistogramViewModel histogramViewModel = new ApoTomeHistogramViewModel();

        private ApoTomeFocusBarViewModel focusBarViewModel = new ApoTomeFocusBarViewModel();

        private ApoTomeProfileViewModel profileViewModel = new ApoTomeProfileViewModel();

        /// <summary>
        /// Last position commanded to the hardware or reported by a scan; local scans centre on it
        /// and SaveGridCalibration stores it.
        /// </summary>
        private int devicePosition;

        /// <summary>
        /// One-shot timer: each tick stops it, and it is only restarted to retry the ROI lookup.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Remaining retries for finding the focus ROI before the step carries on without one.
        /// </summary>
        private int timerTries;

        /// <summary>
        /// Only MoveToOptimumCommand has a can-execute check; the other commands guard themselves
        /// through isScanning inside their handlers.
        /// </summary>
        public ApoTomeGridFocusingStep(WizardBase parentWizard)
            : base(parentWizard, typeof(ApoTomeGridFocusingStepControl), Localizer.Instance.GetString("ApoTomeWizard_Step300Title", "ApoTome Grid Focusing Step"))
        {
            StartFullScanCommand = new RelayCommand(
                (c) => StartFullScanExecuted());

            StartLocalScanCommand = new RelayCommand(
                (c) => StartLocalScanExecuted());

            StopScanCommand = new RelayCommand(
                (c) => StopScanExecuted());

            MoveToOptimumCommand = new RelayCommand(
                (c) => MoveToOptimumExecuted(),
                (c) => MoveToOptimumCanExecute());

        }

        public RelayCommand StartFullScanCommand { get; private set; }

        public RelayCommand StartLocalScanCommand { get; private set; }

        public RelayCommand StopScanCommand { get; private set; }

        public RelayCommand MoveToOptimumCommand { get; private set; }

        public ApoTomeHistogramViewModel HistogramViewModel
        {
            get { return histogramViewModel; }
        }

        public ApoTomeFocusBarViewModel FocusBarViewModel
        {
            get { return focusBarViewModel; }
        }

        public ApoTomeProfileViewModel ProfileViewModel
        {
            get { return profileViewModel; }
        }

        /// <summary>
        /// The setter rounds half up, so a value of 3.5 becomes 4 and 3.49 becomes 3; the other
        /// slider setters round the same way.
        /// </summary>
        public double FocusSliderMinimum
        {
            get { return focusSliderMinimum; }

            private set
            {
                focusSliderMinimum = (int)(value + 0.5);
                this.OnPropertyChanged("FocusSliderMinimum");
            }
        }

        public double FocusSliderMaximum
        {
            get { return focusSliderMaximum; }

            private set
            {
                focusSliderMaximum = (int)(value + 0.5);
                this.OnPropertyChanged("FocusSliderMaximum");
            }
        }

        public double FocusSliderSmallStep
        {
            get { return localFocusScanningStep; }

            private set
            {

                localFocusScanningStep = (int)(value + 0.5);
                this.OnPropertyChanged("FocusSliderSmallStep");
            }
        }

        public double FocusSliderLargeStep
        {
            get { return fullFocusScanningStep; }

            private set
            {

                fullFocusScanningStep = (int)(value + 0.5);
                this.OnPropertyChanged("FocusSliderLargeStep");
            }
        }

        /// <summary>
        /// When the user releases the slider and nothing is running, this measures once at the last
        /// position the slider reported.
        /// </summary>
        public bool Dragging
        {
            get { return dragging; }

            set
            {
                dragging = value;

                if (!dragging && !isScanning)
                {
                    isScanning = true;
                    int newPosition = (int)(focusSliderPosition + 0.5);
                    this.MoveAndMeasurePositionAt(newPosition);
                }
            }
        }

        /// <summary>
        /// The new value is always stored and announced, but the hardware moves only when the user
        /// is not dragging and nothing is running; a change made while busy is shown but never
        /// measured.
        /// </summary>
        public double FocusSliderPosition
        {
            get { return focusSliderPosition; }

            set
            {
                int newValue = (int)(value + 0.5);
                focusSliderPosition = newValue;
                this.OnPropertyChanged("FocusSliderPosition");

                if (dragging)
                {
                    return;
                }

                if (!isScanning)
                {
                    isScanning = true;
                    this.MoveAndMeasurePositionAt(newValue);
                }
            }
        }

        public bool IsFocusSliderEnabled
        {
            get { return isFocusSliderEnabled; }

            private set
            {
                isFocusSliderEnabled = value;
                this.OnPropertyChanged("IsFocusSliderEnabled");
            }
        }

        public bool IsMoveToOptimumButtonEnabled
        {
            get { return isMoveToOptimumButtonEnabled; }

            private set
            {
                isMoveToOptimumButtonEnabled = value;
                this.OnPropertyChanged("IsMoveToOptimumButtonEnabled");
            }
        }

        public bool IsStartButtonsVisible
        {
            get { return isStartButtonsVisible; }

            private set
            {
                isStartButtonsVisible = value;
                this.OnPropertyChanged("IsStartButtonsVisible");
            }
        }

        public bool IsStartButtonsEnabled
        {
            get { return isStartButtonsEnabled; }

            private set
            {
                isStartButtonsEnabled = value;
                this.OnPropertyChanged("IsStartButtonsEnabled");
            }
        }

        public bool IsStopButtonVisible
        {
            get { return isStopButtonVisible; }

            private set
            {
                isStopButtonVisible = value;
                this.OnPropertyChanged("IsStopButtonVisible");
            }
        }

        public bool IsStopButtonEnabled
        {
            get { return isStopButtonEnabled; }

            private set
            {
                isStopButtonEnabled = value;
                this.OnPropertyChanged("IsStopButtonEnabled");
            }
        }

        /// <summary>
        /// Order matters here: the camera settings are applied before live starts, the hardware
        /// mode is set before its parameters are applied, and the sniffer needs the live image
        /// document.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // The flags are reset because the step can be entered again after an earlier visit
            // left them set.
            dragging = false;
            isScanning = false;


            // These setters only collect the camera settings; ApplyCamera then applies them
            // together.
            this.ParentWizard.SetCameraAutoexposureOff();
            this.ParentWizard.SetCameraBinningOff();
            this.ParentWizard.SetCameraLiveSpeedSlow();
            this.ParentWizard.SetCameraMonochromeMode();
            this.ParentWizard.SetCameraResolutionOriginal();
            this.ParentWizard.ApplyCamera();

            this.StartLive();

            // The calibration mode and the phase position are set before the apply-parameters
            // function pushes them to the device.
            this.Devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.Phase;

            this.Devices.ApoTomeHardware.PhasePosition = 2047;


            // An unset or out-of-range reading falls back to the middle of the range, so an actual
            // position of 0 or 300 becomes 128.
            double position = this.Devices.ApoTomeHardware.ActualFocusPosition;
            if (position < 1 || position > 256)
            {
                position = 128.0;
            }

            // The apply is started asynchronously and not awaited, so the step continues while the
            // device updates.
            var p = this.Devices.ApoTomeHardware.GetApplyParametersFunction(false);

            p.ExecuteAsync();

            // This is a truncating cast, not the rounding the setters use, so 127.9 becomes 127.
            this.devicePosition = (int)position;
            this.histogramViewModel.Initialize(ApoTomeUtilities.DiagramDataType.Grid, 1, 256);

            // This subscription is removed in EndStepCore, so re-entering the step does not stack
            // handlers.
            this.histogramViewModel.HistogramPositionClicked += HistogramViewModel_HistogramPositionClicked;
            this.focusBarViewModel.Reset();
            this.profileViewModel.Reset();

            this.FocusSliderMinimum = 1;
            this.FocusSliderMaximum = 256;

            this.FocusSliderLargeStep = 10;
            this.FocusSliderSmallStep = 2;

            this.IsFocusSliderEnabled = false;
            this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;

            this.IsStartButtonsVisible = true;
            this.IsStartButtonsEnabled = true;
            this.IsStopButtonVisible = false;
            this.IsStopButtonEnabled = false;

            // The backing field is written directly and the change announced by hand, because
            // going through the FocusSliderPosition setter would start a move and measurement
            // right away.
            this.focusSliderPosition = this.devicePosition;
            this.OnPropertyChanged("FocusSliderPosition");

            ApoTomeGridOrientation liveGratingOrientation = this.ParentWizard.GetEffectiveImageGratingOrientation();
            double liveGratingPeriod = this.ParentWizard.GetActualLiveGratingPeriod();

            // The sniffer is given the grating orientation and period that the live image uses.
            this.sniffer = new ApoTomeGridFocusSniffer(this.ParentWizard.LiveImageDocument, this.Devices, liveGratingOrientation, liveGratingPeriod);

            this.sniffer.SharpnessValueAvailable -= this.Sniffer_SharpnessValueAvailable;
            this.sniffer.SharpnessValueAvailable += this.Sniffer_SharpnessValueAvailable;

            this.sniffer.Start();


            // The first tick comes after one second, giving the view time to load before the ROI
            // lookup and the first measurement; timerTries allows three further attempts.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimer_Tick;

            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            dispatcherTimer.Start();

            timerTries = 3;
        }

        /// <summary>
        /// Only forward navigation is validated; going back or cancelling skips the checks and the
        /// save.
        /// </summary>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection != WizardStepDirection.Forward)
            {
                return base.OnEndingStepCore(stepOptions);
            }

            // The wizard compares the device state with the saved state and may ask the user, who
            // can cancel leaving the step here.
            EndWizardStepResult result = this.ParentWizard.CheckCurrentAgainstSavedDevicesStateAndWarn();
            if (result.Cancel)
            {
                return result;
            }

            // Without an optimum there is nothing to save, so an error entry is logged and the
            // step stays open.
            if (!this.histogramViewModel.HasOptimum)
            {
                ApoTomeWizardResult wizardResult = new ApoTomeWizardResult(ApoTomeWizardStatus.Error, "ApoTomeWizard_ErrorNoMaximumGridFocus", "*~Optimum grid focus position not available. Please run the scan or set the optimum manually.");

                UserInformationType userInformationType = wizardResult.Status == ApoTomeWizardStatus.Warning ? UserInformationType.Warning : UserInformationType.Error;

                UserInformation information = new UserInformation(userInformationType, wizardResult.Message);
                LocalEventLog.Instance.Add(information);

                return new EndWizardStepResult(Cancel: true);
            }

            // The saved position is the histogram's current position, which completed move-only
            // calls update, rather than its optimum.
            this.devicePosition = this.histogramViewModel.CurrentPosition;

            // If the calibration manager rejects the calibration, an error is logged and the step
            // stays open.
            bool savedGridCalibration = this.SaveGridCalibration();
            if (!savedGridCalibration)
            {
                ApoTomeWizardResult wizardResult = new ApoTomeWizardResult(ApoTomeWizardStatus.Error, "ApoTomeWizard_ErrorGridCalibrationNotStored", "*~The grid calibration could not be stored.");

                UserInformationType userInformationType = wizardResult.Status == ApoTomeWizardStatus.Warning ? UserInformationType.Warning : UserInformationType.Error;

                UserInformation information = new UserInformation(userInformationType, wizardResult.Message);
                LocalEventLog.Instance.Add(information);

                return new EndWizardStepResult(Cancel: true);
            }

            return base.OnEndingStepCore(stepOptions);
        }

        /// <summary>
        /// Teardown mirrors BeginStepCore, so no sniffer, histogram, timer or scan events reach
        /// this step once it has ended.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if (this.ParentWizard.FocusRoi != null)
            {
                this.ParentWizard.FocusRoi.PropertyChanged -= FocusRoi_PropertyChanged;
            }

            if (this.sniffer != null)
            {
                this.sniffer.SharpnessValueAvailable -= this.Sniffer_SharpnessValueAvailable;
                this.sniffer.Stop();
                this.sniffer = null;
            }

            this.histogramViewModel.HistogramPositionClicked -= HistogramViewModel_HistogramPositionClicked;
            this.histogramViewModel.Reset();

            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Stop();
            }

            // The scan is cancelled and its handlers removed, so it no longer updates the
            // histogram or the buttons.
            if (this.scanFunction != null)
            {
                this.scanFunction.Cancel();
                this.scanFunction.Completed -= this.ScanFunction_Completed;
                this.scanFunction.SharpnessAvailable -= this.ScanFunction_SharpnessAvailable;
            }

            base.EndStepCore(stepOptions);
        }

        /// <summary>
        /// Switches the UI to scan mode, disabling the start buttons, slider, optimum and
        /// navigation, and shows Stop. ScanFunction_Completed restores it all.
        /// </summary>
        private void StartFullScanExecuted()
        {
            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;

            this.StartLive();

            this.ParentWizard.SetCameraAutoexposureOff();

            this.IsStopButtonEnabled = true;
            this.IsStartButtonsEnabled = false;
            this.IsMoveToOptimumButtonEnabled = false;
            this.IsFocusSliderEnabled = false;

            this.IsFocusSliderEnabled = false;
            this.IsStopButtonVisible = true;
            this.IsStartButtonsVisible = false;

            this.UpdateFinishNextPreviousButtons();


            // A full scan clears the histogram first, so the optimum comes only from this scan.
            this.histogramViewModel.Reset();

            // The full range is scanned with a step of 10, the same as the slider's large step.
            this.scanFunction = new ApoTomeGridFocusScanFunction(minPosition: 1, maxPosition: 256, stepSize: 10, sniffer: this.sniffer);
            this.scanFunction.Completed += this.ScanFunction_Completed;
            this.scanFunction.SharpnessAvailable += this.ScanFunction_SharpnessAvailable;

            this.scanFunction.ExecuteAsync();
        }

        /// <summary>
        /// Scans a window 20 wide around devicePosition with a step of 2. The histogram is not
        /// cleared, so these points add to or replace earlier ones.
        /// </summary>
        private void StartLocalScanExecuted()
        {
            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;

            this.StartLive();

            this.ParentWizard.SetCameraAutoexposureOff();

            this.IsStopButtonEnabled = true;
            this.IsStartButtonsEnabled = false;
            this.IsMoveToOptimumButtonEnabled = false;
            this.IsFocusSliderEnabled = false;

            this.IsStopButtonVisible = true;
            this.IsStartButtonsVisible = false;

            this.UpdateFinishNextPreviousButtons();


            int steps = 10;

            int currentPosition = this.devicePosition;

            int sliderStart = currentPosition - steps;
            int sliderEnd = currentPosition + steps;
            int sliderStep = 2;

            // The window is shifted, not cut, at the edges: devicePosition 5 gives -5 to 15, which
            // becomes 1 to 21; devicePosition 250 gives 240 to 260, which becomes 236 to 256.
            if (sliderStart < 1)
            {
                sliderStart = 1;
                sliderEnd = sliderStart + 20;
            }

            if (sliderEnd > 256)
            {
                sliderEnd = 256;
                sliderStart = sliderEnd - 20;
            }

            this.scanFunction = new ApoTomeGridFocusScanFunction(minPosition: sliderStart, maxPosition: sliderEnd, stepSize: sliderStep, sniffer: this.sniffer);
            this.scanFunction.Completed += this.ScanFunction_Completed;
            this.scanFunction.SharpnessAvailable += this.ScanFunction_SharpnessAvailable;

            this.scanFunction.ExecuteAsync();
        }

        /// <summary>
        /// Only a scan can be stopped; a single-position move is not cancelled here. The UI and
        /// isScanning are restored later, in ScanFunction_Completed.
        /// </summary>
        private void StopScanExecuted()
        {
            if (!this.isScanning)
            {
                return;
            }

            if (this.scanFunction != null)
            {
                this.scanFunction.Cancel();
            }
        }

        /// <summary>
        /// Moves to the histogram optimum without measuring there; SinglePositionFunction_Completed
        /// clears the busy flag.
        /// </summary>
        private void MoveToOptimumExecuted()
        {
            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;

            this.StartLive();

            if (this.histogramViewModel.HasOptimum)
            {
                int newPosition = this.histogramViewModel.OptimumPosition;
                this.MoveOnlyToPositionAt(newPosition);
            }
            else
            {
                // No function is started in this branch, so no completion handler will clear the
                // flag, and it must be cleared here.
                this.isScanning = false;
            }
        }

        private bool MoveToOptimumCanExecute()
        {
            return (this.histogramViewModel.HasOptimum && !this.isScanning);
        }

        /// <summary>
        /// The clicked x position is passed on unrounded; MoveAndMeasurePositionAt clamps and
        /// rounds it.
        /// </summary>
        private void HistogramViewModel_HistogramPositionClicked(object sender, HistogramPositionClickedEventArgs e)
        {
            if (this.isScanning)
            {
                return;
            }

            this.isScanning = true;

            double newPosition = e.PositionX;

            this.MoveAndMeasurePositionAt(newPosition);
        }

        /// <summary>
        /// Fires for every analysed live frame, whether or not a scan is running, so the focus bar
        /// and the profile always show the current image.
        /// </summary>
        private void Sniffer_SharpnessValueAvailable(object sender, ApoTomeGridFocusEventArgs e)
        {
            this.focusBarViewModel.Current = e.Sharpness;
            this.profileViewModel.Profile = e.Profile;
        }

        /// <summary>
        /// Unsubscribes first, then uses the result only when the function was not cancelled,
        /// raised no error and reported a position from 1 to 256. The UI and the busy flag are
        /// restored in every case.
        /// </summary>
        private void SinglePositionFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.singlePositionFunction.Completed -= SinglePositionFunction_Completed;

            if (e.Cancelled == false && this.singlePositionFunction.LastError == null)
            {
                int position = this.singlePositionFunction.Position;

                if (position >= 1 && position <= 256)
                {
                    double value = this.singlePositionFunction.Sharpness;

                    // A measuring call adds its sharpness to the histogram unless the value is 0
                    // or below; a move-only call records its position as the histogram's current
                    // position instead.
                    if (this.singlePositionFunction.ExecuteMeasure)
                    {
                        if (this.singlePositionFunction.Sharpness > 0.0)
                        {
                            this.histogramViewModel.AddOrReplaceItem(position, value);
                        }
                        else
                        {
                            // The value could not be measured, do nothing 
                        }
                    }
                    else
                    {
                        this.histogramViewModel.CurrentPosition = position;
                    }
                }
            }

            this.IsStopButtonEnabled = false;
            this.IsStartButtonsEnabled = true;
            this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;
            this.IsFocusSliderEnabled = true;

            this.IsStopButtonVisible = false;
            this.IsStartButtonsVisible = true;

            this.isScanning = false;

            this.UpdateFinishNextPreviousButtons();
        }

        /// <summary>
        /// Restores the UI, then, if the histogram has an optimum, at once starts a move-only call
        /// to it; that sets isScanning again, so the step stays busy until
        /// SinglePositionFunction_Completed runs.
        /// </summary>
        private void ScanFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.scanFunction.Completed -= this.ScanFunction_Completed;

            this.IsStopButtonEnabled = false;
            this.IsStartButtonsEnabled = true;
            this.IsMoveToOptimumButtonEnabled = this.histogramViewModel.HasOptimum;
            this.IsFocusSliderEnabled = true;

            this.IsStopButtonVisible = false;
            this.IsStartButtonsVisible = true;

            this.isScanning = false;

            this.UpdateFinishNextPreviousButtons();

            if (this.histogramViewModel.HasOptimum)
            {
                double newPosition = this.histogramViewModel.OptimumPosition;

                // Already checked, that it is HasOptimum, but better safe than sorry...
                if (newPosition >= 1 && newPosition <= 256)
                {
                    this.isScanning = true;
                    this.MoveOnlyToPositionAt(newPosition);
                }
            }
        }

        /// <summary>
        /// Records each scanned point and makes the slider follow the scan. The field is written
        /// directly so the setter does not start a move, and the notification is sent through the
        /// application dispatcher.
        /// </summary>
        private void ScanFunction_SharpnessAvailable(object sender, ApoTomeGridFocusEventArgs e)
        {
            this.histogramViewModel.AddOrReplaceItem(e.Position, e.Sharpness);

            this.devicePosition = e.Position;
            focusSliderPosition = this.devicePosition;

            Thread_OnPropertyChanged("FocusSliderPosition");
        }

        /// <summary>
        /// Clamps the target to 1 to 256 before rounding, so 300 becomes 256, 0.4 becomes 1 and
        /// 17.6 becomes 18. It then disables every control and starts a measurement, which
        /// SinglePositionFunction_Completed finishes.
        /// </summary>
        private void MoveAndMeasurePositionAt(double posx)
        {
            this.isScanning = true;

            this.StartLive();
            this.ParentWizard.SetCameraAutoexposureOff();

            posx = Math.Min(posx, 256.0);
            posx = Math.Max(posx, 1.0);

            int nearestPosition = (int)(posx + 0.5);

            this.devicePosition = nearestPosition;
            this.focusSliderPosition = this.devicePosition;
            this.OnPropertyChanged("FocusSliderPosition");

            this.IsStopButtonEnabled = false;
            this.IsStartButtonsEnabled = false;
            this.IsMoveToOptimumButtonEnabled = false;
            this.IsFocusSliderEnabled = false;

            this.UpdateFinishNextPreviousButtons();

            this.singlePositionFunction = new ApoTomeGridFocusFunction(nearestPosition, this.sniffer);
            this.singlePositionFunction.Completed += this.SinglePositionFunction_Completed;
            this.singlePositionFunction.ExecuteAsync();
        }

        /// <summary>
        /// Works like MoveAndMeasurePositionAt, but with measurement turned off and without
        /// restarting live or changing the camera exposure.
        /// </summary>
        private void MoveOnlyToPositionAt(double posx)
        {
            this.isScanning = true;

            posx = Math.Min(posx, 256.0);
            posx = Math.Max(posx, 1.0);

            int nearestPosition = (int)(posx + 0.5);

            this.devicePosition = nearestPosition;
            this.focusSliderPosition = this.devicePosition;
            this.OnPropertyChanged("FocusSliderPosition");

            this.IsStopButtonEnabled = false;
            this.IsStartButtonsEnabled = false;
            this.IsMoveToOptimumButtonEnabled = false;
            this.IsFocusSliderEnabled = false;

            this.UpdateFinishNextPreviousButtons();

            this.singlePositionFunction = new ApoTomeGridFocusFunction(nearestPosition, this.sniffer);
            this.singlePositionFunction.ExecuteMeasure = false;     // Move Only
            this.singlePositionFunction.Completed += this.SinglePositionFunction_Completed;
            this.singlePositionFunction.ExecuteAsync();
        }

        /// <summary>
        /// Finish is offered only in the Advanced wizard and Next only in the FullPhase wizard;
        /// both need the step to be idle and to have an optimum, while Previous only needs it to be
        /// idle.
        /// </summary>
        private void UpdateFinishNextPreviousButtons()
        {
            this.ParentWizard.IsFinishEnabled = (this.ParentWizard.WizardType == ApoTomeWizardType.Advanced && !this.isScanning && this.histogramViewModel.HasOptimum);
            this.CanMoveToNextStep = (this.ParentWizard.WizardType == ApoTomeWizardType.FullPhase && !this.isScanning && this.histogramViewModel.HasOptimum);
            this.CanMoveToPreviousStep = !this.isScanning;
        }

        /// <summary>
        /// Builds an Int32Rect from the ROI's Left, Top, Width and Height, in that order, each
        /// rounded half up, and hands it to the sniffer; it does nothing without a ROI or a
        /// sniffer.
        /// </summary>
        private void UpdateFocusRoi()
        {
            if (this.ParentWizard.FocusRoi != null)
            {
                int width = (int)(this.ParentWizard.FocusRoi.Left + 0.5);
                int height = (int)(this.ParentWizard.FocusRoi.Top + 0.5);

                int x = (int)(this.ParentWizard.FocusRoi.Width + 0.5);
                int y = (int)(this.ParentWizard.FocusRoi.Height + 0.5);

                if (this.sniffer != null)
                {
                    this.sniffer.FocusRoi = new System.Windows.Int32Rect(width, height, x, y);
                }
            }
        }

        /// <summary>
        /// Saves devicePosition as the focus position, refreshes the component and property list
        /// from the current state, and returns whether the calibration manager accepted it.
        /// </summary>
        private bool SaveGridCalibration()
        {

            ApoTomeFocusCalibration calibration = new ApoTomeFocusCalibration();

            double gridPos = this.devicePosition;

            calibration.FocusPosition = gridPos;

            calibration.RefreshComponentIdAndPropertyListFromCurrent(false);

            return CalibrationManager.Instance.AddCalibration(calibration, true);
        }

        /// <summary>
        /// Only a ModificationId change rebuilds the sniffer's ROI; other ROI property changes are
        /// ignored.
        /// </summary>
        private void FocusRoi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ModificationId")
            {
                UpdateFocusRoi();
            }
        }

        private void Thread_Console_WriteLine(string text)
        {
            Action t = () => {
                Console.WriteLine(text);
            };

            System.Windows.Application.Current.Dispatcher.Invoke(t);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the notification on the application's dispatcher and blocks the
        /// caller until it has finished.
        /// </summary>
        private void Thread_OnPropertyChanged(string text)
        {
            Action t = () => {
                this.OnPropertyChanged(text);
            };

            System.Windows.Application.Current.Dispatcher.Invoke(t);
        }

        /// <summary>
        /// Refreshes the three view models and looks for the focus ROI. If no ROI is found and
        /// retries remain, the timer restarts for another second and the tick returns; otherwise it
        /// wires up the ROI, if there is one, and carries on.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();

            histogramViewModel.Refresh();
            focusBarViewModel.Refresh();
            profileViewModel.Refresh();

            this.ParentWizard.FindFocusRoi(true);
            if (this.ParentWizard.FocusRoi == null && timerTries > 0)
            {
                log.DebugFormat(this.ToString() + "[DispatcherTimer_Tick] timerTries = {0}", timerTries);
                timerTries--;

                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
                dispatcherTimer.Start();

                return;
            }
            else
            {
                // Reached at most once per visit, since the timer is not restarted on this path,
                // so the ROI handler is added only once.
                this.UpdateFocusRoi();
                if (this.ParentWizard.FocusRoi != null)
                {
                    this.ParentWizard.FocusRoi.PropertyChanged += FocusRoi_PropertyChanged;
                }
            }

            ParentWizard.CheckAndWarnSliderReady();


            // The first measurement at the starting position adds a point to the histogram, and
            // its completion handler is what first enables the slider and the buttons.
            Action dispatcher_LoadApoTomeGridControl = () =>
            {
                if (this.isScanning)
                {
                    return;
                }

                this.isScanning = true;
                this.MoveAndMeasurePositionAt(devicePosition);

            };

            System.Windows.Application.Current.Dispatcher.Invoke(dispatcher_LoadApoTomeGridControl);
        }
    }
}
