/*
 * Code-behind for a WPF user control; the constructor's only work is building the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockTopography.xaml
    /// </summary>
    public partial class AimImageViewerBlockTopography : UserControl
    {
        public AimImageViewerBlockTopography()
        {
            this.InitializeComponent();
        }
    }
}
