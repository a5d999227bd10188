/*
 * Code-behind for a settings panel that only loads its markup; all behaviour comes from the base
 * control and the XAML.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraMiscControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraMiscControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public CameraMiscControl()
        {
            this.InitializeComponent();
        }
    }

}
