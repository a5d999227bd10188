/*
 * Code-behind for the microscope manager panel; the constructor only loads its XAML-defined
 * layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for MicroscopeManagerControl.xaml
    /// </summary>
    public partial class MicroscopeManagerControl
    {
        public MicroscopeManagerControl()
        {
            this.InitializeComponent();
        }
    }
}
