/*
 * Wizard step for tiling setup, driving the wizard's shared ClassViewModel. On entry it starts the
 * view model with the key "TilingSetup", and on exit it ends it with the direction of the move. It
 * sets the finish button state from IsLastStep both on entry and on exit.
 */
using System;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides the tiling setup step of the analysis wizard
    /// </summary>
    [AnalysisWizardStep(Key, typeof(AnalysisWizardStepTiling), typeof(AnalysisWizardStepTilingControl))]
    public class AnalysisWizardStepTiling : AnalysisWizardStepBase
    {
        /// <summary>
        /// The unique key of the step
        /// </summary>
        public const string Key = "TilingSetup";

        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepTiling class
        /// </summary>
        /// <param name="parentWizard">The parent wizard</param>
        /// <param name="control">The user interface control</param>
        /// <param name="title">The step title</param>
        public AnalysisWizardStepTiling(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            HelpId = "9003";
            // Nothing in this step changes this later, so Next stays enabled the whole time.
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
            // The finish state is set on entry whatever the direction of the move.
            ParentWizard.IsFinishEnabled = IsLastStep;

            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;

            // The key given to the view model is the attribute's "TilingSetup", not the class
            // name.
            ClassViewModel.BeginViewModel(isForward, Key);
        }

        /// <summary>
        /// Performs any actions that need to be performed when the step ends
        /// </summary>
        /// <param name="stepOptions">step options like step direction</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;

            ClassViewModel.EndViewModel(isForward);

            // The finish state is set again on exit whatever the direction of the move.
            ParentWizard.IsFinishEnabled = IsLastStep;
        }

        /// <summary>
        /// Gets the view model for the wizard step
        /// </summary>
        /// <returns>the view model</returns>
        protected override object GetViewModelCore()
        {
            // Shares the wizard's single ClassViewModel with the class and set steps.
            return AnalysisWizard1.ClassViewModel;
        }
    }
}
