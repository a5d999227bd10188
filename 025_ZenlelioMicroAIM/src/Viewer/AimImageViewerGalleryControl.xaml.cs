/*
 * Code-behind for a WPF user control whose constructor loads its markup-defined content by calling
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerGalleryControl.xaml
    /// </summary>
    public partial class AimImageViewerGalleryControl : UserControl
    {
        public AimImageViewerGalleryControl()
        {
            this.InitializeComponent();
        }
    }
}
