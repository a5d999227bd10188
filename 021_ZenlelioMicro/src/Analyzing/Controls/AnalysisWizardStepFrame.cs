/*
 * Wizard step for the frame, registered under key Frame with AnalysisWizardStepFrameControl as its
 * panel. It sets the wizard's finish flag from IsLastStep and forwards entry and exit to the
 * shared ClassViewModel, telling it whether the move was forward. FinalizeInternally lets code in
 * the same assembly run the forward exit without any navigation.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    [Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute(Key, typeof(AnalysisWizardStepFrame), typeof(Analyzing.Controls.AnalysisWizardStepFrameControl))]
    public class AnalysisWizardStepFrame : AnalysisWizardStepBase
    {
        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public AnalysisWizardStepFrame(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
          : base(parentWizard, control, title)
        {
            this.HelpId = "9003";
            this.CanMoveToNextStep = true;
        }
        #endregion

        /// <summary>
        /// Key.
        /// </summary>
        public const string Key = "Frame";

        #region Private properties

        Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get => (this.ViewModel as Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel);
        }
        #endregion

        /// <summary>
        /// Builds options with a Forward direction, so EndViewModel(true) runs and IsFinishEnabled
        /// is reset, just as on a forward exit.
        /// </summary>
        internal void FinalizeInternally() => this.EndStepCore(new Application.Wizards.WizardStepOptions() { StepDirection = Application.Wizards.WizardStepDirection.Forward });

        #region Overrides

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;

            // Forward when arriving by Next. For example, arriving from any other direction calls
            // BeginViewModel(false, "Frame").
            bool isLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.BeginViewModel(isLoaded, Key);
        }

        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // Leaving forward passes true to EndViewModel, and any other direction passes false.
            bool isUnLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(isUnLoaded);
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }

        /// <summary>
        /// Returns the ClassViewModel that AnalysisWizard1 holds, the same instance the other step
        /// classes return.
        /// </summary>
        protected override object GetViewModelCore() => (this.AnalysisWizard1.ClassViewModel);

        #endregion
    }
}
