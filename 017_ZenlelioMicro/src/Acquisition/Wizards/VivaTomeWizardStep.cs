/*
 * Provides the shared base for the calibration wizard steps. It holds the wizard's device set,
 * points a light source view model and a camera view model at those devices while a step is
 * active, and exposes the experiment action buttons (autofocus, auto exposure, live, snap) with
 * their enabled, visible and running flags. Live view and auto exposure pass straight to the
 * camera. A snap disables the buttons and wizard navigation, runs an acquisition function
 * asynchronously, and restores both in its completion handler. The snapped image is kept until the
 * next BeginStepCore clears it, and derived steps react to a finished snap by overriding OnSnap.
 */
using System;
using System.ComponentModel;
using System.Threading;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Base wizard step for VivaTome wizards.
    /// </summary>
    public class VivaTomeWizardStep : WizardStepBase, IExperimentActionsViewModel, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The enabled and visible flags start true, so every button shows as available until a
        /// step or a running snap turns it off.
        /// </summary>
        private bool isSoftwareAutofocusEnabled = true;
        private bool isAutoExposureEnabled = true;
        private bool isLiveEnabled = true;
        private bool isSoftwareAutofocusVisible = true;
        private bool isAutoExposureVisible = true;
        private bool isLiveVisible = true;
        private bool isAutofocusRunning;
        private bool isAutoExposureRunning;
        private VivaTomeWizardDevices devices;
        /// <summary>
        /// Kept so StopAutoExposure can cancel a running function; the completion handler sets it
        /// back to null.
        /// </summary>
        private CameraFunction autoExposureFunction;
        /// <summary>
        /// Kept after completion, so StopSnap and the completion handler work on the most recent
        /// acquisition.
        /// </summary>
        private CameraFunction snapFunction;
        /// <summary>
        /// Holds the image of the last successful snap and is null after a failed or cancelled one;
        /// BeginStepCore resets it to null on every entry to the step.
        /// </summary>
        private ImageDocument snapDocument;
        /// <summary>
        /// Both view models are created once per step and are attached to the current devices on
        /// each BeginStepCore, then detached in EndStepCore.
        /// </summary>
        private LightPathDeviceViewModel lightSourceViewModel = new LightPathDeviceViewModel();
        private CameraViewModel cameraViewModel = new CameraViewModel();
        private AutoResetEvent snapEvent = new AutoResetEvent(false);

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeWizardStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        /// <param name="control">The control displayed for this step.</param>
        /// <param name="title">The title for this step.</param>
        public VivaTomeWizardStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The step works on its wizard's device set; the Devices setter subscribes to it.
            this.Devices = this.ParentWizard.Devices;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current wizard.
        /// </summary>
        /// <value>The current wizard.</value>
        public VivaTomeWizard ParentWizard
        {
            // The cast means the parent passed to the constructor must be a VivaTomeWizard; any
            // other wizard type throws InvalidCastException here.
            get { return (VivaTomeWizard)base.ParentWizard; }
        }

        /// <summary>
        /// Gets whether devices has been assigned.
        /// </summary>
        /// <value>Whether devices has been assigned.</value>
        public bool HasDevices
        {
            get { return devices != null; }
        }

        /// <summary>
        /// Gets the view model for the available MTB devices.
        /// </summary>
        public VivaTomeWizardDevices Devices
        {
            get
            {
                return devices;
            }

            set
            {
                // Notifications are raised only when the reference actually changes, and
                // HasDevices is raised too because its value derives from this field.
                if (devices != value)
                {
                    if (devices != null)
                    {
                        devices.PropertyChanged -= new PropertyChangedEventHandler(Devices_PropertyChanged);
                    }

                    devices = value;

                    // Subscribing to each assigned device set lets the view models follow it when
                    // it reports a new light source or camera, through Devices_PropertyChanged.
                    if (devices != null)
                    {
                        devices.PropertyChanged += new PropertyChangedEventHandler(Devices_PropertyChanged);
                    }
                    OnPropertyChanged("Devices");
                    OnPropertyChanged("HasDevices");
                }
            }
        }

        /// <summary>
        /// Gets whether the view model has been initialized.
        /// </summary>
        /// <value>Whether the view model has been initialized.</value>
        public bool IsInitialized
        {
            // These fixed answers fill the IExperimentActionsViewModel contract: the step always
            // reports itself as initialized and active, and never as an LE experiment.
            get { return true; }
        }

        /// <summary>
        /// Gets whether this is the active view model.
        /// </summary>
        /// <value>Whether this is the active view model.</value>
        public bool IsActive
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the current experiment is an LE experiment.
        /// </summary>
        /// <value>Whether the current experiment is an LE experiment.</value>
        public bool IsLEMode
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets whether software autofocus button is enabled.
        /// </summary>
        /// <value>Whether software autofocus button is enabled.</value>
        public bool IsSoftwareAutofocusEnabled
        {
            get { return isSoftwareAutofocusEnabled; }

            // The protected setters let only this class and derived steps toggle the buttons, and
            // a change is raised only when the value differs.
            protected set
            {
                if (isSoftwareAutofocusEnabled != value)
                {
                    isSoftwareAutofocusEnabled = value;
                    OnPropertyChanged("IsSoftwareAutofocusEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether Auto exposure button is enabled.
        /// </summary>
        /// <value>Whether Auto exposure is enabled.</value>
        public bool IsAutoExposureEnabled
        {
            get { return isAutoExposureEnabled; }

            protected set
            {
                if (isAutoExposureEnabled != value)
                {
                    isAutoExposureEnabled = value;
                    OnPropertyChanged("IsAutoExposureEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether Live Autofocus button is enabled.
        /// </summary>
        /// <value>Whether Live Autofocus button is enabled.</value>
        public bool IsLiveEnabled
        {
            get { return isLiveEnabled; }

            protected set
            {
                if (isLiveEnabled != value)
                {
                    isLiveEnabled = value;
                    OnPropertyChanged("IsLiveEnabled");
                }
            }
        }

        /// <summary>
        /// Gets whether Continuous button is enabled.
        /// </summary>
        /// <value>Whether Continuous button is enabled.</value>
        public bool IsContinuousEnabled
        {
            // Continuous and the interface's own Snap button are always disabled and hidden; steps
            // start snaps themselves through StartSnap instead.
            get { return false; }
        }

        /// <summary>
        /// Gets whether Snap button is enabled.
        /// </summary>
        /// <value>Whether Snap button is enabled.</value>
        public bool IsSnapEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether Autofocus is visible.
        /// </summary>
        /// <value>Whether Autofocus is visible.</value>
        public bool IsAutofocusVisible
        {
            // Because hardware autofocus is always reported as unavailable, this value equals
            // IsSoftwareAutofocusVisible.
            get { return IsSoftwareAutofocusVisible || IsHardwareAutofocusAvailable; }
        }

        /// <summary>
        /// Gets or sets whether Software Autofocus button is visible.
        /// </summary>
        /// <value>Whether Software Autofocus button is visible.</value>
        public bool IsSoftwareAutofocusVisible
        {
            get { return isSoftwareAutofocusVisible; }

            protected set
            {
                if (isSoftwareAutofocusVisible != value)
                {
                    isSoftwareAutofocusVisible = value;
                    OnPropertyChanged("IsSoftwareAutofocusVisible");
                    // IsAutofocusVisible is raised as well because it is computed from this flag.
                    OnPropertyChanged("IsAutofocusVisible");
                }
            }
        }

        /// <summary>
        /// Gets whether hardware autofocus is available.
        /// </summary>
        /// <value>Whether hardware autofocus is available.</value>
        public bool IsHardwareAutofocusAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether Auto exposure button is visible.
        /// </summary>
        /// <value>Whether Auto exposure is visible.</value>
        public bool IsAutoExposureVisible
        {
            get { return isAutoExposureVisible; }

            protected set
            {
                if (isAutoExposureVisible != value)
                {
                    isAutoExposureVisible = value;
                    OnPropertyChanged("IsAutoExposureVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether Live Autofocus button is visible.
        /// </summary>
        /// <value>Whether Live Autofocus is button visible.</value>
        public bool IsLiveVisible
        {
            get { return isLiveVisible; }

            protected set
            {
                if (isLiveVisible != value)
                {
                    isLiveVisible = value;
                    OnPropertyChanged("IsLiveVisible");
                }
            }
        }

        /// <summary>
        /// Gets whether Continuous button is visible.
        /// </summary>
        /// <value>Whether Continuous is button visible.</value>
        public bool IsContinuousVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether Snap button is visible.
        /// </summary>
        /// <value>Whether Snap button is visible.</value>
        public bool IsSnapVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether Autofocus is running.
        /// </summary>
        /// <value>Whether Autofocus is running.</value>
        public bool IsAutofocusRunning
        {
            get { return isAutofocusRunning; }
        }

        /// <summary>
        /// Gets or sets whether Auto exposure is running.
        /// </summary>
        /// <value>Whether Auto exposure is running.</value>
        public bool IsAutoExposureRunning
        {
            get { return isAutoExposureRunning; }

            // The completion handler clears the flag through this setter, so bound controls see
            // the end of an auto exposure run.
            set
            {
                if (isAutoExposureRunning != value)
                {
                    isAutoExposureRunning = value;
                    OnPropertyChanged("IsAutoExposureRunning");
                }
            }
        }

        /// <summary>
        /// Gets whether Live Autofocus is running.
        /// </summary>
        /// <value>Whether Live Autofocus is running.</value>
        public bool IsLiveRunning
        {
            // The value is read from the camera on every call rather than cached, so whoever
            // starts or stops live view must raise IsLiveRunning, as StartLive and StopLive do.
            get { return Devices.Camera.IsLiveRunning; }
        }

        /// <summary>
        /// Gets whether Continuous is running.
        /// </summary>
        /// <value>Whether Continuous is running.</value>
        public bool IsContinuousRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether Snap is running.
        /// </summary>
        /// <value>Whether Snap is running.</value>
        public bool IsSnapRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the view model for the light source.
        /// </summary>
        public LightPathDeviceViewModel LightSourceViewModel
        {
            get { return lightSourceViewModel; }
        }

        /// <summary>
        /// Gets the view model for the camera.
        /// </summary>
        public CameraViewModel CameraViewModel
        {
            get { return cameraViewModel; }
        }

        /// <summary>
        /// Gets the snap document.
        /// </summary>
        /// <value>The snap document.</value>
        public ImageDocument SnapDocument
        {
            get { return snapDocument; }
        }

        #endregion

        #region IExperimentActionsViewModel Members

        /// <summary>
        /// Gets the autofocus experiment actions.
        /// </summary>
        public object AutofocusViewModel
        {
            // No autofocus view model is offered, so this is always null.
            get { return null; }
        }

        /// <summary>
        /// Starts the AutoExposure function.
        /// </summary>
        public void StartAutoExposure()
        {
            // Each call builds a fresh exposure-time function from the camera. The running flag is
            // set through the property, and AutoExposureFunction_Completed later clears it through
            // the property and drops the reference.
            autoExposureFunction = Devices.Camera.CalculateExposureTimeFunction();
            autoExposureFunction.Completed += new EventHandler<Micro.FunctionCompletedEventArgs>(AutoExposureFunction_Completed);
            IsAutoExposureRunning = true;
            autoExposureFunction.ExecuteAsync();
        }

        /// <summary>
        /// Stops the AutoExposure function.
        /// </summary>
        public void StopAutoExposure()
        {
            // The null check covers calls made before any start or after a completion has released
            // the function.
            if (autoExposureFunction != null)
            {
                autoExposureFunction.Cancel();
            }
        }

        /// <summary>
        /// Starts the Live function.
        /// </summary>
        public void StartLive()
        {
            // IsLiveRunning is raised by hand because that property reads the camera state and has
            // no backing field.
            Devices.Camera.StartLive();
            OnPropertyChanged("IsLiveRunning");
        }

        /// <summary>
        /// Stops the Live function.
        /// </summary>
        public void StopLive()
        {
            Devices.Camera.StopLive();
            OnPropertyChanged("IsLiveRunning");
        }

        /// <summary>
        /// Starts the Snap function.
        /// </summary>
        public void StartSnap()
        {
            // Navigation is blocked first, so the user cannot leave the step while the acquisition
            // runs; SnapFunction_Completed re-enables it.
            CanMoveToPreviousStep = false;
            CanMoveToNextStep = false;

            // Live view is stopped before the acquisition function is created, and the running
            // flag is notified through StopLive.
            if (IsLiveRunning)
            {
                StopLive();
            }

            IsSoftwareAutofocusEnabled = false;
            IsAutoExposureEnabled = false;
            IsLiveEnabled = false;

            snapFunction = Devices.Camera.CreateAcquisitionFunction();
            snapFunction.DoNotDispatchImagePostProcessing = true;
            // SnapFunction_Completed undoes everything set above, whatever the outcome of the
            // snap.
            snapFunction.Completed += new EventHandler<Micro.FunctionCompletedEventArgs>(SnapFunction_Completed);
            snapFunction.ExecuteAsync();
        }

        /// <summary>
        /// Stops the Snap function.
        /// </summary>
        public void StopSnap()
        {
            if (snapFunction != null)
            {
                snapFunction.Cancel();
            }

            // Only a change notification is raised here, because IsSnapRunning is always false.
            OnPropertyChanged("IsSnapRunning");
        }

        #endregion

        #region Methods

        /// <summary>
        /// By default, automation succeeds with an empty message; every derived step overrides
        /// this.
        /// </summary>
        internal virtual bool OnAutomation(out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// On begin step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // The view models are attached after the base begin. Clearing the snap makes each
            // visit start without an image, which the split channel step relies on to decide
            // whether it must snap before moving forward.
            lightSourceViewModel.Device = Devices.LightSource;
            cameraViewModel.Device = Devices.Camera;
            snapDocument = null;
        }

        /// <summary>
        /// On end step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The view models are detached before the base end runs, so they never stay bound to
            // devices while the step is inactive.
            lightSourceViewModel.Device = null;
            cameraViewModel.Device = null;
            base.EndStepCore(stepOptions);
        }

        /// <summary>
        /// Called when snap has completed.
        /// </summary>
        protected virtual void OnSnap()
        {
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the PropertyChanged event of the Devices object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected void Devices_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LightSource and Camera changes are handled; all other property names are
            // ignored.
            if (e.PropertyName == "LightSource")
            {
                lightSourceViewModel.Device = Devices.LightSource;
            }
            else if (e.PropertyName == "Camera")
            {
                cameraViewModel.Device = Devices.Camera;
            }
        }

        /// <summary>
        /// Handles the Completed event of the autoExposureFunction object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        private void AutoExposureFunction_Completed(object sender, Micro.FunctionCompletedEventArgs e)
        {
            // The flag is cleared through the property so that a change is raised. The reference
            // is then set to null, so a later StopAutoExposure does nothing.
            IsAutoExposureRunning = false;
            autoExposureFunction = null;
        }

        /// <summary>
        /// Handles the Completed event of the snapFunction object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        private void SnapFunction_Completed(object sender, Micro.FunctionCompletedEventArgs e)
        {
            // The handler unsubscribes itself first, so a later completion of the same function
            // cannot run it again.
            snapFunction.Completed -= SnapFunction_Completed;
            IsSoftwareAutofocusEnabled = true;
            IsAutoExposureEnabled = true;
            IsLiveEnabled = true;

            // Only a successful snap keeps an image. A cancelled or failed one leaves SnapDocument
            // null, which the OnSnap overrides treat as failure.
            if (snapFunction.CompletionStatus == Micro.CompletionStatus.Success)
            {
                snapDocument = snapFunction.SnapImageDocument;
            }
            else
            {
                snapDocument = null;
            }

            // Navigation is re-enabled before OnSnap runs, so an override may move the wizard on,
            // as the split channel step does.
            CanMoveToPreviousStep = true;
            CanMoveToNextStep = true;

            OnSnap();
        }

        #endregion
    }
}
