/*
 * A user control with no logic of its own; everything it shows is in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ToolbarCut.xaml
    /// </summary>
    public partial class ToolbarCut : UserControl
    {
        public ToolbarCut()
        {
            // Loads the paired XAML into this instance.
            InitializeComponent();
        }
    }
}
