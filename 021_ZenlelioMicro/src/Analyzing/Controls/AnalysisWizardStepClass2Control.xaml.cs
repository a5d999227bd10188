/*
 * Code-behind for the class step control; it only loads its XAML, and the base class supplies the
 * view model.
 */
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for AnalysisWizardStepClass2Control.xaml
    /// </summary>
    public partial class AnalysisWizardStepClass2Control : AnalysisWizardStepBaseControl
    {
        /// <summary>
        /// Creates a new instance of the AnalysisWizardStepClass2Control class
        /// </summary>
        public AnalysisWizardStepClass2Control()
        {
            InitializeComponent();
        }
    }
}
