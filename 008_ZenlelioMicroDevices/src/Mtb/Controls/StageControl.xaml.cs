/*
 * Stage panel code-behind carrying SupportsAdvancedMode(true); apart from that attribute it only
 * loads its XAML layout.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Interaction logic for StageControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class StageControl
    {
        public StageControl()
        {
            this.InitializeComponent();
        }
    }
}
