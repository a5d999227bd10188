/*
 * Code-behind for TabControlCaption, a TextBlock subclass whose constructor loads its XAML
 * definition through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    public partial class TabControlCaption : TextBlock
    {
        public TabControlCaption()
        {
            InitializeComponent();
        }

        public void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
