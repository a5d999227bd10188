/*
 * Registers a wizard under the key "ApoTomePhase". It refuses to start unless an active hardware
 * context exists and its id is "Immediate". After the base wizard initializes successfully, it
 * creates five steps, each bound to this wizard as its parent, and adds them in a fixed sequence.
 */
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    [Wizard("ApoTomePhase")]
    public class ApoTomePhaseWizard : ApoTomeWizard
    {
        #region Fields

        private ApoTomeHardwareSetupStep hardwareSetupStep;
        private ApoTomeOpticalFocusingStep opticalFocusingStep;
        private ApoTomeGridFocusingStep gridFocusingStep;
        private ApoTomeCameraAlignmentStep cameraAlignmentStep;
        private ApoTomeFullPhaseStep fullPhaseStep;
        #endregion Fields

        #region Constructors

        public ApoTomePhaseWizard() : base(typeof(ApoTomeWizardMainControl), "ApoTome Phase Wizard") { }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Overridden.
        /// </summary>
        protected override InitializeWizardResult InitializeCore()
        {
            // Set before base.InitializeCore runs, so the wizard type is already in place during
            // base initialization.
            WizardType = ApoTomeWizardType.FullPhase;

            HardwareContext ctx = HardwareAllocator.Instance.ActiveContext;
            // A null context and a context with any other id both cancel with the same message,
            // before any base initialization or step creation happens.
            if (ctx == null)
                return new InitializeWizardResult(WizardCallerHint.Cancel, "The ApoTome phase wizard can only be started from the Locate tab");

            if (ctx.Id != "Immediate")
                return new InitializeWizardResult(WizardCallerHint.Cancel, "The ApoTome phase wizard can only be started from the Locate tab");

            InitializeWizardResult base_result = base.InitializeCore();
            // Any hint other than None from the base is returned unchanged, and no steps are added
            // in that case.
            if (base_result.CallerHint != WizardCallerHint.None)
                return base_result;

            // The order of the AddStep calls fixes the step sequence; the later steps use the
            // camera, grid and focus-region state that this sequence builds up.
            hardwareSetupStep = new ApoTomeHardwareSetupStep(this);
            AddStep(hardwareSetupStep);

            opticalFocusingStep = new ApoTomeOpticalFocusingStep(this);
            AddStep(opticalFocusingStep);

            gridFocusingStep = new ApoTomeGridFocusingStep(this);
            AddStep(gridFocusingStep);

            cameraAlignmentStep = new ApoTomeCameraAlignmentStep(this);
            AddStep(cameraAlignmentStep);

            fullPhaseStep = new ApoTomeFullPhaseStep(this);
            AddStep(fullPhaseStep);

            return new InitializeWizardResult();
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        protected override FinishWizardResult FinishWizardCore()
        {
            return base.FinishWizardCore();
        }

        #endregion Protected Methods
    }
}
