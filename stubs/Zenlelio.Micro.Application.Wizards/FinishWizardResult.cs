// Stand-in for the wizard framework of the absent application assembly: whether a wizard may finish.
namespace Zenlelio.Micro.Application.Wizards
{
    public class FinishWizardResult
    {
        public FinishWizardResult()
        {
        }

        public FinishWizardResult(bool cancel)
        {
            this.Cancel = cancel;
        }

        /// <summary>True keeps the wizard open.</summary>
        public bool Cancel { get; set; }
    }
}
