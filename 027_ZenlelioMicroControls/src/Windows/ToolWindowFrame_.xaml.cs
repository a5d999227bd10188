/*
 * Window whose content is defined in XAML and loaded by InitializeComponent in the constructor.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls.Windows
{
    public partial class ToolWindowFrame : Window
    {
        public ToolWindowFrame()
        {
            InitializeComponent();
        }
    }
}
