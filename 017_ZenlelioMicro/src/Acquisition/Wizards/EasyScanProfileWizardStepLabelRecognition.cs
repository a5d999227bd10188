/*
 * Shows a status prompt asking whether barcode or character recognition is wanted for the slide
 * label. On entry it clears the wizard's document container and always allows moving on; leaving
 * the step does nothing.
 */
using System;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class EasyScanProfileWizardStepLabelRecognition : WizardStepBase
    {
        private EasyScanProfileWizard wizard;

        public EasyScanProfileWizardStepLabelRecognition(WizardBase parentWizard, Type control, String title)
          : base(parentWizard, control, title)
        {
            this.wizard = ParentWizard as EasyScanProfileWizard;
        }

        public EasyScanProfileWizard Wizard
        {
            get
            {
                return this.wizard;
            }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            Wizard.DocumentContainer = null;
            // The second argument is the fallback text supplied with the localization key.
            Wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepLabelRecognition_CurrentStatusText", "Please select the interpretion of a barcode or optical character recognition if needed.");
            CanMoveToNextStep = true;
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {

        }
    }
}
