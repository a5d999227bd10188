/*
 * Wizard step for the set page, driving the wizard's shared ClassViewModel. On entry it switches
 * the wizard to the split image viewer and starts the view model with this step's key. On exit it
 * switches back to the analysis viewer and ends the view model. The finish button state is set
 * from IsLastStep in both directions.
 */
using System;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides the set step of the analysis wizard
    /// </summary>
    [AnalysisWizardStep(Key, typeof(AnalysisWizardStepSet), typeof(AnalysisWizardStepSetControl))]
    public class AnalysisWizardStepSet : AnalysisWizardStepBase
    {
        /// <summary>
        /// The unique key of the step
        /// </summary>
        public const string Key = "Set";

        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepSet class
        /// </summary>
        /// <param name="parentWizard">The parent wizard</param>
        /// <param name="control">The user interface control</param>
        /// <param name="title">The step title</param>
        public AnalysisWizardStepSet(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            HelpId = "9003";
            // Nothing in this step changes this later, so Next always stays enabled.
            CanMoveToNextStep = true;
        }

        /// <summary>
        /// Gets the view model for the wizard step
        /// </summary>
        private ClassViewModel ClassViewModel
        {
            get
            {
                var viewModel = ViewModel as ClassViewModel;

                return viewModel;
            }
        }

        /// <summary>
        /// Performs any actions that need to be performed when the step starts
        /// </summary>
        /// <param name="stepOptions">step options like step direction</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Unlike the class step, the finish state is set whatever the direction.
            ParentWizard.IsFinishEnabled = IsLastStep;

            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;

            // The viewer is switched before the view model starts, so the split viewer is already
            // in place during BeginViewModel.
            AnalysisWizard1.SetImageSplitViewer();

            ClassViewModel.BeginViewModel(isForward, Key);
        }

        /// <summary>
        /// Performs any actions that need to be performed when the step ends
        /// </summary>
        /// <param name="stepOptions">step options like step direction</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;

            // The analysis viewer is restored before EndViewModel, every time the step ends,
            // whatever the direction.
            AnalysisWizard1.SetImageAnalysisViewer();

            ClassViewModel.EndViewModel(isForward);

            ParentWizard.IsFinishEnabled = IsLastStep;
        }

        /// <summary>
        /// Gets the view model for the wizard step
        /// </summary>
        /// <returns>the view model</returns>
        protected override object GetViewModelCore()
        {
            // Shares the wizard's single ClassViewModel with the other steps.
            return AnalysisWizard1.ClassViewModel;
        }
    }
}
