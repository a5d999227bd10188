/*
 * WPF user control with no code beyond loading its XAML.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class OverlaySelect : UserControl
    {
        public OverlaySelect()
        {
            // Creates the elements declared in the markup.
            InitializeComponent();
        }
    }
}
