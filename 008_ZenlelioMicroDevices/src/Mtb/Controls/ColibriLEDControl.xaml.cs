/*
 * Code-behind for the Colibri LED panel whose constructor only loads the XAML-defined layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for ColibriLEDControl.xaml
    /// </summary>
    public partial class ColibriLEDControl
    {
        public ColibriLEDControl()
        {
            this.InitializeComponent();
        }
    }
}
