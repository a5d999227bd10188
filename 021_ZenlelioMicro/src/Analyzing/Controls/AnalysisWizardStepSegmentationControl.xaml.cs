/*
 * Code-behind for the segmentation panel that AnalysisWizardStepSegmentation registers. Its
 * constructor just loads markup holding no elements of its own.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.Windows.Controls;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepSegmentationControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepSegmentationControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepSegmentationControl()
        {
            this.InitializeComponent();
        }
    }
}
