/*
 * A ToggleButton subclass whose content and look are loaded from its paired XAML by
 * InitializeComponent in its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikToggleButtonControl.xaml
    /// </summary>
    public partial class ObbevikToggleButtonControl : System.Windows.Controls.Primitives.ToggleButton
    {
        public ObbevikToggleButtonControl()
        {
            InitializeComponent();
        }
    }
}
