/*
 * Code-behind for the Class step's view, which the step attribute names as its control type; the
 * constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class AnalysisWizardStepClassControl : AnalysisWizardStepBaseControl
    {
        /// <summary>
        /// Initializes a new instance of the AnalysisWizardStepClassControl class.
        /// </summary>
        public AnalysisWizardStepClassControl()
        {
            this.InitializeComponent();
        }
    }
}
