/*
 * Wizard step for choosing features, registered under key Features with
 * AnalysisWizardStepFeaturesControl as its panel. Entering or leaving tells the ClassViewModel
 * taken from AnalysisWizard1 whether the move was forward. Both moves keep the finish button
 * enabled only when this is the last step. Next is enabled from construction, and nothing in this
 * class clears it.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    [Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute(Key, typeof(AnalysisWizardStepFeatures), typeof(Analyzing.Controls.AnalysisWizardStepFeaturesControl))]
    public class AnalysisWizardStepFeatures : AnalysisWizardStepBase
    {
        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public AnalysisWizardStepFeatures(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            this.HelpId = "9007";
            this.CanMoveToNextStep = true;
        }

        #endregion

        /// <summary>
        /// Key.
        /// </summary>
        public const string Key = "Features";

        /// <summary>
        /// Ready
        /// </summary>
        public void Ready() => CanMoveToNextStep = true;

        #region Overrides

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // Example: arriving by Next gives Forward, so BeginViewModel(true, "Features") runs.
            // Arriving from any other direction calls BeginViewModel(false, "Features").
            bool isLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
            this.ClassViewModel.BeginViewModel(isLoaded, Key);
        }

        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // Leaving forward passes true to EndViewModel; any other direction passes false. The
            // finish flag is reset afterwards either way.
            bool isUnLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(isUnLoaded);
            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }

        /// <summary>
        /// Each wizard step class here returns this same AnalysisWizard1.ClassViewModel, so they
        /// all work on one model.
        /// </summary>
        protected override object GetViewModelCore() => (this.AnalysisWizard1.ClassViewModel);

        #endregion

        #region Private properties

        Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get => (this.ViewModel as Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel);
        }
        #endregion
    }
}
