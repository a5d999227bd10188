using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlock3dClipping.xaml
    /// </summary>
    public partial class AimImageViewerBlock3dClipping : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerBlock3dClipping()
        {
            // The 3D clipping block is defined in XAML; this only loads it.
            this.InitializeComponent();
        }
    }
}
