/*
 * Code-behind for the Condition step's view, named by its step attribute; the constructor only
 * loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class AnalysisWizardStepConditionControl : AnalysisWizardStepBaseControl
    {
        public AnalysisWizardStepConditionControl()
        {
            this.InitializeComponent();
        }
    }
}
