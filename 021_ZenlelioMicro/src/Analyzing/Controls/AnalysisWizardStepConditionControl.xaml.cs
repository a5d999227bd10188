/*
 * Code-behind for a wizard step panel. Its constructor only loads the markup, which adds no
 * elements to the AnalysisWizardStepBaseControl it derives from.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepConditionControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepConditionControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepConditionControl()
        {
            InitializeComponent();
        }
    }
}
