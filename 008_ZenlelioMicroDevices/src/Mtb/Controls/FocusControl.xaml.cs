/*
 * Focus panel code-behind carrying SupportsAdvancedMode(true); apart from that attribute it only
 * loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Interaction logic for FocusControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FocusControl
    {
        public FocusControl()
        {
            this.InitializeComponent();
        }
    }
}
