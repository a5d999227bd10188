/*
 * Drives the shading correction page. On entry it starts live view and gives the stage and focus
 * drive to a stage-and-focus view model, each only when the device set reports it available. On
 * exit it detaches both before the base step detaches the camera and light source.
 */
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeShadingCorrectionStep.
    /// </summary>
    public class VivaTomeShadingCorrectionStep : VivaTomeWizardStep
    {
        #region Field

        /// <summary>
        /// One view model is kept for the life of the step and re-pointed at the devices on each
        /// visit.
        /// </summary>
        private StageAndFocusViewModel stageAndFocusViewModel = new StageAndFocusViewModel();

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeShadingCorrectionStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeShadingCorrectionStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeShadingCorrectionStepControl), "VivaTome Shading Correction Step")
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model for the stage controls.
        /// </summary>
        public StageAndFocusViewModel StageAndFocusViewModel
        {
            get { return stageAndFocusViewModel; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when automation is requested to perform this step.
        /// </summary>
        /// <param name="message">When false, a human readable message indicating the failure in automation.</param>
        /// <returns>True, if the step automation was successful, otherwise false.</returns>
        internal override bool OnAutomation(out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Performs additional work on beginning of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);
            // Live view starts after the base begin has bound the camera view model to the current
            // camera.
            StartLive();

            // When a device is unavailable its slot is left unset; EndStepCore clears both slots,
            // so a device from an earlier visit never remains.
            if (Devices.IsStageAvailable)
            {
                stageAndFocusViewModel.Stage = Devices.Stage;
            }

            if (Devices.IsFocusAvailable)
            {
                stageAndFocusViewModel.Focus = Devices.Focus;
            }
        }

        /// <summary>
        /// Performs additional work on ending of the step.
        /// </summary>
        /// <param name="stepOptions">The step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Both slots are cleared unconditionally, whether or not they were set on entry.
            stageAndFocusViewModel.Stage = null;
            stageAndFocusViewModel.Focus = null;
            base.EndStepCore(stepOptions);
        }

        #endregion
    }
}
