/*
 * Wizard step for the Class part of an analysis setting. The attribute ties the name Class to this
 * step and its control, and the wizard creates the step when an analysis step with that name is
 * present. The step starts and ends the wizard's shared ClassViewModel with its key. While shown,
 * it listens to setting changes and lets the user move on only as the latest change event allows.
 */
using System;

using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [AnalysisWizardStepAttribute("Class", typeof(AnalysisWizardStepClass), typeof(AnalysisWizardStepClassControl))]
    public class AnalysisWizardStepClass : AnalysisWizardStepBase
    {
        public const string Key = "Class";

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisWizardStepClass" /> class.
        /// </summary>
        public AnalysisWizardStepClass(WizardBase parentWizard, Type control, string title)
         : base(parentWizard, control, title)
        {
            this.HelpId = "9002";
            this.CanMoveToNextStep = true;
        }

        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.AnalysisWizard1.ImageAnalysisSetting; }
        }

        private ClassViewModel ClassViewModel
        {
            get { return this.ViewModel as ClassViewModel; }
        }

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Finish follows IsLastStep when the step is entered moving forward; EndStepCore does
            // the same when leaving backward.
            bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
            if (forward)
            {
                this.ParentWizard.IsFinishEnabled = this.IsLastStep;
            }

            // Subscribed before BeginViewModel and removed after EndViewModel, so changes raised
            // during either call still reach this step.
            this.ClassViewModel.ImageAnalysisSettingChanged += ClassViewModel_ImageAnalysisSettingChanged;

            this.ClassViewModel.BeginViewModel(forward,Key);
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            bool forward = stepOptions.StepDirection == WizardStepDirection.Forward;
            if (!forward)
            {
                this.ParentWizard.IsFinishEnabled = this.IsLastStep;
            }

            this.ClassViewModel.EndViewModel(forward);

            this.ClassViewModel.ImageAnalysisSettingChanged -= ClassViewModel_ImageAnalysisSettingChanged;
        }

        protected override object GetViewModelCore()
        {
            return this.AnalysisWizard1.ClassViewModel;
        }

        private void ClassViewModel_ImageAnalysisSettingChanged(object sender, ImageAnalysisSettingChangedEventArgs e)
        {
            this.CanMoveToNextStep = e.IsStepEnabled;
        }

    }
}
