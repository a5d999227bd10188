/*
 * Light shutter panel code-behind carrying SupportsAdvancedMode(false); apart from that attribute
 * it only loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Interaction logic for LightShutterControl.xaml
    /// </summary>
    [SupportsAdvancedMode(false)]
    public partial class LightShutterControl
    {
        public LightShutterControl()
        {
            this.InitializeComponent();
        }
    }
}
