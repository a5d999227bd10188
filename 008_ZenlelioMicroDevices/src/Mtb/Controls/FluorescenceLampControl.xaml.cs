/*
 * Code-behind for the fluorescence lamp panel; the constructor only loads its XAML-defined layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for FluorescenceLampControl.xaml
    /// </summary>
    public partial class FluorescenceLampControl
    {
        public FluorescenceLampControl()
        {
            this.InitializeComponent();
        }
    }
}
