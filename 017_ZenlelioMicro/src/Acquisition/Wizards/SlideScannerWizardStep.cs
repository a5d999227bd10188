/*
 * A wizard step that keeps no scanner state of its own: camera, optic array directions, scaling
 * and devices are all read from and written to the parent calibration wizard. Actions are wrapped
 * by MakeSaveRunCommand into SaveRunCommand, which blocks navigation, shows a busy cursor and a
 * coloured status, then lets the action's bool result decide whether the user may move on.
 * BeginStepCore subscribes to the wizard's PropertyChanged, starts the live image when needed and
 * resets the status, while EndStepCore undoes the subscription, stops live and decides whether
 * Finish is enabled. IsRunning is set around each of these phases, so the command predicates
 * refuse to run meanwhile.
 */
namespace Zenlelio.Micro.Acquisition.Wizards {
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;

    /// <summary>
    /// Represents a step inside the <see cref="SlideScannerCalibrationWizard"/>. 
    /// </summary>
    public class SlideScannerWizardStep : WizardStepBase {
        protected static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(SlideScannerWizardStep));

        /// <summary>
        /// Set to yellow in the constructor and put back as the status colour by EndStepCore.
        /// </summary>
        private readonly SolidColorBrush StatusMessageDefaultColor;
        private readonly SlideScannerCalibrationWizard wizard;
        /// <summary>
        /// Only read and written under lockObject through the IsRunning property.
        /// </summary>
        private bool isRunning;
        private object lockObject = new object();
        private string statusMessage;
        private SolidColorBrush statusBrush;

        internal SlideScannerWizardStep(SlideScannerCalibrationWizard parentWizard, Type control , string title) : base(parentWizard, control, title) {            
            wizard = parentWizard;
            this.StatusMessageDefaultColor = Brushes.Yellow;
            
            // initialize values 
            this.IsEnabled                  = true;
            // Forward navigation stays locked until an action succeeds or BeginStepCore finds that
            // the next step's prerequisites are met.
            this.CanMoveToNextStep          = false;
            this.EndStepWasExecuted = false;
            this.CanMoveToPreviousStep      = true;
        }

        public CyriTix.ImageDocument CameraImageDocument {
            get { return wizard.CameraImageDocument; }
        }

        public int DirX {
            get { return wizard.OpticArray.DirX; }
            set { wizard.OpticArray.DirX = value; }
        }

        public int DirY {
            get { return wizard.OpticArray.DirY; }
            set { wizard.OpticArray.DirY = value; }
        }

        public ImageDocument Image {
            get { return wizard.Image; }
        }

        /// <summary>
        /// Both accessors take the lock, and the setter raises a change only when the value really
        /// differs, from inside the lock.
        /// </summary>
        public bool IsRunning {
            get {
                lock (lockObject) {
                    return this.isRunning;
                }
            }
            set {
                lock (lockObject) {
                    if (this.isRunning != value) {
                        this.SetProperty(ref this.isRunning, value, "IsRunning");
                    }
                }
            }
        }

        public SlideScannerScalingData Scaling {
            get { return wizard.Scaling; }
        }

        public string StatusMessage {
            get { return statusMessage; }
            protected set {
                if (this.statusMessage != value) {
                    this.SetProperty(ref this.statusMessage, value);
                }
            }
        }

        public SolidColorBrush StatusColor {
            get {
                return this.statusBrush;
            }
            protected set {
                if (this.statusBrush != value) {
                    this.SetProperty(ref this.statusBrush, value);
                }
            }
        }

        public bool EndStepWasExecuted {
            get; set;
        }

        [NotNull]
        internal SlideScannerCalibrationWizard Wizard {
            get { return wizard; }
        }

        internal SlideScannerWizardDevices Devices {
            get { return wizard.Devices; }
        }

        internal SlideScannerOpticalArray OpticArray {
            get { return wizard.OpticArray; }
        }

        protected SlideScannerScalingData DraftScaling {
            get { return this.wizard.DraftScaling; }
        }

        public virtual Zenlelio.Micro.Devices.Cameras.Camera SelectedCamera {
            get { return wizard.SelectedCamera; }
            set {
                wizard.SelectedCamera = value;
            }
        }

        public MetadataListItemCollection CameraNames {
            get { return Wizard.CameraNames; }
            protected set {
                Wizard.CameraNames = value;
            }
        }

        public bool CameraChangeable {
            get { return Wizard.CameraChangeable; }
            protected set {
                Wizard.CameraChangeable = value;
            }
        }

        /// <summary>
        /// The base version always returns true. It is checked by this step's commands and also by
        /// the preceding step's BeginStepCore to decide whether moving forward is allowed.
        /// </summary>
        protected virtual bool HavePrerequisites {
            get { return true; }
        }

        /// <summary>
        /// A command built here cannot execute while the step is running or lacks prerequisites. An
        /// optional canExecute is ANDed on top of these two checks.
        /// </summary>
        internal RelayCommand MakeSaveRunCommand(Predicate<object> execute, Predicate<object> canExecute = null) {
            return (canExecute == null)
                   ? new RelayCommand(c => SaveRunCommand(c, execute), c => !this.IsRunning && this.HavePrerequisites)
                   : new RelayCommand(c => SaveRunCommand(c, execute), c => !this.IsRunning && this.HavePrerequisites && canExecute(c));
        }

        private void SaveRunCommand(object obj, Predicate<object> execute) {
            // The previous override cursor is kept so the finally block can restore it, even when
            // the caller had already set one.
            Cursor OverrideCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;
            this.IsRunning = true;
            
            try {
                this.StatusColor = Brushes.ForestGreen;
                this.StatusMessage = string.Format(Localizer.Instance.GetString("SlideScannerWizardStep_StatusRunning", "{0} is currently executing"), this.Title);

                // Captured after the running message is set, so the comparison below can tell
                // whether execute wrote its own status.
                var oldMessage = this.statusMessage;

                this.CanMoveToNextStep = false;
                this.CanMoveToPreviousStep = false;

                // If execute throws, the finally block still clears IsRunning and restores the
                // cursor. Both navigation flags stay false and the exception propagates past the
                // finish check.
                var result = execute(obj);

                this.CanMoveToNextStep = result;
                this.CanMoveToPreviousStep = true;

                // For example, an action that sets "Stage not found" keeps that text and its
                // colour, whatever its result. Only an untouched message is replaced with success
                // in lawn green or failure in orange red.
                if (this.StatusMessage == oldMessage) {
                    if (result) {
                        this.StatusColor = Brushes.LawnGreen;
                        this.StatusMessage = string.Format(Localizer.Instance.GetString("SlideScannerWizardStep_StatusSuccess", "{0} was successfully executed"), this.Title);
                    }
                    else {
                        this.StatusColor = Brushes.OrangeRed;
                        this.StatusMessage = string.Format(Localizer.Instance.GetString("SlideScannerWizardStep_StatusFailure", "{0} has raised an error"), this.Title);
                    }
                }
                
            }
            finally {
                this.IsRunning = false;
                Mouse.OverrideCursor = OverrideCursor;
            }

            // Reached only when execute returns normally.
            if (IsLastEnabledStep) {
                this.ParentWizard.IsFinishEnabled = true;
            }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions) {
            this.EndStepWasExecuted = false;
            // Removed again in EndStepCore. Without the removal, every earlier visit would keep
            // forwarding wizard changes.
            this.wizard.PropertyChanged += ForewardPopertyChanged;

            this.IsRunning = true;

            // When there is no next step, or it is not a SlideScannerWizardStep, CanMoveToNextStep
            // keeps whatever value it already had.
            var nextStep = this.Wizard.GetNextWizardStep() as SlideScannerWizardStep;
            if(nextStep!=null) {
                this.CanMoveToNextStep = nextStep.HavePrerequisites;
            }

            this.CanMoveToPreviousStep = true;
            this.IsEnabled = true;

            base.BeginStepCore(stepOptions);

            // The camera image is started and the light path is routed to the selected camera only
            // if live is not already running, so consecutive steps share one live session.
            if (!this.Devices.IsLiveActive) {
                this.wizard.ActivateCameraImage(this.Wizard.SelectedCamera, true);
                this.Devices.SetLightPathToDevice(this.Wizard.SelectedCamera);
            }

            this.StatusColor = Brushes.Yellow;
            this.StatusMessage = string.Format(Localizer.Instance.GetString("SlideScannerWizardStep_StatusNotExecutd", "{0} has not been executed"), this.Title);
            
            this.IsRunning = false;
        }

        /// <summary>
        /// Only the three camera properties the step exposes as pass-throughs are re-raised, with
        /// the same event args, so bindings to this step refresh. All other wizard changes are
        /// ignored.
        /// </summary>
        protected void ForewardPopertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "CameraNames":
                case "SelectedCamera":
                case "CameraChangeable":
                    this.OnPropertyChanged(e);
                    break;
                default:
                    break;
            }
        }

        protected override void EndStepCore(WizardStepOptions stepOptions) {
            this.wizard.PropertyChanged -= ForewardPopertyChanged;
            this.IsRunning = true;
            this.Devices.StopLive(false);

            // The status message itself is left unchanged; only the colour is reset.
            this.StatusColor = this.StatusMessageDefaultColor;

            // Annotations drawn on the live image during this step are cleared, so the next step
            // starts with a clean image.
            SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);

            base.EndStepCore(stepOptions);

            // Finish is enabled only when no step follows; otherwise it is disabled.
            this.ParentWizard.IsFinishEnabled = (this.Wizard.GetNextWizardStep() == null);
            this.IsRunning = false;
            // Set last, after every teardown step above has completed.
            this.EndStepWasExecuted = true;
        }
    }
}
