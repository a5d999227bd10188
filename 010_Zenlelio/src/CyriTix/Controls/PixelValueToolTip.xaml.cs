/*
 * A ToolTip subclass for pixel values whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for PixelValueToolTip.xaml
    /// </summary>
    public partial class PixelValueToolTip : ToolTip
    {
        public PixelValueToolTip()
        {
            InitializeComponent();
        }
    }
}
