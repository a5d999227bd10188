using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockTopography3d.xaml
    /// </summary>
    public partial class AimImageViewerBlockTopography3d : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerBlockTopography3d()
        {
            // The topography block is built entirely in XAML; nothing is set up here.
            this.InitializeComponent();
        }
    }
}
