/*
 * Code-behind for the AimObjectiveAdditional user control; its constructor only loads the
 * XAML-defined content with InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimObjectiveAdditional.xaml
    /// </summary>
    public partial class AimObjectiveAdditional : UserControl
    {
        public AimObjectiveAdditional()
        {
            InitializeComponent();
        }
    }
}
