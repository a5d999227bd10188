using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockGallery.xaml
    /// </summary>
    public partial class AimImageViewerBlockGallery : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerBlockGallery()
        {
            // Gallery layout and bindings live in XAML; this only loads them.
            InitializeComponent();
        }
    }
}
