/*
 * Code-behind for the features wizard panel, which AnalysisWizardStepFeatures names in its step
 * attribute. The constructor only loads markup that adds no elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepFeaturesControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepFeaturesControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepFeaturesControl()
        {
            InitializeComponent();
        }
    }
}
