/*
 * Prepares the live camera with fixed settings and puts the ApoTome into calibrated mode. Two
 * commands then let the user drive the grid to position 1 or 256. The gridMoving flag disables
 * both buttons from the moment a move is issued until the hardware reports a new
 * ActualFocusPosition. A one-second DispatcherTimer fires twice to locate and show the focus
 * region and focus bar. Leaving forward saves and checks the device state, and EndStepCore removes
 * the handler and stops the timer that BeginStepCore set up.
 */
using System;
using System.Windows.Threading;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeOpticalFocusingStep : ApoTomeWizardStep
    {
        #region Fields

        /// <summary>
        /// Stage and Focus are assigned in BeginStepCore only when those devices are available, and
        /// are cleared again in EndStepCore.
        /// </summary>
        private StageAndFocusViewModel stageAndFocusViewModel = new StageAndFocusViewModel();

        private RelayCommand moveGridToStartPositionCommand;
        private RelayCommand moveGridToEndPositionCommand;

        /// <summary>
        /// Becomes true when a move command runs and is cleared only by an ActualFocusPosition
        /// change, so both buttons stay disabled until the hardware reports.
        /// </summary>
        private bool gridMoving;

        private DispatcherTimer dispatcherTimer = null;
        /// <summary>
        /// Allows exactly one restart of the timer after its first tick.
        /// </summary>
        private bool repeatTimer;
        #endregion Fields

        #region Constructors

        public ApoTomeOpticalFocusingStep(WizardBase parentWizard) :
            base(parentWizard, typeof(ApoTomeOpticalFocusingStepControl), Localizer.Instance.GetString("ApoTomeWizard_Step200Title", "ApoTome Optical Focusing Step"))
        {
            moveGridToStartPositionCommand = new RelayCommand(o => MoveGridToStartExecuted());
            moveGridToEndPositionCommand = new RelayCommand(o => MoveGridToEndExecuted());
        }

        #endregion Constructors

        #region properties

        public StageAndFocusViewModel StageAndFocusViewModel
        {
            get { return this.stageAndFocusViewModel; }
        }

        public bool IsMoveGridToStartButtonEnabled
        {
            // For example, with ActualFocusPosition 1 this is false, so the user cannot issue a
            // second move to the position the grid already holds.
            get { return (Devices.ApoTomeHardware != null) && (Devices.ApoTomeHardware.ActualFocusPosition != 1) && (!this.gridMoving); }
        }

        public bool IsMoveGridToEndButtonEnabled
        {
            get { return (Devices.ApoTomeHardware != null) && (Devices.ApoTomeHardware.ActualFocusPosition != 256) && (!this.gridMoving); }
        }

        public System.Windows.Input.ICommand MoveGridToStartPositionCommand
        {
            get { return moveGridToStartPositionCommand; }
        }

        public System.Windows.Input.ICommand MoveGridToEndPositionCommand
        {
            get { return moveGridToEndPositionCommand; }
        }

        #endregion properties

        #region Protected Methods

        /// <summary>
        /// Method called when the step begins.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            // The camera document is set only when entering the step forward; coming back to it
            // reuses the current one. A NotAccepted result aborts the step with an exception.
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                InitializeWizardResult initResult = ParentWizard.SetCameraDocument();
                if (initResult.CallerHint == WizardCallerHint.NotAccepted)
                    throw new Exception("Could not set camera live document");
            }

            // All camera settings are set first and then applied together before live view starts.
            ParentWizard.ResetLiveAndAcquisitionMode();
            ParentWizard.SetCameraAutoexposureOff();
            ParentWizard.SetCameraBinningOff();
            ParentWizard.SetCameraLiveSpeedSlow();
            ParentWizard.SetCameraMonochromeMode();
            ParentWizard.SetCameraResolutionOriginal();
            ParentWizard.ApplyCamera();

            StartLive();

            // Cleared on every entry, so the buttons come back enabled even if an earlier move
            // never reported a position change.
            this.gridMoving = false;

            // The focus bar stays hidden until the first timer tick has found the focus region;
            // the document and view are marked changed so the reset shows.
            if (ParentWizard.Image2DView != null)
            {
                ParentWizard.Image2DView.IsFocusBarVisible = false;
                ParentWizard.Image2DView.ResetFocusBar();
            }
            ParentWizard.LiveImageDocument.RaiseDataChanged();
            if (ParentWizard.Image2DView != null)
                ParentWizard.Image2DView.SetDocumentModified();
            ParentWizard.DocumentContainer.Document.SetModified();

            // The apply runs asynchronously and the step does not wait for the calibrated mode or
            // wobble speed 9 to take effect.
            Devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.Calibrated;
            Devices.ApoTomeHardware.WobbleSpeed = 9;
            ApplyParametersFunction aTF = Devices.ApoTomeHardware.GetApplyParametersFunction(false);
            aTF.ExecuteAsync();

            if (Devices.IsStageAvailable)
                stageAndFocusViewModel.Stage = Devices.Stage;

            if (Devices.IsFocusAvailable)
                stageAndFocusViewModel.Focus = Devices.Focus;

            // The matching removal in EndStepCore works with a new delegate because delegates with
            // the same target and method compare equal.
            if (Devices.ApoTomeHardware != null)
                Devices.ApoTomeHardware.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ApoTome_PropertyChanged);

            ParentWizard.MoveGridOutOfFocus();

            repeatTimer = true;
            // A new timer is created on every entry. Its first tick comes about one second after
            // the step begins.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Method called when the step is ending.
        /// </summary>
        protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            // Only a forward move is checked. A Warning or Error status is logged and the method
            // returns EndWizardStepResult(true) at once, skipping the focus-region update and the
            // base call.
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ApoTomeWizardResult wizardResult = ParentWizard.SaveAndCheckCurrentDevicesState();
                if (wizardResult.Status != ApoTomeWizardStatus.Normal)
                {
                    UserInformationType type = (wizardResult.Status == ApoTomeWizardStatus.Warning) ? UserInformationType.Warning : UserInformationType.Error;
                    UserInformation info = new UserInformation(type, wizardResult.Message);
                    LocalEventLog.Instance.Add(info);
                    return new EndWizardStepResult(true);
                }
            }

            // Runs when moving backward too, and whenever the forward check passes.
            ParentWizard.UpdateFocusRoiFromImage();

            return base.OnEndingStepCore(stepOptions);
        }

        /// <summary>
        /// Method called when the step ends.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Drops the device references so the view model no longer points at Stage or Focus
            // once the step ends.
            stageAndFocusViewModel.Stage = null;
            stageAndFocusViewModel.Focus = null;

            if (dispatcherTimer != null)
                dispatcherTimer.Stop();

            if (Devices.ApoTomeHardware != null)
                Devices.ApoTomeHardware.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ApoTome_PropertyChanged);

            if (ParentWizard.Image2DView != null)
                ParentWizard.Image2DView.IsFocusBarVisible = false;

            base.EndStepCore(stepOptions);
        }

        #endregion Protected Methods

        #region private methods

        private void MoveGridToStartExecuted()
        {
            this.gridMoving = true;
            // The target position is applied asynchronously. The buttons re-enable only when
            // ApoTome_PropertyChanged later sees ActualFocusPosition change.
            Devices.ApoTomeHardware.FocusPosition = 1;
            ApplyParametersFunction aTF = Devices.ApoTomeHardware.GetApplyParametersFunction(false);
            aTF.ExecuteAsync();
            OnPropertyChanged("IsMoveGridToStartButtonEnabled");
            OnPropertyChanged("IsMoveGridToEndButtonEnabled");
        }

        private void MoveGridToEndExecuted()
        {
            this.gridMoving = true;
            Devices.ApoTomeHardware.FocusPosition = 256;
            ApplyParametersFunction aTF = Devices.ApoTomeHardware.GetApplyParametersFunction(false);
            aTF.ExecuteAsync();
            OnPropertyChanged("IsMoveGridToStartButtonEnabled");
            OnPropertyChanged("IsMoveGridToEndButtonEnabled");
        }

        void ApoTome_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any ActualFocusPosition change clears the flag and re-raises both button states,
            // whichever command started the move.
            if (e.PropertyName == "ActualFocusPosition")
            {
                this.gridMoving = false;
                OnPropertyChanged("IsMoveGridToStartButtonEnabled");
                OnPropertyChanged("IsMoveGridToEndButtonEnabled");
            }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Each tick stops the timer first. With repeatTimer true after BeginStepCore, the tick
            // runs at about 1 s, clears the flag and restarts, then runs again at about 2 s and
            // stays stopped.
            dispatcherTimer.Stop();
            ParentWizard.FindFocusRoi(true);
            if (ParentWizard.Image2DView != null)
            {
                ParentWizard.Image2DView.IsFocusRoiEnabled = true;
                ParentWizard.Image2DView.IsFocusRoiVisible = true;
                // The bar is reset each time the region is searched again, so the second tick
                // starts it afresh.
                ParentWizard.Image2DView.ResetFocusBar();
                ParentWizard.Image2DView.IsFocusBarVisible = true;
            }
            // Marks the live document, the view and the container changed so the new region and
            // bar appear.
            ParentWizard.LiveImageDocument.RaiseDataChanged();
            if (ParentWizard.Image2DView != null)
                ParentWizard.Image2DView.SetDocumentModified();
            ParentWizard.DocumentContainer.Document.SetModified();

            if (repeatTimer)
            {
                repeatTimer = false;
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
                dispatcherTimer.Start();
            }
        }

        #endregion
    }
}
