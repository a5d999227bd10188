/*
 * A user control whose appearance comes entirely from its XAML; the code-behind adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolheaderRotation.xaml
    /// </summary>
    public partial class ToolheaderRotation : UserControl
    {
        public ToolheaderRotation()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
