/*
 * A ListBox subclass for palettes; the constructor only loads the markup, so all item display is
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CyriTix.View;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for PaletteListBox.xaml
    /// </summary>
    public partial class PaletteListBox : ListBox
    {
        public PaletteListBox()
        {
            InitializeComponent();
        }
    }
}
