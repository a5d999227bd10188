/*
 * Runs the offset calibration through the parent wizard and exposes its smoothing settings to the
 * view. Forward entry reads the selected laser wavelength, zeros the slider's angle offset,
 * refreshes the calibration document and shows the calibration view. Leaving backward hides that
 * view. The run command sets IsCalibrationRunning, which locks navigation and informs the wizard.
 * The completion callback handed to the wizard clears it again.
 */
using System;
using System.Windows.Input;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This class implements WizardStepBase and handles calibration of TIRF offset
    /// </summary>
    public class ExecuteCalibrationStep : WizardStepBase
    {
        #region Members

        private TIRFOffsetCalibrationWizard offsetCalibrationWizard;
        /// <summary>
        /// Backs IsCalibrationRunning and also gates the execute command, so a second run cannot be
        /// started while one is in progress.
        /// </summary>
        private bool isCalibrationRunning;
        private RelayCommand executeCalibrationCommand;
        /// <summary>
        /// Nullable; read from the wizard only on forward entry.
        /// </summary>
        private double? selectedLaserWavelength;

        #endregion

        #region Constructor

        public ExecuteCalibrationStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            offsetCalibrationWizard = parentWizard as TIRFOffsetCalibrationWizard;
            if(offsetCalibrationWizard == null)
            {
                throw new ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }
        }

        #endregion

        #region Properties

        public ICommand ExecuteCalibrationCommand
        {
            get
            {
                // Created once; its can-execute check reads the field directly, so the command is
                // disabled while a run is in progress.
                return executeCalibrationCommand ?? (executeCalibrationCommand
                                                = new RelayCommand(param => ExecuteCalibration(),
                                                                   param => !isCalibrationRunning));
            }
        }

        public bool IsCalibrationRunning
        {
            get { return isCalibrationRunning; }
            private set
            {
                if(isCalibrationRunning != value)
                {
                    isCalibrationRunning = value;
                    // Both navigation directions are blocked for the whole run and restored when
                    // it ends.
                    CanMoveToNextStep = !isCalibrationRunning;
                    CanMoveToPreviousStep = !isCalibrationRunning;
                    if (isCalibrationRunning == false)
                    {
                        // Progress is hidden only on the change to not running.
                        ParentWizard.HideProgress();
                    }
                    // The wizard's own running flag is kept in step with this one before bindings
                    // are notified.
                    offsetCalibrationWizard.SetIsCalibrationRunning(isCalibrationRunning);
                    OnPropertyChanged("IsCalibrationRunning");
                }
            }
        }

        public bool IsGraphSmoothingOn
        {
            // Stored on the wizard rather than on the step, so the value survives leaving and
            // re-entering the step. The setter notifies bindings even when the value is unchanged.
            get { return offsetCalibrationWizard.IsGraphSmoothingOn; }
            set
            {
                offsetCalibrationWizard.IsGraphSmoothingOn = value;
                OnPropertyChanged("IsGraphSmoothingOn");
            }
        }

        public double SmoothingIterationCount
        {
            // Also held by the wizard; the setter notifies bindings unconditionally.
            get { return offsetCalibrationWizard.SmoothingIterationCount; }
            set
            {
                offsetCalibrationWizard.SmoothingIterationCount = value;
                OnPropertyChanged("SmoothingIterationCount");
            }
        }

        public double? SelectedLaserWavelength
        {
            get { return selectedLaserWavelength; }
            private set
            {
                if(selectedLaserWavelength != value)
                {
                    selectedLaserWavelength = value;
                    OnPropertyChanged("SelectedLaserWavelength");
                }
            }
        }
        #endregion

        #region Methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if(stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ParentWizard.IsFinishEnabled = false;

                SelectedLaserWavelength = offsetCalibrationWizard.GetSelectedLaserWavelength();

                // The angle offset is zeroed and applied before the document is updated, so the
                // calibration runs without a previous offset on the slider.
                offsetCalibrationWizard.TIRFSlider.TIRFAngleOffset = 0;
                offsetCalibrationWizard.TIRFSlider.Apply();

                offsetCalibrationWizard.UpdateCalibrationDocument();

                offsetCalibrationWizard.ShowCalibrationView();
            }
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Only a backward exit hides the view; moving forward leaves it shown for the next
            // step.
            if (stepOptions.StepDirection == WizardStepDirection.Backward)
            {
                offsetCalibrationWizard.HideCalibrationView();
            }
        }

        private void ExecuteCalibration()
        {
            // Set before the wizard call so navigation is already locked when the run starts; the
            // callback resets it when the wizard signals completion.
            IsCalibrationRunning = true;
            offsetCalibrationWizard.ExecuteCalibration(() =>
                {
                    IsCalibrationRunning = false;
                });
        }

        #endregion
    }
}
