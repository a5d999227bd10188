/*
 * Code-behind for the servo stop panel; the constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaktionslogik für ServoStopControl.xaml
    /// </summary>
    public partial class ServoStopControl
    {
        public ServoStopControl()
        {
            this.InitializeComponent();
        }
    }
}
