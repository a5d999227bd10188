using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockOverlay.xaml
    /// </summary>
    public partial class AimImageViewerBlockOverlay : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerBlockOverlay()
        {
            // The overlay block is defined in XAML; nothing else is set up.
            InitializeComponent();
        }
    }
}
