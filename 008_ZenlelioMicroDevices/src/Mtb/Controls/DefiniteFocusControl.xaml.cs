/*
 * Code-behind for the Definite Focus panel; the constructor only loads its XAML-defined layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for DefiniteFocusControl.xaml
    /// </summary>
    public partial class DefiniteFocusControl
    {
        public DefiniteFocusControl()
        {
            this.InitializeComponent();
        }
    }
}
