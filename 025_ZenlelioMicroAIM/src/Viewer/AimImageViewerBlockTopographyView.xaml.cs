/*
 * User control for a viewer block; its constructor calls InitializeComponent to build the visual
 * tree from XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockTopographyView.xaml
    /// </summary>
    public partial class AimImageViewerBlockTopographyView : UserControl
    {
        public AimImageViewerBlockTopographyView()
        {
            InitializeComponent();
        }   
    }
}
