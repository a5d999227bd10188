/*
 * Code-behind for the AimImageViewerBlock3dSeries user control; its constructor only runs
 * InitializeComponent to load the markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlock3dSeries.xaml
    /// </summary>
    public partial class AimImageViewerBlock3dSeries : UserControl
    {
        public AimImageViewerBlock3dSeries()
        {
            InitializeComponent();
        }
    }
}
