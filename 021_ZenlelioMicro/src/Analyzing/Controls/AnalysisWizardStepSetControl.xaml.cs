/*
 * Code-behind for the set step control; it only loads its XAML, and the base class supplies the
 * view model.
 */
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for AnalysisWizardStepSetControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepSetControl : AnalysisWizardStepBaseControl
    {
        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepSetControl class
        /// </summary>
        public AnalysisWizardStepSetControl()
        {
            InitializeComponent();
        }
    }
}
