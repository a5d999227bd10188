/*
 * A user control for standard channel colors, defined by its XAML; the code only loads it.
 */
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for StandardChannelColorPage.xaml
    /// </summary>
    public partial class StandardChannelColorPage : UserControl
    {
        public StandardChannelColorPage()
        {
            InitializeComponent();
        }
    }
}
