/*
 * Wizard step for the Condition part of an analysis setting, registered under the name Condition
 * with its control. It starts and ends the shared ClassViewModel with its key and sets Finish from
 * IsLastStep on every entry, whatever the direction. It does not listen to setting changes, so
 * moving on stays allowed.
 */
using System;

using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [AnalysisWizardStepAttribute("Condition", typeof(AnalysisWizardStepCondition), typeof(AnalysisWizardStepConditionControl))]
    public class AnalysisWizardStepCondition : AnalysisWizardStepBase
    {
        public const string Key = "Condition";

        public AnalysisWizardStepCondition(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            this.HelpId = "9005";
            this.CanMoveToNextStep = true;
        }

        private ClassViewModel ClassViewModel
        {
            get { return this.ViewModel as ClassViewModel; }
        }

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
            this.ClassViewModel.BeginViewModel(forward,Key);
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }
        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(forward);
        }

        protected override object GetViewModelCore()
        {
            return this.AnalysisWizard1.ClassViewModel;
        }

    }
}
