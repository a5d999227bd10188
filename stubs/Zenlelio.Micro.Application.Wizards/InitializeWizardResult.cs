// Stand-in for the wizard framework of the absent application assembly: the outcome of a wizard's initialization.
namespace Zenlelio.Micro.Application.Wizards
{
    public class InitializeWizardResult
    {
        public InitializeWizardResult()
            : this(WizardCallerHint.None, null)
        {
        }

        public InitializeWizardResult(WizardCallerHint hint, string message)
        {
            this.CallerHint = hint;
            this.Message = message;
        }

        public WizardCallerHint CallerHint { get; private set; }

        public string Message { get; private set; }

        /// <summary>The step to start with; the first enabled step when null.</summary>
        public WizardStepBase InitialWizardStep { get; set; }
    }
}
