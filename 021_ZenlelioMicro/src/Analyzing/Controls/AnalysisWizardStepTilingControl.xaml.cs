/*
 * Code-behind for the tiling step control; it only loads its XAML, and the base class supplies the
 * view model.
 */
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for AnalysisWizardStepTilingControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepTilingControl : AnalysisWizardStepBaseControl
    {
        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepTilingControl class
        /// </summary>
        public AnalysisWizardStepTilingControl()
        {
            InitializeComponent();
        }
    }
}
