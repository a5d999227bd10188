/*
 * Code-behind for the DIC servo panel; the constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for DICServoControl.xaml
    /// </summary>
    public partial class DICServoControl
    {
        public DICServoControl()
        {
            this.InitializeComponent();
        }
    }
}
