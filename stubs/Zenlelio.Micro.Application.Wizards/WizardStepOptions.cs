// Stand-in for the wizard framework of the absent application assembly: what a step change is about.
namespace Zenlelio.Micro.Application.Wizards
{
    public class WizardStepOptions
    {
        public WizardStepDirection StepDirection { get; set; }

        public bool IsCancelPending { get; set; }

        public bool IsFinishPending { get; set; }

        /// <summary>The step the wizard moves to; null when the wizard finishes or cancels.</summary>
        public WizardStepBase FollowingStep { get; set; }
    }
}
