/*
 * Code-behind for a WPF user control; the constructor only loads the control's XAML-defined
 * content via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimDisplayProgressControl.xaml
    /// </summary>
    public partial class AimDisplayProgressControl : UserControl
    {
        public AimDisplayProgressControl()
        {
            this.InitializeComponent();
        }
    }
}
