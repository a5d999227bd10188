/*
 * Base step for quick wizards: by default OnAutomation succeeds with an empty message, and
 * subclasses override it to do their work unattended.
 */
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Devices.Compounds.Wizards2
{
    public class QuickWizardStepBase : WizardStepBase
    {
        #region Constructor

        public QuickWizardStepBase ( WizardBase parentWizard, System.Type control, string title )
            : base ( parentWizard, control, title ) { }

        #endregion Constructor

        internal virtual bool OnAutomation ( out string stepMessage )
        {
            stepMessage = string.Empty;
            return true;
        }
    }
}
