/*
 * Code-behind for a WPF user control; the constructor loads the layout defined in the matching
 * XAML through the generated InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimLaserlinesControl.xaml
    /// </summary>
    public partial class AimLaserlinesControl : UserControl
    {
        public AimLaserlinesControl()
        {
            this.InitializeComponent();
        }
    }
}
