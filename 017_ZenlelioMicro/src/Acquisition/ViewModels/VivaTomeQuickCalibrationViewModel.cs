/*
 * Tracks a quick calibration run for display: five per-step statuses and messages that the UI
 * binds to, updated as the calibration wrapper reports step results, plus a Completed event
 * carrying overall success. Run resets every step to Indeterminate, subscribes to microscope
 * initialization changes, and starts the wrapper at once if the microscope is already initialized,
 * otherwise on the next state change. RunCalibrationFunction initializes the wrapper, attaches the
 * step and completion handlers and starts it; every failure path and the wrapper's own completion
 * detach those handlers and raise Completed. The status and message arrays are indexed by each
 * step's integer value.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;

    using Zenlelio.Micro.Acquisition.Wizards;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [DataContextEntry("VivaTomeQuickCalibrationViewModel")]
    public class VivaTomeQuickCalibrationViewModel : BindableObject
    {
        #region Fields
        /// <summary>
        /// Run and UpdateStepStatus raise the entry at a step's integer value, so these tables must
        /// line up with the enum's order; index 0 maps to an empty name.
        /// </summary>
        private static readonly string[] StatusPropertyChanged = { string.Empty, "StatusOfStep1", "StatusOfStep2", "StatusOfStep3", "StatusOfStep4", "StatusOfStep5" };
        private static readonly string[] MessagePropertyChanged = { string.Empty, "MessageOfStep1", "MessageOfStep2", "MessageOfStep3", "MessageOfStep4", "MessageOfStep5" };
        /// <summary>
        /// Sized one past the number of enum values, so any step value from 0 up to that count can
        /// index it.
        /// </summary>
        private readonly string[] stepMessage = new string[Enum.GetValues(typeof(VivaTomeQuickCalibrationStep)).Length + 1];
        private readonly VivaTomeQuickCalibrationStepCompletionStatus[] stepStatus = new VivaTomeQuickCalibrationStepCompletionStatus[Enum.GetValues(typeof(VivaTomeQuickCalibrationStep)).Length + 1];

        /// <summary>
        /// Carries the overall result; every failure path below raises it with false.
        /// </summary>
        public event EventHandler<EventArgs<bool>> Completed;
        #endregion

        #region Ctors
        public VivaTomeQuickCalibrationViewModel()
        {
            // The wrapper is created once and reused by every Run.
            this.CalibrationFunctionWrapper = new VivaTomeQuickCalibrationFunctionWrapper();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each StatusOfStepN and MessageOfStepN property reads and writes one slot of the shared
        /// arrays; the private setters notify only on change, while Run and UpdateStepStatus write
        /// the arrays directly and raise the names themselves.
        /// </summary>
        public VivaTomeQuickCalibrationStepCompletionStatus StatusOfStep1
        {
            get { return this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue]; }
            private set
            {
                if (this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue] != value)
                {
                    this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue] = value;
                    this.OnPropertyChanged("StatusOfStep1");
                }
            }
        }

        public VivaTomeQuickCalibrationStepCompletionStatus StatusOfStep2
        {
            get { return this.stepStatus[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting]; }
            private set
            {
                if (this.stepStatus[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting] != value)
                {
                    this.stepStatus[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting] = value;
                    this.OnPropertyChanged("StatusOfStep2");
                }
            }
        }

        public VivaTomeQuickCalibrationStepCompletionStatus StatusOfStep3
        {
            get { return this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage]; }
            private set
            {
                if (this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage] != value)
                {
                    this.stepStatus[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage] = value;
                    this.OnPropertyChanged("StatusOfStep3");
                }
            }
        }

        public VivaTomeQuickCalibrationStepCompletionStatus StatusOfStep4
        {
            get { return this.stepStatus[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage]; }
            private set
            {
                if (this.stepStatus[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage] != value)
                {
                    this.stepStatus[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage] = value;
                    this.OnPropertyChanged("StatusOfStep4");
                }
            }
        }

        public VivaTomeQuickCalibrationStepCompletionStatus StatusOfStep5
        {
            get { return this.stepStatus[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints]; }
            private set
            {
                if (this.stepStatus[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints] != value)
                {
                    this.stepStatus[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints] = value;
                    this.OnPropertyChanged("StatusOfStep5");
                }
            }
        }

        public string MessageOfStep1
        {
            get { return this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue]; }
            private set
            {
                if (this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue] != value)
                {
                    this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetInitialPowerValue] = value;
                    this.OnPropertyChanged("MessageOfStep1");
                }
            }
        }

        public string MessageOfStep2
        {
            get { return this.stepMessage[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting]; }
            private set
            {
                if (this.stepMessage[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting] != value)
                {
                    this.stepMessage[(int)VivaTomeQuickCalibrationStep.UpdateHardwareSetting] = value;
                    this.OnPropertyChanged("MessageOfStep2");
                }
            }
        }

        public string MessageOfStep3
        {
            get { return this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage]; }
            private set
            {
                if (this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage] != value)
                {
                    this.stepMessage[(int)VivaTomeQuickCalibrationStep.GetOptimalLampVoltage] = value;
                    this.OnPropertyChanged("MessageOfStep3");
                }
            }
        }

        public string MessageOfStep4
        {
            get { return this.stepMessage[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage]; }
            private set
            {
                if (this.stepMessage[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage] != value)
                {
                    this.stepMessage[(int)VivaTomeQuickCalibrationStep.AcquireImageForOptimalLampVoltage] = value;
                    this.OnPropertyChanged("MessageOfStep4");
                }
            }
        }

        public string MessageOfStep5
        {
            get { return this.stepMessage[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints]; }
            private set
            {
                if (this.stepMessage[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints] != value)
                {
                    this.stepMessage[(int)VivaTomeQuickCalibrationStep.InterpolateGridPoints] = value;
                    this.OnPropertyChanged("MessageOfStep5");
                }
            }
        }

        private VivaTomeQuickCalibrationFunctionWrapper CalibrationFunctionWrapper { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// If the wrapper throws InvalidOperationException while cancelling, the handlers are
        /// detached and Completed is raised with false here, since no completion can then arrive
        /// through them.
        /// </summary>
        public void CancelCalibration()
        {
            try
            {
                this.CalibrationFunctionWrapper.CancelCalibration();
            }
            catch(System.InvalidOperationException)
            {
                this.CalibrationFunctionWrapper.CalibrationCompleted -= new EventHandler<EventArgs<bool>>(this.Wrapper_CalibrationCompleted);
                this.CalibrationFunctionWrapper.CalibrationStepCompleted -= new EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs>(this.Wrapper_CalibrationStepCompleted);

                this.OnCompleted(new EventArgs<bool>(false));
            }
        }

        public void Run()
        {
            // Resets each step's status and message and raises the matching names, so a repeated
            // Run starts from a blank display.
            foreach (VivaTomeQuickCalibrationStep step in Enum.GetValues(typeof(VivaTomeQuickCalibrationStep)))
            {
                int ds = (int)step;

                this.stepStatus[ds] = VivaTomeQuickCalibrationStepCompletionStatus.Indeterminate;
                this.stepMessage[ds] = string.Empty;

                // Only the steps with a row in the tables are shown (a step without a row shows none).
                if (ds < StatusPropertyChanged.Length)
                {
                    this.OnPropertyChanged(StatusPropertyChanged[ds]);
                    this.OnPropertyChanged(MessagePropertyChanged[ds]);
                }
            }

            // Runs now if the microscope is already initialized; otherwise the state-change
            // handler starts it once the microscope becomes initialized, and then detaches itself.
            DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManagerMicroscopeInitializationStateChanged;
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                this.RunCalibrationFunction();
            }
            else
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManagerMicroscopeInitializationStateChanged;
            }
        }

        /// <summary>
        /// An initialization failure names the step that failed; that step is marked Unsuccessful,
        /// earlier steps Successful, and Completed(false) fires before any handler is attached.
        /// </summary>
        private void RunCalibrationFunction()
        {
            try
            {
                this.CalibrationFunctionWrapper.Initialize();
            }
            catch (VivaTomeQuickCalibrationException ex)
            {
                this.UpdateStepStatus(ex.CalibrationStep, ex.Message, false);

                this.OnCompleted(new EventArgs<bool>(false));
                return;
            }

            // Detaching before attaching keeps each handler attached once even when this method
            // runs again, for example after Run followed by a state-change event.
            this.CalibrationFunctionWrapper.CalibrationCompleted -= new EventHandler<EventArgs<bool>>(this.Wrapper_CalibrationCompleted);
            this.CalibrationFunctionWrapper.CalibrationStepCompleted -= new EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs>(this.Wrapper_CalibrationStepCompleted);

            this.CalibrationFunctionWrapper.CalibrationCompleted += new EventHandler<EventArgs<bool>>(this.Wrapper_CalibrationCompleted);
            this.CalibrationFunctionWrapper.CalibrationStepCompleted += new EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs>(this.Wrapper_CalibrationStepCompleted);

            try
            {
                // A start failure is charged to the Initialization step, and the handlers just
                // attached are removed again.
                this.CalibrationFunctionWrapper.StartCalibration();
            }
            catch(System.InvalidOperationException ex)
            {
                this.CalibrationFunctionWrapper.CalibrationCompleted -= new EventHandler<EventArgs<bool>>(this.Wrapper_CalibrationCompleted);
                this.CalibrationFunctionWrapper.CalibrationStepCompleted -= new EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs>(this.Wrapper_CalibrationStepCompleted);

                this.UpdateStepStatus(VivaTomeQuickCalibrationStep.Initialization, ex.Message, false);
                this.OnCompleted(new EventArgs<bool>(false));
            }
        }

        /// <summary>
        /// Marks every step before currentStep Successful, currentStep Successful or Unsuccessful
        /// as given, and every later step Indeterminate, then stores the message for currentStep.
        /// For example, a currentStep with value 3 and successful false gives steps 0 to 2
        /// Successful, 3 Unsuccessful, and 4 onward Indeterminate.
        /// </summary>
        private void UpdateStepStatus(VivaTomeQuickCalibrationStep currentStep, string message, bool successful)
        {
            int currentStepIndex = (int)currentStep;

            for (int step = 0; step < Enum.GetValues(typeof(VivaTomeQuickCalibrationStep)).Length; step++)
            {
                // The previous status is kept so notification is raised only for steps whose
                // status changed.
                var status = this.stepStatus[step];

                if (step < currentStepIndex)
                {
                    this.stepStatus[step] = VivaTomeQuickCalibrationStepCompletionStatus.Successful;
                }
                else if(step == currentStepIndex)
                {
                    this.stepStatus[step] = successful ? VivaTomeQuickCalibrationStepCompletionStatus.Successful : VivaTomeQuickCalibrationStepCompletionStatus.Unsuccessful;
                }
                else
                {
                    this.stepStatus[step] = VivaTomeQuickCalibrationStepCompletionStatus.Indeterminate;
                }

                if (status != this.stepStatus[step] && step < StatusPropertyChanged.Length)
                {
                    this.OnPropertyChanged(StatusPropertyChanged[step]);
                }
            }

            this.stepMessage[currentStepIndex] = message;
            // The message notification is raised every time, even when the text is unchanged.
            if (currentStepIndex < MessagePropertyChanged.Length)
            {
                this.OnPropertyChanged(MessagePropertyChanged[currentStepIndex]);
            }
        }

        private void DeviceManagerMicroscopeInitializationStateChanged(object sender, System.EventArgs e)
        {
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManagerMicroscopeInitializationStateChanged;
                this.RunCalibrationFunction();
            }
        }

        private void Wrapper_CalibrationStepCompleted(object sender, VivaTomeQuickCalibrationStepCompletedEventArgs e)
        {
            this.UpdateStepStatus(e.CompletedStep, e.Message, e.Successful);
        }

        /// <summary>
        /// The wrapper's completion ends the run: both handlers are detached and its result is
        /// passed on unchanged through Completed.
        /// </summary>
        private void Wrapper_CalibrationCompleted(object sender, EventArgs<bool> e)
        {
            this.CalibrationFunctionWrapper.CalibrationCompleted -= new EventHandler<EventArgs<bool>>(this.Wrapper_CalibrationCompleted);
            this.CalibrationFunctionWrapper.CalibrationStepCompleted -= new EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs>(this.Wrapper_CalibrationStepCompleted);

            this.OnCompleted(e);
        }

        /// <summary>
        /// With no subscribers the result is dropped.
        /// </summary>
        private void OnCompleted(EventArgs<bool> e)
        {
            if (this.Completed != null)
            {
                this.Completed(this, e);
            }
        }
        #endregion
    }
}
