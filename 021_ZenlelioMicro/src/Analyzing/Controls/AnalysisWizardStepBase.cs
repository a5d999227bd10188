/*
 * Base class for the analysis wizard steps. It gives typed access to the parent AnalysisWizard1
 * and keeps the IsLastStep flag that the steps copy into the wizard's finish button state.
 */
using System;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides the base class for an analysis wizard step
    /// </summary>
    public class AnalysisWizardStepBase : WizardStepBase
    {
        /// <summary>
        /// Creates a new AnalysisWizardStepBase object
        /// </summary>
        /// <param name="parentWizard">The parent wizard</param>
        /// <param name="control">The user interface control</param>
        /// <param name="title">The step title</param>
        protected AnalysisWizardStepBase(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // Every step starts out as not last; whoever sets up the wizard must set it to true
            // for the final step.
            IsLastStep = false;
        }

        public AnalysisWizard1 AnalysisWizard1
        {
            get
            {
                // Returns null when the step belongs to a different wizard type.
                return ParentWizard as AnalysisWizard1;
            }
        }

        /// <summary>
        /// Gets or sets the flag IsLastStep
        /// </summary>
        public bool IsLastStep
        {
            get;
            set;
        }
    }
}
