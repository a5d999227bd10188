/*
 * Switches the camera out of automatic exposure while the later steps run, and back into it when
 * the user returns here. Leaving forward turns auto exposure off, and re-entering backward turns
 * it on. Both changes happen only if the camera offers auto exposure, and each is followed by
 * Apply.
 */
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class IntensityAndLocalizationStep : WizardStepBase
    {
        #region Members

        private TIRFOffsetCalibrationWizard offsetCalibrationWizard;

        #endregion

        #region Constructor

        public IntensityAndLocalizationStep(WizardBase parentWizard, System.Type control, string title)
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
            if(stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ParentWizard.IsFinishEnabled = false;
                // Forward entry only disables Finish and returns early, leaving the exposure mode
                // unchanged.
                return;
            }

            if(stepOptions.StepDirection == WizardStepDirection.Backward)
            {
                // Set camera to automated exposure
                if (offsetCalibrationWizard.Camera.IsAutoExposureAvailable)
                {
                    offsetCalibrationWizard.Camera.IsAutoExposure = true;
                    offsetCalibrationWizard.Camera.Apply();
                }
            }
        }

        /// <summary>
        /// Leaving backward changes nothing, so the exposure mode stays as it was on entry.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                // Set camera to manual exposure
                if (offsetCalibrationWizard.Camera.IsAutoExposureAvailable)
                {
                    offsetCalibrationWizard.Camera.IsAutoExposure = false;
                    offsetCalibrationWizard.Camera.Apply();
                }
            }
        }
        #endregion

    }
}
