/*
 * A user control whose appearance comes entirely from its XAML; the code-behind adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for WindowHeaderMinimize.xaml
    /// </summary>
    public partial class WindowHeaderMinimize : UserControl
    {
        public WindowHeaderMinimize()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
