// Blank placeholder icon: the product's art for this overlay tool is absent.
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for OverlayCircle.xaml
    /// </summary>
    public partial class OverlayCircle : UserControl
    {
        public OverlayCircle()
        {
            InitializeComponent();
        }
    }
}
