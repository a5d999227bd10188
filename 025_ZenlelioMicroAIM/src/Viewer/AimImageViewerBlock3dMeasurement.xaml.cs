/*
 * Code-behind for the AimImageViewerBlock3dMeasurement user control; it declares no members beyond
 * a constructor that runs InitializeComponent to load the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.GUI;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlock3dMeasurement.xaml
    /// </summary>
    public partial class AimImageViewerBlock3dMeasurement : UserControl
    {
        public AimImageViewerBlock3dMeasurement()
        {
            InitializeComponent();
        }
    }
}
