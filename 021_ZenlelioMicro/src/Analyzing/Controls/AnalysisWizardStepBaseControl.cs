/*
 * Base class for the analysis wizard step controls. It exposes the control's DataContext as the
 * shared ClassViewModel.
 */
using System.Windows;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides the base class for an analysis user control
    /// </summary>
    public class AnalysisWizardStepBaseControl : CoreControls.ExtendedUserControl
    {
        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepBaseControl class
        /// </summary>
        public AnalysisWizardStepBaseControl()
        {
        }

        /// <summary>
        /// Gets the associated view model
        /// </summary>
        public ClassViewModel ViewModel
        {
            get
            {
                // Yields null when the DataContext is unset or is not a ClassViewModel.
                return DataContext as ClassViewModel;
            }
        }

        /// <summary>
        /// Called when [is visible changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
            }
        }
    }
}
