/*
 * Declares an empty WPF user control for the wizard: it only loads its XAML and adds no behaviour.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class VivaTomeWizardMainControl : ExtendedUserControl
    {
        public VivaTomeWizardMainControl()
        {
            InitializeComponent();
        }
    }

}//Namespace
