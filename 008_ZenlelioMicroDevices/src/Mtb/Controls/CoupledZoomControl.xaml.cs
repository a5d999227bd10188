/*
 * Code-behind for the coupled zoom panel; the constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for CoupledZoomControl.xaml
    /// </summary>
    public partial class CoupledZoomControl
    {
        public CoupledZoomControl()
        {
            this.InitializeComponent();
        }
    }
}
