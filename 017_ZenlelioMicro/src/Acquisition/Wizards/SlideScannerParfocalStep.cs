/*
 * Runs the parfocal step of the slide-scanner calibration wizard. A bound command first calibrates
 * white balance and shading for every optic, then autofocuses each optic at a fixed calibration
 * position and checks whether their focus heights agree. Results are written back into the shared
 * OpticArray entries (FocusPosition, IsFocusAdjusted) and into OpticArray.HaveParfocal, which also
 * decides whether the wizard may advance. For up to five optics, a name, a rounded Z value and an
 * offset are published through change-notified properties for display. BeginStepCore prepares the
 * camera, lamp, stage and focus before the command is used, and EndStepCore moves the stage back
 * and refocuses.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices.Cameras;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Parfocal calibration of the calibration slide.
    /// </summary>
    internal class SlideScannerParfocalStep : SlideScannerWizardStep
    {
        /// <summary>
        /// Created on first access by RunParfocalCalibrationCommand and reused afterwards, so every
        /// binding gets the same command instance.
        /// </summary>
        private RelayCommand parfocalCommand;

        /// <summary>
        /// Display slots for the first five optics, one name, focus Z and offset per index.
        /// ParfocalAdjust fills them by OpticArray index, and optics beyond index 4 get no slot.
        /// </summary>
        private string optic0;
        private double zpos0;
        private double delta0;
        private string optic1;
        private double zpos1;
        private double delta1;
        private string optic2;
        private double zpos2;
        private double delta2;
        private string optic3;
        private double zpos3;
        private double delta3;
        private string optic4;
        private double zpos4;
        private double delta4;

        /// <summary>Initializes a new instance of the <see cref="SlideScannerParfocalStep" /> class.</summary>
        /// <param name="parentWizard">The parent wizard.</param>
        /// <param name="control">The control.</param>
        /// <param name="title">The title.</param>
        internal SlideScannerParfocalStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
        }

        /// <summary>
        ///     Gets the RunParfocalCalibrationCommand command.
        /// </summary>
        public ICommand RunParfocalCalibrationCommand
        {
            get
            {
                // The command parameter is ignored, and executing the command always runs the full
                // calibrate-then-autofocus sequence.
                return parfocalCommand ?? (parfocalCommand = MakeSaveRunCommand(c => RunParfocalCalibration(), null));
            }
        }

        /// <summary>
        /// Gets or sets the optic0.
        /// </summary>
        /// <value>
        /// The optic0.
        /// </value>
        public string Optic0
        {
            get { return optic0; }
            // The setter does not raise a change notification. ParfocalAdjust writes the backing
            // fields directly and raises OnPropertyChanged itself, so values set through these
            // setters are not pushed to bindings.
            set { optic0 = value; }
        }

        /// <summary>
        /// Gets or sets the zpos0.
        /// </summary>
        /// <value>
        /// The zpos0.
        /// </value>
        public double Zpos0
        {
            get { return zpos0; }
            set { zpos0 = value; }
        }

        /// <summary>
        /// Gets or sets the delta0.
        /// </summary>
        /// <value>
        /// The delta0.
        /// </value>
        public double Delta0
        {
            get { return delta0; }
            set { delta0 = value; }
        }

        /// <summary>
        /// Gets or sets the optic1.
        /// </summary>
        /// <value>
        /// The optic1.
        /// </value>
        public string Optic1
        {
            get { return optic1; }
            set { optic1 = value; }
        }

        /// <summary>
        /// Gets or sets the zpos1.
        /// </summary>
        /// <value>
        /// The zpos1.
        /// </value>
        public double Zpos1
        {
            get { return zpos1; }
            set { zpos1 = value; }
        }

        /// <summary>
        /// Gets or sets the delta1.
        /// </summary>
        /// <value>
        /// The delta1.
        /// </value>
        public double Delta1
        {
            get { return delta1; }
            set { delta1 = value; }
        }

        /// <summary>
        /// Gets or sets the optic2.
        /// </summary>
        /// <value>
        /// The optic2.
        /// </value>
        public string Optic2
        {
            get { return optic2; }
            set { optic2 = value; }
        }

        /// <summary>
        /// Gets or sets the zpos2.
        /// </summary>
        /// <value>
        /// The zpos2.
        /// </value>
        public double Zpos2
        {
            get { return zpos2; }
            set { zpos2 = value; }
        }

        /// <summary>
        /// Gets or sets the delta2.
        /// </summary>
        /// <value>
        /// The delta2.
        /// </value>
        public double Delta2
        {
            get { return delta2; }
            set { delta2 = value; }
        }

        /// <summary>
        /// Gets or sets the optic3.
        /// </summary>
        /// <value>
        /// The optic3.
        /// </value>
        public string Optic3
        {
            get { return optic3; }
            set { optic3 = value; }
        }

        /// <summary>
        /// Gets or sets the zpos3.
        /// </summary>
        /// <value>
        /// The zpos3.
        /// </value>
        public double Zpos3
        {
            get { return zpos3; }
            set { zpos3 = value; }
        }

        /// <summary>
        /// Gets or sets the delta3.
        /// </summary>
        /// <value>
        /// The delta3.
        /// </value>
        public double Delta3
        {
            get { return delta3; }
            set { delta3 = value; }
        }

        /// <summary>
        /// Gets or sets the optic4.
        /// </summary>
        /// <value>
        /// The optic4.
        /// </value>
        public string Optic4
        {
            get { return optic4; }
            set { optic4 = value; }
        }

        /// <summary>
        /// Gets or sets the zpos4.
        /// </summary>
        /// <value>
        /// The zpos4.
        /// </value>
        public double Zpos4
        {
            get { return zpos4; }
            set { zpos4 = value; }
        }

        /// <summary>
        /// Gets or sets the delta4.
        /// </summary>
        /// <value>
        /// The delta4.
        /// </value>
        public double Delta4
        {
            get { return delta4; }
            set { delta4 = value; }
        }

        /// <summary>
        /// Performs parfocal adjustment
        /// </summary>
        /// <returns>False if there was an error, true if parfocal focus adjustment was successfull</returns>
        public bool ParfocalAdjust()
        {
            // Autofocus works on the live image of the scan camera, so live mode is started before
            // the loop.
            this.Devices.StartLive(this.Devices.ScanCamera);

            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Running Autofocus ...", SlideScannerWizardHelper.MessageType.Info);

            // Sentinels that any real focus position replaces on the first iteration, so max - min
            // ends up as the spread of all measured focus heights.
            double min = 1000000;
            double max = -1000000;
            for (int i = 0; i < OpticArray.Count; i++)
            {
                // Every optic is focused at the same stage position, so their focus heights can be
                // compared. If the wizard was cancelled, the move is skipped and the next check
                // leaves with false.
                MoveToCalPosition(23000, 3100);
                if (SlideScannerWizardHelper.Cancel)
                {
                    return false;
                }

                // Switches to optic i and recomputes white balance for it before focusing.
                Wizard.RealizeOpticalSetting(i);
                this.Devices.CalcWhiteBalance(this.Devices.ScanCamera);
                double exp = OpticArray[i].ExposureTime;
                double intensity = OpticArray[i].Intensity;
                double transilluminationIntensity = this.Devices.TlLamp.Intensity;
                double cameraExposureTime = this.Devices.ScanCamera.ExposureTime;
                SlideScannerWizardHelper.Wait(333);

                // Optic 0 gets no draft pass and is only fine-focused from the current Z, which
                // BeginStepCore set to its stored focus position. Each later optic first tries the
                // multi-step draft autofocus. If that fails, it restarts from optic 0's newly
                // measured focus and runs the plain draft autofocus.
                bool success = false;
                if (i > 0)
                {
                    success = this.Devices.RunAutofocusDraftMSC();
                    if (!success)
                    {
                        this.Devices.SetFocus(OpticArray[0].FocusPosition);
                        this.Devices.RunAutofocusDraft();
                    }
                }

                this.Devices.RunAutofocusFine();
                // The focus drive is resynchronized and given a short wait before ActualPosition
                // is read as the optic's new focus height.
                this.Devices.Focus.Resynchronize();
                float magnification = (float)OpticArray[i].Magnification;
                SlideScannerWizardHelper.Wait(333);
                OpticArray[i].FocusPosition = this.Devices.Focus.ActualPosition;
                OpticArray[i].IsFocusAdjusted = true;

                // Minimum and maximum are tracked over every optic, including those beyond index 4
                // that have no display slot.
                if (OpticArray[i].FocusPosition > max)
                {
                    max = OpticArray[i].FocusPosition;
                }

                if (OpticArray[i].FocusPosition < min)
                {
                    min = OpticArray[i].FocusPosition;
                }

                // Each case stores the display name and rounded Z into the matching field and
                // raises the notification by property name, because the properties themselves do
                // not notify.
                switch (i)
                {
                    case (0):
                        this.optic0 = OpticArray[0].Name;
                        this.OnPropertyChanged("Optic0");
                        this.zpos0 = Math.Round(OpticArray[0].FocusPosition, 1);
                        this.OnPropertyChanged("Zpos0");
                        break;

                    case (1):
                        this.optic1 = OpticArray[1].Name;
                        this.OnPropertyChanged("Optic1");
                        this.zpos1 = Math.Round(OpticArray[1].FocusPosition, 1);
                        this.OnPropertyChanged("Zpos1");
                        break;

                    case (2):
                        this.optic2 = OpticArray[2].Name;
                        this.OnPropertyChanged("Optic2");
                        this.zpos2 = Math.Round(OpticArray[2].FocusPosition, 1);
                        this.OnPropertyChanged("Zpos2");
                        break;

                    case (3):
                        this.optic3 = OpticArray[3].Name;
                        this.OnPropertyChanged("Optic3");
                        this.zpos3 = Math.Round(OpticArray[3].FocusPosition, 1);
                        this.OnPropertyChanged("Zpos3");
                        break;

                    case (4):
                        this.optic4 = OpticArray[4].Name;
                        this.OnPropertyChanged("Optic4");
                        this.zpos4 = Math.Round(OpticArray[4].FocusPosition, 1);
                        this.OnPropertyChanged("Zpos4");
                        break;

                    default:
                        break;
                }
            }

            // All offsets are measured against the focus height of the last optic in OpticArray,
            // so that optic always shows an offset of 0.0.
            double max0Position = OpticArray[OpticArray.Count - 1].FocusPosition;

            for (int i = 0; i < OpticArray.Count; i++)
            {
                // Logs every optic's name and unrounded focus height, including optics that have
                // no display slot.
                Log.Info(" Optic:" + OpticArray[i].Name + " Z:" + OpticArray[i].FocusPosition + " ");

                switch (i)
                {
                    case (0):
                        // Example: with focus heights 1200.0, 1350.0 and 1100.0, the reference is
                        // 1100.0 and the offsets are 100.0, 250.0 and 0.0.
                        this.delta0 = Math.Round(OpticArray[i].FocusPosition - max0Position, 1);
                        this.OnPropertyChanged("Delta0");
                        break;
                    case (1):
                        this.delta1 = Math.Round(OpticArray[i].FocusPosition - max0Position, 1);
                        this.OnPropertyChanged("Delta1");
                        break;
                    case (2):
                        this.delta2 = Math.Round(OpticArray[i].FocusPosition - max0Position, 1);
                        this.OnPropertyChanged("Delta2");
                        break;
                    case (3):
                        this.delta3 = Math.Round(OpticArray[i].FocusPosition - max0Position, 1);
                        this.OnPropertyChanged("Delta3");
                        break;
                    case (4):
                        this.delta4 = Math.Round(OpticArray[i].FocusPosition - max0Position, 1);
                        this.OnPropertyChanged("Delta4");
                        break;
                    default:
                        break;
                }
            }

            // The pass/fail test uses the spread between the highest and lowest focus, not the
            // offsets shown above. With the example heights, max 1350.0 minus min 1100.0 gives
            // 250.0, which is below 500, so the step passes.
            double delta = max - min;
            string deltaString = delta.ToString("0.0");
            if (delta < 500)
            {
                // Both branches leave the scanner in the same state: optic 0 active, white balance
                // recomputed and stage back at the calibration position. They differ only in the
                // message and the return value.
                Wizard.RealizeOpticalSetting(0);
                this.Devices.CalcWhiteBalance(this.Devices.ScanCamera);
                MoveToCalPosition(23000, 3100);
                // With the example values, the text reads "Parfocal adjustment OK ...250.0µm
                // Z-delta max ", and the spread is formatted with one decimal.
                deltaString = "Parfocal adjustment OK ..." + deltaString + "µm  Z-delta max ";

                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, deltaString, SlideScannerWizardHelper.MessageType.TestOK);
                return true;
            }
            else
            {
                Wizard.RealizeOpticalSetting(0);
                this.Devices.CalcWhiteBalance(this.Devices.ScanCamera);
                MoveToCalPosition(23000, 3100);
                deltaString = "Parfocal adjustment failed ..." + deltaString + "µm Z-delta max ";

                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, deltaString, SlideScannerWizardHelper.MessageType.TestNotOk);
                return false;
            }
        }

        /// <summary>
        /// Runs CalibrateOpticalSetting, white balance and shading reference for every optic in
        /// turn, then returns to optic 0. It must run before ParfocalAdjust, which relies on the
        /// optical settings it produces.
        /// </summary>
        internal void CalibrateLampIntensityAndCameraExposure()
        {
            // The starting Z is captured once and restored before each optic, so every optic's
            // calibration begins from the same focus height.
            double currentFocus = this.Devices.Focus.ActualPosition;
            this.Devices.StartLive(this.Devices.ScanCamera);

            // Only optic 0's adjustment flags are cleared here. ParfocalAdjust sets
            // IsFocusAdjusted again for every optic it focuses.
            OpticArray[0].IsLightAdjusted = false;
            OpticArray[0].IsFocusAdjusted = false;

            // While this callback is installed, the camera hands its calibration data to
            // SlideScannerWizardDevices.AddCalibrationData. It is installed only around the
            // per-optic loop and cleared after it.
            SelectedCamera.AddCalibrationMethod = new Camera.AddCalibration(SlideScannerWizardDevices.AddCalibrationData);
            for (int i = 0; i < OpticArray.Count; i++)
            {
                if (SlideScannerWizardHelper.Cancel)
                {
                    SelectedCamera.AddCalibrationMethod = null;
                    return;
                }

                this.Devices.SetFocus(currentFocus);
                // Calibration uses a different stage position from the one ParfocalAdjust uses for
                // autofocus.
                MoveToCalPosition(2000, -8000);
                Wizard.CalibrateOpticalSetting(i, true);
                string msg1 = Localizer.Instance.GetString("SlideScannerCalibrationWizard_WhiteBalance", "Calculation white balance ...");
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg1, SlideScannerWizardHelper.MessageType.Info);
                this.Devices.CalcWhiteBalance(this.Devices.ScanCamera);
                string msg2 = Localizer.Instance.GetString("SlideScannerCalibrationWizard_Shading", "Calculation shading reference...");
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg2, SlideScannerWizardHelper.MessageType.Info);
                // White balance is computed before the shading reference for each optic, and the
                // on-image message is updated before each calculation.
                this.Devices.CalculateShadingReference(this.Devices.ScanCamera);
            }

            SelectedCamera.AddCalibrationMethod = null;
            // After the loop the last optic is still active, so optic 0 is restored and its white
            // balance recomputed before autofocus starts.
            Wizard.RealizeOpticalSetting(0);
            this.Devices.CalcWhiteBalance(this.Devices.ScanCamera);

            ShowParfocalValues();
        }

        /// <summary>
        /// Called when a step is about to begin.
        /// </summary>
        /// <param name="stepOptions">Step options.</param>
        /// <remarks>
        /// This method is used by the developer to perform additional tasks before the step executes.
        /// </remarks>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Forward navigation is blocked while the step is being prepared and is reopened at
            // the end only if OpticArray.HaveParfocal is already true.
            CanMoveToNextStep = false;
            base.BeginStepCore(stepOptions);
            this.SelectedCamera = this.Devices.ScanCamera;
            Wizard.ActivateCameraImage(this.Devices.ScanCamera, true);

            // The camera exposure and lamp intensity start at the draft values from DraftScaling.
            // ParfocalAdjust later changes the optical setting per optic.
            this.SelectedCamera.ExposureTime = DraftScaling.DraftExposure;

            this.Devices.TlLamp.Intensity = DraftScaling.DraftIntensity;

            this.Devices.SetFocus(OpticArray[0].FocusPosition); // set to specimen as for draft

            string msg1 = "Run parfocal calibration ";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg1, SlideScannerWizardHelper.MessageType.Info);

            // IsRunning is true only while the stage moves to the slide's scan position, and only
            // on scanners where IsPollux is true.
            if (this.Devices.IsPollux)
            {
                IsRunning = true;
                this.Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                IsRunning = false;
            }

            // The stage is moved to the position ParfocalAdjust uses, and focus is set to optic
            // 0's stored height. The live view therefore starts where the first autofocus will
            // run.
            MoveToCalPosition(23000, 3100);
            this.Devices.SetFocus(OpticArray[0].FocusPosition); // set to specimen as for draft
            // The handler is added each time the step begins, and only ScaleX and ScaleY changes
            // are passed on to this step's listeners.
            OpticArray.PropertyChanged += new PropertyChangedEventHandler(OpticArray_PropertyChanged);

            // A stored parfocal result from an earlier run is shown as passed, so the user may
            // continue without running the command again.
            if (OpticArray.HaveParfocal)
            {
                msg1 = "Parfocal calibration ";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg1, SlideScannerWizardHelper.MessageType.TestOK);
            }
            else
            {
                msg1 = "Run parfocal calibration ";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg1, SlideScannerWizardHelper.MessageType.Info);
            }
            
            // Moving back is always allowed, and moving forward follows the stored parfocal
            // result.
            CanMoveToNextStep = OpticArray.HaveParfocal;
            CanMoveToPreviousStep = true;
        }

        private void OpticArray_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ScaleX and ScaleY changes of OpticArray are re-raised as this step's own
            // property changes; all other names are dropped.
            switch (e.PropertyName)
            {
                case "ScaleX":
                    base.OnPropertyChanged(e);
                    break;
                case "ScaleY":
                    base.OnPropertyChanged(e);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when a step is about to end.
        /// </summary>
        /// <param name="stepOptions">Step options.</param>
        /// <remarks>
        /// This method is used by the developer to perform additional tasks when the step is about to end.
        /// </remarks>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);
            // On leaving, the stage returns to the autofocus calibration position and focus goes
            // to the second optic's stored height. This reads OpticArray[1].
            MoveToCalPosition(23000, 3100);
            this.Devices.SetFocus(OpticArray[1].FocusPosition);
            OpticArray.PropertyChanged -= new PropertyChangedEventHandler(OpticArray_PropertyChanged);
        }

        private void MoveToCalPosition(double distanceX, double distanceY)
        {
            // When the wizard's Cancel flag is set, the move is skipped. Callers check the flag
            // again themselves before doing further work.
            if (SlideScannerWizardHelper.Cancel)
            {
                return;
            }

            Wizard.MoveToCalPosition(distanceX, distanceY);            
        }

        private bool RunParfocalCalibration()
        {
            // Calibration always runs first. If it was cancelled, ParfocalAdjust sees the same
            // Cancel flag at its first position check and returns false.
            CalibrateLampIntensityAndCameraExposure();
            bool success = ParfocalAdjust();
            // The result is stored even on failure or cancel, so a failed run clears an earlier
            // successful one. BeginStepCore reads this value the next time the step begins.
            OpticArray.HaveParfocal = success;
            return success;
        }

        private void ShowParfocalValues()
        {
            // Iterates over every optic in OpticArray.
            foreach (SlideScannerOpticalData opticalData in OpticArray)
            {
            }
        }
    }
}
