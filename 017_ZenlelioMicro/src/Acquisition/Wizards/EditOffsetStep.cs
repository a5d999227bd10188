/*
 * Step where the user adjusts the computed offset and stores slider angles through commands that
 * hand off to the parent wizard. Every entry sets the slider's calibration-running flag. Forward
 * entry also enables Finish and zeros the TIRF angle. Every exit zeros the angle and clears the
 * flag. Each change is followed by Apply so it reaches the slider. Leaving forward marks the
 * calibration document as manually calibrated when its offset no longer matches the calculated
 * one.
 */
using System;
using System.Windows.Input;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class EditOffsetStep : WizardStepBase
    {
        #region Members

        private readonly TIRFOffsetCalibrationWizard offsetCalibrationWizard;
        /// <summary>
        /// Starts true; the setter notifies bindings only when the value actually changes.
        /// </summary>
        private bool isOffsetDirectlyEdited = true;

        private RelayCommand saveTIRFAngleAsB1Command;
        private RelayCommand saveTIRFAngleAsB2Command;
        private RelayCommand resetToCalculatedOffsetCommand;
        #endregion

        #region Constructor

        public EditOffsetStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            offsetCalibrationWizard = parentWizard as TIRFOffsetCalibrationWizard;
            if(offsetCalibrationWizard == null)
            {
                throw new System.ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }
        }

        #endregion

        #region Properties

        public bool IsOffsetDirectlyEdited
        {
            get { return isOffsetDirectlyEdited; }
            set
            {
                if(isOffsetDirectlyEdited != value)
                {
                    isOffsetDirectlyEdited = value;
                    OnPropertyChanged("IsOffsetDirectlyEdited");
                }
            }
        }

        public ICommand SaveTIRFAngleAsB1Command
        {
            get
            {
                // Created once on first access and then cached; it can execute only while the
                // slider view model reports the left angle section.
                return saveTIRFAngleAsB1Command ?? (saveTIRFAngleAsB1Command
                           = new RelayCommand(param => SaveTIRFAngleAsB1(), param => offsetCalibrationWizard.TIRFSliderViewModel.IsLeftAngleSection));
            }
        }

        public ICommand SaveTIRFAngleAsB2Command
        {
            get
            {
                // Same cached pattern, but enabled only while the slider view model reports the
                // right angle section.
                return saveTIRFAngleAsB2Command ?? (saveTIRFAngleAsB2Command
                           = new RelayCommand(param => SaveTIRFAngleAsB2(), param=>offsetCalibrationWizard.TIRFSliderViewModel.IsRightAngleSection));
            }
        }

        public ICommand ResetToCalculatedOffsetCommand
        {
            get
            {
                // Has no can-execute predicate, so the reset command is always enabled.
                return resetToCalculatedOffsetCommand ?? (resetToCalculatedOffsetCommand
                           = new RelayCommand(param => ResetToCalculatedOffset()));
            }
        }
        #endregion

        #region Methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if(stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ParentWizard.IsFinishEnabled = true;

                // Forward entry zeros the angle and applies it before the calibration flag is set
                // below.
                offsetCalibrationWizard.TIRFSlider.TIRFAngle = 0;
                offsetCalibrationWizard.TIRFSlider.Apply();
            }

            // Set on every entry, including a return from a later step, because EndStepCore clears
            // it whenever this step is left.
            offsetCalibrationWizard.TIRFSlider.TIRFCalibrationIsRunning = true;
            offsetCalibrationWizard.TIRFSlider.Apply();
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if(stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                // The 0.000001 tolerance treats tiny floating-point differences as equal. For
                // example, 1.25 against 1.2500004 leaves the flag alone, while 1.25 against 1.30
                // sets it. The flag is never cleared here.
                if(Math.Abs(offsetCalibrationWizard.CalculatedOffset - offsetCalibrationWizard.CalibrationDocument.Offset) > 0.000001)
                {
                    offsetCalibrationWizard.CalibrationDocument.IsManuallyCalibrated = true;
                }
            }
            else if(stepOptions.StepDirection == WizardStepDirection.Backward)
            {
                // Going back disables Finish again, undoing what forward entry enabled.
                ParentWizard.IsFinishEnabled = false;
            }

            // Runs for every exit direction: the angle is zeroed and the calibration flag cleared,
            // then both are sent with one Apply.
            offsetCalibrationWizard.TIRFSlider.TIRFAngle = 0;
            offsetCalibrationWizard.TIRFSlider.TIRFCalibrationIsRunning = false;
            offsetCalibrationWizard.TIRFSlider.Apply();
        }

        private void SaveTIRFAngleAsB1()
        {
            offsetCalibrationWizard.ExecuteSaveTIRFAngleAsB1();
        }

        private void SaveTIRFAngleAsB2()
        {
            offsetCalibrationWizard.ExecuteSaveTIRFAngleAsB2();
        }

        private void ResetToCalculatedOffset()
        {
            // Does nothing when there is no calibration document; otherwise it overwrites any
            // manual edit with the calculated offset.
            if(offsetCalibrationWizard.CalibrationDocument != null)
            {
                offsetCalibrationWizard.CalibrationDocument.Offset = offsetCalibrationWizard.CalculatedOffset;
            }
        }
        #endregion
    }
}
