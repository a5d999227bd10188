/*
 * Code-behind for the frame wizard panel, which AnalysisWizardStepFrame registers as its control.
 * The constructor only loads markup that adds no elements to the base step control.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepFrameControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepFrameControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepFrameControl()
        {
            InitializeComponent();
        }
    }
}
