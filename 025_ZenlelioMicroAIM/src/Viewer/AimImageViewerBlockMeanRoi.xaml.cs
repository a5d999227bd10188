/*
 * Code-behind for the AimImageViewerBlockMeanRoi user control; construction consists solely of
 * InitializeComponent loading its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockMeanRoi.xaml
    /// </summary>
    public partial class AimImageViewerBlockMeanRoi : UserControl
    {
        public AimImageViewerBlockMeanRoi()
        {
            InitializeComponent();
        }
    }
}
