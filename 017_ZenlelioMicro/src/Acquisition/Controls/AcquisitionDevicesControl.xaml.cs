/*
 * Code-behind for the devices panel, marked with SupportsAdvancedMode(true). It only loads its
 * markup, which is an empty Grid, through InitializeComponent.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    ///     Interaction logic for AcquisitionDevicesControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class AcquisitionDevicesControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="AcquisitionDevicesControl" /> class.
        /// </summary>
        public AcquisitionDevicesControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
