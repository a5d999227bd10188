/*
 * A user control whose appearance comes entirely from its XAML; the code-behind adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for PathofLightShutterClosed.xaml
    /// </summary>
    public partial class PathofLightShutterClosed : UserControl
    {
        public PathofLightShutterClosed()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
