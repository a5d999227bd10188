/*
 * On forward entry, disables Finish. On every entry, from either direction, it sets the slider's
 * calibration-running flag and applies it.
 */
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class SpecimenPreparationStep : WizardStepBase
    {
        #region Members

        private TIRFOffsetCalibrationWizard offsetCalibrationWizard;

        #endregion

        #region Constructor

        public SpecimenPreparationStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            offsetCalibrationWizard = parentWizard as TIRFOffsetCalibrationWizard;
            if (offsetCalibrationWizard == null)
            {
                throw new System.ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }
        }
        #endregion

        #region Methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ParentWizard.IsFinishEnabled = false;
            }

            // Set on entry from either direction; the edit-offset step clears this flag whenever
            // it is left, so it must be restored here.
            offsetCalibrationWizard.TIRFSlider.TIRFCalibrationIsRunning = true;
            offsetCalibrationWizard.TIRFSlider.Apply();
        }
        #endregion

    }
}
