/*
 * Defines the dual channel alignment page, which adds no behaviour of its own: it relies on the
 * base step for live view, snapping, auto exposure and device binding, and supplies its own
 * control type.
 */
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// VivaTomeDualChannelAlignmentStep.
    /// </summary>
    public class VivaTomeDualChannelAlignmentStep : VivaTomeWizardStep
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTomeDualChannelAlignmentStep"/> class.
        /// </summary>
        /// <param name="parentWizard">The parent wizard.</param>
        public VivaTomeDualChannelAlignmentStep(WizardBase parentWizard)
            : base(parentWizard, typeof(VivaTomeDualChannelAlignmentStepControl), "VivaTome Dual Channel Alignment Step")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when automation is requested to perform this step.
        /// </summary>
        /// <param name="message">When false, a human readable message indicating the failure in automation.</param>
        /// <returns>True, if the step automation was successful, otherwise false.</returns>
        internal override bool OnAutomation(out string message)
        {
            // Automation always reports success with an empty message.
            message = string.Empty;
            return true;
        }
        #endregion
    }
}
