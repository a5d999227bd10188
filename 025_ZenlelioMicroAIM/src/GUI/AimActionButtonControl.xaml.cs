using System.Windows;
using System.Windows.Controls;
using AIM.Disk;
using AIM.Utility;
using Zenlelio.Micro.AIM.Dynamics;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimActionButtonControl.xaml
    /// </summary>
    public partial class AimActionButtonControl : UserControl
    {
        public AimActionButtonControl()
        {
            // Builds the visual tree declared in the XAML for the action buttons.
            InitializeComponent();
        }
    }
}
