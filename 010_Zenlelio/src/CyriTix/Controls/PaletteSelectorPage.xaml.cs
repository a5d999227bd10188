/*
 * A user control for selecting palettes. It has no code logic beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using CyriTix.View;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for PaletteSelectorPage.xaml
    /// </summary>
    public partial class PaletteSelectorPage : UserControl
    {
        public PaletteSelectorPage()
        {
            InitializeComponent();
        }
    }
}
