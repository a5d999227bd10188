/*
 * Code-behind for the AimImageViewerBlockPointScan user control; construction consists solely of
 * InitializeComponent loading its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockPointScan.xaml
    /// </summary>
    public partial class AimImageViewerBlockPointScan : UserControl
    {
        public AimImageViewerBlockPointScan()
        {
            InitializeComponent();
        }
    }
}
