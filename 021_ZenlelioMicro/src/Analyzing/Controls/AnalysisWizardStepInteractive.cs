/*
 * Wizard step for interactive editing, registered under key Interactive with
 * AnalysisWizardStepInteractiveControl as its panel. Next is enabled at construction and never
 * turned off here. Entry and exit set the finish flag from IsLastStep and report the move
 * direction to the ClassViewModel that AnalysisWizard1 shares with the other steps.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    [Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute(Key, typeof(AnalysisWizardStepInteractive), typeof(Analyzing.Controls.AnalysisWizardStepInteractiveControl))]
    public class AnalysisWizardStepInteractive : AnalysisWizardStepBase
    {
        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public AnalysisWizardStepInteractive(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            this.HelpId = "9006";
            this.CanMoveToNextStep = true;
        }

        #endregion

        /// <summary>
        /// Key.
        /// </summary>
        public const string Key = "Interactive";

        #region Private properties

        Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get => (this.ViewModel as Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel);
        }
        #endregion

        #region Overrides

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // True only for a forward arrival. For example, coming back from a later step calls
            // BeginViewModel(false, "Interactive").
            bool isLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
            this.ClassViewModel.BeginViewModel(isLoaded, Key);
        }

        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // Leaving forward passes true to EndViewModel, and any other direction passes false.
            // The finish flag is recomputed afterwards either way.
            bool isUnLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(isUnLoaded);
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }

        /// <summary>
        /// Same instance the other steps return, so changes made here carry into later steps.
        /// </summary>
        protected override object GetViewModelCore() => (this.AnalysisWizard1.ClassViewModel);

        #endregion
    }
}
