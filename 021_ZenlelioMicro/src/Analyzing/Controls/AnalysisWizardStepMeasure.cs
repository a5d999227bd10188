/*
 * Measurement wizard step, registered under key Measure with AnalysisWizardStepMeasureControl as
 * its panel. Unlike the other steps, it touches the finish flag and Next only on certain moves. A
 * forward arrival sets finish from IsLastStep and disables Next, and a non-forward exit resets
 * finish. It uses the ClassViewModel shared through AnalysisWizard1.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    [Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute(Key, typeof(AnalysisWizardStepMeasure), typeof(Analyzing.Controls.AnalysisWizardStepMeasureControl))]
    public class AnalysisWizardStepMeasure : AnalysisWizardStepBase
    {
        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWizard"></param>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public AnalysisWizardStepMeasure(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
          : base(parentWizard, control, title)
        {
            this.HelpId = "9008";
            this.CanMoveToNextStep = true;
        }

        #endregion

        /// <summary>
        /// Key.
        /// </summary>
        public const string Key = "Measure";

        #region Private properties

        Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get => (this.ViewModel as Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel);
        }

        #endregion

        #region Overrides

        protected override void BeginStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            bool isLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.BeginViewModel(isLoaded, Key);

            // Example: arriving by Next with IsLastStep true enables finish and turns Next off,
            // and nothing in this class turns Next back on. Arriving from any other direction
            // leaves both flags as they were.
            if (isLoaded == true)
            {
                this.ParentWizard.IsFinishEnabled = this.IsLastStep;
                this.CanMoveToNextStep = false;
            }
        }

        protected override void EndStepCore(Application.Wizards.WizardStepOptions stepOptions)
        {
            bool isUnLoaded = stepOptions.StepDirection == Application.Wizards.WizardStepDirection.Forward;
            this.ClassViewModel.EndViewModel(isUnLoaded);

            // Only a non-forward exit recomputes the finish flag; a forward exit leaves it
            // unchanged.
            if (isUnLoaded == false)
            {
                this.ParentWizard.IsFinishEnabled = this.IsLastStep;
            }
        }

        protected override object GetViewModelCore() => (this.AnalysisWizard1.ClassViewModel);

        #endregion
    }
}
