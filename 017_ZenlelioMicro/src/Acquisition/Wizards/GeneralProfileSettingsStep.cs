/*
 * Final wizard step that shows the name and description of the profile chosen in the selection
 * wizard and lets the wizard finish. Entering the step marks it as the last step on the parent
 * wizard, and leaving it clears that mark again. Only a forward entry refreshes the displayed
 * values and enables Finish.
 */
using System;
using System.IO;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class GeneralProfileSettingsStep : WizardStepBase
    {
        private SmartScanProfileSelectionWizard selectionWizard;
        private string selectedProfileName;
        private string selectedProfileDescription;

        public GeneralProfileSettingsStep(WizardBase parentWizard, Type control, string title)
            :
            base(parentWizard, control, title)
        {
            // The parent must be a SmartScanProfileSelectionWizard; otherwise this field is null
            // and both BeginStepCore and EndStepCore fail when they use it.
            selectionWizard = parentWizard as SmartScanProfileSelectionWizard;
        }

        public string SelectedProfileName
        {
            get { return this.selectedProfileName; }
            set
            {
                if (this.selectedProfileName != value)
                {
                    this.selectedProfileName = value;
                    OnPropertyChanged("SelectedProfileName");
                }
            }
        }

        public string SelectedProfileDescription
        {
            get { return this.selectedProfileDescription; }
            set
            {
                if (this.selectedProfileDescription != value)
                {
                    this.selectedProfileDescription = value;
                    OnPropertyChanged("SelectedProfileDescription");
                }
            }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {

            base.BeginStepCore(stepOptions);

            this.selectionWizard.IsCurrentStepLastStep = true;

            // Coming back to this step by moving backward keeps the values shown before and does
            // not touch the Finish setting.
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ScanProfile selectedProfile = this.selectionWizard.SelectedProfile;

                if (selectedProfile != null)
                {
                    // An empty name leaves any earlier name in place; otherwise only the file name
                    // without extension is shown, e.g. "Profiles\FastScan.xml" becomes "FastScan".
                    if (!string.IsNullOrEmpty(selectedProfile.Name))
                        SelectedProfileName = Path.GetFileNameWithoutExtension(selectedProfile.Name);

                    // The description is always overwritten, even with null or empty text.
                    SelectedProfileDescription = selectedProfile.ScanProfileCommonData.ProfileDescription;
                }

                this.ParentWizard.IsFinishEnabled = true;
            }
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);

            this.selectionWizard.IsCurrentStepLastStep = false;
        }
    }
}
