/*
 * Code-behind for a markup-only user control; the constructor just loads the XAML, and the class
 * is marked SupportsAdvancedMode(false).
 */
namespace Zenlelio.Micro.Devices.VivaTome2.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    using ViewModels;

    /// <summary>
    /// Interaction logic for VivaTome2DepthInfoControl.xaml
    /// </summary>
    [SupportsAdvancedMode(false)]
    public partial class VivaTome2DepthInfoControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTome2DepthInfoControl"/> class.
        /// </summary>
        public VivaTome2DepthInfoControl()
        {
            InitializeComponent();
        }
    }
}
