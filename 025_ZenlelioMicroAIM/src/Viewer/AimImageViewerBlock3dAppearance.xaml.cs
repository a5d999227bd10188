/*
 * Code-behind for a WPF user control whose constructor builds the visual tree described in its
 * XAML by calling InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlock3dAppearance.xaml
    /// </summary>
    public partial class AimImageViewerBlock3dAppearance : UserControl
    {
        public AimImageViewerBlock3dAppearance()
        {
            this.InitializeComponent();
        }
    }
}
