/*
 * Code-behind for a WPF user control whose constructor loads its XAML-defined content with
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimPinholeAdjustControl.xaml
    /// </summary>
    public partial class AimPinholeAdjustControl : UserControl
    {
        public AimPinholeAdjustControl()
        {
            this.InitializeComponent();
        }
    }
}
