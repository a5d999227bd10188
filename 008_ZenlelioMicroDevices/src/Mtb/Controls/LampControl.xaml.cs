/*
 * Code-behind for the lamp panel; the constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for LampControl.xaml
    /// </summary>
    public partial class LampControl
    {
        public LampControl()
        {
            this.InitializeComponent();
        }
    }
}
