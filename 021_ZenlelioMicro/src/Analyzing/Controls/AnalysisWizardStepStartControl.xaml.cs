/*
 * Code-behind for the wizard's start panel. The constructor loads markup whose only content is a
 * DataCategoryControl named DataCategoryControl1, and the class adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.ViewModels;
    using Zenlelio.Micro.Analyzing.Regions;

    /// <summary>
    /// Interaction logic for AnalysisWizardStepStartControl.xaml
    /// </summary>
    public partial class AnalysisWizardStepStartControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepStartControl()
        {
            InitializeComponent();
        }
    }
}
