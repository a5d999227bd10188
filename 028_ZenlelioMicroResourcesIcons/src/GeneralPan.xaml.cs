/*
 * WPF user control with no code of its own; everything it displays is declared in XAML.
 */
namespace Zenlelio.Micro.Resources.Icons
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///   Interaction logic for GeneralPan.xaml
    /// </summary>
    public partial class GeneralPan : UserControl
    {
        public GeneralPan()
        {
            // Builds the XAML-declared elements; it must run before the control is shown.
            InitializeComponent();
        }
    }
}
