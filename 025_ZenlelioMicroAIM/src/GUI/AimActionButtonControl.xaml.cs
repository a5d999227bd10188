/*
 * Code-behind for a WPF user control; construction just runs InitializeComponent to load the
 * markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimActionButtonControl.xaml
    /// </summary>
    public partial class AimActionButtonControl : UserControl
    {
        public AimActionButtonControl()
        {
            InitializeComponent();
        }
    }
}
