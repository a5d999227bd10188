/*
 * Segmentation wizard step, registered under key Segmentation with
 * AnalysisWizardStepSegmentationControl as its panel. On entry and exit, it first reports the move
 * direction to the ClassViewModel from AnalysisWizard1 and only then sets the finish flag from
 * IsLastStep. Next is enabled at construction and stays so within this class.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    [Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute(Key, typeof(AnalysisWizardStepSegmentation), typeof(Analyzing.Controls.AnalysisWizardStepSegmentationControl))]
    public class AnalysisWizardStepSegmentation : AnalysisWizardStepBase
    {
        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public AnalysisWizardStepSegmentation(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            this.HelpId = "9004";
            this.CanMoveToNextStep = true;
        }

        #endregion

        /// <summary>
        /// Key.
        /// </summary>
        public const string Key = "Segmentation";

        #region Private properties

        /// <summary>
        /// Casts ViewModel with as, so it is null when that object is not a ClassViewModel. The
        /// Begin and End overrides depend on it being one.
        /// </summary>
        Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get => (this.ViewModel as Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel);
        }

        #endregion

        #region Overrides

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // A forward arrival passes true. For example, returning from a later step calls
            // BeginViewModel(false, "Segmentation").
            bool isLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.BeginViewModel(isLoaded, Key);

            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }

        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            // True when leaving forward, false for any other direction.
            bool isUnLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(isUnLoaded);

            this.ParentWizard.IsFinishEnabled = this.IsLastStep;
        }

        protected override object GetViewModelCore() => (this.AnalysisWizard1.ClassViewModel);

        #endregion
    }
}
