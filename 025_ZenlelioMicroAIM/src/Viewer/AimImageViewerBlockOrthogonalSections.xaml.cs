/*
 * Code-behind for a WPF user control whose constructor loads the content described in its XAML
 * file via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockOrthogonalSections.xaml
    /// </summary>
    public partial class AimImageViewerBlockOrthogonalSections : UserControl
    {
        public AimImageViewerBlockOrthogonalSections()
        {
            this.InitializeComponent();
        }
    }
}
