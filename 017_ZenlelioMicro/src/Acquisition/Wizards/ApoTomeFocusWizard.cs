/*
 * Builds the focus wizard's step list after checking where it was started. The active hardware
 * context decides the first step: the "Immediate" context gets the hardware setup step and
 * "Acquisition" gets the channel setup step. A missing or other context aborts with a message.
 * After the setup step come optical focusing and then grid focusing.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    [Wizard("ApoTomeFocus")]

    public class ApoTomeFocusWizard : ApoTomeWizard
    {
        #region Construct

        public ApoTomeFocusWizard()
            : base(typeof(Controls.ApoTomeWizardMainControl), "ApoTome Focus Wizard")
        {
        }

        protected override InitializeWizardResult InitializeCore()
        {
            // The wizard type is set before the context check and before base initialization runs.
            this.WizardType = ApoTomeWizardType.GridFocus;

            bool withHardware;
            // Both refusals return the same message, so a null context and an unknown context look
            // the same to the caller.
            HardwareContext activeContext = HardwareAllocator.Instance.ActiveContext;
            if (activeContext == null)
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, "The ApoTome focus wizard can only be started from the Locate and Acquisition tabs");
            }
            else if (activeContext.Id == "Immediate")
            {
                withHardware = true;
            }
            else if (activeContext.Id == "Acquisition")
            {
                withHardware = false;
            }
            else
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, "The ApoTome focus wizard can only be started from the Locate and Acquisition tabs");
            }

            // Base initialization runs only after the context passes. Any hint other than None is
            // handed back unchanged, and no steps are added.
            InitializeWizardResult result = base.InitializeCore();
            if (result.CallerHint != WizardCallerHint.None)
            {
                return result;
            }

            if (withHardware)
            {
                this.hardwareSetupStep = new ApoTomeHardwareSetupStep(this);
                AddStep(this.hardwareSetupStep);
            }
            else
            {
                this.channelSetupStep = new ApoTomeChannelSetupStep(this);
                AddStep(this.channelSetupStep);
            }

            // The focusing steps are added after the setup step, and AddStep order fixes the order
            // in which they are shown.
            this.opticalFocusingStep = new ApoTomeOpticalFocusingStep(this);
            AddStep(this.opticalFocusingStep);

            this.gridFocusingStep = new ApoTomeGridFocusingStep(this);
            AddStep(this.gridFocusingStep);

            // An empty result signals success to the caller.
            return new InitializeWizardResult();
        }

        protected override FinishWizardResult FinishWizardCore()
        {
            return base.FinishWizardCore();
        }

        #endregion

        #region Steps 

        private ApoTomeHardwareSetupStep hardwareSetupStep;
        private ApoTomeChannelSetupStep channelSetupStep;
        private ApoTomeOpticalFocusingStep opticalFocusingStep;
        private ApoTomeGridFocusingStep gridFocusingStep;

        #endregion
    }
}
