/*
 * Code-behind for the wizard's main view; the constructor only loads the markup.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;

    public partial class AnalysisWizardMainControl1 : ExtendedUserControl
    {
        public AnalysisWizardMainControl1()
        {
            this.InitializeComponent();
        }
    }
}
