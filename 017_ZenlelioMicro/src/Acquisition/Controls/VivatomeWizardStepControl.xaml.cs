/*
 * Declares an empty WPF user control for one wizard step: it only loads its XAML and adds no
 * behaviour.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class VivaTomeWizardStepControl : ExtendedUserControl
    {
        public VivaTomeWizardStepControl()
        {
            InitializeComponent();
        }  
    }
}//Namespace
