/*
 * Wizard step for setting up region classification, working on the wizard's shared ClassViewModel.
 * While the step is active it listens for ImageAnalysisSettingChanged, and each event can enable
 * or block moving to the next step. It sets the finish button state from IsLastStep only when
 * entered going forward or left going back.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides a step which allows the user to set up the region classification methods
    /// </summary>
    [AnalysisWizardStep(Key, typeof(AnalysisWizardStepClass2), typeof(AnalysisWizardStepClass2Control))]
    public class AnalysisWizardStepClass2 : AnalysisWizardStepBase
    {
        /// <summary>
        /// The unique key of the step
        /// </summary>
        public const string Key = "Class2";

        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepClass2 class
        /// </summary>
        /// <param name="parentWizard">The parent wizard</param>
        /// <param name="title">The step title</param>
        /// <param name="control">The user interface control</param>
        public AnalysisWizardStepClass2(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            HelpId = "9002";
            // Moving on is allowed until the view model reports otherwise.
            CanMoveToNextStep = true;
        }

        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                // Taken from the wizard each time, so it always reflects the wizard's current
                // setting.
                return AnalysisWizard1.ImageAnalysisSetting;
            }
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
            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;

            if (isForward)
            {
                // The finish state is only changed when the step is entered going forward.
                ParentWizard.IsFinishEnabled = IsLastStep;
            }

            // Subscribes before BeginViewModel so that setting changes raised while the view model
            // starts already update CanMoveToNextStep. Because the handler is removed again in
            // EndStepCore, returning to the step later does not add a second handler.
            ClassViewModel.ImageAnalysisSettingChanged += ClassViewModel_ImageAnalysisSettingChanged;
            ClassViewModel.BeginViewModel(isForward, Key);
        }

        /// <summary>
        /// Performs any actions that need to be performed when the step ends
        /// </summary>
        /// <param name="stepOptions">step options like step direction</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            bool isForward = stepOptions.StepDirection == WizardStepDirection.Forward;
            if (!isForward)
            {
                // On the way out, the finish state is only changed when leaving backwards.
                ParentWizard.IsFinishEnabled = IsLastStep;
            }

            ClassViewModel.EndViewModel(isForward);
            // Unsubscribes only after EndViewModel, so events raised while the view model ends
            // still reach the handler.
            ClassViewModel.ImageAnalysisSettingChanged -= ClassViewModel_ImageAnalysisSettingChanged;
        }

        /// <summary>
        /// Gets the view model for the wizard step
        /// </summary>
        /// <returns>the view model</returns>
        protected override object GetViewModelCore()
        {
            // The same ClassViewModel instance is returned to the set and tiling steps.
            return AnalysisWizard1.ClassViewModel;
        }

        /// <summary>
        /// Handles the ImageAnalysisSettingChanged event of the ClassViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSettingChangedEventArgs"/> instance containing the event data.</param>
        private void ClassViewModel_ImageAnalysisSettingChanged(object sender, ImageAnalysisSettingChangedEventArgs e)
        {
            // The event arguments decide whether Next is enabled.
            CanMoveToNextStep = e.IsStepEnabled;
        }
    }
}
