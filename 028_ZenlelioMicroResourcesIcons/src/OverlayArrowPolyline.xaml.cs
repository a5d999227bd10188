// Blank placeholder icon: the product's art for this overlay tool is absent.
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OverlayArrowPolyline.xaml
    /// </summary>
    public partial class OverlayArrowPolyline : UserControl
    {
        public OverlayArrowPolyline()
        {
            InitializeComponent();
        }
    }
}
