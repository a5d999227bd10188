// Stand-in for the wizard framework of the absent application assembly: whether a step may be left.
namespace Zenlelio.Micro.Application.Wizards
{
    public class EndWizardStepResult
    {
        public EndWizardStepResult()
        {
        }

        public EndWizardStepResult(bool Cancel)
        {
            this.Cancel = Cancel;
        }

        /// <summary>True keeps the wizard on the current step.</summary>
        public bool Cancel { get; set; }
    }
}
