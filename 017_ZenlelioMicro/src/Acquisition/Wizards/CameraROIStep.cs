/*
 * Wizard step for the camera region. Each time it opens, it asks the parent wizard's camera view
 * model for a fresh overview frame. On forward entry it also disables Finish.
 */
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class CameraROIStep : WizardStepBase
    {
        #region Members

        private readonly TIRFOffsetCalibrationWizard offsetCalibrationWizard;

        #endregion

        #region Constructor

        public CameraROIStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            // The step only works inside a TIRFOffsetCalibrationWizard, so any other parent fails
            // here at construction instead of failing later on a null reference.
            offsetCalibrationWizard = parentWizard as TIRFOffsetCalibrationWizard;
            if(offsetCalibrationWizard == null)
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
            }

            // refresh camera overview frame
            if (offsetCalibrationWizard.CameraViewModel.IsRefreshOverviewRunning == false)
            {
                // Skipped while a refresh is already running, so two requests never overlap;
                // otherwise it refreshes on both forward and backward entry.
                offsetCalibrationWizard.CameraViewModel.RefreshOverviewFrame();
            }
        }

        #endregion

    }
}
