/*
 * A user control whose behavior comes from its XAML; the code only loads the markup.
 */
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for OriginalColorInfoPage.xaml
    /// </summary>
    public partial class OriginalColorInfoPage : UserControl
    {
        public OriginalColorInfoPage()
        {
            InitializeComponent();
        }
    }
}
