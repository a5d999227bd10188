/*
 * Code-behind for the interactive-editing wizard panel registered by
 * AnalysisWizardStepInteractive. All it does is load, in the constructor, markup that holds no
 * elements of its own.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepInteractiveControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepInteractiveControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepInteractiveControl()
        {
            InitializeComponent();
        }
    }
}
