/*
 * Code-behind for the measurement wizard panel that AnalysisWizardStepMeasure names in its
 * attribute. The constructor only loads markup that adds no elements of its own.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepMeasureControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepMeasureControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepMeasureControl()
        {
            InitializeComponent();
        }
    }
}
