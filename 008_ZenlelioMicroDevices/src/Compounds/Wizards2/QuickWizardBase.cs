/*
 * Lets a wizard run all of its steps without user input. AutomaticRun starts at CurrentStep and
 * calls each step's OnAutomation, then moves on until the last enabled step, and finally finishes
 * the wizard. If a step fails, is not movable, or throws, the run stops with false and an
 * explanatory message.
 */
using System;

using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Devices.Compounds.Wizards2
{
    public class QuickWizardBase : WizardBase
    {
        public QuickWizardBase ( Type mainControl, string title )
            : base ( mainControl, title ) { }



        /// <summary>
        /// Run wizard without user interaction (WARNING: Wizard MUST comprise only QuickWizardSteps!)
        /// </summary>
        /// <param name="message">Empty if everything went fine, otherwise explained eroor or warning</param>
        /// <returns>true if everything went fine</returns>
        public bool AutomaticRun ( out string message )
        {
            // If the current step is not a QuickWizardStepBase, the cast yields null, the loop is
            // skipped and the wizard finishes at once, returning true.
            QuickWizardStepBase currentStep = this.CurrentStep as QuickWizardStepBase;

            try
            {
                while ( null != currentStep )
                {
                    string stepMessage;
                    bool stepResult = currentStep.OnAutomation ( out stepMessage );

                    // When a step reports failure, the wizard is returned from as is, neither
                    // cancelled nor finished.
                    if ( !stepResult )
                    {
                        message = string.Format ( "ERROR: step {0} failed: {1}", currentStep.Title, stepMessage );
                        return false;
                    }

                    if ( currentStep.IsLastEnabledStep )
                        break;

                    // This is the only failure path that cancels the wizard.
                    if ( !IsNextEnabled )
                    {
                        message = "ERROR: steps must be movable after automation.";
                        CancelWizard ();
                        return false;
                    }

                    MoveToNextStep ();
                    // If the next step is not a QuickWizardStepBase, the loop ends and the wizard
                    // is finished with that step unvisited.
                    currentStep = this.CurrentStep as QuickWizardStepBase;
                }

                FinishWizard ();
            }
            catch ( Exception ex )
            {
                // Catches exceptions from OnAutomation, MoveToNextStep and FinishWizard. The
                // message names the quick step that was current at that moment, if any.
                message = string.Format ( "ERROR: step {0} threw an exteption: {1}", null != currentStep ? currentStep.Title : string.Empty, ex.Message );
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Returns a default result, with no extra initialization work.
        /// </summary>
        protected override InitializeWizardResult InitializeCore ()
        {
            return new InitializeWizardResult ();
        }
    }
}
