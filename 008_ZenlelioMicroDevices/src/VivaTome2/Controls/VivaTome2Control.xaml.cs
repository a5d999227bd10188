/*
 * Code-behind for a markup-only user control; the constructor just loads the XAML, and the class
 * is marked SupportsAdvancedMode(true).
 */
namespace Zenlelio.Micro.Devices.VivaTome2.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    using ViewModels;

    /// <summary>
    /// Interaction logic for VivaTome2Control.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class VivaTome2Control : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTome2Control"/> class.
        /// </summary>
        public VivaTome2Control()
        {
            InitializeComponent();
        }
    }
}
